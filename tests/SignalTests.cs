/*
 * Tests for signal senders and receivers, run in a simulated engine loop. Each test builds
 * GameObjects and wires a sender's targets through Game.Set on the named field "m_Targets". It
 * then fires signals by direct calls, ticks or trigger contacts, and asserts on receiver state or
 * logged text. Probe keeps every bool it is sent, in order, so a whole sequence of signals can be
 * compared as one list.
 */
using System.Collections.Generic;
using OBDEZA;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// Keeps the bool signals it gets.
/// </summary>
public class Probe : BaseReceiver
{
    /// <summary>
    /// Values in arrival order; tests compare the whole list against expected arrays.
    /// </summary>
    public readonly List<bool> got = new List<bool>();
    /// <summary>
    /// Records only the value; the sender is ignored.
    /// </summary>
    public override void OnSignal(bool v, BaseSignaler s) { got.Add(v); }
}

/// <summary>
/// Small object-building and assertion helpers shared by the tests.
/// </summary>
static class Check
{
    /// <summary>
    /// Each call makes a fresh GameObject carrying one new component of type T.
    /// </summary>
    public static T Add<T>(string name) where T : Component { return new GameObject(name).AddComponent<T>(); }

    /// <summary>
    /// Passes when the difference vector is no longer than tol; with the default 1e-3, want (1,0,0)
    /// and got (1,0.0005,0) pass.
    /// </summary>
    public static void Near(Vector3 want, Vector3 got, float tol = 1e-3f)
    {
        Assert.True((want - got).magnitude <= tol, "want " + want.ToString("F4") + ", got " + got.ToString("F4"));
    }

    /// <summary>
    /// Quaternion.Angle is in degrees, so rotations must agree to within 0.05°.
    /// </summary>
    public static void Near(Quaternion want, Quaternion got)
    {
        Assert.True(Quaternion.Angle(want, got) < 0.05f, "want " + want + ", got " + got);
    }

    /// <summary>
    /// The sender's object is named "Gen"; the generic test's log checks look for that name.
    /// </summary>
    public static SS_Generic Sender(params BaseReceiver[] targets)
    {
        var gen = Add<SS_Generic>("Gen");
        Game.Set(gen, "m_Targets", targets);
        return gen;
    }
}

public class SignalTests : EngineTest
{
    /// <summary>
    /// A trigger-collider plate whose SS_Bool reacts to contacts because m_ByTrigger is set.
    /// </summary>
    static SS_Bool Plate(params BaseReceiver[] targets)
    {
        var go = new GameObject("Plate");
        go.AddComponent<BoxCollider>().isTrigger = true;
        var ss = go.AddComponent<SS_Bool>();
        ss.m_ByTrigger = true;
        Game.Set(ss, "m_Targets", targets);
        return ss;
    }

    [Fact]
    public void PlayerSteppingOnPlateOpensDoorOnce()
    {
        // Filled in by the scene builder when the scene loads, then read after the load.
        GameObject door = null;
        Collider trigger = null, player = null;
        EngineLoop.AddScene("Hall", () =>
        {
            door = new GameObject("Door");
            // The door starts inactive, so only an incoming true signal can make it active.
            door.SetActive(false);
            trigger = Plate(door.AddComponent<SR_Active>()).GetComponent<Collider>();
            // The "Player" tag is what the plate accepts when no trigger objects are listed.
            player = new GameObject("Player") { tag = "Player" }.AddComponent<BoxCollider>();
        });
        SceneManager.LoadScene(0);
        // Lets the scene load complete before any contact is sent.
        Frames(2);

        // The first contact sends true and activates the door.
        EngineLoop.Trigger(trigger, player);
        Assert.True(door.activeSelf);
        EngineLoop.Trigger(trigger, player);   // the collider is off: the false signal never goes out
        Assert.True(door.activeSelf);
    }

    [Fact]
    public void TriggerTakesPlayerOrListedObjectsOnly()
    {
        var p = Check.Add<Probe>("R");
        var ss = Plate(p);
        // Keeps the collider on so that repeated contacts keep arriving, unlike in the first test.
        ss.m_AutoDisableCollider = false;
        var plate = ss.GetComponent<Collider>();
        var stranger = Check.Add<SphereCollider>("Stranger");
        var player = new GameObject("P") { tag = "Player" }.AddComponent<SphereCollider>();
        // Untagged and unlisted, so it sends nothing; the two player contacts then toggle true,
        // then false.
        EngineLoop.Trigger(plate, stranger);
        EngineLoop.Trigger(plate, player);
        EngineLoop.Trigger(plate, player);
        Assert.Equal(new[] { true, false }, p.got);

        var cart = Check.Add<BoxCollider>("Cart");
        var wheel = Check.Add<BoxCollider>("Wheel");
        // The wheel becomes a child of the cart to check whether children count as the listed
        // object.
        wheel.transform.SetParent(cart.transform);
        ss.m_SpecifyTrigObj = true;
        ss.m_TrigObjs = new[] { cart.transform };
        // With m_SpecifyTrigObj set, the player and the child wheel are both ignored; only the
        // cart itself fires, adding a third value, true.
        EngineLoop.Trigger(plate, player);
        EngineLoop.Trigger(plate, wheel);
        EngineLoop.Trigger(plate, cart);
        Assert.Equal(new[] { true, false, true }, p.got);

        // With trigger handling off, contacts send nothing, so the count stays at 3.
        ss.m_ByTrigger = false;
        EngineLoop.Trigger(plate, cart);
        Assert.Equal(3, p.got.Count);
    }

