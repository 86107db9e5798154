// Stand-in for Unity's UnityEngine.Transform and RectTransform (not Unity's code).
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform parentT;
        internal readonly List<Transform> children = new();
        Vector3 lp;
        Quaternion lr = Quaternion.identity;
        Vector3 ls = Vector3.one;

        public Vector3 localPosition { get => lp; set => lp = value; }
        public Quaternion localRotation { get => lr; set => lr = value; }
        public Vector3 localScale { get => ls; set => ls = value; }
        public Transform parent { get => parentT; set => SetParent(value, true); }
        public Transform root { get { var t = this; while (t.parentT != null) t = t.parentT; return t; } }
        public Vector3 position
        {
            get => parentT == null ? lp : parentT.TransformPoint(lp);
            set => lp = parentT == null ? value : parentT.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parentT == null ? lr : parentT.rotation * lr;
            set => lr = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value;
        }
        /// <summary>
        /// The stub multiplies scales one component at a time and ignores the parent's rotation.
        /// Unity's lossyScale takes rotated and skewed parents into account.
        /// </summary>
        public Vector3 lossyScale => parentT == null ? ls : Vector3.Scale(parentT.lossyScale, ls);
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 right => rotation * Vector3.right;

        public Vector3 TransformPoint(Vector3 p)
        {
            var q = lp + lr * Vector3.Scale(ls, p);
            return parentT == null ? q : parentT.TransformPoint(q);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var q = Quaternion.Inverse(lr) * ((parentT == null ? p : parentT.InverseTransformPoint(p)) - lp);
            return Unscale(q, ls);
        }
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        static float Div(float a, float b) => b == 0 ? 0 : a / b;
        static Vector3 Unscale(Vector3 v, Vector3 s) => new Vector3(Div(v.x, s.x), Div(v.y, s.y), Div(v.z, s.z));

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public Transform Find(string path)
        {
            var t = this;
            foreach (var part in path.Split('/'))
                if ((t = t.children.FirstOrDefault(c => c.gameObject.name == part)) == null) return null;
            return t;
        }
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, parentT)) return;
            for (var t = p; t != null; t = t.parentT) if (ReferenceEquals(t, this)) return;
            var wp = position; var wr = rotation; var wsc = lossyScale;
            parentT?.children.Remove(this);
            parentT = null;
            if (p != null) Attach(p);
            if (worldPositionStays)
            {
                position = wp; rotation = wr;
                ls = p == null ? wsc : Unscale(wsc, p.lossyScale);
            }
            if (p != null) gameObject.SetSceneTree(p.gameObject.sceneData);
            Engine.RefreshTree(gameObject);
        }
        internal void Attach(Transform p) { parentT = p; p.children.Add(this); }

        internal Transform ToRect()
        {
            var r = (RectTransform)gameObject.Make(typeof(RectTransform));
            r.lp = lp; r.lr = lr; r.ls = ls; r.parentT = parentT;
            if (parentT != null) parentT.children[parentT.children.IndexOf(this)] = r;
            r.children.AddRange(children);
            foreach (var c in children) c.parentT = r;
            gameObject.components[0] = r;
            destroyed = true;
            return r;
        }
    }

    public class RectTransform : Transform
    {
        /// <summary>
        /// This is a plain stored value in the stub, with no anchors or layout behind it, unlike
        /// Unity's RectTransform, where sizeDelta is tied to anchors and the parent rectangle.
        /// </summary>
        public Vector2 sizeDelta { get; set; }
    }
}
