/*
 * Checks the physics helper components: force, torque, velocity and rotation driven by keys, moves
 * driven by the keyboard, uprighting and position following, the distance and rotation spring
 * joints, and saving and restoring rigidbody and transform state. Bodies come from Body, which
 * turns off angular drag so angular velocities can be compared exactly. Like the mover tests, the
 * expected numbers assume a 0.02 s step. The two joint tests share DampedThreeSteps, which checks
 * that the extra friction after the last pull lasts three steps.
 */
using System;
using System.Collections.Generic;
using OBDEZA;
using OBDEZA.Physx;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Mode = OBDEZA.KeyDetect.InputDetect;

public class PhysicsHelperTests : EngineTest
{
    /// <summary>
    /// Makes a body at pos, turned by yaw about y. Angular drag is 0, so spins keep their value
    /// between frames.
    /// </summary>
    static Rigidbody Body(string name, Vector3 pos, float yaw = 0f)
    {
        var go = new GameObject(name);
        go.transform.position = pos;
        go.transform.rotation = Quaternion.Euler(0f, yaw, 0f);
        var rb = go.AddComponent<Rigidbody>();
        rb.angularDrag = 0f;
        return rb;
    }

    /// <summary>
    /// Adds T to a fresh body at the origin, so the helper has a rigidbody to act on.
    /// </summary>
    static T On<T>(string name, float yaw = 0f) where T : Component { return Body(name, Vector3.zero, yaw).gameObject.AddComponent<T>(); }

    [Fact]
    public void KeypadPushesBallIntoBumperThatKicksItBack()
    {
        Rigidbody ball = null;
        Collider bumper = null;
        EngineLoop.AddScene("Table", () =>
        {
            ball = Body("Ball", Vector3.zero);
            ball.gameObject.AddComponent<SphereCollider>();
            ball.gameObject.AddComponent<KeyboardApplyForce>();
            ball.gameObject.AddComponent<ApplyForceOnCollide>();   // the bumper has no body to push
            bumper = Check.Add<BoxCollider>("Bumper");
            // The bumper pushes whatever hits it back along -z with a force of 5.
            bumper.gameObject.AddComponent<ApplyForceOnCollide>().m_Force = new Vector3(0f, 0f, -5f);
        });
        SceneManager.LoadScene(0);
        Frames(2);

        Input.SetKey(KeyCode.Keypad5, true);
        // Holding Keypad5 for five frames builds the ball's velocity to 1.5 along z. Releasing it
        // adds nothing more, so 1.5 holds on the next frame.
        Frames(5);
        Input.SetKey(KeyCode.Keypad5, false);
        Frames(1);
        Check.Near(new Vector3(0f, 0f, 1.5f), ball.velocity);
        EngineLoop.Collide(ball.GetComponent<Collider>(), bumper, Vector3.zero);
        Frames(1);
        // The bumper's push of -5 turns 1.5 into 1.5 - 5 = -3.5. The ball's own push is logged
        // once, and only against the ball.
        Check.Near(new Vector3(0f, 0f, -3.5f), ball.velocity);
        Assert.Single(logs.FindAll(l => l.Contains("apply force on Ball")));
    }

