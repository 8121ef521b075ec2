/*
 * Exercises EventSet delivery order, the RES codes that slots return, unsubscribing during a
 * firing, muting and the pooling of event objects, then CRCont jobs driven once a frame by a
 * Runner. Listener ties a subscription to an object's life through a SlotKeeper, and Steps logs
 * its name with Time.frameCount on entry and after each wait, so the logs show in which frame each
 * job resumed.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using OBDEZA.MathKnight;
using UnityEngine;
using Xunit;

public class EventTests : EngineTest
{
    // hears the global set from Start until it is destroyed, as SpawnCtrl does
    class Listener : MonoBehaviour
    {
        public readonly List<bool> heard = new List<bool>();
        /// <summary>
        /// Keeps every slot it adds so OnDestroy can drop them all at once.
        /// </summary>
        readonly SlotKeeper m_keeper = new SlotKeeper();

        void Start()
        {
            m_keeper.Add("EvtCalcDone", e => { heard.Add(((EvtCalcDone)e).success); return SubscribeSlot.RES.DONE; });
        }

        void OnDestroy() { m_keeper.UnsubAll(); }
    }

    // runs its jobs once a frame
    class Runner : MonoBehaviour
    {
        /// <summary>
        /// Each Update runs Execute once, so a job advances at most once per frame.
        /// </summary>
        public readonly CRCont cont = new CRCont();

        void Update() { cont.Execute(); }
    }

    static Runner NewRunner() { return new GameObject("Runner").AddComponent<Runner>(); }

    static void Fire(EventSet set) { set.FireEvent(EvtPause.Acquire()); }

    /// <summary>
    /// Returns the slot so a test can unsubscribe it later.
    /// </summary>
    static SubscribeSlot Note(EventSet set, List<string> log, string name, int priority, SubscribeSlot.RES res)
    {
        return set.SubscribeEvent("EvtPause", e => { log.Add(name); return res; }, priority);
    }

    [Fact]
    public void ScriptHearsGlobalEventsUntilItIsDestroyed()
    {
        var listener = new GameObject("Listener").AddComponent<Listener>();
        // One frame so Start has subscribed before the firing.
        Frames(1);
        var arg = EvtCalcDone.Acquire(true);
        GlobalEventSet.Instance.FireEvent(arg);
        Assert.Equal(new[] { true }, listener.heard);
        var again = EvtCalcDone.Acquire(false);
        // After delivery the event goes back to its pool, so the next Acquire returns the very
        // same object.
        Assert.Same(arg, again);    // released to the pool after the firing

        Object.Destroy(listener.gameObject);
        // Destroy takes effect at the end of the frame and OnDestroy unsubscribes, so the second
        // firing adds nothing.
        Frames(1);
        GlobalEventSet.Instance.FireEvent(again);
        Assert.Single(listener.heard);
    }

    [Fact]
    public void PriorityThenSubscriptionOrderWithStopAndKillMe()
    {
        var set = new EventSet();
        var log = new List<string>();
        Note(set, log, "low", -1, SubscribeSlot.RES.DONE);
        Note(set, log, "a", 0, SubscribeSlot.RES.KILLME);
        Note(set, log, "high", 5, SubscribeSlot.RES.DONE);
        Note(set, log, "b", 0, SubscribeSlot.RES.DONE);
        Note(set, log, "last", int.MinValue, SubscribeSlot.RES.DONE);
        Note(set, log, "first", int.MaxValue, SubscribeSlot.RES.DONE);
        Fire(set);
        // Higher priority first, ties in subscription order, with int.MinValue and int.MaxValue
        // included.
        Assert.Equal(new[] { "first", "high", "a", "b", "low", "last" }, log);

        log.Clear();
        // Priority 1 puts stop right after high; STOP ends the firing there, and a is missing
        // because its KILLME removed it in the first firing.
        Note(set, log, "stop", 1, SubscribeSlot.RES.STOP);
        Fire(set);
        Assert.Equal(new[] { "first", "high", "stop" }, log);
        Assert.Empty(errors);
    }

    [Fact]
    public void UnsubscribingInAFiringWaitsForTheOutermostFiring()
    {
        var set = new EventSet();
        var log = new List<string>();
        SubscribeSlot later = null;
        bool once = true;
        var stray = new EventSet().SubscribeEvent("EvtPause", e => SubscribeSlot.RES.DONE);
        set.SubscribeEvent("EvtUnpause", e => { log.Add("inner"); return SubscribeSlot.RES.DONE; });
        set.SubscribeEvent("EvtPause", e =>
        {
            log.Add("first");
            if (!once) return SubscribeSlot.RES.DONE;
            once = false;
            // later is skipped in this very firing; unsubscribing it a second time logs no error.
            set.UnsubscribeEvent(later);
            set.UnsubscribeEvent(later);
            // A slot from another set is not found here and logs the one error checked below.
            set.UnsubscribeEvent(stray);
            set.FireEvent(EvtUnpause.Acquire());
            return SubscribeSlot.RES.DONE;
        });
        later = Note(set, log, "later", 0, SubscribeSlot.RES.DONE);
        Fire(set);
        Assert.Equal(new[] { "first", "inner" }, log);
        Assert.Equal(new[] { "EventSet.UnsubscribeEvent: cannot find slot: <EvtPause, " + stray.m_uid + ">" }, errors);

        // gone for good, and a slot leaves at once outside a firing
        var keeper = new SlotKeeper();
        keeper.Add(set, "EvtPause", e => { log.Add("kept"); return SubscribeSlot.RES.DONE; }, 1);
        keeper.UnsubAll();
        log.Clear();
        Fire(set);
        // later never comes back, and the keeper's slot left at once because no firing was under
        // way.
        Assert.Equal(new[] { "first" }, log);

        // a slot that kills itself in a nested firing of its event leaves after the outer one
        var nested = new EventSet();
        log.Clear();
        nested.SubscribeEvent("EvtPause", e => { log.Add("a"); if (log.Count == 1) Fire(nested); return SubscribeSlot.RES.KILLME; });
        Note(nested, log, "b", -1, SubscribeSlot.RES.DONE);
        Fire(nested);
        Fire(nested);
        // a's first call fires again inside itself, giving a, a, b; the outer firing then goes on
        // with b; a is gone once the outer firing ends, so the last firing gives just b.
        Assert.Equal(new[] { "a", "a", "b", "b", "b" }, log);
        // The one error is still the stray slot's.
        Assert.Single(errors);
    }

    [Fact]
    public void MutedSetDeliversNothingYetReleasesUnlessAutoReleaseIsOff()
    {
        var set = new EventSet();
        var log = new List<string>();
        Note(set, log, "heard", 0, SubscribeSlot.RES.DONE);
        set.SetMute(true);
        var arg = EvtPause.Acquire();
        set.FireEvent(arg);
        Assert.Empty(log);
        // Muted, nothing is delivered, yet the event still goes back to its pool.
        Assert.Same(arg, EvtPause.Acquire());

        set.SetMute(false);
        set.EnableAutoRelease = false;
        set.FireEvent(arg);
        Assert.Equal(new[] { "heard" }, log);
        // With EnableAutoRelease off the event is delivered and kept, so Acquire hands out a
        // different one.
        Assert.NotSame(arg, EvtPause.Acquire());
    }

    IEnumerator Steps(List<string> log, string name, params Yielder[] waits)
    {
        // Logs once before the first wait and once after each wait returns.
        log.Add(name + Time.frameCount);
        foreach (var w in waits)
        {
            yield return w;
            log.Add(name + Time.frameCount);
        }
    }

    [Fact]
    public void ScriptRunsJobsEachFrameAndWaitsForFrames()
    {
        var log = new List<string>();
        // The first step logs with frame count 0, WaitForFrame(2) resumes it at frame 2 and the
        // null wait one frame later at 3; the remaining frames add nothing.
        NewRunner().cont.Start(Steps(log, "j", new WaitForFrame(2), null));
        Frames(5);
        Assert.Equal(new[] { "j0", "j2", "j3" }, log);
    }

    [Fact]
    public void JobWaitsForAnotherJobAndForAnEvent()
    {
        var log = new List<string>();
        var cont = NewRunner().cont;
        var set = new EventSet();
        var outer = StartOuter(cont, log);
        cont.Start(Steps(log, "e", new WaitEvt(set, "EvtPause")));
        Frames(3);
        Fire(set);
        Frames(3);
        // Starting the inner job from within the outer one runs the inner's first step before e is
        // even started; the outer waits for the whole inner job and resumes the frame after it
        // ends, and e resumes only after the firing.
        Assert.Equal(new[] { "o0", "i0", "e0", "i2", "o3", "e5" }, log);
        // a finished waiter is let go
        System.GC.Collect();
        // Once finished, the container holds no reference to the outer job, so a collection frees
        // it.
        Assert.False(outer.IsAlive);
    }

    /// <summary>
    /// Not inlined, so no local of the test method keeps the job reachable.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    System.WeakReference StartOuter(CRCont cont, List<string> log)
    {
        var job = Outer(cont, log);
        cont.Start(job);
        return new System.WeakReference(job);
    }

    IEnumerator Outer(CRCont cont, List<string> log)
    {
        log.Add("o" + Time.frameCount);
        yield return cont.Start(Steps(log, "i", (Yielder)null));
        log.Add("o" + Time.frameCount);
    }

    [Fact]
    public void ClearDropsEveryJobAndItsEventWait()
    {
        var log = new List<string>();
        var cont = NewRunner().cont;
        var set = new EventSet();
        cont.Start(Steps(log, "f", new WaitForFrame(5)));
        cont.Start(Steps(log, "e", new WaitEvt(set, "EvtPause")));
        cont.Start(Steps(log, "r", null, null));
        Frames(1);
        // Cleared after one frame: the frame wait, the event wait and the null waits are all
        // dropped, so only each job's first line is logged, even after the event fires.
        cont.Clear();
        Frames(1);
        Fire(set);
        Frames(6);
        Assert.Equal(new[] { "f0", "e0", "r0" }, log);
    }
}
