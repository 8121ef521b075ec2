/*
 * Drives the AnimVar value types frame by frame and checks their values against worked timings.
 * Each test builds values, either directly or inside a MonoBehaviour, steps the engine with
 * Frames, and reads curVal and curState. The expected numbers imply 0.02 s per frame, as the pause
 * test pins down: ten frames into a one-second run from 0 to 10 give 2. Var fills the start and
 * duration fields and reverts, so its timing counts from the frame it is called.
 */
using OBDEZA.AnimVar;
using UnityEngine;
using Xunit;

public class AnimVarTests : EngineTest
{
    // slides its object along x as the value runs
    class Slider : MonoBehaviour
    {
        public BasicFloatAnimVar x;

        /// <summary>
        /// Start reverts the value, which starts its clock; Update then copies curVal into the x
        /// position every frame.
        /// </summary>
        void Start() { x.Revert(); }
        void Update() { transform.position = new Vector3(x.curVal, 0f, 0f); }
    }

    // a value set up as in the inspector, timed from now
    static T Var<T, V>(V start, V target, float duration = 0.4f) where T : BasicAnimVar<V>, new()
    {
        var v = new T();
        Game.Set(v, "m_start", start);
        Game.Set(v, "m_duration", duration);
        v.target = target;
        v.Revert();
        return v;
    }

