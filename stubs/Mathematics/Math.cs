// Stand-in for Unity.Mathematics' math and float3 (not Unity's code).
using System;
using System.Globalization;

namespace Unity.Mathematics
{
    [Serializable]
    public struct float3 : IEquatable<float3>
    {
        public float x, y, z;
        public float3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public float3(float v) { x = y = z = v; }
        public static readonly float3 zero = default;
        public static float3 operator +(float3 a, float3 b) => new float3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static float3 operator -(float3 a, float3 b) => new float3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static float3 operator *(float3 a, float3 b) => new float3(a.x * b.x, a.y * b.y, a.z * b.z);
        public static float3 operator /(float3 a, float3 b) => new float3(a.x / b.x, a.y / b.y, a.z / b.z);
        public static float3 operator +(float3 a, float b) => new float3(a.x + b, a.y + b, a.z + b);
        public static float3 operator -(float3 a, float b) => new float3(a.x - b, a.y - b, a.z - b);
        public static float3 operator *(float3 a, float b) => new float3(a.x * b, a.y * b, a.z * b);
        public static float3 operator /(float3 a, float b) => new float3(a.x / b, a.y / b, a.z / b);
        public static float3 operator +(float a, float3 b) => b + a;
        public static float3 operator -(float a, float3 b) => new float3(a - b.x, a - b.y, a - b.z);
        public static float3 operator *(float a, float3 b) => b * a;
        public static float3 operator /(float a, float3 b) => new float3(a / b.x, a / b.y, a / b.z);
        public static float3 operator -(float3 a) => new float3(-a.x, -a.y, -a.z);
        public static implicit operator float3(float v) => new float3(v);
        public static implicit operator float3(UnityEngine.Vector3 v) => new float3(v.x, v.y, v.z);
        public static implicit operator UnityEngine.Vector3(float3 v) => new UnityEngine.Vector3(v.x, v.y, v.z);
        /// <summary>
        /// Equality comes only from Equals, which compares each component exactly; this stub has no
        /// == operator, whereas Unity.Mathematics' float3 defines one that compares per component
        /// and returns a bool3.
        /// </summary>
        public bool Equals(float3 o) => x == o.x && y == o.y && z == o.z;
        public override bool Equals(object o) => o is float3 f && Equals(f);
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "float3({0}f, {1}f, {2}f)", x, y, z);
    }

    public static class math
    {
        public const float PI = MathF.PI;
        public static int abs(int v) => Math.Abs(v);
        public static float abs(float v) => MathF.Abs(v);
        public static float3 abs(float3 v) => new float3(MathF.Abs(v.x), MathF.Abs(v.y), MathF.Abs(v.z));
        public static int min(int a, int b) => a < b ? a : b;
        public static float min(float a, float b) => MathF.Min(a, b);
        public static float3 min(float3 a, float3 b) => new float3(MathF.Min(a.x, b.x), MathF.Min(a.y, b.y), MathF.Min(a.z, b.z));
        public static int max(int a, int b) => a > b ? a : b;
        public static float max(float a, float b) => MathF.Max(a, b);
        public static float3 max(float3 a, float3 b) => new float3(MathF.Max(a.x, b.x), MathF.Max(a.y, b.y), MathF.Max(a.z, b.z));
        public static int clamp(int v, int lo, int hi) => max(lo, min(hi, v));
        public static float clamp(float v, float lo, float hi) => max(lo, min(hi, v));
        public static float3 clamp(float3 v, float3 lo, float3 hi) => max(lo, min(hi, v));
        public static float floor(float v) => MathF.Floor(v);
        public static float3 floor(float3 v) => new float3(MathF.Floor(v.x), MathF.Floor(v.y), MathF.Floor(v.z));
        public static float ceil(float v) => MathF.Ceiling(v);
        public static float3 ceil(float3 v) => new float3(MathF.Ceiling(v.x), MathF.Ceiling(v.y), MathF.Ceiling(v.z));
        public static float lerp(float a, float b, float t) => a + (b - a) * t;
        public static float3 lerp(float3 a, float3 b, float t) => a + (b - a) * t;
        public static float3 lerp(float3 a, float3 b, float3 t) => a + (b - a) * t;
        public static float dot(float3 a, float3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static float length(float3 v) => MathF.Sqrt(dot(v, v));
        public static float distance(float3 a, float3 b) => length(a - b);
    }
}