    [Fact]
    public void KeyDetectModesDriveForceTorqueVelocityAndRotation()
    {
        // The body is turned 90 degrees, so the relative force of 2 along local z points along
        // world +x. KeyDown applies it once, which leaves velocity at (2,0,0) over the three held
        // frames.
        var f = On<ApplyForce>("Force", 90f);
        f.m_RelForce = new Vector3(0f, 0f, 2f);
        f.m_KDetect = new KeyDetect { m_KC = KeyCode.W, m_InputDetect = Mode.KeyDown };
        var t = On<ApplyTorque>("Torque", 90f);
        t.m_IsWorld = true;
        t.m_Torque = new Vector3(3f, 0f, 0f);
        // The torque is applied only on key release, so the angular velocity stays zero while A is
        // held. After release it is exactly (3,0,0), because angular drag is 0.
        t.m_ForceMode = ForceMode.VelocityChange;
        t.m_KDetect = new KeyDetect { m_KC = KeyCode.A, m_InputDetect = Mode.KeyUp };
        var v = On<SetRBVelocity>("Velocity", 90f);
        v.m_IsWorld = false;
        v.m_Velocity = new Vector3(0f, 0f, 5f);
        // The local velocity of 5 along z becomes world +x on the turned body.
        v.m_KDetect = new KeyDetect { m_KC = KeyCode.S, m_InputDetect = Mode.Key };
        var rr = On<RotateRB>("RotRB", 90f);
        rr.m_isWorld = false;
        // Local right on a body turned 90 degrees is world back (-z). The expected turn of 10.8
        // degrees over three held frames is 3.6 degrees a frame.
        rr.m_Axis = Vector3.right;
        rr.m_KDetect = new KeyDetect { m_KC = KeyCode.D, m_InputDetect = Mode.Key };
        var rt = Check.Add<RotateTr>("RotTr");
        // The test expects RotTr, with its default detect mode, to turn only 3.6 degrees about y
        // over the same three frames.
        rt.m_KDetect = new KeyDetect { m_KC = KeyCode.Space };
        var fb = f.GetComponent<Rigidbody>();
        var tb = t.GetComponent<Rigidbody>();
        var vb = v.GetComponent<Rigidbody>();
        var keys = new[] { KeyCode.W, KeyCode.A, KeyCode.S, KeyCode.D, KeyCode.Space };
        Frames(1);

        foreach (var k in keys) Input.SetKey(k, true);
        Frames(1);
        vb.velocity = Vector3.zero;   // set again on each step while held
        Frames(2);
        // Two physics steps after the press, the force body still has only the single KeyDown
        // push.
        Check.Near(new Vector3(2f, 0f, 0f), fb.velocity);
        Check.Near(Vector3.zero, tb.angularVelocity);
        Check.Near(new Vector3(5f, 0f, 0f), vb.velocity);
        Check.Near(Quaternion.AngleAxis(10.8f, Vector3.back) * Quaternion.Euler(0f, 90f, 0f), rr.transform.rotation);
        Check.Near(Quaternion.Euler(0f, 3.6f, 0f), rt.transform.rotation);

        foreach (var k in keys) Input.SetKey(k, false);
        Frames(2);
        Check.Near(new Vector3(3f, 0f, 0f), tb.angularVelocity);
    }

    [Fact]
    public void KeyboardMovesInUpdateOrFixedUpdateAndPushesInLocalAxes()
    {
        var free = Check.Add<KeyboardMovObj>("Free");
        var phys = On<KeyboardMovObj>("Phys");
        phys.m_FixedUpdate = true;
        var push = On<KeyboardApplyForce>("Push", 90f);
        push.m_isWorld = false;
        Frames(1);

        Time.timeScale = 0.5f;   // one physics step every other frame
        foreach (var k in new[] { KeyCode.Keypad5, KeyCode.Keypad1, KeyCode.Keypad3 }) Input.SetKey(k, true);
        Frames(1);
        // With the time scale at 0.5, the first frame moves the Update-driven object 0.01 along z.
        // The FixedUpdate one has had no physics step yet.
        Check.Near(new Vector3(0f, 0f, 0.01f), free.transform.position, 1e-4f);
        Check.Near(Vector3.zero, phys.transform.position);
        Frames(1);
        Check.Near(new Vector3(0f, 0f, 0.02f), free.transform.position, 1e-4f);
        // After the second frame both objects stand at 0.02. The local push, on a body turned 90
        // degrees, shows as 0.3 along world x.
        Check.Near(new Vector3(0f, 0f, 0.02f), phys.transform.position, 1e-4f);
        Check.Near(new Vector3(0.3f, 0f, 0f), push.GetComponent<Rigidbody>().velocity);
    }

    [Fact]
    public void KeepStraightUpLevelsBodyAndSamePosAsFollowsTarget()
    {
        var boat = On<KeepStraightUp>("Boat").GetComponent<Rigidbody>();
        boat.rotation = Quaternion.Euler(30f, 45f, 20f);
        var target = new GameObject("Target");
        target.transform.position = new Vector3(1f, 2f, 3f);
        var follower = new GameObject("Follower");
        // The follower stays inactive until its target is set, so its Awake sees the target.
        follower.SetActive(false);
        follower.AddComponent<SamePosAs>().m_target = target.transform;
        follower.SetActive(true);
        // An object with no target logs the error from Awake.
        Check.Add<SamePosAs>("Lost");
        Assert.True(Logged("SamePosAs.Awake: not set target"));

        Frames(1);
        // After one frame the body keeps its 45 degree yaw, and its pitch and roll are cleared.
        Check.Near(Quaternion.Euler(0f, 45f, 0f), boat.rotation);
        Check.Near(target.transform.position, follower.transform.position);
    }

    /// <summary>
    /// Friction left for 0.05 s after the last pull: three steps damp the value, then it holds.
    /// </summary>
    static void DampedThreeSteps(Func<float> read)
    {
        // Five values are read, one after each frame. The first three must each be lower than the
        // last, and the fifth must equal the third, so damping stops after three steps.
        var seen = new List<float>();
        for (int i = 0; i < 5; ++i)
        {
            EngineLoop.Frame();
            seen.Add(read());
        }
        Assert.True(seen[0] < 1f && seen[1] < seen[0] && seen[2] < seen[1] && seen[4] == seen[2], string.Join(" ", seen));
    }

