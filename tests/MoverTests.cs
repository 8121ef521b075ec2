/*
 * Drives the transform mover through the engine test harness. Each test builds movers, starts them
 * with a bool signal, advances frames, then checks the pose, CurTime and m_CurState that follow.
 * Mover and Signal keep that setup to one line each. The expected times assume each frame advances
 * 0.02 s: ten frames after a start read 0.2, and fifteen read 0.3. Every mover made by Mover ends
 * two units along z unless the test overrides the pose, so the loop and curve tests check their
 * positions against (0,0,2).
 */
using OBDEZA;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Wrap = OBDEZA.SR_TransformMover.WrapMode;
using State = OBDEZA.SR_TransformMover.CurState;

public class MoverTests : EngineTest
{
    /// <summary>
    /// Adds the mover to a new object through Check.Add and sets its total time and wrap mode,
    /// defaulting to a single play. It also sets the end position to (0,0,2).
    /// </summary>
    static SR_TransformMover Mover(string name, float time, Wrap wrap = Wrap.OneTime)
    {
        var m = Check.Add<SR_TransformMover>(name);
        m.m_TotalTime = time;
        m.m_WrapMode = wrap;
        m.m_XformData.pos = new Vector3(0f, 0f, 2f);
        return m;
    }

    /// <summary>
    /// Wraps the movers in one sender from Check.Sender and sends v to all of them. True starts
    /// play; false applies each mover's m_NegSigBehaviour.
    /// </summary>
    static void Signal(bool v, params SR_TransformMover[] movers) { Check.Sender(movers).SendSignal(v); }

    [Fact]
    public void LiftRidesToItsEndPoseWhenPlayerStepsOnPlate()
    {
        // These are assigned inside the scene-building lambda, which runs when the scene loads, so
        // they start as null.
        SR_TransformMover lift = null;
        Collider plate = null, player = null;
        EngineLoop.AddScene("Yard", () =>
        {
            lift = Mover("Lift", 1f);
            lift.m_XformData.pos = new Vector3(0f, 4f, 0f);
            lift.m_XformData.rot = Quaternion.Euler(0f, 90f, 0f);
            lift.m_XformData.scale = new Vector3(2f, 2f, 2f);
            // The plate is a bool sender fired by its trigger, with the lift as its only target,
            // written into m_Targets by name.
            var ss = Check.Add<SS_Bool>("Plate");
            ss.m_ByTrigger = true;
            Game.Set(ss, "m_Targets", new BaseReceiver[] { lift });
            plate = ss.gameObject.AddComponent<BoxCollider>();
            plate.isTrigger = true;
            // The collider that enters the plate is tagged Player.
            player = new GameObject("Player") { tag = "Player" }.AddComponent<BoxCollider>();
        });
        SceneManager.LoadScene(0);
        Frames(2);

        EngineLoop.Trigger(plate, player);
        // Twenty-five frames are half of the 1 s move, so the lift is halfway to its end height of
        // 4, at y = 2.
        Frames(25);
        Check.Near(new Vector3(0f, 2f, 0f), lift.transform.position, 0.01f);
        // Thirty more frames pass the 1 s total, so the full end pose holds: position, the 90
        // degree yaw and scale 2. The lift also reports it is no longer moving.
        Frames(30);
        Check.Near(new Vector3(0f, 4f, 0f), lift.transform.position);
        Check.Near(Quaternion.Euler(0f, 90f, 0f), lift.transform.rotation);
        Check.Near(new Vector3(2f, 2f, 2f), lift.transform.localScale);
        Assert.False(lift.Moving);
    }

