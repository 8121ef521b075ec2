using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// the engine stand-in is static, so tests run one at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts each test on an empty world and keeps what was logged.
/// </summary>
public abstract class EngineTest : IDisposable
{
    protected readonly List<string> logs = new List<string>();
    protected readonly List<string> errors = new List<string>();

    protected EngineTest()
    {
        EngineLoop.Reset();
        PlayerPrefs.DeleteAll();
        Application.logMessageReceived += _OnLog;
    }

    public void Dispose()
    {
        EngineLoop.Reset();
        Application.logMessageReceived -= _OnLog;
    }

    void _OnLog(string text, string stack, LogType type)
    {
        logs.Add(text);
        if (type == LogType.Error || type == LogType.Exception) errors.Add(text);
    }

    protected bool Logged(string part) { return logs.Exists(l => l.Contains(part)); }

    protected static void Frames(int n)
    {
        for (int i = 0; i < n; ++i) EngineLoop.Frame();
    }
}
