using UnityEngine;

/// <summary>
/// Logging and asserts through UnityEngine.Debug. The text is formatted with args when there are
/// any, so text given without args goes out as it is. A failed assert logs an error and returns.
/// </summary>
public static class Dbg
{
    static string _Fmt(string fmt, object[] args)
    {
        return (args == null || args.Length == 0) ? fmt : string.Format(fmt, args);
    }

    public static void Log(string fmt, params object[] args) { Debug.Log(_Fmt(fmt, args)); }
    public static void LogWarn(string fmt, params object[] args) { Debug.LogWarning(_Fmt(fmt, args)); }
    public static void LogErr(string fmt, params object[] args) { Debug.LogError(_Fmt(fmt, args)); }

    public static void CLog(Object context, string fmt, params object[] args) { Debug.Log(_Fmt(fmt, args), context); }
    public static void CLogWarn(Object context, string fmt, params object[] args) { Debug.LogWarning(_Fmt(fmt, args), context); }
    public static void CLogErr(Object context, string fmt, params object[] args) { Debug.LogError(_Fmt(fmt, args), context); }

    public static void Assert(bool cond, string fmt, params object[] args)
    {
        if (!cond)
            Debug.LogError("Assert failed: " + _Fmt(fmt, args));
    }

    public static void CAssert(Object context, bool cond, string fmt, params object[] args)
    {
        if (!cond)
            Debug.LogError("Assert failed: " + _Fmt(fmt, args), context);
    }
}
