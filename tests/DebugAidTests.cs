/*
 * Checks the debug helper components by building objects, running frames through EngineLoop and
 * reading back what they log, the gizmo lines they draw and the GUI labels they place. Contacts
 * are fed straight to EngineLoop instead of coming from physics, and log text gathered by the base
 * class into logs is searched by fragment with Count.
 */
using OBDEZA;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class DebugAidTests : EngineTest
{
    /// <summary>
    /// Counts the log lines that contain the fragment, so a callback logged twice shows up as 2 and
    /// fails an exact check that a plain contains test would pass.
    /// </summary>
    int Count(string part) { return logs.FindAll(l => l.Contains(part)).Count; }

    /// <summary>
    /// Reports each of the six contact kinds once between a and b, so the flags on a probe decide
    /// which of them produce a line.
    /// </summary>
    static void AllContacts(Collider a, Collider b)
    {
        EngineLoop.Collide(a, b, Vector3.zero);
        EngineLoop.CollideStay(a, b, Vector3.zero);
        EngineLoop.Separate(a, b);
        EngineLoop.Trigger(a, b);
        EngineLoop.TriggerStay(a, b);
        EngineLoop.TriggerExit(a, b);
    }

    [Fact]
    public void ProbeLogsContactsTheHostReports()
    {
        // Filled in by the scene builder, which only runs when LoadScene(0) loads "Lab".
        Collider probe = null, wall = null;
        EngineLoop.AddScene("Lab", () =>
        {
            probe = Check.Add<BoxCollider>("Probe");
            probe.gameObject.AddComponent<CollisionDetect>();
            wall = Check.Add<BoxCollider>("Wall");
        });
        SceneManager.LoadScene(0);
        Frames(2);

        AllContacts(probe, wall);
        foreach (var kind in new[] { "CollisionEnter", "CollisionExit", "TriggerEnter", "TriggerExit" })
            Assert.Equal(1, Count("Probe: CollisionDetect." + kind + ": collider:Wall"));
        // No line mentions Stay, so both stay flags start off while the four enter and exit kinds
        // are on.
        Assert.Equal(0, Count("Stay"));

        var cd = probe.GetComponent<CollisionDetect>();
        cd.m_CollisionEnter = cd.m_CollisionExit = cd.m_TriggerEnter = cd.m_TriggerExit = false;
        cd.m_CollisionStay = cd.m_TriggerStay = true;
        logs.Clear();
        AllContacts(probe, wall);
        Assert.Equal(1, Count("Probe: CollisionDetect.CollisionStay: collider:Wall"));
        Assert.Equal(1, Count("Probe: CollisionDetect.TriggerStay: collider:Wall"));
        // Exactly two CollisionDetect lines in all: each flag gates its own callback, and the four
        // switched-off kinds log nothing.
        Assert.Equal(2, Count("CollisionDetect"));
    }

    [Fact]
    public void TriggerDetectLogsEachContactWithItsOwnText()
    {
        var probe = Check.Add<BoxCollider>("Probe");
        var td = probe.gameObject.AddComponent<TriggerDetect>();
        var wall = Check.Add<SphereCollider>("Wall");
        // Trigger texts carry the other collider's instance id, while collision texts carry its
        // isTrigger flag instead.
        string id = wall.GetInstanceID().ToString();
        AllContacts(probe, wall);
        foreach (var text in new[] { "OnColliderEnter: enter collision: name: Wall, isTrigger: False", "OnColliderExit: exit collision: name: Wall",
            "OnTriggerEnter: enter trigger: name:Wall, id: " + id, "OnTriggerExit: exit trigger: name: Wall, id: " + id })
            Assert.Equal(1, Count("TriggerDetect." + text));
        Assert.Equal(0, Count("stay"));

        // One flag turns on both stay texts at once.
        td.m_WantStay = true;
        AllContacts(probe, wall);
        Assert.Equal(1, Count("OnColliderStay: stay collision: name: Wall, isTrigger: False"));
        Assert.Equal(1, Count("OnTriggerStay: stay trigger: name: Wall, id: " + id));
    }

    [Fact]
    public void TransformChangeIsLoggedOncePerChange()
    {
        var t = Check.Add<TestTransfomHasChanged>("Cube");
        Frames(3);
        t.transform.position = Vector3.one;
        Frames(2);
        // Only two lines for five frames: 1 lines up with the first frame after the object is
        // added and 4 with the first frame after the move, and frames with no change log nothing.
        Assert.Equal(new[] { "HasChanged: 1", "HasChanged: 4" }, logs.FindAll(l => l.StartsWith("HasChanged")).ToArray());
    }

    [Fact]
    public void GizmosNormalsDrawsVertexAndFaceNormalsInWorldSpace()
    {
        var go = new GameObject("Tri");
        go.transform.position = new Vector3(1f, 0f, 0f);
        go.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
        go.transform.localScale = new Vector3(2f, 2f, 2f);
        var mesh = new Mesh
        {
            vertices = new[] { Vector3.zero, Vector3.up, Vector3.right },
            normals = new[] { Vector3.back, Vector3.back, Vector3.back },
            triangles = new[] { 0, 1, 2 },
        };
        go.AddComponent<MeshFilter>().sharedMesh = mesh;
        var gn = go.AddComponent<GizmosNormals>();
        gn.m_NormLen = 0.5f;
        Frames(1);
        EngineLoop.DrawGizmos();

        // 90 degrees of yaw turns the mesh's back (0,0,-1) to (-1,0,0)
        var from = new[] { new Vector3(1f, 0f, 0f), new Vector3(1f, 2f, 0f), new Vector3(1f, 0f, -2f), new Vector3(1f, 2f / 3f, -2f / 3f) };
        // Worked through: scale 2, then a yaw of 90 maps (x,y,z) to (z,y,-x), then (1,0,0) is
        // added, so vertex (1,0,0) becomes (0,0,-2)+(1,0,0)=(1,0,-2), and the face point is the
        // mean of the three, (1,2/3,-2/3). The three white vertex lines come first and the blue
        // face line last.
        Assert.Equal(4, Gizmos.drawn.Count);
        for (int i = 0; i < 4; ++i)
        {
            Assert.Equal(i < 3 ? Color.white : Color.blue, Gizmos.drawn[i].color);
            Check.Near(from[i], Gizmos.drawn[i].a);
            // Each line runs 0.5 along the turned normal: m_NormLen sets the world length and the
            // scale of 2 does not stretch it.
            Check.Near(from[i] + new Vector3(-0.5f, 0f, 0f), Gizmos.drawn[i].b);
        }

        gn.m_ShowVertexNormal = false;
        mesh.vertices = new[] { Vector3.forward, new Vector3(0f, 1f, 1f), new Vector3(1f, 0f, 1f) };
        // Set so the component takes the moved vertices; the new local centre (1/3,1/3,1) scales
        // to (2/3,2/3,2), turns to (2,2/3,-2/3) and shifts to (3,2/3,-2/3).
        gn.m_NeedRecalc = true;
        Frames(1);
        EngineLoop.DrawGizmos();
        Assert.Single(Gizmos.drawn);
        Check.Near(new Vector3(3f, 2f / 3f, -2f / 3f), Gizmos.drawn[0].a);
    }

    [Fact]
    public void RigidbodyInfoLabelsVelocityAtBodysScreenPointOnlyInFront()
    {
        var cam = Game.Cam("Cam", new Vector3(0f, 0f, -10f));
        var rb = Check.Add<Rigidbody>("Ball");
        rb.isKinematic = true;
        rb.position = new Vector3(2f, 1f, 0f);
        rb.velocity = new Vector3(3f, 4f, 0f);
        rb.gameObject.AddComponent<RigidbodyInfo>();
        Frames(1);

        var sp = cam.WorldToScreenPoint(rb.position);
        var label = Assert.Single(GUI.drawn);
        // A velocity of (3,4,0) has magnitude 5, printed with two decimals like the vector.
        Assert.Equal("Velocity: (3.00, 4.00, 0.00), mag: " + 5f.ToString("F2"), label.text);
        Assert.Equal(sp.x, label.rect.x, 3);
        // GUI rects count y down from the top, so the label's y is the 1080-high screen minus the
        // screen point's y.
        Assert.Equal(1080f - sp.y, label.rect.y, 3);
        Assert.Equal(Color.green, label.color);
        // The label is drawn green, yet GUI.color is white again afterwards.
        Assert.Equal(Color.white, GUI.color);

        // At z -20 the body is behind the camera at z -10, so no label is drawn.
        rb.position = new Vector3(2f, 1f, -20f);
        Frames(1);
        Assert.Empty(GUI.drawn);
    }

    [Fact]
    public void FPSGUIShowsFrameRateOfItsSamples()
    {
        Check.Add<FPSGUI>("Hud");
        Frames(30);
        var label = Assert.Single(GUI.drawn);
        Assert.Equal(300f, label.rect.x);
        // 50 frames a second
        Assert.Equal(50f, float.Parse(label.text), 1);
    }
}