    [Fact]
    public void RigidbodyMoverMovesInWorldSpaceUnderItsParent()
    {
        // The parent sits at x = 10 and is turned 90 degrees, so a local +z offset of 2 becomes +x
        // in world space. The expected end is (12,0,0), with rotation 90 + 90 = 180 degrees.
        var arm = new GameObject("Arm");
        arm.transform.position = new Vector3(10f, 0f, 0f);
        arm.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
        var cabin = new GameObject("Cabin");
        cabin.AddComponent<Rigidbody>().isKinematic = true;
        cabin.transform.SetParent(arm.transform, false);
        var m = cabin.AddComponent<SR_TransformMover>();
        m.m_TotalTime = 0.2f;
        m.m_XformData.pos = new Vector3(0f, 0f, 2f);
        m.m_XformData.rot = Quaternion.Euler(0f, 90f, 0f);
        // One frame lets the mover initialise before it gets the signal.
        Frames(1);

        Signal(true, m);
        // Eleven frames (0.22 s) pass the 0.2 s total, so the mover sits at its end pose.
        Frames(11);
        Check.Near(new Vector3(12f, 0f, 0f), cabin.transform.position);
        Check.Near(Quaternion.Euler(0f, 180f, 0f), cabin.transform.rotation);
    }

    [Fact]
    public void LoopWrapsBothWaysAndPingPongTurnsAtReverseSpeed()
    {
        // Both movers last 0.09 s. Loop reverses on a false signal; PingPong runs backward at
        // twice its forward speed.
        var loop = Mover("Loop", 0.09f, Wrap.Loop);
        loop.m_NegSigBehaviour = SR_TransformMover.NegSigBehaviour.Reverse;
        var pp = Mover("Ping", 0.09f, Wrap.PingPong);
        pp.m_ReverseMoveSpdCoef = 2f;
        Frames(1);
        Signal(true, loop, pp);

        // Five frames are 0.1 s, past the 0.09 s end: Loop wraps to 0, and PingPong switches to
        // reverse.
        Frames(5);   // both reach the end in this frame
        Assert.Equal(0f, loop.CurTime);
        Assert.Equal(State.PlayReverse, pp.m_CurState);
        Frames(1);
        // One reverse frame at speed coefficient 2 takes 0.04 s off: 0.09 - 0.04 = 0.05.
        Assert.Equal(0.05f, pp.CurTime, 3);
        // Two more frames run 0.05 to 0.01, then clamp at 0, where PingPong turns forward again.
        Frames(2);
        Assert.Equal(State.Play, pp.m_CurState);
        Assert.Equal(0f, pp.CurTime);

        Signal(false, loop);   // reversed at 0.06 s: 0.04, 0.02, 0, then it jumps to the end
        Frames(3);
        // The reverse run wraps to the end time, and the position matches the end pose (0,0,2).
        Assert.Equal(0.09f, loop.CurTime, 4);
        Check.Near(new Vector3(0f, 0f, 2f), loop.transform.position);
    }

