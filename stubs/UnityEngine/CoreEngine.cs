// Stand-in host API driving the UnityEngine stand-in: scenes, frame loop, lifecycle messages (not a Unity type).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal sealed class SceneData
    {
        public readonly string name;
        public readonly bool implicitScene;
        public bool loaded;
        public SceneData(string name, bool implicitScene = false) { this.name = name; this.implicitScene = implicitScene; }
    }

    public static class Engine
    {
        public static event Action Resetting;
        public static event Action FrameStarted;
        public static event Action Updated;
        public static event Action LateUpdated;
        public static event Action FrameEnded;

        internal const int Awake = 0, OnEnable = 1, Start = 2, Update = 3, FixedUpdate = 4, LateUpdate = 5, OnGUI = 6, OnDisable = 7, OnDestroy = 8;
        static readonly string[] names = { "Awake", "OnEnable", "Start", "Update", "FixedUpdate", "LateUpdate", "OnGUI", "OnDisable", "OnDestroy" };
        static readonly Dictionary<Type, MethodInfo[]> messages = new();

        internal static readonly List<GameObject> objects = new();
        internal static readonly List<SceneData> scenes = new();
        internal static SceneData active, building;
        internal static int noScene;
        internal static readonly List<Coroutine> routines = new();
        static readonly Dictionary<string, Action> registered = new();
        static readonly List<Object> destroyQueue = new();
        static readonly List<(Object obj, double due)> timed = new();
        static readonly List<(AsyncOperation op, Action run)> ops = new();
        static double fixedAcc;

        public static IEnumerable<GameObject> SceneObjects =>
            objects.Where(g => !g.destroyed && g.sceneData != null && g.sceneData.loaded).ToArray();

        public static void RegisterScene(string name, Action build) => registered[name] = build;
        internal static bool IsRegistered(string name) => registered.ContainsKey(name);

        public static void LoadScene(string name)
        {
            if (!registered.TryGetValue(name, out var build)) throw new ArgumentException($"Scene '{name}' is not registered.");
            var s = new SceneData(name);
            scenes.Add(s);
            if (active == null || active.implicitScene)
            {
                if (active != null && !objects.Any(g => g.sceneData == active && !g.destroyed)) scenes.Remove(active);
                active = s;
            }
            var prev = building;
            building = s;
            try
            {
                build?.Invoke();
                s.loaded = true;
                foreach (var g in objects.ToArray()) if (g.sceneData == s && g.transform.parentT == null) RefreshTree(g);
            }
            finally { building = prev; }
        }

        internal static void Unload(SceneData s)
        {
            if (!scenes.Contains(s)) return;
            foreach (var g in objects.ToArray()) if (g.sceneData == s && g.transform.parentT == null) DestroyNow(g);
            s.loaded = false;
            scenes.Remove(s);
            if (active == s) active = scenes.FirstOrDefault();
            objects.RemoveAll(g => g.destroyed);
        }

        internal static void Queue(AsyncOperation op, Action run) => ops.Add((op, run));

        internal static SceneData TargetScene()
        {
            if (noScene > 0) return null;
            if (building != null) return building;
            if (active == null) { active = new SceneData("Untitled", true) { loaded = true }; scenes.Add(active); }
            return active;
        }

        public static GameObject Prefab(string name, Action<GameObject> build = null)
        {
            noScene++;
            try { var g = new GameObject(name); build?.Invoke(g); return g; }
            finally { noScene--; }
        }

        public static void Frame()
        {
            Time.frameCount++;
            // Every frame lasts exactly 1/60 s of unscaled time, whereas Unity measures the real
            // time between frames.
            Time.unscaledDeltaTime = 1f / 60f;
            Time.deltaTimeField = Time.unscaledDeltaTime * Time.timeScale;
            Time.timeD += Time.deltaTimeField;
            Time.unscaledD += Time.unscaledDeltaTime;
            FrameStarted?.Invoke();
            var pending = ops.ToArray();
            ops.Clear();
            foreach (var (op, run) in pending)
            {
                try { run(); } catch (Exception e) { Debug.LogException(e); }
                op.Finish();
            }
            StartPass();
            fixedAcc += Time.deltaTimeField;
            while (fixedAcc >= Time.fixedDeltaTime - 1e-7)
            {
                fixedAcc -= Time.fixedDeltaTime;
                Time.inFixed = true;
                try { Each(FixedUpdate); } finally { Time.inFixed = false; }
            }
            StartPass();
            Each(Update);
            Updated?.Invoke();
            Routines(false);
            Each(LateUpdate);
            LateUpdated?.Invoke();
            // OnGUI is sent once per frame with no GUI event, whereas Unity calls it several times
            // per frame for layout, repaint and input events.
            Each(OnGUI);
            Routines(true);
            for (int i = timed.Count - 1; i >= 0; i--)
                if (timed[i].due <= Time.timeD + 1e-7) { destroyQueue.Add(timed[i].obj); timed.RemoveAt(i); }
            while (destroyQueue.Count > 0)
            {
                var o = destroyQueue[0];
                destroyQueue.RemoveAt(0);
                DestroyNow(o);
            }
            objects.RemoveAll(g => g.destroyed);
            FrameEnded?.Invoke();
        }

        public static void Run(float seconds)
        {
            double left = seconds;
            while (left > 1e-6)
            {
                Frame();
                left -= Time.timeScale > 0 ? Time.deltaTimeField : Time.unscaledDeltaTime;
            }
        }

        public static void Reset()
        {
            Resetting?.Invoke();
            foreach (var g in objects) { g.destroyed = true; foreach (var c in g.components) c.destroyed = true; }
            objects.Clear(); scenes.Clear(); registered.Clear(); routines.Clear();
            destroyQueue.Clear(); timed.Clear(); ops.Clear();
            active = building = null;
            noScene = 0;
            fixedAcc = 0;
            Object.nextId = 0;
            Time.ResetState();
            Application.ResetState();
            PlayerPrefs.ResetState();
        }

        static MethodInfo[] Messages(Type type)
        {
            if (messages.TryGetValue(type, out var m)) return m;
            m = new MethodInfo[names.Length];
            for (int i = 0; i < names.Length; i++)
                for (var t = type; t != null && t != typeof(Object) && m[i] == null; t = t.BaseType)
                    m[i] = t.GetMethod(names[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return messages[type] = m;
        }

        internal static object Send(object target, int msg)
        {
            var mi = Messages(target.GetType())[msg];
            if (mi == null) return null;
            try { return mi.Invoke(target, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
        }

        static bool Live(GameObject g) => !g.destroyed && g.sceneData != null && g.sceneData.loaded && g.activeInHierarchy;

        internal static void Refresh(Component c)
        {
            if (c.destroyed) return;
            var g = c.gameObject;
            if (!c.awoken && Live(g)) { c.awoken = true; Send(c, Awake); }
            bool on = !c.destroyed && Live(g) && (!(c is Behaviour b) || b.enabledField);
            if (on && !c.onEnabled) { c.onEnabled = true; Send(c, OnEnable); }
            else if (!on && c.onEnabled)
            {
                c.onEnabled = false;
                Send(c, OnDisable);
                if (!g.activeInHierarchy && c is MonoBehaviour mb) mb.StopAllCoroutines();
            }
        }

        internal static void RefreshTree(GameObject g)
        {
            foreach (var c in g.components.ToArray()) Refresh(c);
            foreach (var ch in g.transform.children.ToArray()) RefreshTree(ch.gameObject);
        }

        static void StartPass()
        {
            foreach (var g in objects.ToArray())
                for (int i = 0; i < g.components.Count; i++)
                {
                    var c = g.components[i];
                    if (!c.onEnabled || c.started || c.destroyed) continue;
                    c.started = true;
                    if (Send(c, Start) is IEnumerator e && c is MonoBehaviour mb) mb.StartCoroutine(e);
                }
        }

        static void Each(int msg)
        {
            foreach (var g in objects.ToArray())
                for (int i = 0; i < g.components.Count; i++)
                {
                    var c = g.components[i];
                    if (c.onEnabled && c.started && !c.destroyed) Send(c, msg);
                }
        }

        static void Routines(bool endOfFrame)
        {
            foreach (var r in routines.ToArray())
            {
                if (r.done) continue;
                if (r.owner.destroyed || !r.owner.gameObject.activeInHierarchy) { r.done = true; continue; }
                if (r.Ready(endOfFrame)) r.Step();
            }
            routines.RemoveAll(r => r.done);
        }

        internal static void Destroy(Object o, float t)
        {
            if (ReferenceEquals(o, null) || o.destroyed) return;
            if (t > 0) timed.Add((o, Time.timeD + t));
            else if (!destroyQueue.Contains(o)) destroyQueue.Add(o);
        }

        internal static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            switch (o)
            {
                case GameObject g:
                    var tree = new List<GameObject>();
                    Collect(g, tree);
                    var comps = tree.SelectMany(x => x.components).ToArray();
                    foreach (var c in comps) if (c.onEnabled) { c.onEnabled = false; Send(c, OnDisable); }
                    foreach (var c in comps) if (c.awoken) Send(c, OnDestroy);
                    foreach (var x in tree) { x.destroyed = true; foreach (var c in x.components) c.destroyed = true; }
                    g.transform.parentT?.children.Remove(g.transform);
                    g.transform.parentT = null;
                    break;
                case Transform:
                    Debug.LogError("Destroying the Transform component is not allowed.");
                    break;
                case Component c:
                    if (c.onEnabled) { c.onEnabled = false; Send(c, OnDisable); }
                    if (c.awoken) Send(c, OnDestroy);
                    c.destroyed = true;
                    c.gameObject.components.Remove(c);
                    break;
                default:
                    o.destroyed = true;
                    break;
            }
        }

        static void Collect(GameObject g, List<GameObject> into)
        {
            into.Add(g);
            foreach (var ch in g.transform.children) Collect(ch.gameObject, into);
        }
    }

    public class YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new();
        internal bool done;
        int kind, frame;
        double until;
        Coroutine inner;
        AsyncOperation op;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; stack.Push(routine); }

        internal bool Ready(bool endOfFrame) => kind switch
        {
            0 => !endOfFrame && Time.frameCount >= frame,
            1 => !endOfFrame && Time.timeD >= until - 1e-7,
            2 => endOfFrame && Time.frameCount >= frame,
            3 => !endOfFrame && inner.done,
            _ => !endOfFrame && op.isDone,
        };

        internal void Step()
        {
            while (stack.Count > 0 && !done)
            {
                var e = stack.Peek();
                bool more;
                try { more = e.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); done = true; return; }
                if (!more) { stack.Pop(); continue; }
                switch (e.Current)
                {
                    case IEnumerator n: stack.Push(n); continue;
                    case WaitForSeconds w: kind = 1; until = Time.timeD + w.seconds; return;
                    case WaitForEndOfFrame: kind = 2; frame = Time.frameCount; return;
                    case Coroutine c: kind = 3; inner = c; return;
                    case AsyncOperation a: kind = 4; op = a; return;
                    default: kind = 0; frame = Time.frameCount + 1; return;
                }
            }
            done = true;
        }
    }
}
