/*
 * Drives SendMsgOnEvent, which calls a named method on a target object or its own, RCallOnEvent,
 * which calls a named method of a class given by name, and DelayExecute, which runs its listeners
 * after m_waitTime. Every call lands in MsgProbe.got, which the constructor clears before each
 * test, and Got joins it for comparison.
 */
using System.Collections.Generic;
using OBDEZA;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using RType = OBDEZA.RCallOnEvent.ParamType;
using SType = OBDEZA.SendMsgOnEvent.ParamType;

/// <summary>
/// Notes every call it gets: "R" for the static ones, its object's name for the others.
/// </summary>
public class MsgProbe : MonoBehaviour
{
    /// <summary>
    /// Static, so static and instance calls share one record.
    /// </summary>
    public static readonly List<string> got = new List<string>();
    /// <summary>
    /// One overload per param type; the call made matches the type of the value passed.
    /// </summary>
    static void Rec() { got.Add("R"); }
    static void Rec(bool v) { got.Add("R" + v); }
    static void Rec(int v) { got.Add("R" + v); }
    static void Rec(float v) { got.Add("R" + v); }
    static void Rec(string v) { got.Add("R" + v); }
    static void Rec(Vector3 v) { got.Add("R" + v); }
    void Say(string v) { got.Add(name + v); }
    void Got() { got.Add(name); }
    void GotBool(bool v) { got.Add(name + v); }
    void GotInt(int v) { got.Add(name + v); }
    void GotFloat(float v) { got.Add(name + v); }
    void GotString(string v) { got.Add(name + v); }
    void GotObj(Vector3 v) { got.Add(name + v); }
}

public class MessageTests : EngineTest
{
    public MessageTests() { MsgProbe.got.Clear(); }

    static string Got() { return string.Join(" ", MsgProbe.got); }

    [Fact]
    public void StageCuesBellCallsProbeAndRunsLateAction()
    {
        EngineLoop.AddScene("Stage", () =>
        {
            var bell = new GameObject("Bell");
            bell.AddComponent<MsgProbe>();
            var cue = new GameObject("Cue");
            var s = cue.AddComponent<SendMsgOnEvent>();
            s.m_Target = bell.transform;
            s.m_EventTiming = SendMsgOnEvent.EventTiming.kStart;
            s.m_Func = "GotString";
            s.m_ParamType = SType.kString;
            s.m_StrValue = "!";
            var r = cue.AddComponent<RCallOnEvent>();
            r.m_ClassName = "MsgProbe";
            r.m_MtdName = "Rec";
            r.m_ParamType = RType.kBool;
            r.m_BoolValue = true;
            var d = cue.AddComponent<DelayExecute>();
            d.m_waitTime = 0.1f;
            d.m_exec.AddListener(() => MsgProbe.got.Add("late"));
        });
        SceneManager.LoadScene(0);
        Frames(2);
        // RCallOnEvent is left on its default timing and still fires before the kStart send; the
        // 0.1 s wait has not passed after six frames but has after eight.
        Assert.Equal("RTrue Bell!", Got());
        Frames(4);
        Assert.Equal("RTrue Bell!", Got());
        Frames(2);
        Assert.Equal("RTrue Bell! late", Got());
    }