    static AnimationCurve Double() { return new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 2f)); }

    [Fact]
    public void ScriptSlidesWithTheValueUntilItEnds()
    {
        var slider = new GameObject("Slider").AddComponent<Slider>();
        Game.Set(slider.x, "m_start", 2f);
        slider.x.target = 4f;
        // After 26 frames the slide is halfway, at 3; 30 more frames carry it past the end, where
        // it holds the target and reports Ended.
        Frames(26);
        Assert.Equal(3f, slider.transform.position.x, 3);
        Frames(30);
        Assert.Equal(4f, slider.transform.position.x, 5);
        Assert.Equal(BasicFloatAnimVar.EState.Ended, slider.x.curState);
    }

    [Fact]
    public void PauseResumeRevertEndAndRunMoveTheClock()
    {
        var v = Var<BasicFloatAnimVar, float>(0f, 10f, 1f);
        Frames(10);
        v.Pause();
        Frames(10);
        // Ten running frames of a one-second run from 0 to 10 give 0.2 × 10 = 2; the ten paused
        // frames add nothing.
        Assert.Equal(2f, v.curVal, 3);
        v.Resume();
        Frames(10);
        v.Run();    // running already: no restart
        // Ten more running frames reach 4, so Run on a running value neither restarts nor skips
        // time.
        Assert.Equal(4f, v.curVal, 3);

        v.Pause();
        v.Revert(); // paused, with nothing run
        Frames(10);
        // Revert while paused puts the value back at the start but keeps it paused, so ten frames
        // leave it at 0.
        Assert.Equal(0f, v.curVal, 5);
        Assert.Equal(BasicFloatAnimVar.EState.Paused, v.curState);

        v.End();
        Assert.Equal(10f, v.curVal);
        v.Run();
        Frames(5);
        // After End, Run restarts from the start: five frames are 0.1 s, so 0.1 × 10 = 1.
        Assert.Equal(1f, v.curVal, 3);
        v.Revert(true);
        // Revert(true) leaves the value ended at the target rather than at the start.
        Assert.Equal(BasicFloatAnimVar.EState.Ended, v.curState);
        Assert.Equal(10f, v.curVal);
    }

    [Fact]
    public void EachKindFollowsItsTimeFraction()
    {
        var flip = Var<BasicBoolAnimVar, bool>(false, true);
        var early = Var<BasicBoolAnimVar, bool>(false, true);
        early.m_percThres = 0.2f;
        var v2 = Var<BasicVector2AnimVar, Vector2>(Vector2.zero, new Vector2(4f, 8f));
        var v3 = Var<BasicVector3AnimVar, Vector3>(Vector3.one, new Vector3(5f, 1f, -3f));
        var lerp = Var<BasicQuaternionAnimVar, Quaternion>(Quaternion.identity, Quaternion.Euler(0f, 90f, 0f));
        var slerp = Var<BasicQuaternionAnimVar, Quaternion>(Quaternion.identity, Quaternion.Euler(0f, 90f, 0f));
        slerp.m_useSLerp = true;
        // Five frames of a 0.4 s run are a time fraction of 0.25.
        Frames(5);

        // At 0.25 the plain bool has not flipped yet, while the one with threshold 0.2 has; v2 is
        // 0.25 × (4, 8) = (1, 2); v3 is (1, 1, 1) + 0.25 × (4, 0, -4) = (2, 1, 0).
        Assert.False(flip.curVal);
        Assert.True(early.curVal);
        Assert.True((v2.curVal - new Vector2(1f, 2f)).magnitude < 1e-4f);
        Assert.True((v3.curVal - new Vector3(2f, 1f, 0f)).magnitude < 1e-4f);
        // A quarter of a 90 degree turn is 22.5 degrees by slerp; the default blend lands just
        // under that, near 21.6, which tells the two apart.
        Assert.InRange(Quaternion.Angle(Quaternion.identity, lerp.curVal), 21.5f, 21.7f);
        Assert.InRange(Quaternion.Angle(Quaternion.identity, slerp.curVal), 22.45f, 22.55f);
        Frames(15);
        Assert.True(flip.curVal);
    }

    [Fact]
    public void CurvesRemapTimeAndExtrapolateOnlyWhenAsked()
    {
        var clamped = Var<BasicCurveFloatAnimVar, float>(0f, 10f);
        clamped.m_curve = Double();
        var beyond = Var<BasicCurveFloatAnimVar, float>(0f, 10f);
        beyond.m_curve = Double();
        beyond.m_extrapolate = true;
        var plain = Var<BasicCurveFloatAnimVar, float>(0f, 10f);
        var v2 = Var<BasicCurveVector2AnimVar, Vector2>(Vector2.zero, new Vector2(2f, 0f));
        v2.m_curve = Double();
        v2.m_extrapolate = true;
        var v3 = Var<BasicCurveVector3AnimVar, Vector3>(Vector3.zero, Vector3.up);
        v3.m_curve = Double();
        var flip = Var<BasicCurveBoolAnimVar, bool>(false, true);
        flip.m_curve = Double();
        var turn = Var<BasicCurveQuaternionAnimVar, Quaternion>(Quaternion.identity, Quaternion.Euler(0f, 90f, 0f));
        turn.m_curve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 0.5f));
        turn.m_useSLerp = true;
        // Fifteen frames are 0.3 s, a time fraction of 0.75, which the doubling curve maps to 1.5.
        Frames(15);

        // Without m_extrapolate, 1.5 is held at 1, giving the target 10; with it, 1.5 × 10 = 15;
        // with no curve set, the raw 0.75 gives 7.5; v2 extrapolates to 1.5 × 2 = 3 and v3 is held
        // at up.
        Assert.Equal(10f, clamped.curVal, 4);
        Assert.Equal(15f, beyond.curVal, 3);
        Assert.Equal(7.5f, plain.curVal, 3);
        Assert.Equal(3f, v2.curVal.x, 3);
        Assert.True((v3.curVal - Vector3.up).magnitude < 1e-5f);
        Assert.True(flip.curVal);
        // The half-height curve maps 0.75 to 0.375, and 0.375 × 90 = 33.75 degrees by slerp.
        Assert.InRange(Quaternion.Angle(Quaternion.identity, turn.curVal), 33.7f, 33.8f);
    }

    [Fact]
    public void SpeedKindsMoveAtTheirSpeedWithPauseRevertEndAndRun()
    {
        var f = new FloatSpeedAnimVar { speed = 2f, startVal = 0f, target = 10f };
        var v2 = new Vector2SpeedAnimVar { speed = 1f, target = new Vector2(3f, 4f) };
        var v3 = new Vector3SpeedAnimVar { speed = 4f, target = Vector3.forward };
        var q = new QuaternionSpeedAnimVar { speed = 90f, startVal = Quaternion.identity, target = Quaternion.Euler(0f, 90f, 0f) };
        f.Revert();
        v2.Revert();
        v3.Revert();
        q.Revert();
        // 25 frames are 0.5 s: v2 moves 0.5 units along (3, 4), which has length 5, reaching (0.3,
        // 0.4); v3 could move 2 units, so it stops at forward; q turns 90 × 0.5 = 45 degrees.
        Frames(25);
        Assert.True((v2.curVal - new Vector2(0.3f, 0.4f)).magnitude < 1e-4f);
        Assert.True((v3.curVal - Vector3.forward).magnitude < 1e-6f);
        Assert.Equal(45f, Quaternion.Angle(Quaternion.identity, q.curVal), 2);

        f.Pause();      // half a second banked, not yet applied
        Frames(10);
        Assert.Equal(0f, f.curVal);
        f.Resume();
        Frames(10);
        // At 2 per second, the 0.5 s before the pause plus 0.2 s after the resume give 1.4; the
        // paused frames count for nothing.
        Assert.Equal(1.4f, f.curVal, 3);

        f.Revert();
        Assert.Equal(0f, f.curVal);
        f.End();
        f.target = 5f;
        Frames(5);
        // Once ended, changing the target does not move the value; it stays at the old target, 10.
        Assert.Equal(10f, f.curVal);
        f.Run();
        Frames(5);
        // Run from the ended value heads to the new target 5 at 2 per second, so 0.1 s takes it
        // from 10 to 9.8.
        Assert.Equal(9.8f, f.curVal, 3);
    }
}