    [Fact]
    public void MaxDistanceJointPullsStretchedPairDampsThisBodyAndRemovesJitter()
    {
        var a = Body("A", Vector3.zero);
        var b = Body("B", new Vector3(3f, 0f, 0f));
        // The joint is configured while the object is inactive, so every setting is in place
        // before the component starts.
        a.gameObject.SetActive(false);
        var j = a.gameObject.AddComponent<MaxDistanceJoint>();
        j.m_other = b;
        j.m_spring = 100f;
        j.m_friction = 10f;
        j.m_extraFrictionTime = 0.05f;
        j.m_reduceJitter = true;
        a.gameObject.SetActive(true);
        a.velocity = new Vector3(-1f, 0f, 1f);
        Frames(1);

        // pull 2 * 100 * 0.02 and friction -(-1,0,1) * 10 * 0.02 for a 0.02 s step; velocity along the line dropped
        Check.Near(new Vector3(0.084f, 0f, 0.996f), a.velocity);
        Check.Near(new Vector3(-0.08f, 0f, 0f), b.velocity);

        // Moving B to 0.5 stops the pull. A then slides along z under the extra friction that
        // follows the last pull.
        b.position = new Vector3(0.5f, 0f, 0f);
        b.velocity = Vector3.zero;
        a.velocity = new Vector3(0f, 0f, 1f);
        DampedThreeSteps(() => a.velocity.z);
    }

    [Fact]
    public void RotationSpringTurnsBackOutsideItsBandAndDampsAfter()
    {
        var rs = On<RotationSpringJoint>("Vane");
        var rb = rs.GetComponent<Rigidbody>();
        rs.m_spring = 1f;
        rs.m_maxAngleDist = 10f;
        rs.m_extraFrictionTime = 0.05f;
        Frames(1);
        // A yaw of 330 is 30 degrees off the start rotation, outside the 10 degree band.
        rb.rotation = Quaternion.Euler(0f, 330f, 0f);
        Frames(1);
        // 30 degrees the short way * spring 1 * 0.02, for one step of 0.02 s, toward the target
        Check.Near(new Vector3(0f, 0.012f, 0f), rb.angularVelocity, 1e-4f);

        // A yaw of 5 sits inside the band, so no spring acts. The z spin then only meets the extra
        // friction.
        rb.rotation = Quaternion.Euler(0f, 5f, 0f);
        rb.angularVelocity = new Vector3(0f, 0f, 1f);
        DampedThreeSteps(() => rb.angularVelocity.z);
    }

    [Fact]
    public void RigidbodyDataAndTrDataBakRestoreWhatTheyKept()
    {
        var rb = Body("Rb", new Vector3(1f, 0f, 0f));
        rb.velocity = Vector3.up;
        // Only position and velocity are saved, so Revert brings those two back, while rotation
        // and angular velocity keep the values set after the save.
        var data = new RigidbodyData(rb, RigidbodyData.SaveFlag.Position | RigidbodyData.SaveFlag.Velocity);
        data.Save();
        rb.position = Vector3.zero;
        rb.rotation = Quaternion.Euler(0f, 90f, 0f);
        rb.velocity = Vector3.zero;
        rb.angularVelocity = Vector3.one;
        data.Revert();
        Check.Near(new Vector3(1f, 0f, 0f), rb.position);
        Check.Near(Vector3.up, rb.velocity);
        Check.Near(Quaternion.Euler(0f, 90f, 0f), rb.rotation);
        Check.Near(Vector3.one, rb.angularVelocity);

        var root = rb.transform;
        var arm = new GameObject("Arm").transform;
        arm.SetParent(root, false);
        var hand = new GameObject("Hand").transform;
        hand.SetParent(arm, false);
        hand.localRotation = Quaternion.Euler(0f, 0f, 45f);
        new GameObject("Arm").transform.SetParent(root, false);   // a twin Recover cannot tell apart
        // Backup records the hierarchy under root. Recover then restores the root's world
        // position, Arm's scale and Hand's local pose, even with a twin Arm beside it.
        var bak = new TrDataBak();
        bak.Backup(root);
        root.position = Vector3.one;
        arm.localScale = new Vector3(3f, 3f, 3f);
        hand.localPosition = Vector3.one;
        hand.localRotation = Quaternion.identity;
        bak.Recover(root);
        Check.Near(new Vector3(1f, 0f, 0f), root.position);
        Check.Near(Vector3.one, arm.localScale);
        Check.Near(Vector3.zero, hand.localPosition);
        Check.Near(Quaternion.Euler(0f, 0f, 45f), hand.localRotation);
        Assert.Throws<ArgumentException>(() => bak.Backup(root));   // Clear first
    }
}
