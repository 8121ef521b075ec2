/*
 * Subscribes callbacks to named events and remembers each subscription with the EventSet it
 * belongs to, so UnsubAll can undo them all in one call. Subscriptions without an explicit set go
 * to GlobalEventSet.Instance.
 */
using System.Collections.Generic;
using UnityEngine;

public class SlotKeeper
{
    public SlotKeeper() { }

    public SubscribeSlot Add( string evtName, SubscribeSlot.CallbackFunc cb)
    {
        return Add( GlobalEventSet.Instance, evtName, cb);
    }

    public SubscribeSlot Add( EventSet set, string evtName, SubscribeSlot.CallbackFunc cb)
    {
        SubscribeSlot slot = set.SubscribeEvent( evtName, cb);
        // The set is stored with the slot because unsubscribing must go through the same EventSet
        // that issued it.
        m_slots.Add( new OBDEZA.Pair<EventSet, SubscribeSlot>( set, slot));

        return slot;
    }

    public SubscribeSlot Add( EventSet set, string evtName, SubscribeSlot.CallbackFunc cb, int priority)
    {
        SubscribeSlot slot = set.SubscribeEvent( evtName, cb, priority);
        m_slots.Add( new OBDEZA.Pair<EventSet, SubscribeSlot>( set, slot));

        return slot;
    }

    public void UnsubAll()
    {
        foreach( OBDEZA.Pair<EventSet, SubscribeSlot> p in m_slots) {
            EventSet set = p.first;
            SubscribeSlot slot = p.second;

            set.UnsubscribeEvent( slot);
        }

        // Clearing the list after unsubscribing makes a second UnsubAll do nothing and lets the
        // keeper be reused.
        m_slots.Clear();
    }
    
    List<OBDEZA.Pair<EventSet, SubscribeSlot>> m_slots = new List<OBDEZA.Pair<EventSet, SubscribeSlot>>();
}
