/*
 * Tests for startup and level flow. They cover the global script object shared by every scene,
 * loading by name, index or next level, the loaded-level event, additive loads, and the fader
 * overlay read back from recorded GUI draw calls. They also cover camera lookup by tag and the
 * orbit rig driven by simulated input axes. Scenes are registered as builder callbacks with
 * EngineLoop.AddScene and then loaded by build index.
 */
using System.Collections.Generic;
using OBDEZA;
using OBDEZA.Giants;
using OBDEZA.MathKnight;
using OBDEZA.Scene;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class StartTests : EngineTest
{
    /// <summary>
    /// Passes gs to Game.Watcher, adds a camera named "Camera" at the origin and, when asked, a
    /// LoadingLvCtrl tagged "SceneObjs".
    /// </summary>
    static void BasicScene(GameObject gs, bool withLvCtrl)
    {
        Game.Watcher(gs);
        Game.Cam("Camera", Vector3.zero);
        if (withLvCtrl) new GameObject("LvCtrl") { tag = "SceneObjs" }.AddComponent<LoadingLvCtrl>();
    }

    /// <summary>
    /// Alpha of the first recorded DrawTexture call; 0 when nothing is drawn, so 0 can mean either
    /// "transparent" or "not drawn".
    /// </summary>
    static float Overlay()
    {
        foreach (var call in GUI.drawn) if (call.kind == "DrawTexture") return call.color.a;
        return 0f;
    }

    [Fact]
    public void GlobalScriptIsMadeOnceAndLivesUntilQuit()
    {
        // One global script object is passed to both scene builders.
        var gs = Game.GlobalScript();
        EngineLoop.AddScene("A", () => BasicScene(gs, true));
        EngineLoop.AddScene("B", () => BasicScene(gs, false));
        SceneManager.LoadScene(0);
        Frames(2);

        var main = MainCtrl.Instance;
        Assert.IsType<LoadingLvCtrl>(main.GetLvCtrl());
        Assert.NotNull(NonBehaviourSingleton<PoolMgr>.Instance);
        Assert.NotNull(NonBehaviourSingleton<ProfileMgr>.Instance);

        LevelMaster.Instance.LoadLevel("B");
        Assert.True(Game.RunUntil(() => Logged("MainCtrl.GenericLevelWasLoaded: B")));
        Assert.Single(GameObject.FindGameObjectsWithTag("GlobalScript"));
        Assert.Same(main, MainCtrl.Instance);
        // Scene B has no LoadingLvCtrl, so no level controller is found and the lack is logged.
        Assert.Null(main.GetLvCtrl());
        Assert.True(Logged("no SceneObjs in level: B"));

        // Quitting must clear the pool and profile singletons.
        EngineLoop.Quit();
        Assert.True(Logged("MainCtrl.Fini"));
        Assert.True(MainCtrl.isQuitting);
        Assert.Null(NonBehaviourSingleton<PoolMgr>.Instance);
        Assert.Null(NonBehaviourSingleton<ProfileMgr>.Instance);
        // Uses == rather than Assert.Null because Unity's == reports a destroyed object as null
        // while the reference itself is not null.
        Assert.True(MainCtrl.Instance == null);
    }

    [Fact]
    public void TitleFadesInThenLoadsTheLevelBehindAFade()
    {
        int loaded = 0;
        LevelMaster.CB_LevelWasLoaded onLoaded = () => ++loaded;
        // The event is static, so the handler is removed in finally to keep it from counting loads
        // in other tests.
        LevelMaster.evtLevelWasLoaded += onLoaded;
        try
        {
            Game.AddScenes();
            SceneManager.LoadScene(0);
            var seen = new List<float>();
            float atSwitch = -1f;
            Assert.True(Game.RunUntil(() =>
            {
                seen.Add(Overlay());
                // Records the overlay alpha on the first frame that "Level" is active.
                if (Levels.activeLevelName == "Level" && atSwitch < 0f) atSwitch = seen[seen.Count - 1];
                return loaded == 1;
            }));
            Assert.Contains(0f, seen);
            // The title faded fully in (alpha 0), and the screen was fully covered (alpha 1) at
            // the switch.
            Assert.Equal(1f, atSwitch, 3);
            Assert.Same(Camera.main, CamCtrl.Instance.cam);
            Assert.Equal("CameraRig", CamCtrl.Instance.cam.name);

            // the exit of the level sends the player on
            GameObject exit = null;
            // Picks the untagged object carrying a LevelTrigger; if several match, the last one
            // wins.
            foreach (var go in GameObject.FindGameObjectsWithTag("Untagged"))
                if (go.GetComponent<LevelTrigger>() != null) exit = go;
            // The player touching the exit triggers a second load, which lands on "GameOver".
            EngineLoop.Trigger(exit.GetComponent<Collider>(), PlayerCtrl.instance.GetComponent<Collider>());
            Assert.True(Game.RunUntil(() => loaded == 2));
            Assert.Equal("GameOver", Levels.activeLevelName);
        }
        finally
        {
            LevelMaster.evtLevelWasLoaded -= onLoaded;
        }
    }

    [Fact]
    public void NextLevelWrapsAndDirectLoadsSkipFadeAndEvent()
    {
        int loaded = 0;
        LevelMaster.CB_LevelWasLoaded onLoaded = () => ++loaded;
        LevelMaster.evtLevelWasLoaded += onLoaded;
        try
        {
            var gs = Game.GlobalScript();
            for (int i = 0; i < 3; ++i) EngineLoop.AddScene("S" + i, () => BasicScene(gs, true));
            // Starting at the last of three scenes, index 2, LoadNextLevel is expected to wrap
            // round to index 0.
            SceneManager.LoadScene(2);
            Frames(2);
            MainCtrl.Instance.GetLvCtrl().LoadNextLevel();
            Assert.True(Game.RunUntil(() => loaded == 1 && Fader.IsReachTarget()));
            Assert.Equal(0, Levels.activeLevel);

            // A direct load switches scenes within one frame, draws no overlay, and still leaves
            // the event count at 1 after half a second.
            LevelMaster.Instance.LoadLevelDirect(1);
            Frames(1);
            Assert.Equal("S1", LevelMaster.Instance.activeSceneName);
            Assert.Equal(0f, Overlay());
            Game.Run(0.5f);
            Assert.Equal(1, loaded);
        }
        finally
        {
            LevelMaster.evtLevelWasLoaded -= onLoaded;
        }
    }

    [Fact]
    public void AdditiveLoadNeedsANameOrAnIndex()
    {
        EngineLoop.AddScene("A", () => new GameObject("a"));
        EngineLoop.AddScene("B", () => new GameObject("b") { tag = "Finish" });
        SceneManager.LoadScene(0);
        Frames(1);

        var info = new LevelMaster.LoadLevelAdditiveInfo();
        // Neither a name nor an index is set, so the load returns null and logs loadBy NONE.
        Assert.Null(info.AsyncAdditiveLoad());
        Assert.True(Logged("unexpected loadBy: NONE"));

        info.lvName = "B";
        var op = info.AsyncAdditiveLoad();
        Frames(1);
        Assert.True(op.isDone);
        // The additive load keeps A active and adds B's single "Finish" object next to A's
        // untagged one.
        Assert.Equal("A", Levels.activeLevelName);
        Assert.Single(GameObject.FindGameObjectsWithTag("Finish"));
        Assert.Single(GameObject.FindGameObjectsWithTag("Untagged"));

        info.lvIdx = 1;
        // Setting lvIdx switches loadBy to LvIdx; loading B again gives a second "Finish" object.
        Assert.Equal(LevelMaster.LoadLevelAdditiveInfo.LoadBy.LvIdx, info.loadBy);
        info.AsyncAdditiveLoad();
        Frames(1);
        Assert.Equal(2, GameObject.FindGameObjectsWithTag("Finish").Length);
    }

    [Fact]
    public void FaderMovesTheOverlayOnUnscaledTime()
    {
        var go = new GameObject("Fader");
        // Kept inactive until m_tex is set, so that the texture is in place when activation runs
        // Awake and OnEnable.
        go.SetActive(false);
        var fader = go.AddComponent<Fader>();
        fader.m_tex = new Texture2D(1, 1);
        go.SetActive(true);
        Frames(1);
        Assert.Equal(1f, Overlay());

        // With the time scale at zero, the fade can only progress on unscaled time.
        Time.timeScale = 0f;
        Fader.FadeIn();
        Game.Run(0.5f);
        // Alpha is about 0.5 at half a second, and the target is reached after about one second.
        Assert.Equal(0.5f, Overlay(), 1);
        Assert.False(Fader.IsReachTarget());
        Game.Run(0.52f);
        Assert.True(Fader.IsReachTarget());
        // Once fully faded in, the overlay is no longer drawn at all.
        Assert.DoesNotContain(GUI.drawn, c => c.kind == "DrawTexture");

        // A zero fade-out time reaches full cover within one frame.
        fader.defFadeOutTime = 0f;
        Fader.FadeOut();
        Frames(1);
        Assert.True(Fader.IsReachTarget());
        Assert.Equal(1f, Overlay());
    }

    [Fact]
    public void CamCtrlFindsCamerasByTagAfterEachLoad()
    {
        var gs = Game.GlobalScript();
        // Requiring the 3D UI camera makes its absence in scene B get logged.
        gs.GetComponent<CamCtrl>().m_cam3DUIRequired = true;
        FacingCamera back = null, facing = null;
        EngineLoop.AddScene("A", () =>
        {
            Game.Watcher(gs);
            Game.Cam("Main", new Vector3(0f, 0f, -10f)).transform.rotation = Quaternion.Euler(0f, 30f, 0f);
            var ui = Game.Cam("UI", new Vector3(100f, 0f, 0f));
            ui.tag = "Cam2D";
            ui.orthographic = true;
            Game.Cam("UI3D", Vector3.zero).tag = "Cam3D";
            back = new GameObject("back").AddComponent<FacingCamera>();
            facing = new GameObject("facing").AddComponent<FacingCamera>();
            facing.m_Mode = FacingCamera.OpMode.FACING;
        });
        EngineLoop.AddScene("B", () => BasicScene(gs, false));
        SceneManager.LoadScene(0);
        Frames(2);

        var cc = CamCtrl.Instance;
        Assert.Equal("Main", cc.cam.name);
        Assert.Equal("UI", cc.cam2DUI.name);
        Assert.Equal("UI3D", cc.cam3DUI.name);
        var wpos = new Vector3(2f, 1f, 5f);
        var mapped = cc.MapWPosTo2DCamWPos(wpos);
        // The mapped point must sit at the same viewport position in the 2D camera as wpos does in
        // the main camera.
        Assert.True(cc.cam.WorldToViewportPoint(wpos) == cc.cam2DUI.WorldToViewportPoint(mapped));
        // The default mode copies the camera's forward; FACING points the opposite way.
        Assert.True(cc.camTr.forward == back.transform.forward);
        Assert.True(-cc.camTr.forward == facing.transform.forward);
        Assert.Empty(errors);

        LevelMaster.Instance.LoadLevel("B");
        Assert.True(Game.RunUntil(() => Logged("GenericLevelWasLoaded: B")));
        // After the load, the camera is looked up again and scene B's "Camera" is found.
        Assert.Equal("Camera", cc.cam.name);
        Assert.True(Logged("failed to find gameObject of tag Cam3D"));
    }

    [Fact]
    public void CameraRigOrbitsAndZoomsWithinItsLimits()
    {
        var anchor = new GameObject("anchor").transform;
        var go = new GameObject("rig");
        go.transform.position = new Vector3(0f, 5f, -5f);
        // Placed at (0,5,-5) and looking at the anchor at the origin; kept inactive while the
        // anchor is assigned.
        go.transform.rotation = Quaternion.LookRotation(-go.transform.position);
        go.SetActive(false);
        var rig = go.AddComponent<CameraRig>();
        rig._orbitAnchor = anchor;
        go.SetActive(true);
        Frames(1);

        Input.SetAxis("Mouse X", 1f);
        Frames(1);
        Input.SetAxis("Mouse X", 0f);
        // One frame of Mouse X at 1 is expected to turn the horizontal direction by 180 × 0.02 =
        // 3.6°.
        Assert.Equal(180f * 0.02f, Vector3.Angle(new Vector3(0f, 0f, -1f), V3Ext.ToDir3D(V3Ext.ToNormalDir2D(go.transform.position))), 2);

        Input.SetAxis("Mouse Y", -1f);
        // Held input drives the pitch to _maxAngle and then to _minAngle, where it stops.
        Game.Run(1f);
        Assert.Equal(rig._maxAngle, V3Ext.AngleWithPlaneProject(go.transform.position, Vector3.up), 2);
        Input.SetAxis("Mouse Y", 1f);
        Game.Run(2f);
        Assert.Equal(rig._minAngle, V3Ext.AngleWithPlaneProject(go.transform.position, Vector3.up), 2);

        Input.SetAxis("Mouse ScrollWheel", -1f);
        // Scrolling out clamps the distance at _maxDist; scrolling in clamps it at _minDist.
        Game.Run(2f);
        Assert.Equal(rig._maxDist, go.transform.position.magnitude, 2);
        Input.SetAxis("Mouse ScrollWheel", 1f);
        Game.Run(4f);
        Assert.Equal(rig._minDist, go.transform.position.magnitude, 2);
        // A zero cross product means the rig's forward is still parallel to the line towards the
        // anchor.
        Assert.True(Vector3.Cross(go.transform.forward, -go.transform.position.normalized) == Vector3.zero);
    }
}
