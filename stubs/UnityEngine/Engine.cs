// Stand-in for the Unity engine: time on one simulated clock, input, the
// screen, the application and logging.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space, KeypadEnter,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow, DownArrow, RightArrow, LeftArrow, LeftShift, RightShift, LeftControl, RightControl,
        F1, F2, F3, F4
    }

    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    public enum RuntimeInitializeLoadType { AfterSceneLoad, BeforeSceneLoad }

    [AttributeUsage(AttributeTargets.Method)]
    public class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeLoadType loadType { get; }
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { this.loadType = loadType; }
    }

    public static class Time
    {
        static float scale = 1f;
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static float timeScale { get { return scale; } set { scale = Math.Max(0f, value); } }

        internal static void Reset() { scale = 1f; deltaTime = unscaledDeltaTime = time = unscaledTime = realtimeSinceStartup = 0f; }

        internal static void Advance(float step)
        {
            unscaledDeltaTime = step;
            deltaTime = step * scale;
            time += deltaTime;
            unscaledTime += step;
            // Advances by the simulated step here, not by the wall clock as Unity's
            // realtimeSinceStartup does.
            realtimeSinceStartup += step;
        }
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        static readonly Dictionary<KeyCode, bool> keyChanges = new Dictionary<KeyCode, bool>();
        static readonly List<KeyCode> keysLater = new List<KeyCode>();
        static readonly bool[] buttons = new bool[3], buttonsDown = new bool[3], buttonsUp = new bool[3];
        static readonly Dictionary<int, bool> buttonChanges = new Dictionary<int, bool>();
        static readonly List<int> buttonsLater = new List<int>();
        static Vector2 mouse, mouseNext;

        /// <summary>Position in screen pixels, from the bottom-left.</summary>
        public static Vector3 mousePosition { get { return new Vector3(mouse.x, Screen.height - mouse.y, 0f); } }

        public static bool GetKey(KeyCode k) { return held.Contains(k); }
        public static bool GetKeyDown(KeyCode k) { return down.Contains(k); }
        public static bool GetMouseButton(int b) { return b >= 0 && b < 3 && buttons[b]; }
        public static bool GetMouseButtonDown(int b) { return b >= 0 && b < 3 && buttonsDown[b]; }
        public static bool GetMouseButtonUp(int b) { return b >= 0 && b < 3 && buttonsUp[b]; }

        internal static Vector2 GuiMouse() { return mouse; }

        internal static void Reset()
        {
            held.Clear(); down.Clear(); up.Clear(); keyChanges.Clear(); keysLater.Clear();
            buttonChanges.Clear(); buttonsLater.Clear();
            for (int i = 0; i < 3; i++) buttons[i] = buttonsDown[i] = buttonsUp[i] = false;
            mouse = mouseNext = new Vector2(Screen.width / 2f, Screen.height / 2f);
        }

        internal static void Change(KeyCode k, bool pressed) { keyChanges[k] = pressed; }
        internal static void ReleaseLater(KeyCode k) { keysLater.Add(k); }
        internal static void ReleaseLater(int b) { buttonsLater.Add(b); }
        internal static void Button(int b, bool pressed) { buttonChanges[b] = pressed; }
        internal static void MoveTo(float x, float y) { mouseNext = new Vector2(x, y); }

        internal static void BeginFrame()
        {
            bool moved = mouseNext.x != mouse.x || mouseNext.y != mouse.y;
            mouse = mouseNext;
            foreach (var kv in keyChanges)
            {
                if (kv.Value && held.Add(kv.Key)) down.Add(kv.Key);
                if (!kv.Value && held.Remove(kv.Key)) up.Add(kv.Key);
            }
            keyChanges.Clear();
            foreach (var kv in buttonChanges)
            {
                int b = kv.Key;
                if (kv.Value == buttons[b]) continue;
                buttons[b] = kv.Value;
                if (kv.Value) buttonsDown[b] = true; else buttonsUp[b] = true;
                Player.QueueEvent(kv.Value ? EventType.MouseDown : EventType.MouseUp, b);
            }
            buttonChanges.Clear();
            if (moved && (buttons[0] || buttons[1])) Player.QueueEvent(EventType.MouseDrag, buttons[0] ? 0 : 1);
        }

        internal static void EndFrame()
        {
            down.Clear(); up.Clear();
            for (int i = 0; i < 3; i++) buttonsDown[i] = buttonsUp[i] = false;
            foreach (var k in keysLater) Change(k, false);
            keysLater.Clear();
            foreach (var b in buttonsLater) Button(b, false);
            buttonsLater.Clear();
        }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1280;
        public static int height { get; private set; } = 720;
        public static bool fullScreen { get; private set; }
        /// <summary>
        /// Always 1280×720 here, whatever SetResolution set; Unity reports the display's actual
        /// resolution.
        /// </summary>
        public static Resolution currentResolution { get { return new Resolution { width = 1280, height = 720 }; } }

        public static void SetResolution(int w, int h, FullScreenMode mode)
        {
            width = w; height = h;
            fullScreen = mode != FullScreenMode.Windowed;
        }

        internal static void Reset() { width = 1280; height = 720; fullScreen = false; }
    }

    public static class Application
    {
        /// <summary>
        /// Fixed false, as in a built player.
        /// </summary>
        public static bool isEditor { get { return false; } }
        /// <summary>
        /// Only sets a flag for the host to read; Unity's Quit closes the player.
        /// </summary>
        public static void Quit() { Player.QuitRequested = true; }
    }

    public static class Debug
    {
        /// <summary>
        /// Writes to standard error here instead of Unity's console and player log.
        /// </summary>
        public static void Log(object message) { Console.Error.WriteLine(message); }
        public static void LogWarning(object message) { Console.Error.WriteLine("warning: " + message); }
    }
}
