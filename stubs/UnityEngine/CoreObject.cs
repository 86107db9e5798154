// Stand-in for Unity's UnityEngine.Object, GameObject, Component, Behaviour, MonoBehaviour, ScriptableObject (not Unity's code).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum FindObjectsInactive { Exclude, Include }
    public enum FindObjectsSortMode { None, InstanceID }

    public class Object
    {
        internal static int nextId;
        internal int id = ++nextId;
        internal bool destroyed;
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        public virtual string name { get; set; } = "";
        public override string ToString() => $"{name} ({GetType().FullName})";
        static bool Dead(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b) => Dead(a) ? Dead(b) : !Dead(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !Dead(o);
        public override bool Equals(object o) => o is Object x ? this == x : o == null && destroyed;
        public override int GetHashCode() => id;

        protected internal virtual Object CloneAsset()
        {
            var c = (Object)MemberwiseClone();
            for (var t = GetType(); t != typeof(Object); t = t.BaseType)
                foreach (var f in t.GetFields(Fields))
                {
                    var v = f.GetValue(c);
                    if (v is Array a) f.SetValue(c, a.Clone());
                    else if (v != null && IsList(v.GetType())) f.SetValue(c, Activator.CreateInstance(v.GetType(), v));
                }
            return c;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, false, default, default);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, false, default, default);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone(original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Clone(original, parent, true, position, rotation);

        public static void Destroy(Object obj) => Engine.Destroy(obj, 0f);
        public static void Destroy(Object obj, float t) => Engine.Destroy(obj, t);

        public static T FindFirstObjectByType<T>() where T : Object => Found<T>(false).FirstOrDefault();
        public static T FindFirstObjectByType<T>(FindObjectsInactive inactive) where T : Object => Found<T>(inactive == FindObjectsInactive.Include).FirstOrDefault();
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sort) where T : Object => FindObjectsByType<T>(FindObjectsInactive.Exclude, sort);
        public static T[] FindObjectsByType<T>(FindObjectsInactive inactive, FindObjectsSortMode sort) where T : Object
        {
            var all = Found<T>(inactive == FindObjectsInactive.Include);
            return (sort == FindObjectsSortMode.InstanceID ? all.OrderBy(o => o.id) : all).ToArray();
        }

        static IEnumerable<T> Found<T>(bool inactive) where T : Object
        {
            foreach (var g in Engine.objects.ToArray())
            {
                if (g.destroyed || g.sceneData == null || !g.sceneData.loaded || !(inactive || g.activeInHierarchy)) continue;
                if (g is T gt) yield return gt;
                foreach (var c in g.components.ToArray()) if (c is T t && !c.destroyed) yield return t;
            }
        }

        static Object Clone(Object original, Transform parent, bool pose, Vector3 pos, Quaternion rot)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null)
            {
                var a = original.CloneAsset();
                a.id = ++nextId; a.destroyed = false; a.name = original.name + "(Clone)";
                (a as ScriptableObject)?.Wake();
                return a;
            }
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject root;
            Engine.noScene++;
            try { root = CopyTree(src, map); } finally { Engine.noScene--; }
            foreach (var p in map) if (p.Key is Component c) CopyFields(c, (Component)p.Value, map);
            root.name = src.name + "(Clone)";
            var rt = root.transform;
            if (parent != null) rt.SetParent(parent, false);
            else if (!pose) { rt.localPosition = src.transform.position; rt.localRotation = src.transform.rotation; }
            if (pose) { rt.position = pos; rt.rotation = rot; }
            root.SetSceneTree(parent != null ? parent.gameObject.sceneData : Engine.TargetScene());
            Engine.RefreshTree(root);
            return original is GameObject ? root : map[original];
        }

        static GameObject CopyTree(GameObject s, Dictionary<Object, Object> map)
        {
            var g = new GameObject(s.name, s.transform is RectTransform) { tag = s.tag, layer = s.layer };
            g.activeSelfField = s.activeSelfField;
            map[s] = g;
            map[s.transform] = g.transform;
            g.transform.localPosition = s.transform.localPosition;
            g.transform.localRotation = s.transform.localRotation;
            g.transform.localScale = s.transform.localScale;
            foreach (var c in s.components.Skip(1)) map[c] = g.Attach(g.Make(c.GetType()));
            foreach (var child in s.transform.children) CopyTree(child.gameObject, map).transform.Attach(g.transform);
            return g;
        }

        static readonly HashSet<Type> core = new() { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform) };

        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            if (from is Behaviour b) ((Behaviour)to).enabledField = b.enabledField;
            for (var t = from.GetType(); !core.Contains(t); t = t.BaseType) CopyDeclared(t, from, to, map, 0);
        }

        static void CopyDeclared(Type t, object from, object to, Dictionary<Object, Object> map, int depth)
        {
            bool stub = t.Assembly == typeof(Object).Assembly;
            foreach (var f in t.GetFields(Fields))
            {
                if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || !(stub || f.IsPublic || f.IsDefined(typeof(SerializeField), false))) continue;
                if (CopyValue(f.GetValue(from), map, depth, out var v)) f.SetValue(to, v);
            }
        }

        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        static bool CopyValue(object v, Dictionary<Object, Object> map, int depth, out object r)
        {
            r = v;
            if (v == null || v is string) return true;
            if (v is Object o) { if (map.TryGetValue(o, out var m)) r = m; return true; }
            var t = v.GetType();
            if (t.IsValueType) return true;
            if (v is Delegate d)
            {
                // Unlike Unity, which does not serialize delegate fields and so does not carry
                // them over on Instantiate, this stub copies each delegate into the clone. Any
                // invocation target that was also cloned is swapped for its copy.
                r = Delegate.Combine(d.GetInvocationList().Select(x => x.Target is Object ot && map.TryGetValue(ot, out var nt)
                    ? Delegate.CreateDelegate(x.GetType(), nt, x.Method) : x).ToArray());
                return true;
            }
            if (depth > 10) return false;
            if (v is Array a && a.Rank == 1)
            {
                var n = (Array)a.Clone();
                for (int i = 0; i < n.Length; i++) if (CopyValue(a.GetValue(i), map, depth + 1, out var e)) n.SetValue(e, i);
                r = n; return true;
            }
            if (IsList(t))
            {
                var l = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v) { CopyValue(e, map, depth + 1, out var x); l.Add(x); }
                r = l; return true;
            }
            if (!t.IsDefined(typeof(SerializableAttribute), false)) return false;
            var c = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                ? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
            for (var b = t; b != null && b != typeof(object); b = b.BaseType) CopyDeclared(b, v, c, map, depth + 1);
            r = c; return true;
        }
    }

    public sealed class GameObject : Object
    {
        internal static GameObject constructing;
        internal readonly List<Component> components = new();
        internal SceneData sceneData;
        internal bool activeSelfField = true;

        public GameObject() : this("New Game Object", false) { }
        public GameObject(string name) : this(name, false) { }
        public GameObject(string name, params Type[] components) : this(name, components.Contains(typeof(RectTransform)))
        {
            foreach (var t in components) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }
        internal GameObject(string name, bool rect)
        {
            this.name = name;
            sceneData = Engine.TargetScene();
            Attach(Make(rect ? typeof(RectTransform) : typeof(Transform)));
            Engine.objects.Add(this);
        }

        internal Component Make(Type t)
        {
            var prev = constructing;
            constructing = this;
            try { var c = (Component)Activator.CreateInstance(t, true); c.gameObject = this; return c; }
            finally { constructing = prev; }
        }
        internal Component Attach(Component c) { components.Add(c); return c; }
        internal void SetSceneTree(SceneData s) { sceneData = s; foreach (var c in transform.children) c.gameObject.SetSceneTree(s); }

        public Transform transform => (Transform)components[0];
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool activeInHierarchy => activeSelfField && (transform.parentT == null || transform.parentT.gameObject.activeInHierarchy);
        public void SetActive(bool value)
        {
            if (activeSelfField == value) return;
            activeSelfField = value;
            Engine.RefreshTree(this);
        }
        /// <summary>
        /// The stub only compares the strings, unlike Unity, which reports a tag that is not
        /// defined in the project instead of returning false.
        /// </summary>
        public bool CompareTag(string t) => tag == t;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type t)
        {
            if (typeof(Transform).IsAssignableFrom(t))
                return t == typeof(RectTransform) && !(transform is RectTransform) ? transform.ToRect() : t.IsInstanceOfType(transform) ? transform : null;
            foreach (RequireComponent r in t.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var req in r.types) if (req != null && GetComponent(req) == null) AddComponent(req);
            var c = Attach(Make(t));
            Engine.Refresh(c);
            return c;
        }

        public T GetComponent<T>() { foreach (var c in components) if (c is T t) return t; return default; }
        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T GetComponentInChildren<T>(bool includeInactive = false) => Tree<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Tree<T>(includeInactive).ToArray();
        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (var t = transform; t != null; t = t.parentT)
                if (includeInactive || t.gameObject.activeInHierarchy) { var c = t.gameObject.GetComponent<T>(); if (c != null) return c; }
            return default;
        }
        IEnumerable<T> Tree<T>(bool inactive)
        {
            if (!inactive && !activeInHierarchy) yield break;
            foreach (var c in components.OfType<T>().ToArray()) yield return c;
            foreach (var ch in transform.children.ToArray()) foreach (var c in ch.gameObject.Tree<T>(inactive)) yield return c;
        }

        public static GameObject FindGameObjectWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
        /// <summary>
        /// A tag that is not defined gives an empty result here, unlike Unity, which throws for an
        /// undefined tag.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.SceneObjects.Where(g => g.activeInHierarchy && g.tag == tag).ToArray();
    }

    public class Component : Object
    {
        internal bool awoken, onEnabled, started;
        protected Component() { gameObject = GameObject.constructing; }
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public bool CompareTag(string t) => gameObject.CompareTag(t);
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => gameObject.GetComponentInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        internal bool enabledField = true;
        public bool enabled
        {
            get => enabledField;
            set { if (enabledField == value) return; enabledField = value; Engine.Refresh(this); }
        }
        public bool isActiveAndEnabled => enabledField && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new ArgumentNullException(nameof(routine));
            var c = new Coroutine(this, routine);
            Engine.routines.Add(c);
            // Unlike Unity, which refuses with an error and returns null when the GameObject is
            // inactive, this stub starts the routine whatever the active state, and it runs the
            // first step at once.
            c.Step();
            return c;
        }
        public void StopAllCoroutines() { foreach (var r in Engine.routines) if (ReferenceEquals(r.owner, this)) r.done = true; }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var s = (ScriptableObject)Activator.CreateInstance(type, true);
            s.Wake();
            return s;
        }
        internal void Wake() { Engine.Send(this, Engine.Awake); Engine.Send(this, Engine.OnEnable); }
    }
}