    [Fact]
    public void SpeedCurveShapesProgressAndZeroTimeIsReported()
    {
        var m = Mover("Curved", 0.16f);
        m.m_UseCurve = true;
        // The curve climbs from 0 to 1 over the first half of its time and stays at 1.
        m.m_SpdCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f), new Keyframe(1f, 1f));
        // A mover with zero total time is expected to log its name when it initialises on the next
        // frame.
        Mover("Zero", 0f);
        Frames(1);
        Assert.True(Logged("TotalTime is 0: Zero"));

        Signal(true, m);
        // Two frames are 0.04 s, a quarter of 0.16 s. Yet the expected z of 1 is half of the end
        // z, so the curve moves it farther than a linear quarter would.
        Frames(2);
        Check.Near(new Vector3(0f, 0f, 1f), m.transform.position);
    }

    [Fact]
    public void FalseSignalPausesReversesOrIsIgnored()
    {
        var paused = Mover("Paused", 1f);
        var back = Mover("Back", 1f);
        back.m_NegSigBehaviour = SR_TransformMover.NegSigBehaviour.Reverse;
        var on = Mover("On", 1f);
        on.m_NegSigBehaviour = SR_TransformMover.NegSigBehaviour.Ignore;
        Frames(1);
        Signal(true, paused, back, on);
        Frames(10);
        Signal(false, paused, back, on);
        // After 0.2 s, five frames (0.1 s) pass. Pause stays at 0.2, Reverse runs back to 0.1, and
        // Ignore keeps going to 0.3.
        Frames(5);
        Assert.Equal(0.2f, paused.CurTime, 3);
        Assert.Equal(0.1f, back.CurTime, 3);
        Assert.Equal(0.3f, on.CurTime, 3);
    }

    [Fact]
    public void ContactsPauseOrReverseUntilSeparatedSkippingIgnoredColliders()
    {
        var stop = Mover("Door", 1f);
        stop.m_CollideBehaviour = SR_TransformMover.CollideBehaviour.Paused;
        var back = Mover("Gate", 1f);
        back.m_CollideBehaviour = SR_TransformMover.CollideBehaviour.Reverse;
        var calm = Mover("Fence", 1f);
        var ghost = Check.Add<BoxCollider>("Ghost");
        // Door ignores Ghost by reference and Mist by its layer, 9.
        stop.m_IgnoreColliders.Add(ghost);
        stop.m_IgnoreCollideLayerMask = 1 << 9;
        var mist = Check.Add<BoxCollider>("Mist");
        mist.gameObject.layer = 9;
        var rock = Check.Add<BoxCollider>("Rock");
        var movers = new[] { stop, back, calm };
        foreach (var m in movers) m.gameObject.AddComponent<BoxCollider>();
        Frames(1);
        Signal(true, movers);
        Frames(3);

        var stopCol = stop.GetComponent<Collider>();
        // Contacts from the ignored Ghost and Mist leave Door playing.
        EngineLoop.Collide(ghost, stopCol, Vector3.zero);
        EngineLoop.Collide(mist, stopCol, Vector3.zero);
        Assert.Equal(State.Play, stop.m_CurState);
        // Rock touches all three movers: Door pauses, Gate reverses, and Fence keeps playing under
        // the default behaviour.
        foreach (var m in movers) EngineLoop.Collide(rock, m.GetComponent<Collider>(), Vector3.zero);
        // Separating Ghost does not end Door's pause, because Rock is still in contact.
        EngineLoop.Separate(ghost, stopCol);
        Assert.Equal(new[] { State.NotPlay, State.PlayReverse, State.Play }, new[] { stop.m_CurState, back.m_CurState, calm.m_CurState });

        // Once Rock separates, every mover returns to forward play, Gate included.
        foreach (var m in movers) EngineLoop.Separate(rock, m.GetComponent<Collider>());
        Assert.Equal(new[] { State.Play, State.Play, State.Play }, new[] { stop.m_CurState, back.m_CurState, calm.m_CurState });
    }

    [Fact]
    public void ResetPlayerEventAppliesEachResetMode()
    {
        var both = Mover("Both", 1f);
        var rewind = Mover("Rewind", 1f);
        rewind.m_ResetMode = SR_TransformMover.ResetMode.ResetCurTime;
        var halt = Mover("Halt", 1f);
        halt.m_ResetMode = SR_TransformMover.ResetMode.StopMove;
        var gone = Mover("Gone", 1f);
        Frames(1);
        Signal(true, both, rewind, halt, gone);
        Frames(10);
        // Destroy takes effect at the end of the frame, so one frame passes before the event
        // fires.
        Object.Destroy(gone.gameObject);
        Frames(1);

        // Each mode reacts to the reset event differently. The default stops and rewinds to 0.
        // ResetCurTime rewinds but keeps playing. StopMove stops and keeps its time: eleven frames
        // after the signal is 0.22 s.
        GlobalEventSet.Instance.FireEvent(EvtResetPlayer.Acquire());
        Assert.Equal(new[] { State.NotPlay, State.Play, State.NotPlay, State.Play }, new[] { both.m_CurState, rewind.m_CurState, halt.m_CurState, gone.m_CurState });
        Assert.Equal(0f, both.CurTime);
        Assert.Equal(0f, rewind.CurTime);
        Assert.Equal(0.22f, halt.CurTime, 3);   // and gone, unsubscribed when destroyed, plays on
    }
}