    [Fact]
    public void TickTogglesValueAndReachesListOrEachObjectOnce()
    {
        var a = new GameObject("A");
        var a1 = a.AddComponent<Probe>();
        var a2 = a.AddComponent<Probe>();
        var b = Check.Add<Probe>("B");
        var ss = Check.Add<SS_Bool>("S");
        // a1 is listed twice; a2 sits on object A but is not listed.
        Game.Set(ss, "m_Targets", new BaseReceiver[] { a1, a1, b });

        // Each list entry gets the value, so a1 receives true twice and a2 receives nothing.
        ss.Tick();
        Assert.Equal(new[] { true, true }, a1.got);
        Assert.Empty(a2.got);

        // Now every receiver on each target object is reached once, and the value no longer
        // toggles.
        ss.m_TickAllReceiverOnGO = true;
        ss.m_ToggleOnSend = false;
        ss.Tick();
        ss.Tick();
        // Each of the two ticks sends false: a1 and a2 get one each per tick, b ends with true,
        // false, false, and the second listing of A is logged instead.
        Assert.Equal(new[] { true, true, false, false }, a1.got);
        Assert.Equal(new[] { false, false }, a2.got);
        Assert.Equal(new[] { true, false, false }, b.got);
        Assert.True(Logged("A is ticked already"));
    }

    [Fact]
    public void GenericSendsEachTypeAndBaseDefaultsWarn()
    {
        // A plain BaseReceiver, whose default handlers only log.
        var rcv = Check.Add<BaseReceiver>("Rcv");
        var gen = Check.Sender(rcv);
        gen.SendSignal(true);
        gen.SendSignal(7);
        gen.SendSignal(2.5f);
        gen.SendSignal("hi");
        gen.SendSignalObj(Vector3.up);
        gen.Tick();
        rcv.OnSignal(gen);
        var bare = Check.Add<BaseSignaler>("Bare");
        bare.Tick();
        bare.SendSignal(1);

        // Each log fragment must appear either as "part Gen" or as "part, from Gen".
        foreach (var part in new[] { "bool: True", "int: 7", "float: 2.5", "string: hi", "object: (0.00, 1.00, 0.00)", "OnSignal: from", "Tick: ain't be here:" })
            Assert.True(Logged(part + " Gen") || Logged(part + ", from Gen"), part);
        // The bare signaler's Tick and SendSignal each log once under its name, "Bare".
        Assert.Equal(2, logs.FindAll(l => l.Contains("ain't be here: Bare")).Count);
        // The default handlers log messages; none of them raises an error.
        Assert.Empty(errors);
    }

    [Fact]
    public void ActiveFlipsOnPlainSignalActsOnDifferingBoolAfterDelay()
    {
        // The lamp acts at once; the fan waits 0.1 s.
        var act = Check.Add<SR_Active>("Lamp");
        var lamp = act.gameObject;
        var late = Check.Add<SR_Active>("Fan");
        late.m_Delay = 0.1f;
        var fan = late.gameObject;
        var gen = Check.Sender(act, late);

        // Both objects start active, so a true signal changes neither.
        gen.SendSignal(true);
        Assert.True(lamp.activeSelf && fan.activeSelf);
        // A plain signal with no value flips the lamp off.
        act.OnSignal(gen);
        Assert.False(lamp.activeSelf);
        // The lamp is already off; only the fan differs, so only its delayed change is scheduled.
        gen.SendSignal(false);
        Assert.False(lamp.activeSelf);
        Assert.True(fan.activeSelf);
        // Four frames are short of the 0.1 s delay; after six, the fan is off.
        Frames(4);
        Assert.True(fan.activeSelf);
        Frames(2);
        Assert.False(fan.activeSelf);

        // an inactive object waits out its delay too
        late.OnSignal(true, gen);
        Frames(6);
        Assert.True(fan.activeSelf);
    }

