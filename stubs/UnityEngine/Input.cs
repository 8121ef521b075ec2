// Stand-in for Unity's Input, Time, Screen and Cursor: the host sets keys, axes and buttons; EngineLoop advances time.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Space = 32,
        A = 97, D = 100, S = 115, W = 119,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod, KeypadDivide, KeypadMultiply,
    }

    public static class Input
    {
        static readonly HashSet<string> s_held = new HashSet<string>();
        static HashSet<string> s_prev = new HashSet<string>();
        static HashSet<string> s_frame = new HashSet<string>();
        static readonly Dictionary<string, float> s_axes = new Dictionary<string, float>();

        static string _Key(KeyCode k) { return "key:" + k; }
        static string _Btn(string b) { return "btn:" + b; }

        // host side
        public static void SetKey(KeyCode key, bool down) { _Set(_Key(key), down); }
        public static void SetButton(string button, bool down) { _Set(_Btn(button), down); }
        public static void SetAxis(string axis, float value) { s_axes[axis] = value; }

        static void _Set(string id, bool down) { if (down) s_held.Add(id); else s_held.Remove(id); }

        /// <summary>
        /// Called by EngineLoop at the start of each frame, so Down and Up last for that one frame.
        /// </summary>
        internal static void BeginFrame()
        {
            s_prev = s_frame;
            s_frame = new HashSet<string>(s_held);
        }

        internal static void Reset()
        {
            s_held.Clear();
            s_prev.Clear();
            s_frame.Clear();
            s_axes.Clear();
        }

        public static bool GetKey(KeyCode key) { return s_frame.Contains(_Key(key)); }
        public static bool GetKeyDown(KeyCode key) { return s_frame.Contains(_Key(key)) && !s_prev.Contains(_Key(key)); }
        public static bool GetKeyUp(KeyCode key) { return !s_frame.Contains(_Key(key)) && s_prev.Contains(_Key(key)); }
        /// <summary>
        /// An unknown button name gives false here, while Unity throws an ArgumentException for a
        /// button not set up.
        /// </summary>
        public static bool GetButton(string name) { return s_frame.Contains(_Btn(name)); }
        public static bool GetButtonDown(string name) { return s_frame.Contains(_Btn(name)) && !s_prev.Contains(_Btn(name)); }

        /// <summary>
        /// Gives the host's value unsmoothed, or 0 for an unknown name, while Unity throws for an
        /// axis not set up.
        /// </summary>
        public static float GetAxis(string name)
        {
            float v;
            return s_axes.TryGetValue(name, out v) ? v : 0f;
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080, while Unity reports the current display or window size.
        /// </summary>
        public static int width { get { return 1920; } }
        public static int height { get { return 1080; } }
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }
}
