// Stand-in for Unity's UnityEngine.Shader, Material, Mesh, MeshFilter, Renderer, MeshRenderer, Camera, Screen, Light, Animator, Canvas (not Unity's code).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> found = new();
        static Shader() => Engine.Resetting += found.Clear;
        /// <summary>
        /// Any name yields a shader here, made on first request and reused after that. Unity's
        /// Shader.Find returns null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name)
        {
            if (!found.TryGetValue(name, out var s)) found[name] = s = new Shader { name = name };
            return s;
        }
    }

    public class Material : Object
    {
        readonly Dictionary<string, Texture> textures = new();
        readonly Dictionary<string, Vector4> vectors = new();
        readonly Dictionary<string, float> floats = new();
        public Shader shader { get; set; }
        public Material(Shader shader) { this.shader = shader; name = shader?.name ?? ""; }
        public Material(Material source)
        {
            shader = source.shader; name = source.name;
            textures = new(source.textures); vectors = new(source.vectors); floats = new(source.floats);
        }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public void SetTexture(string name, Texture value) => textures[name] = value;
        public Texture GetTexture(string name) => textures.TryGetValue(name, out var t) ? t : null;
        public void SetVector(string name, Vector4 value) => vectors[name] = value;
        public void SetFloat(string name, float value) => floats[name] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out var f) ? f : 0f;
        protected internal override Object CloneAsset() => new Material(this);
    }

    public class Mesh : Object
    {
        Vector3[] verts = new Vector3[0], norms = new Vector3[0];
        Vector2[] uv0 = new Vector2[0];
        List<int[]> subMeshes = new() { new int[0] };
        public Bounds bounds { get; set; }

        public Vector3[] vertices { get => (Vector3[])verts.Clone(); set => verts = (Vector3[])value.Clone(); }
        public Vector3[] normals { get => (Vector3[])norms.Clone(); set => norms = (Vector3[])value.Clone(); }
        public Vector2[] uv { get => (Vector2[])uv0.Clone(); set => uv0 = (Vector2[])value.Clone(); }
        public int[] triangles
        {
            get { var all = new List<int>(); foreach (var s in subMeshes) all.AddRange(s); return all.ToArray(); }
            set { subMeshes = new() { (int[])value.Clone() }; RecalculateBounds(); }
        }
        public int subMeshCount
        {
            get => subMeshes.Count;
            set
            {
                while (subMeshes.Count > value) subMeshes.RemoveAt(subMeshes.Count - 1);
                while (subMeshes.Count < value) subMeshes.Add(new int[0]);
            }
        }
        public void SetVertices(List<Vector3> inVertices) => verts = inVertices.ToArray();
        public void SetNormals(List<Vector3> inNormals) => norms = inNormals.ToArray();
        public void SetUVs(int channel, List<Vector2> uvs)
        {
            // Only channel 0 is kept, and other channels throw. Unity's Mesh accepts UV channels 0
            // to 7.
            if (channel != 0) throw new ArgumentException("Only UV channel 0 is kept by this stand-in");
            uv0 = uvs.ToArray();
        }
        public void SetTriangles(int[] tris, int submesh)
        {
            if (submesh < 0 || submesh >= subMeshes.Count) throw new IndexOutOfRangeException("Invalid submesh index");
            foreach (int i in tris) if (i < 0 || i >= verts.Length) throw new ArgumentException("Triangle index out of the vertex range");
            subMeshes[submesh] = (int[])tris.Clone();
            RecalculateBounds();
        }
        public void RecalculateBounds()
        {
            if (verts.Length == 0) { bounds = default; return; }
            var b = new Bounds(verts[0], Vector3.zero);
            foreach (var v in verts) b.Encapsulate(v);
            bounds = b;
        }
        protected internal override Object CloneAsset()
        {
            var m = (Mesh)base.CloneAsset();
            m.subMeshes = subMeshes.ConvertAll(s => (int[])s.Clone());
            return m;
        }
        internal static Bounds ToWorld(Transform t, Bounds local)
        {
            Vector3 mn = local.min, mx = local.max;
            var b = new Bounds(t.TransformPoint(mn), Vector3.zero);
            for (int i = 1; i < 8; i++)
                b.Encapsulate(t.TransformPoint(new Vector3((i & 1) != 0 ? mx.x : mn.x, (i & 2) != 0 ? mx.y : mn.y, (i & 4) != 0 ? mx.z : mn.z)));
            return b;
        }
    }

    public class MeshFilter : Component
    {
        [SerializeField] Mesh m_Mesh;
        /// <summary>
        /// mesh gives the same object as sharedMesh. Unity's MeshFilter.mesh instead makes and
        /// returns a copy of the shared mesh on first access.
        /// </summary>
        public Mesh mesh { get => m_Mesh; set => m_Mesh = value; }
        public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }
    }

    public class Renderer : Component
    {
        [SerializeField] Material[] m_Materials = new Material[0];
        public bool enabled { get; set; } = true;
        /// <summary>
        /// The getter copies only the array, and material below returns the shared material. In
        /// Unity, reading materials or material instantiates per-renderer copies.
        /// </summary>
        public Material[] materials { get => (Material[])m_Materials.Clone(); set => m_Materials = (Material[])(value ?? new Material[0]).Clone(); }
        public Material material { get => sharedMaterial; set => sharedMaterial = value; }
        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; }
        }
        public Bounds bounds
        {
            get
            {
                var mesh = GetComponent<MeshFilter>()?.sharedMesh;
                return mesh != null ? Mesh.ToWorld(transform, mesh.bounds) : new Bounds(transform.position, Vector3.zero);
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public static class Screen
    {
        /// <summary>
        /// A fixed 1280 by 720 is reported. Unity's Screen gives the current window or display
        /// resolution.
        /// </summary>
        public static int width => 1280;
        public static int height => 720;
    }

    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float aspect => (float)Screen.width / Screen.height;

        public static Camera main
        {
            get
            {
                foreach (var c in FindObjectsByType<Camera>(FindObjectsSortMode.InstanceID))
                    if (c.enabled && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        float TanHalf => Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        public Ray ScreenPointToRay(Vector3 pos)
        {
            float x = pos.x / Screen.width * 2f - 1f, y = pos.y / Screen.height * 2f - 1f;
            var local = new Vector3(x * TanHalf * aspect, y * TanHalf, 1f);
            var t = transform;
            return new Ray(t.position + t.rotation * (local * nearClipPlane), t.rotation * local);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float z = Mathf.Abs(local.z) < 1e-6f ? 1e-6f : local.z;
            return new Vector3(local.x / (z * TanHalf * aspect) * 0.5f + 0.5f, local.y / (z * TanHalf) * 0.5f + 0.5f, local.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var v = WorldToViewportPoint(position);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }
    }

    public enum LightType { Spot, Directional, Point, Area }

    public class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public LightType type { get; set; } = LightType.Directional;
    }

    public class Animator : Behaviour
    {
        [NonSerialized] Dictionary<string, object> parameters;
        Dictionary<string, object> Params => parameters ??= new Dictionary<string, object>();
        /// <summary>
        /// Any name is stored and read back. Unity's Animator only knows the parameters its
        /// controller defines and warns on other names.
        /// </summary>
        public void SetFloat(string name, float value) => Params[name] = value;
        public float GetFloat(string name) => Params.TryGetValue(name, out var v) && v is float f ? f : 0f;
    }

    public class Canvas : Behaviour { }
}