    [Fact]
    public void ReceiversPlayClipCallFunctionAndRecolourParticles()
    {
        var anim = Check.Add<Animation>("Gate");
        var clip = anim.gameObject.AddComponent<SR_AnimClip>();
        clip.m_Clip = new AnimationClip { name = "Open" };
        Check.Sender(clip).SendSignal(false);   // before its Start nothing plays to be stopped
        Check.Sender(clip).SendSignal(true);   // before its Start: the clip is added on demand
        Assert.True(anim.IsPlaying("Open"));

        // MsgProbe.got is static, so it is cleared to drop entries from earlier runs.
        MsgProbe.got.Clear();
        var bell = Check.Add<MsgProbe>("Bell");
        var callSelf = bell.gameObject.AddComponent<SR_CallFunc>();
        callSelf.m_Func = "Got";
        var callOther = Check.Add<MsgProbe>("Lever").gameObject.AddComponent<SR_CallFunc>();
        callOther.m_Func = "Got";
        // With m_Target set, the call goes to Horn rather than to Lever's own MsgProbe; callSelf
        // has no target and reaches Bell.
        callOther.m_Target = Check.Add<MsgProbe>("Horn").gameObject;
        var ps = Check.Add<ParticleSystem>("Fx");
        var tint = ps.gameObject.AddComponent<SR_ChangePSColor>();
        tint.m_NewColor = Color.red;
        // Lets the new components start before the signal arrives.
        Frames(1);

        // One false signal calls both functions, recolours the particles and stops the clip.
        Check.Sender(callSelf, callOther, tint, clip).SendSignal(false);
        Assert.Equal(new[] { "Bell", "Horn" }, MsgProbe.got);
        Assert.Equal(Color.red, ps.startColor);
        Assert.False(anim.IsPlaying("Open"));
    }

    [Fact]
    public void EnableComponentSetsEachKindByValueAfterDelay()
    {
        var machine = new GameObject("Machine");
        var cam = machine.AddComponent<Camera>();
        var box = machine.AddComponent<BoxCollider>();
        var rd = machine.AddComponent<MeshRenderer>();
        var rb = machine.AddComponent<Rigidbody>();
        var en = Check.Add<SR_EnableComponent>("Switch");
        // The Rigidbody has no enabled flag; the test expects it to be reported as unexpected.
        en.m_Targets = new Component[] { cam, box, rd, rb };
        var gen = Check.Sender(en);

        // A true signal disables the camera, collider and renderer.
        gen.SendSignal(true);
        Assert.False(cam.enabled || box.enabled || rd.enabled);
        Assert.True(Logged("unexpected component: Machine"));
        // A false signal re-enables them.
        gen.SendSignal(false);
        Assert.True(cam.enabled && box.enabled && rd.enabled);

        // False now disables, after a 0.1 s delay.
        en.m_FalseSignalSetEnabledTo = false;
        en.m_Delay = 0.1f;
        gen.SendSignal(false);
        en.m_FalseSignalSetEnabledTo = true;   // the value was taken when the signal came
        // Four frames in, the change is still pending; after six, everything is disabled.
        Frames(4);
        Assert.True(box.enabled);
        Frames(2);
        Assert.False(cam.enabled || box.enabled || rd.enabled);

        en.m_Delay = 0f;
        en.m_SetEnabledTo = true;
        // A plain signal uses m_SetEnabledTo, now with no delay.
        en.OnSignal(gen);
        Assert.True(cam.enabled && box.enabled && rd.enabled);
    }

    [Fact]
    public void RepeaterRelaysBoolAndTickAndRigidbodyTakesBoolSignal()
    {
        var p = Check.Add<Probe>("R");
        var relay = Check.Add<SS_Bool>("Relay");
        var rep = Check.Add<SR_Repeater>("Rep");
        rep.m_TargetSender = relay;
        var rb = Check.Add<Rigidbody>("Crate");
        rb.useGravity = false;
        var srb = rb.gameObject.AddComponent<SR_Rigidbody>();
        srb.m_IsKinematic = true;
        srb.m_AffectUseGravity = false;
        // The relay forwards to the probe and to the rigidbody receiver.
        Game.Set(relay, "m_Targets", new BaseReceiver[] { p, srb });
        // Lets the new components start.
        Frames(1);

        // The false signal passes through the repeater and the relay; the rigidbody becomes
        // kinematic, while useGravity is left alone because m_AffectUseGravity is off.
        Check.Sender(rep).SendSignal(false);
        Assert.True(rb.isKinematic);
        Assert.False(rb.useGravity);
        // A plain signal ticks the relay, which sends the toggled value, true.
        rep.OnSignal(relay);
        Assert.Equal(new[] { false, true }, p.got);
    }
}
