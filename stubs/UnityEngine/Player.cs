// Stand-in for the Unity engine: the player loop. It is not part of Unity's
// surface; the host program (and the tests) drive the stand-in through it:
// start-up, scenes, one frame at a time, typed input and the text on screen.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>Text that a GUI.Label put on screen in the last repaint.</summary>
    public struct ShownText
    {
        public Rect rect;
        public string text;
        public int size;
        public Color color;
        public override string ToString() { return text; }
    }

    public static class Player
    {
        /// <summary>
        /// Every frame is passed this fixed step, however long it really took, unlike Unity's
        /// measured frame time.
        /// </summary>
        public static float FrameStep = 1f / 60f;
        public static int FrameCount { get; private set; }
        public static bool QuitRequested { get; internal set; }
        public static readonly List<string> Errors = new List<string>();

        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Component> behaviours = new List<Component>();
        static readonly List<AudioSource> sources = new List<AudioSource>();
        static readonly List<Camera> cameras = new List<Camera>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, float>> doomed = new List<KeyValuePair<Object, float>>();
        static readonly List<Event> guiEvents = new List<Event>();
        static readonly Dictionary<Type, MethodInfo[]> messages = new Dictionary<Type, MethodInfo[]>();
        static readonly List<ShownText> shown = new List<ShownText>();
        static List<ShownText> lastShown = new List<ShownText>();
        static string[] sceneNames = new string[0];
        static Action<int> buildScene;
        static int pendingScene = -1;
        internal static int activeScene;
        internal static bool inRepaint;

        /// <summary>
        /// Only these six messages are ever sent. Unity's FixedUpdate, OnEnable, OnDisable and its
        /// other messages are never called here.
        /// </summary>
        enum Msg { Awake, Start, Update, LateUpdate, OnGUI, OnDestroy }

        // ---------- start-up ----------

        /// <summary>
        /// Starts the player: a fresh engine state, the [RuntimeInitializeOnLoadMethod] methods of the
        /// game's assembly, then the first scene. Scenes are built by buildScene(index).
        /// </summary>
        public static void Start(Assembly game, string[] scenes, Action<int> build, string first = null, int seed = 12345)
        {
            Reset();
            // Unity seeds its generator differently on each run, but here the seed is fixed (12345
            // unless given), so repeated runs draw the same numbers.
            Random.InitState(seed);
            sceneNames = scenes;
            buildScene = build;
            RunInitializers(game, RuntimeInitializeLoadType.BeforeSceneLoad);
            int index = first == null ? 0 : IndexOf(first);
            if (index < 0) throw new ArgumentException("no scene named " + first);
            Load(index);
            RunInitializers(game, RuntimeInitializeLoadType.AfterSceneLoad);
        }

        static void Reset()
        {
            foreach (var go in objects.ToArray()) DestroyNow(go);
            objects.Clear(); behaviours.Clear(); sources.Clear(); cameras.Clear(); coroutines.Clear(); doomed.Clear();
            guiEvents.Clear(); shown.Clear(); lastShown.Clear(); Errors.Clear();
            FrameCount = 0; QuitRequested = false; pendingScene = -1;
            Time.Reset(); Input.Reset(); Screen.Reset(); PlayerPrefs.Reload();
            AudioListener.pause = false; AudioListener.volume = 1f;
            GUIUtility.hotControl = 0;
        }

        static void RunInitializers(Assembly game, RuntimeInitializeLoadType when)
        {
            if (game == null) return;
            const BindingFlags F = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
            foreach (var t in game.GetTypes())
                foreach (var m in t.GetMethods(F))
                {
                    var a = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                    if (a != null && a.loadType == when && m.GetParameters().Length == 0) m.Invoke(null, null);
                }
        }

        internal static int IndexOf(string scene) { return Array.IndexOf(sceneNames, scene); }
        internal static string SceneName(int i) { return i >= 0 && i < sceneNames.Length ? sceneNames[i] : ""; }

        internal static void RequestScene(int index)
        {
            if (index < 0 || index >= sceneNames.Length) throw new ArgumentException("scene " + index + " is not in the build");
            pendingScene = index;
        }

        static void Load(int index)
        {
            foreach (var go in objects.ToArray())
                if (go.transform.parentT == null && !go.keepOnLoad) DestroyNow(go);
            activeScene = index;
            buildScene?.Invoke(index);
        }

        public static string ActiveScene { get { return SceneName(activeScene); } }

        // ---------- registry ----------

        internal static void Register(GameObject go) { objects.Add(go); }
        internal static IEnumerable<GameObject> Objects() { return objects.ToArray(); }
        internal static List<Camera> Cameras() { return cameras; }

        internal static void Added(Component c)
        {
            if (c is AudioSource a) sources.Add(a);
            if (c is Camera cam) cameras.Add(cam);
            if (!(c is MonoBehaviour)) return;
            behaviours.Add(c);
            if (c.gameObject.activeInHierarchy) Awake(c);
        }

        internal static void Activated(GameObject go)
        {
            foreach (var c in go.GetComponentsInChildren<MonoBehaviour>(false)) if (!c.awoken) Awake(c);
        }

        static void Awake(Component c)
        {
            c.awoken = true;
            Call(c, Msg.Awake);
        }

        internal static void AddCoroutine(Coroutine co) { coroutines.Add(co); }

        static MethodInfo[] Messages(Type t)
        {
            if (messages.TryGetValue(t, out var ms)) return ms;
            var names = Enum.GetNames(typeof(Msg));
            ms = new MethodInfo[names.Length];
            const BindingFlags F = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (int i = 0; i < names.Length; i++)
                for (var k = t; k != null && k != typeof(MonoBehaviour) && ms[i] == null; k = k.BaseType)
                    ms[i] = k.GetMethod(names[i], F, null, Type.EmptyTypes, null);
            messages[t] = ms;
            return ms;
        }

        static void Call(Component c, Msg msg)
        {
            var m = Messages(c.GetType())[(int)msg];
            if (m == null) return;
            // Unity runs an IEnumerator Start as a coroutine. Here the returned enumerator is
            // dropped, so the body of such a method never runs.
            try { m.Invoke(c, null); }
            catch (TargetInvocationException e)
            {
                var err = msg + " of " + c.GetType().Name + ": " + e.InnerException;
                Errors.Add(err);
                Console.Error.WriteLine(err);
            }
        }

        static bool Live(Component c)
        {
            return !c.destroyed && ((Behaviour)c).enabled && c.gameObject.activeInHierarchy;
        }

        // ---------- destruction ----------

        internal static void ScheduleDestroy(Object o, float t)
        {
            doomed.Add(new KeyValuePair<Object, float>(o, Time.time + Math.Max(0f, t)));
        }

        internal static void DestroyNow(Object o)
        {
            if (o is Transform tr) o = tr.gameObject;
            if (o.destroyed) return;
            if (o is GameObject go)
            {
                foreach (var ch in go.transform.children.ToArray()) DestroyNow(ch.gameObject);
                foreach (var c in go.components.ToArray()) if (!(c is Transform)) DestroyNow(c);
                go.destroyed = go.transform.destroyed = true;
                if (go.transform.parentT != null) go.transform.parentT.children.Remove(go.transform);
                objects.Remove(go);
                return;
            }
            if (o is Component comp)
            {
                if (comp is MonoBehaviour && comp.awoken) Call(comp, Msg.OnDestroy);
                comp.destroyed = true;
                comp.gameObject.components.Remove(comp);
                behaviours.Remove(comp);
                if (comp is AudioSource a) sources.Remove(a);
                if (comp is Camera cam) cameras.Remove(cam);
                return;
            }
            o.destroyed = true;
        }

        // ---------- input ----------

        internal static void QueueEvent(EventType type, int button)
        {
            guiEvents.Add(new Event { type = type, button = button, mousePosition = Input.GuiMouse() });
        }

        /// <summary>A key goes down in the next frame and stays held until Release.</summary>
        public static void Hold(KeyCode k) { Input.Change(k, true); }
        public static void Release(KeyCode k) { Input.Change(k, false); }
        /// <summary>A key goes down in the next frame and up in the one after.</summary>
        public static void Press(KeyCode k) { Input.Change(k, true); Input.ReleaseLater(k); }
        /// <summary>The mouse moves to x, y in screen pixels from the top-left (the GUI's coordinates).</summary>
        public static void MouseTo(float x, float y) { Input.MoveTo(x, y); }
        public static void MouseDown(int button = 0) { Input.Button(button, true); }
        public static void MouseUp(int button = 0) { Input.Button(button, false); }
        public static void Click(int button = 0) { Input.Button(button, true); Input.ReleaseLater(button); }

        // ---------- frames ----------

        public static void Run(int frames) { for (int i = 0; i < frames && !QuitRequested; i++) Frame(); }
        public static void RunSeconds(float s) { Run(Mathf.CeilToInt(s / FrameStep)); }

        public static void Frame()
        {
            FrameCount++;
            Time.Advance(FrameStep);
            Input.BeginFrame();

            foreach (var c in behaviours.ToArray())
                if (!c.started && c.awoken && Live(c)) { c.started = true; Call(c, Msg.Start); }
            foreach (var c in behaviours.ToArray()) if (c.started && Live(c)) Call(c, Msg.Update);
            foreach (var co in coroutines.ToArray())
            {
                bool alive = !co.owner.destroyed && co.owner.gameObject.activeInHierarchy;
                if (!alive || !co.routine.MoveNext()) coroutines.Remove(co);
            }
            foreach (var c in behaviours.ToArray()) if (c.started && Live(c)) Call(c, Msg.LateUpdate);

            foreach (var e in guiEvents) Gui(e);
            guiEvents.Clear();
            shown.Clear();
            inRepaint = true;
            Gui(new Event { type = EventType.Repaint, mousePosition = Input.GuiMouse() });
            inRepaint = false;
            lastShown = new List<ShownText>(shown);

            foreach (var a in sources.ToArray()) if (!a.destroyed && a.gameObject.activeInHierarchy) a.Tick(Time.unscaledDeltaTime);

            EndFrame();
            Input.EndFrame();
        }

        /// <summary>
        /// Unlike Unity, no Layout event goes before each event: each queued mouse event and the
        /// one Repaint get a single OnGUI pass each.
        /// </summary>
        static void Gui(Event e)
        {
            Event.current = e;
            GUIUtility.BeginPass();
            GUI.BeginPass();
            foreach (var c in behaviours.ToArray()) if (c.started && Live(c)) Call(c, Msg.OnGUI);
            Event.current = new Event { type = EventType.Layout, mousePosition = e.mousePosition };
        }

        static void EndFrame()
        {
            for (int i = 0; i < doomed.Count; i++)
            {
                if (doomed[i].Value > Time.time + 1e-5f) continue;
                var o = doomed[i].Key;
                doomed.RemoveAt(i--);
                DestroyNow(o);
            }
            if (pendingScene >= 0)
            {
                int s = pendingScene;
                pendingScene = -1;
                Load(s);
            }
        }

        // ---------- what the screen shows ----------

        internal static void Show(Rect r, string text, GUIStyle st, Color c)
        {
            if (!inRepaint || string.IsNullOrEmpty(text)) return;
            shown.Add(new ShownText { rect = r, text = text, size = st.fontSize, color = c });
        }

        /// <summary>An opaque full-screen fill hides everything drawn before it.</summary>
        internal static void Cover() { if (inRepaint) shown.Clear(); }

        /// <summary>The readable text of the last frame, top to bottom, each once.</summary>
        public static List<ShownText> Shown()
        {
            var list = new List<ShownText>();
            var seen = new HashSet<string>();
            foreach (var t in lastShown)
            {
                if (t.color.a < 0.1f) continue;
                if (seen.Add(t.text)) list.Add(t);
            }
            list.Sort((a, b) => Row(a) != Row(b) ? Row(a).CompareTo(Row(b)) : a.rect.x.CompareTo(b.rect.x));
            return list;
        }

        static int Row(ShownText t) { return (int)Math.Floor(t.rect.y / 8f); }

        public static string ScreenText()
        {
            var sb = new System.Text.StringBuilder();
            foreach (var t in Shown()) sb.Append(t.text).Append('\n');
            return sb.ToString();
        }
    }
}
