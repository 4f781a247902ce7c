// Stand-in for UnityEngine.Input: nothing reads a device; a run or a test sets the state
// (keys, mouse buttons, axes, mouse position, touches) and the code reads it. A press or release
// is seen as "down"/"up" during the next frame and cleared at its end.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public enum TouchType { Direct, Indirect, Stylus }
    public enum DeviceOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, FaceUp, FaceDown }
    public enum IMECompositionMode { Auto, On, Off }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 rawPosition { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
        public TouchType type { get; set; }
        public float pressure { get; set; }
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>(), s_Down = new HashSet<KeyCode>(), s_Up = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();
        static readonly List<Touch> s_Touches = new List<Touch>();
        static string s_InputString = "";

        public static Vector3 mousePosition { get; set; }
        public static Vector2 mouseScrollDelta { get; set; }
        /// <summary>
        /// Always true in this stub, unlike Unity, where it reports whether a mouse is detected.
        /// </summary>
        public static bool mousePresent => true;
        public static bool touchSupported { get; set; }
        public static bool multiTouchEnabled { get; set; } = true;
        public static bool simulateMouseWithTouches { get; set; } = true;
        /// <summary>
        /// Always empty here, unlike Unity, where it holds the text an input method editor is
        /// composing.
        /// </summary>
        public static string compositionString => "";
        public static IMECompositionMode imeCompositionMode { get; set; }
        public static Vector2 compositionCursorPos { get; set; }
        public static DeviceOrientation deviceOrientation { get; set; }
        public static Vector3 acceleration { get; set; }
        public static string inputString => s_InputString;
        public static int touchCount => s_Touches.Count;
        public static Touch[] touches => s_Touches.ToArray();
        public static Touch GetTouch(int index) => s_Touches[index];
        public static bool anyKey => s_Held.Count > 0;
        public static bool anyKeyDown => s_Down.Count > 0;

        // What a run or a test sets.
        public static void PressKey(KeyCode key) { if (s_Held.Add(key)) s_Down.Add(key); }
        public static void ReleaseKey(KeyCode key) { if (s_Held.Remove(key)) s_Up.Add(key); }
        /// <summary>A key pressed and let go within one frame: down and up in the next frame.</summary>
        public static void TapKey(KeyCode key) { s_Down.Add(key); s_Up.Add(key); }
        public static void SetAxis(string axisName, float value) { s_Axes[axisName] = value; }
        public static void SetTouches(params Touch[] touches) { s_Touches.Clear(); s_Touches.AddRange(touches); }
        public static void TypeText(string text) { s_InputString = text ?? ""; }

        internal static void EndFrame()
        {
            foreach (var k in s_Up) s_Held.Remove(k);
            s_Down.Clear(); s_Up.Clear(); s_InputString = "";
            if (s_Axes.ContainsKey("Mouse ScrollWheel")) s_Axes.Remove("Mouse ScrollWheel");
        }
        internal static void ResetState()
        {
            s_Held.Clear(); s_Down.Clear(); s_Up.Clear(); s_Axes.Clear(); s_Touches.Clear(); s_InputString = "";
            mousePosition = Vector3.zero; mouseScrollDelta = Vector2.zero;
        }

        public static bool GetKey(KeyCode key) => s_Held.Contains(key) || s_Down.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_Down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => s_Up.Contains(key);
        public static bool GetKey(string name) => GetKey(KeyFromName(name));
        public static bool GetKeyDown(string name) => GetKeyDown(KeyFromName(name));
        public static bool GetKeyUp(string name) => GetKeyUp(KeyFromName(name));
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);

        /// <summary>
        /// Unity also accepts names such as "left alt", "page up", "mouse 0" and "[1]". Here they
        /// miss the switch and Enum.TryParse, so they throw.
        /// </summary>
        static KeyCode KeyFromName(string name)
        {
            if (string.IsNullOrEmpty(name)) return KeyCode.None;
            switch (name.ToLowerInvariant())
            {
                case "space": return KeyCode.Space;
                case "escape": return KeyCode.Escape;
                case "return": case "enter": return KeyCode.Return;
                case "left": return KeyCode.LeftArrow;
                case "right": return KeyCode.RightArrow;
                case "up": return KeyCode.UpArrow;
                case "down": return KeyCode.DownArrow;
                case "backspace": return KeyCode.Backspace;
                case "delete": return KeyCode.Delete;
                case "tab": return KeyCode.Tab;
                case "left shift": return KeyCode.LeftShift;
                case "right shift": return KeyCode.RightShift;
                case "left ctrl": return KeyCode.LeftControl;
                case "right ctrl": return KeyCode.RightControl;
            }
            if (name.Length == 1 && char.IsLetter(name[0])) return KeyCode.A + (char.ToLowerInvariant(name[0]) - 'a');
            if (name.Length == 1 && char.IsDigit(name[0])) return KeyCode.Alpha0 + (name[0] - '0');
            if (Enum.TryParse(name, true, out KeyCode k)) return k;
            throw new ArgumentException($"Input Key named: {name} is unknown");
        }

        static readonly Dictionary<string, KeyCode[]> s_Buttons = new Dictionary<string, KeyCode[]>
        {
            ["Fire1"] = new[] { KeyCode.Mouse0, KeyCode.LeftControl },
            ["Fire2"] = new[] { KeyCode.Mouse1, KeyCode.LeftAlt },
            ["Fire3"] = new[] { KeyCode.Mouse2, KeyCode.LeftShift },
            ["Jump"] = new[] { KeyCode.Space },
            ["Submit"] = new[] { KeyCode.Return, KeyCode.KeypadEnter },
            ["Cancel"] = new[] { KeyCode.Escape },
        };
        static readonly Dictionary<string, (KeyCode[] neg, KeyCode[] pos)> s_KeyAxes = new Dictionary<string, (KeyCode[], KeyCode[])>
        {
            ["Horizontal"] = (new[] { KeyCode.LeftArrow, KeyCode.A }, new[] { KeyCode.RightArrow, KeyCode.D }),
            ["Vertical"] = (new[] { KeyCode.DownArrow, KeyCode.S }, new[] { KeyCode.UpArrow, KeyCode.W }),
        };
        /// <summary>
        /// Mouse X and Mouse Y give 0 here unless SetAxis sets them, unlike Unity, which derives
        /// them from mouse movement. Changing mousePosition does not move them.
        /// </summary>
        static readonly HashSet<string> s_MouseAxes = new HashSet<string> { "Mouse X", "Mouse Y", "Mouse ScrollWheel" };

        static void CheckAxis(string name)
        {
            if (!s_Axes.ContainsKey(name) && !s_KeyAxes.ContainsKey(name) && !s_MouseAxes.Contains(name) && !s_Buttons.ContainsKey(name))
                throw new ArgumentException($"Input Axis {name} is not setup.");
        }

        public static float GetAxis(string axisName)
        {
            CheckAxis(axisName);
            if (s_Axes.TryGetValue(axisName, out float v)) return v;
            if (s_KeyAxes.TryGetValue(axisName, out var keys))
            {
                float r = 0;
                foreach (var k in keys.neg) if (GetKey(k)) { r -= 1; break; }
                foreach (var k in keys.pos) if (GetKey(k)) { r += 1; break; }
                return r;
            }
            if (s_Buttons.TryGetValue(axisName, out var b)) return GetButton(axisName) ? 1 : 0;
            return 0f;
        }
        /// <summary>
        /// Unity's GetAxis smooths keyboard axes over frames and GetAxisRaw does not. Here both
        /// return the raw value, so Horizontal jumps straight to -1, 0 or 1.
        /// </summary>
        public static float GetAxisRaw(string axisName) => GetAxis(axisName);
        public static bool GetButton(string buttonName) { CheckAxis(buttonName); return s_Buttons.TryGetValue(buttonName, out var ks) ? Array.Exists(ks, GetKey) : GetAxis(buttonName) != 0; }
        public static bool GetButtonDown(string buttonName) { CheckAxis(buttonName); return s_Buttons.TryGetValue(buttonName, out var ks) && Array.Exists(ks, GetKeyDown); }
        public static bool GetButtonUp(string buttonName) { CheckAxis(buttonName); return s_Buttons.TryGetValue(buttonName, out var ks) && Array.Exists(ks, GetKeyUp); }
        /// <summary>
        /// Unity zeroes all axes and buttons for one frame. Here keys pressed this frame still read
        /// as down, and SetAxis values are dropped for good, so an axis known only through SetAxis
        /// then throws.
        /// </summary>
        public static void ResetInputAxes() { s_Axes.Clear(); s_Held.Clear(); }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Percent = 37, Ampersand = 38, Quote = 39,
        LeftParen = 40, RightParen = 41, Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
        LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        LeftCurlyBracket = 123, Pipe = 124, RightCurlyBracket = 125, Tilde = 126, Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod = 266, KeypadDivide = 267, KeypadMultiply = 268, KeypadMinus = 269, KeypadPlus = 270, KeypadEnter = 271, KeypadEquals = 272,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
        Numlock = 300, CapsLock = 301, ScrollLock = 302, RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306,
        RightAlt = 307, LeftAlt = 308, RightCommand = 309, RightApple = 309, LeftCommand = 310, LeftApple = 310, LeftWindows = 311, RightWindows = 312,
        AltGr = 313, Help = 315, Print = 316, SysReq = 317, Break = 318, Menu = 319,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
        JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4, JoystickButton5, JoystickButton6, JoystickButton7, JoystickButton8, JoystickButton9,
    }
}
