// Stand-in for Unity's player loop: one Frame() call runs one frame of 1/60 s of game time.
// Messages (Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnGUI, OnDisable, OnDestroy,
// OnLevelWasLoaded) are found by reflection and dispatched virtually; coroutines are stepped here.
// Plain C# written from the game's calls; Reset() gives a fresh world for the tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>
        /// Every frame advances the clocks by exactly this much game time, whatever the wall clock
        /// does. So targetFrameRate and the real frame length have no effect here, unlike Unity.
        /// </summary>
        public const float FrameTime = 1f / 60f;
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(Object obj, float time)> pendingDestroy = new List<(Object, float)>();
        static float fixedAccumulator;
        public static bool quitRequested;

        /// <summary>Forgets every object, scene and timer: a fresh world.</summary>
        public static void Reset()
        {
            // objects kept in static fields from the last world compare equal to null from now on
            foreach (GameObject go in objects)
            {
                go.destroyed = true;
                foreach (Component c in go.components) c.destroyed = true;
            }
            objects.Clear(); behaviours.Clear(); coroutines.Clear(); pendingDestroy.Clear();
            fixedAccumulator = 0; quitRequested = false;
            Time.ResetClock();
            Input.Reset();
            SceneRegistry.Reset();
            Resources.ClearCache();
            PlayerPrefs.Reload();
            Physics.Reset();
            // Random gets the same seed on each Reset, so every fresh world draws the same
            // sequence. Unity sets the seed from an arbitrary value such as the clock.
            Random.InitState(1);
        }

        internal static void Register(GameObject go) { if (!objects.Contains(go)) objects.Add(go); }
        internal static IEnumerable<GameObject> LiveObjects() => objects.Where(g => !g.destroyed).ToArray();

        /// <summary>Runs frames for that much game time (at least one frame).</summary>
        public static void Run(float seconds)
        {
            int frames = Math.Max(1, (int)Math.Round(seconds / FrameTime));
            for (int i = 0; i < frames && !quitRequested; i++) Frame();
        }

        public static void Frame()
        {
            Time.BeginFrame();
            SceneRegistry.ProcessPendingLoads();
            RunStarts();
            // fixed steps in scaled time
            fixedAccumulator += Time.deltaTime;
            while (fixedAccumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                Time.inFixedStep = true;
                Time.fixedTime += Time.fixedDeltaTime;
                ForEachLive("FixedUpdate");
                Physics.Step();
                StepCoroutines(c => c.waitingFor is WaitForFixedUpdate);
                Time.inFixedStep = false;
            }
            RunStarts();
            ForEachLive("Update");
            // Coroutines waiting on WaitForEndOfFrame resume here, before LateUpdate and OnGUI.
            // Unity resumes them only after the frame has been drawn.
            StepCoroutines(c => c.waitingFor == null || c.waitingFor is WaitForSeconds || c.waitingFor is AsyncOperation || c.waitingFor is Coroutine || c.waitingFor is WaitForEndOfFrame);
            Animation.TickAll();
            Animator.TickAll();
            ForEachLive("LateUpdate");
            GUI.BeginFrame();
            ForEachLive("OnGUI");
            ProcessDestroy();
        }

        static void RunStarts()
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.started || mb.destroyed || !mb.onEnabledCalled) continue;
                mb.started = true;
                object r = Messages.Call(mb, "Start");
                if (r is IEnumerator e) StartCoroutine(mb, e);
            }
        }

        static void ForEachLive(string message)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (mb.started && mb.onEnabledCalled && !mb.destroyed && mb.enabled) Messages.Call(mb, message);
        }

        /// <summary>Sends a message to every live behaviour (OnLevelWasLoaded, etc.).</summary>
        public static void Broadcast(string message, params object[] args)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (mb.onEnabledCalled && !mb.destroyed) Messages.Call(mb, message, args);
        }

        // ---- lifecycle ----
        internal static void Activate(Component c)
        {
            if (!c.engineAwoken && !c.destroyed) { c.engineAwoken = true; c.EngineAwake(); }
            if (!(c is MonoBehaviour mb) || mb.destroyed) return;
            if (!mb.awakened)
            {
                mb.awakened = true;
                behaviours.Add(mb);
                Messages.Call(mb, "Awake");
                if (mb.destroyed || !mb.gameObject.activeInHierarchy) return;
            }
            if (mb.enabled && !mb.onEnabledCalled)
            {
                mb.onEnabledCalled = true;
                Messages.Call(mb, "OnEnable");
            }
        }

        static void Deactivate(Component c)
        {
            if (c is MonoBehaviour mb && mb.onEnabledCalled)
            {
                mb.onEnabledCalled = false;
                Messages.Call(mb, "OnDisable");
            }
        }

        internal static void RefreshEnabled(Behaviour b)
        {
            if (b.enabled) Activate(b); else Deactivate(b);
        }

        /// <summary>Brings the subtree's behaviours in line with activeInHierarchy.</summary>
        internal static void RefreshActive(GameObject go)
        {
            if (go.isAsset || go.destroyed) return;
            Register(go);
            bool live = go.activeInHierarchy;
            foreach (Component c in go.components.ToArray())
            {
                if (live) Activate(c);
                else { Deactivate(c); if (c is MonoBehaviour mb) StopAllCoroutines(mb); }
            }
            foreach (Transform child in go.transformRef.children.ToArray()) RefreshActive(child.go);
        }

        // ---- destroy ----
        internal static void ScheduleDestroy(Object obj, float t)
        {
            pendingDestroy.Add((obj, Time.time + t));
        }

        static void ProcessDestroy()
        {
            var due = pendingDestroy.Where(p => p.time <= Time.time).ToList();
            pendingDestroy.RemoveAll(p => p.time <= Time.time);
            foreach (var p in due) DestroyNow(p.obj);
            objects.RemoveAll(g => g.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            if (obj is GameObject go) DestroyGameObject(go, true);
            else if (obj is Transform t) DestroyGameObject(t.go, true);
            else if (obj is Component c)
            {
                DestroyComponent(c);
                c.go?.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        static void DestroyGameObject(GameObject go, bool detach)
        {
            if (go.destroyed) return;
            foreach (Transform child in go.transformRef.children.ToArray()) DestroyGameObject(child.go, false);
            foreach (Component c in go.components.ToArray()) DestroyComponent(c);
            go.destroyed = true;
            if (detach)
            {
                if (go.transformRef.parentRef != null) go.transformRef.parentRef.children.Remove(go.transformRef);
                else SceneRegistry.RemoveRoot(go);
            }
        }

        static void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            if (c is MonoBehaviour mb)
            {
                Deactivate(mb);
                StopAllCoroutines(mb);
                if (mb.awakened) Messages.Call(mb, "OnDestroy");
            }
            if (c is Collider col) Physics.Unregister(col);
            c.destroyed = true;
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner, start = routine };
            co.routines.Push(routine);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static IEnumerator InvokeLater(MonoBehaviour mb, string method, float time)
        {
            yield return new WaitForSeconds(time);
            Messages.Call(mb, method);
        }

        internal static void StopCoroutine(Coroutine co) { if (co != null) { co.done = true; coroutines.Remove(co); } }
        internal static void StopCoroutine(MonoBehaviour mb, IEnumerator routine)
        {
            foreach (Coroutine co in coroutines.Where(c => c.owner == mb && c.start == routine).ToArray()) StopCoroutine(co);
        }
        internal static void StopAllCoroutines(MonoBehaviour mb)
        {
            foreach (Coroutine co in coroutines.Where(c => ReferenceEquals(c.owner, mb)).ToArray()) StopCoroutine(co);
        }

        static bool Ready(Coroutine co)
        {
            switch (co.waitingFor)
            {
                case WaitForSeconds _: return Time.time >= co.resumeTime;
                case AsyncOperation op: return op.isDone;
                case Coroutine inner: return inner.done;
                default: return true;
            }
        }

        static void StepCoroutines(Func<Coroutine, bool> kind)
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.done || !kind(co)) continue;
                if (co.owner == null || !co.owner.gameObject.activeInHierarchy) { StopCoroutine(co); continue; }
                if (Ready(co)) Advance(co);
            }
        }

        static void Advance(Coroutine co)
        {
            while (co.routines.Count > 0)
            {
                IEnumerator e = co.routines.Peek();
                bool more;
                try { more = e.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); co.routines.Clear(); break; }
                if (!more) { co.routines.Pop(); if (co.routines.Count > 0) continue; break; }
                object y = e.Current;
                if (y is IEnumerator nested) { co.routines.Push(nested); continue; }
                co.waitingFor = y;
                if (y is WaitForSeconds w) co.resumeTime = Time.time + w.seconds;
                return;
            }
            co.done = true;
            coroutines.Remove(co);
        }
    }

    /// <summary>Finds and calls the message methods by reflection (private or public, virtual dispatch).</summary>
    public static class Messages
    {
        static readonly Dictionary<(Type, string), MethodInfo> cache = new Dictionary<(Type, string), MethodInfo>();

        static MethodInfo Find(Type type, string name)
        {
            if (cache.TryGetValue((type, name), out MethodInfo m)) return m;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(x => x.Name == name && x.GetParameters().Length <= 1 && !x.IsGenericMethod)
                    .OrderBy(x => x.GetParameters().Length).FirstOrDefault();
                if (m != null) break;
            }
            cache[(type, name)] = m;
            return m;
        }

        public static bool Has(MonoBehaviour mb, string name) => Find(mb.GetType(), name) != null;

        /// <summary>Calls the message; an exception in it is logged, as Unity does, and the loop goes on.</summary>
        public static object Call(MonoBehaviour mb, string name, params object[] args)
        {
            MethodInfo m = Find(mb.GetType(), name);
            if (m == null) return null;
            object[] a = m.GetParameters().Length == 0 ? null : new object[] { args != null && args.Length > 0 ? args[0] : null };
            try { return m.Invoke(mb, a); }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); return null; }
        }
    }

    public static class Time
    {
        static float scaledDelta, unscaledDelta;
        internal static bool inFixedStep;
        static float fixedDelta = 0.02f;
        /// <summary>
        /// During FixedUpdate this still reports frame time. Unity's Time.time returns fixedTime
        /// inside the fixed step.
        /// </summary>
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float fixedTime { get; internal set; }
        public static float timeScale { get; set; } = 1;
        public static float fixedDeltaTime { get => fixedDelta; set => fixedDelta = value; }
        public static float deltaTime => inFixedStep ? fixedDelta : scaledDelta;
        public static float unscaledDeltaTime => unscaledDelta;
        /// <summary>
        /// This is unscaled game time, advancing 1/60 s per Frame(), not the wall-clock time Unity
        /// reports.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;
        internal static float levelLoadTime;
        public static int frameCount { get; private set; }
        public static int renderedFrameCount => frameCount;

        internal static void ResetClock()
        {
            time = unscaledTime = fixedTime = levelLoadTime = 0; frameCount = 0; timeScale = 1; fixedDelta = 0.02f;
            scaledDelta = unscaledDelta = 0; inFixedStep = false;
        }
        internal static void BeginFrame()
        {
            frameCount++;
            unscaledDelta = Engine.FrameTime;
            scaledDelta = Engine.FrameTime * timeScale;
            unscaledTime += unscaledDelta;
            time += scaledDelta;
        }
    }

    public static class Debug
    {
        /// <summary>
        /// Always true in this stub, while Unity gives true only in the editor and in development
        /// builds.
        /// </summary>
        public static bool isDebugBuild => true;
        public static bool printLogs = true;
        static void Write(string kind, object message)
        {
            string line = kind + message;
            if (printLogs) Console.WriteLine(line);
        }
        public static void Log(object message) => Write("", message);
        public static void Log(object message, Object context) => Write("", message);
        public static void LogWarning(object message) => Write("Warning: ", message);
        public static void LogError(object message) => Write("Error: ", message);
        public static void LogException(Exception e) => Write("Exception: ", e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
        public static void Break() { }
        public static void DrawLine(Vector3 a, Vector3 b) { }
        public static void DrawLine(Vector3 a, Vector3 b, Color c) { }
        public static void DrawLine(Vector3 a, Vector3 b, Color c, float d) { }
        public static void DrawRay(Vector3 a, Vector3 b) { }
        public static void DrawRay(Vector3 a, Vector3 b, Color c) { }
        public static void DrawRay(Vector3 a, Vector3 b, Color c, float d) { }
        public static void DrawRay(Vector3 a, Vector3 b, Color c, float d, bool depth) { }
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly Dictionary<KeyCode, int> downFrame = new Dictionary<KeyCode, int>();
        static readonly Dictionary<KeyCode, int> upFrame = new Dictionary<KeyCode, int>();
        public static Vector3 mousePosition { get; set; }

        internal static void Reset() { held.Clear(); downFrame.Clear(); upFrame.Clear(); mousePosition = Vector3.zero; }
        /// <summary>Presses a key: it is down from the next frame on.</summary>
        public static void Press(KeyCode key) { if (held.Add(key)) downFrame[key] = Time.frameCount + 1; }
        public static void Release(KeyCode key) { if (held.Remove(key)) upFrame[key] = Time.frameCount + 1; }
        public static bool GetKeyDown(KeyCode key) => downFrame.TryGetValue(key, out int f) && f == Time.frameCount;
    }

    public enum KeyCode
    {
        /// <summary>
        /// Members are numbered from 0 in this order, so casting a key to int gives other numbers
        /// than in Unity, where Backspace is 8 and A is 97.
        /// </summary>
        None, Backspace, Tab, Return, Escape, Space, Delete, Home, End, Pause, Insert, PageUp, PageDown,
        UpArrow, DownArrow, LeftArrow, RightArrow,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Keypad0, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt, Mouse0, Mouse1, Mouse2
    }

    /// <summary>Real PlayerPrefs, kept in the file PlayerPrefs.txt in the working directory.</summary>
    public static class PlayerPrefs
    {
        const string FileName = "PlayerPrefs.txt";
        static Dictionary<string, string> values;

        static Dictionary<string, string> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, string>();
                if (System.IO.File.Exists(FileName))
                    foreach (string line in System.IO.File.ReadAllLines(FileName))
                    {
                        int i = line.IndexOf('\t');
                        if (i > 0) values[line.Substring(0, i)] = line.Substring(i + 1);
                    }
                return values;
            }
        }
        internal static void Reload() { values = null; }
        /// <summary>
        /// Every SetInt or SetFloat rewrites the whole file at once. Unity keeps changes in memory
        /// until Save or quit.
        /// </summary>
        static void Set(string key, string kind, string v) { Values[key] = kind + ":" + v; Save(); }
        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int def) => Values.TryGetValue(key, out string v) && v.StartsWith("i:") && int.TryParse(v.Substring(2), out int r) ? r : def;
        public static float GetFloat(string key) => GetFloat(key, 0);
        public static float GetFloat(string key, float def) => Values.TryGetValue(key, out string v) && v.StartsWith("f:") && float.TryParse(v.Substring(2), System.Globalization.NumberStyles.Float, Fmt.Inv, out float r) ? r : def;
        public static void SetInt(string key, int v) => Set(key, "i", v.ToString(Fmt.Inv));
        public static void SetFloat(string key, float v) => Set(key, "f", v.ToString("R", Fmt.Inv));
        public static void Save()
        {
            System.IO.File.WriteAllLines(FileName, Values.Select(kv => kv.Key + "\t" + kv.Value));
        }
    }

    public enum ThreadPriority { Low, BelowNormal, Normal, High }
    public enum RuntimePlatform { LinuxPlayer, WindowsPlayer, OSXPlayer }

    public static class Application
    {
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static int targetFrameRate { get; set; } = -1;
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;
        /// <summary>
        /// Platform and version are fixed values here, not the running platform and project setting
        /// that Unity reports.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static string version => "1.0";
        public static string lastOpenedURL { get; private set; }
        /// <summary>
        /// No browser is opened; the URL is only recorded and logged.
        /// </summary>
        public static void OpenURL(string url) { lastOpenedURL = url; Debug.Log("Open URL: " + url); }
        /// <summary>
        /// Quit only raises a flag that stops Engine.Run before its next frame. The current frame
        /// and any direct Frame() calls still run.
        /// </summary>
        public static void Quit() { Engine.quitRequested = true; Debug.Log("Application.Quit"); }
        public static string loadedLevelName => SceneManagement.SceneManager.GetActiveScene().name;
        public static void LoadLevelAdditive(string name) => SceneManagement.SceneManager.LoadScene(name, SceneManagement.LoadSceneMode.Additive);
        public static AsyncOperation LoadLevelAdditiveAsync(string name) => SceneManagement.SceneManager.LoadSceneAsync(name, SceneManagement.LoadSceneMode.Additive);
    }

    public struct Resolution
    {
        public int width, height, refreshRate;
        public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
    }


    public static class Screen
    {
        /// <summary>
        /// Width and height start at 1280 by 720 and change only through SetResolution. They do not
        /// follow the real window size as in Unity.
        /// </summary>
        public static int width { get; private set; } = 1280;
        public static int height { get; private set; } = 720;
        public static bool fullScreen { get; set; } = true;
        /// <summary>
        /// This is a fixed list of three modes, not the display's supported ones.
        /// </summary>
        public static Resolution[] resolutions => new[]
        {
            new Resolution { width = 1024, height = 768, refreshRate = 60 },
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 },
        };
        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };
        /// <summary>
        /// The new size shows at once, whereas Unity applies a resolution change only when the
        /// current frame finishes.
        /// </summary>
        public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; }
        /// <summary>
        /// The refresh rate argument is ignored, and currentResolution always reports 60.
        /// </summary>
        public static void SetResolution(int w, int h, bool full, int rate) => SetResolution(w, h, full);
    }

    public enum CursorLockMode { None, Locked, Confined }
    public enum CursorMode { Auto, ForceSoftware }

    public static class Cursor
    {
        /// <summary>
        /// Setting visible or lockState only stores the value; no real cursor is hidden or locked.
        /// </summary>
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    public static class QualitySettings
    {
        static int level = 3;
        public static string[] names => new[] { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };
        public static int GetQualityLevel() => level;
        public static void SetQualityLevel(int index) => level = Mathf.Clamp(index, 0, names.Length - 1);
        /// <summary>
        /// applyExpensiveChanges is ignored.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) => SetQualityLevel(index);
    }
}