    [Fact]
    public void EachTimingFiresInItsOwnCallback()
    {
        var go = new GameObject("T");
        go.SetActive(false);
        go.AddComponent<MsgProbe>();
        // f runs 1, 2, 4, 8, 16, 32, adding one RCallOnEvent and SendMsgOnEvent pair per timing
        // value to an inactive object.
        for (int f = 1; f <= 32; f *= 2)
        {
            var r = go.AddComponent<RCallOnEvent>();
            r.m_ClassName = "MsgProbe";
            r.m_MtdName = "Rec";
            r.m_ParamType = RType.kInt;
            r.m_IntValue = f;
            r.m_EventTiming = (RCallOnEvent.EventTiming)f;
            var s = go.AddComponent<SendMsgOnEvent>();
            s.m_Func = "GotInt";
            s.m_ParamType = SType.kInt;
            s.m_IntValue = f;
            s.m_EventTiming = (SendMsgOnEvent.EventTiming)f;
        }
        go.SetActive(true);
        // Activation alone fires timings 1 and 2; the first frame adds 4 to 32 in order.
        Assert.Equal("R1 T1 R2 T2", Got());
        Frames(1);
        Assert.Equal("R1 T1 R2 T2 R4 T4 R8 T8 R16 T16 R32 T32", Got());
        MsgProbe.got.Clear();
        go.SetActive(false);
        go.SetActive(true);
        Frames(1);
        // Off and on again fires 2 once more, and the next frame 8, 16 and 32, but not 1 or 4.
        Assert.Equal("R2 T2 R8 T8 R16 T16 R32 T32", Got());
    }

    static void Values(object c)
    {
        // Sets every value field by name, so each param type's output shows which one it read.
        Game.Set(c, "m_BoolValue", true);
        Game.Set(c, "m_IntValue", 3);
        Game.Set(c, "m_FloatValue", 0.5f);
        Game.Set(c, "m_StrValue", "x");
        Game.Set(c, "m_ObjValue", new Vector3(1f, 2f, 3f));
    }

    [Fact]
    public void EachParamTypePassesOnlyItsOwnValue()
    {
        var go = new GameObject("Self");
        go.SetActive(false);
        var p = go.AddComponent<MsgProbe>();
        var r = go.AddComponent<RCallOnEvent>();
        r.m_ClassName = "MsgProbe";
        r.m_MtdName = "Rec";
        // Timing 0 fires nothing on its own, so every call below comes from FireMsg.
        r.m_EventTiming = 0;
        var s = go.AddComponent<SendMsgOnEvent>();
        s.m_EventTiming = 0;
        go.SetActive(true);
        Values(r);
        Values(s);
        var funcs = new[] { "Got", "GotBool", "GotInt", "GotFloat", "GotString", "GotObj", "" };
        // Index 6, END, logs an error from each component and records nothing; with no m_Target
        // the send goes to its own object, Self.
        for (int t = 0; t < funcs.Length; ++t)   // kNONE to kObject, then END
        {
            r.m_ParamType = (RType)t;
            r.FireMsg();
            s.m_ParamType = (SType)t;
            s.m_Func = funcs[t];
            s.FireMsg();
        }
        // With m_ClassInstance set, Say runs on that instance, so the name Self shows.
        r.m_ClassInstance = p;
        r.m_MtdName = "Say";
        r.m_ParamType = RType.kString;
        r.FireMsg();
        // m_Target points the send at another object, Other.
        s.m_Target = Check.Add<MsgProbe>("Other").transform;
        s.m_ParamType = SType.kInt;
        s.m_Func = "GotInt";
        s.FireMsg();

        // The float text follows the current culture, as the probe's own string does.
        string f = 0.5f.ToString();
        Assert.Equal("R Self RTrue SelfTrue R3 Self3 R" + f + " Self" + f + " Rx Selfx R(1.00, 2.00, 3.00) Self(1.00, 2.00, 3.00) Selfx Other3", Got());
        Assert.Equal(2, errors.Count);
        Assert.Contains("RCallOnEvent.FireMsg: unexpected param type: END", errors[0]);
        Assert.Contains("SendMsgOnEvent.FireMsg: unexpected param type: END", errors[1]);
    }

    [Fact]
    public void DelayExecuteWithoutWaitRunsInStart()
    {
        var d = Check.Add<DelayExecute>("Now");
        d.m_exec.AddListener(() => MsgProbe.got.Add("now"));
        Assert.Empty(MsgProbe.got);
        // With no wait time set, the listener runs in the first frame and never again.
        Frames(1);
        Assert.Equal("now", Got());
        Frames(3);
        Assert.Equal("now", Got());
    }
}
