// Stand-in for Unity's Input (engine not available here): keys pressed, taps and swipes made by the host (EnginePlayer.PressKey,
// EnginePlayer.Tap, EnginePlayer.Swipe), no mouse.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static HashSet<KeyCode> pressed = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();
        static Queue<Touch> touchFrames = new Queue<Touch>();
        static Touch[] current = new Touch[0];

        // A pressed key is down during the next frame.
        internal static void Press(KeyCode key) { pressed.Add(key); }

        // A tap: one finger touches the screen during the next frame and lifts in the one after.
        internal static void Tap(Vector2 position) { Swipe(position, Vector2.zero, 0); }

        // A swipe: one finger touches the screen at from, moves by delta in even steps over the next frames, then lifts.
        internal static void Swipe(Vector2 from, Vector2 delta, int moveFrames)
        {
            touchFrames.Enqueue(new Touch { position = from, tapCount = 1, phase = TouchPhase.Began });
            for (int i = 1; i <= moveFrames; i++)
            {
                touchFrames.Enqueue(new Touch { position = from + (float)i / moveFrames * delta, deltaPosition = delta / moveFrames, tapCount = 1, phase = TouchPhase.Moved });
            }
            touchFrames.Enqueue(new Touch { position = from + delta, tapCount = 1, phase = TouchPhase.Ended });
        }

        internal static void NextFrame()
        {
            down = pressed;
            pressed = new HashSet<KeyCode>();
            current = touchFrames.Count > 0 ? new Touch[] { touchFrames.Dequeue() } : new Touch[0];
        }

        internal static void Reset() { pressed.Clear(); down.Clear(); touchFrames.Clear(); current = new Touch[0]; }

        /// <summary>
        /// A pressed key counts only for the one frame after Press, so GetKey and GetKeyDown give
        /// the same result here, while Unity's GetKey stays true for as long as the key is held.
        /// </summary>
        public static bool GetKey(KeyCode key) { return down.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }

        // The default input axes, from the keys (no smoothing).
        public static float GetAxis(string axisName)
        {
            switch (axisName)
            {
                // Each axis jumps straight to -1, 0 or 1; for example, D and A held together give
                // 0. Unity's keyboard axes instead ramp toward the target by their sensitivity and
                // gravity.
                case "Horizontal": return Axis(KeyCode.D, KeyCode.RightArrow) - Axis(KeyCode.A, KeyCode.LeftArrow);
                case "Vertical": return Axis(KeyCode.W, KeyCode.UpArrow) - Axis(KeyCode.S, KeyCode.DownArrow);
                case "Fire1": return Axis(KeyCode.LeftControl, KeyCode.Mouse0);
                case "Fire2": return Axis(KeyCode.LeftAlt, KeyCode.Mouse1);
                case "Mouse ScrollWheel": return 0f;
            }
            throw new ArgumentException("Input Axis " + axisName + " is not setup.");
        }

        static float Axis(KeyCode a, KeyCode b) { return GetKey(a) || GetKey(b) ? 1f : 0f; }

        /// <summary>
        /// In this stub, mouse buttons always read false and the pointer always sits at the screen
        /// centre, unlike Unity, which reports the real mouse.
        /// </summary>
        public static bool GetMouseButton(int button) { return false; }
        public static bool GetMouseButtonDown(int button) { return false; }
        public static bool GetMouseButtonUp(int button) { return false; }
        public static Vector3 mousePosition { get { return new Vector3(Screen.width / 2f, Screen.height / 2f, 0f); } }
        public static int touchCount { get { return current.Length; } }
        public static Touch[] touches { get { return current; } }
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Ampersand = 38, Quote = 39, LeftParen = 40, RightParen = 41,
        Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
        LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod = 266, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
        Numlock = 300, CapsLock, ScrollLock, RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        RightCommand = 309, LeftCommand = 310, LeftWindows = 311, RightWindows = 312, AltGr = 313,
        Help = 315, Print = 316, SysReq = 317, Break = 318, Menu = 319,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6
    }
}
