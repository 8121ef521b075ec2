/*
 * Priority-ordered publish/subscribe dispatcher. SubscribeEvent wraps a callback in a
 * SubscribeSlot and adds it to a per-event-name SkipList sorted by SubscribeSlotComparer.
 * FireEvent walks that list, calling each valid slot until one returns STOP. Unsubscribing while
 * any FireEvent is on the stack only marks the slot invalid and queues it in m_toDelSlot, and the
 * queue is drained when the outermost FireEvent returns, so unsubscribes made inside callbacks do
 * not remove from a list that is being walked. m_FireEventDepth is the shared state tying these
 * together, and muting skips dispatch but still releases the argument.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SubscribeSlotComparer : IComparer<SubscribeSlot>
{
    public int Compare(SubscribeSlot lhs, SubscribeSlot rhs)
    {
        int lhsPriority = lhs.GetPriority(), rhsPriority = rhs.GetPriority();
        // Higher priority sorts first because rhs is subtracted from lhs's counterpart: lhs
        // priority 5 and rhs 0 give Sign(0 - 5) = -1, so lhs goes ahead. The long cast keeps the
        // subtraction from overflowing for extreme int priorities.
        int ret = System.Math.Sign((long)rhsPriority - lhsPriority);

        // Equal priorities fall back to uid, so earlier subscriptions run first and two distinct
        // slots never compare as equal.
        if ( ret == 0 )
            return lhs.m_uid - rhs.m_uid;
        else
            return ret;
    }
}

public class SubscribeSlot
{
    // dealing result of the callback function
    public enum RES : int
    {
        DONE,       // normal suggested DONE value
        /// <summary>
        /// The slot is removed once the outermost firing ends.
        /// </summary>
        KILLME,     // deal with the event and unsubscribes itself
        STOP,       // deal with the event and stops the firing process
    }

    public delegate RES CallbackFunc(EvtArg arg);

    public const int DEFAULT_PRIORITY = 0;
    /// <summary>
    /// Static counter that gives each new slot its uid in creation order; it is shared by all
    /// EventSets.
    /// </summary>
    public static int UID = 0;

    public int m_uid;
    int m_priority;

    CallbackFunc m_callback;
    string m_evtName;

    public SubscribeSlot(string evtName, CallbackFunc func) : this(evtName, func, DEFAULT_PRIORITY)
    {
    }

    /// <summary>
    /// Cleared by EventSet.UnsubscribeEvent during a firing, so the slot is skipped before it is
    /// actually removed from its list.
    /// </summary>
    private bool m_bValidFlag = true;

    public SubscribeSlot(string evtName, CallbackFunc func, int priority)
    {
        m_evtName = evtName;
        m_callback = func;
        m_priority = priority;
        m_uid = UID++;
        m_bValidFlag = true;
    }

    public RES OnEvent(EvtArg arg)
    {
        return m_callback(arg);
    }

    public string GetEventName()
    {
        return m_evtName;
    }

    public int GetPriority()
    {
        return m_priority;
    }

    public bool Valid
    {
        set { m_bValidFlag = value; }
        get { return m_bValidFlag; }
    }
}

public class EventSet
{
    const bool VALID_SLOT = true;
    const bool INVALID_SLOT = false;

    public bool EnableAutoRelease
    {
        set { m_bEnableAutoRelease = value; }
        get { return m_bEnableAutoRelease;  }
    }

    /// <summary>
    /// Number of FireEvent calls currently on the stack; a nonzero value means slot lists may be
    /// under iteration, so removals must be deferred.
    /// </summary>
    int m_FireEventDepth;
    Dictionary<string, SkipList<SubscribeSlot>> m_connections;
    /// <summary>
    /// Slots unsubscribed during a firing; they are removed once the depth returns to zero.
    /// </summary>
    List<SubscribeSlot> m_toDelSlot = new List<SubscribeSlot>();
    SubscribeSlotComparer m_slotComparer;
    bool m_bMuted;
    bool m_bEnableAutoRelease = true;

    public EventSet()
    {
        m_connections = new Dictionary<string, SkipList<SubscribeSlot>>();
        m_slotComparer = new SubscribeSlotComparer();
    }

    /// <summary>
    /// Dispatches arg to the slots registered under arg.Name in comparer order; an unknown name
    /// dispatches nothing. A callback may fire further events, which raises the depth and defers
    /// any removals.
    /// </summary>
    public void FireEvent(EvtArg arg)
    {
        if ( !m_bMuted )
        {
            ++m_FireEventDepth;
            string evtName = arg.Name;
            SkipList<SubscribeSlot> slot_list = null;
            List<SubscribeSlot> kill_list = null;

            if ( m_connections.TryGetValue(evtName, out slot_list) )
            {
                foreach ( var slot in slot_list )
                {
                    // An invalid slot was unsubscribed earlier in this same firing and is skipped
                    // even though it is still in the list.
                    bool valid = slot.Valid;
                    if ( valid )
                    {
                        var res = slot.OnEvent(arg);

                        if ( res == SubscribeSlot.RES.KILLME )
                        {
                            if ( kill_list == null )
                                kill_list = new List<SubscribeSlot>();

                            // Collected instead of unsubscribed on the spot; the loop below
                            // unsubscribes them after the iteration ends.
                            kill_list.Add(slot);
                        }
                        else if ( res == SubscribeSlot.RES.STOP )
                        {
                            break;
                        }
                    }
                }

                if ( kill_list != null )
                {
                    foreach ( var slot in kill_list )
                    {
                        // KILLME slots are unsubscribed like any other, so inside a nested firing
                        // they wait until the outermost call has finished.
                        UnsubscribeEvent(slot);
                    }
                }
            }

            --m_FireEventDepth;

            // Only the outermost call, at depth 0, removes queued slots. For example, if a
            // callback fires a nested event whose handler unsubscribes, that slot waits until the
            // outer loop is done.
            if ( m_FireEventDepth == 0 )
            {
                foreach ( var slot in m_toDelSlot )
                {
                    _DoUnsubscribeEvent(slot);
                }

                m_toDelSlot.Clear();
            }
        }

        // Runs even when muted, once per FireEvent call, for that call's own argument.
        if ( arg.AutoRelease && m_bEnableAutoRelease )
            arg.Release();
    }

    public SubscribeSlot SubscribeEvent(string evtName, SubscribeSlot.CallbackFunc func)
    {
        return SubscribeEvent(evtName, func, SubscribeSlot.DEFAULT_PRIORITY);
    }

    /// <summary>
    /// Subscribes
    /// </summary>
    public SubscribeSlot SubscribeEvent(string evtName, SubscribeSlot.CallbackFunc func, int priority)
    {
        var slot = new SubscribeSlot(evtName, func, priority);
        SkipList<SubscribeSlot> slot_list = null;

        // The first subscriber for a name acquires a new SkipList built with the shared comparer;
        // a list stays in the dictionary even after it becomes empty.
        if ( !m_connections.TryGetValue(evtName, out slot_list) )
        {
            slot_list = SkipList<SubscribeSlot>.Acquire(m_slotComparer);
            slot_list.Add(slot);
            m_connections.Add(evtName, slot_list);
        }
        else
        {
            slot_list.Add(slot);
        }

        return slot;
    }

    public void UnsubscribeEvent(SubscribeSlot slot)
    {
        // Outside any firing the slot is removed at once. Otherwise it is found in its list and,
        // if still valid, marked invalid and queued, so unsubscribing it twice queues it only
        // once.
        if ( m_FireEventDepth == 0 )
        {
            _DoUnsubscribeEvent(slot);
        }
        else
        {
            string evtName = slot.GetEventName();
            // The dictionary indexer throws KeyNotFoundException if no slot was ever subscribed
            // under this name.
            SkipList<SubscribeSlot> slot_list = m_connections[evtName];
            foreach ( var s in slot_list )
            {
                if ( s == slot )
                {
                    if ( s.Valid  )
                    {
                        s.Valid = false;
                        m_toDelSlot.Add(slot);
                    }
                    return;
                }
            }
            // Reached only when the slot is not in its name's list, for example because it was
            // already removed outside a firing.
            Dbg.LogErr("EventSet.UnsubscribeEvent: cannot find slot: <" + slot.GetEventName() + ", " + slot.m_uid + ">");
        }
    }

    // interanl
    void _DoUnsubscribeEvent(SubscribeSlot slot)
    {
        string evtName = slot.GetEventName();
        // Throws KeyNotFoundException for a name that never had a subscriber.
        var slot_list = m_connections[evtName];
        slot_list.Remove(slot);
    }

    public void SetMute(bool bMute)
    {
        m_bMuted = bMute;
    }
}
