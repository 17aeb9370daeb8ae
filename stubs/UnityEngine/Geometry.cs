// Stand-in for the Unity engine: Rect, Bounds, Ray, Plane, Matrix4x4 and LayerMask values.
using System;
using Newtonsoft.Json;

namespace UnityEngine
{
    /// <summary>
    /// Only the four fields here; Unity's Rect also offers properties such as center and methods
    /// such as Contains.
    /// </summary>
    [Serializable, JsonObject(MemberSerialization.Fields)]
    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    [Serializable, JsonObject(MemberSerialization.Fields)]
    public struct Bounds
    {
        Vector3 c, e;
        public Bounds(Vector3 center, Vector3 size) { c = center; e = size * 0.5f; }
        public Vector3 center { get => c; set => c = value; }
        public Vector3 size { get => e * 2f; set => e = value * 0.5f; }
        public Vector3 extents { get => e; set => e = value; }
        public Vector3 min { get => c - e; set => SetMinMax(value, max); }
        public Vector3 max { get => c + e; set => SetMinMax(min, value); }
        public void SetMinMax(Vector3 min, Vector3 max) { e = (max - min) * 0.5f; c = min + e; }
        public bool Contains(Vector3 p) =>
            p.x >= c.x - e.x && p.x <= c.x + e.x && p.y >= c.y - e.y && p.y <= c.y + e.y && p.z >= c.z - e.z && p.z <= c.z + e.z;
        public void Encapsulate(Vector3 p) => SetMinMax(Vector3.Min(min, p), Vector3.Max(max, p));
        public void Encapsulate(Bounds b) { Encapsulate(b.min); Encapsulate(b.max); }
        public Vector3 ClosestPoint(Vector3 p) => Vector3.Max(min, Vector3.Min(max, p));
        public float SqrDistance(Vector3 p) => (ClosestPoint(p) - p).sqrMagnitude;

        /// Slab test; distance is where the ray enters (0 when it starts inside).
        public bool IntersectRay(Ray ray, out float distance)
        {
            double t0 = 0, t1 = double.MaxValue;
            Vector3 lo = min, hi = max;
            for (int i = 0; i < 3; i++)
            {
                double o = ray.origin[i], d = ray.direction[i];
                if (Math.Abs(d) < 1e-9) { if (o < lo[i] || o > hi[i]) { distance = 0; return false; } continue; }
                double a = (lo[i] - o) / d, b = (hi[i] - o) / d;
                if (a > b) (a, b) = (b, a);
                t0 = Math.Max(t0, a); t1 = Math.Min(t1, b);
                if (t0 > t1) { distance = 0; return false; }
            }
            distance = (float)t0;
            return true;
        }
        public override string ToString() => $"Center: {c}, Extents: {e}";
    }

    public struct Ray
    {
        Vector3 o, d;
        public Ray(Vector3 origin, Vector3 direction) { o = origin; d = direction.normalized; }
        public Vector3 origin { get => o; set => o = value; }
        public Vector3 direction { get => d; set => d = value.normalized; }
        public Vector3 GetPoint(float distance) => o + d * distance;
    }

    public struct Plane
    {
        public Vector3 normal;
        public float distance;
        public Plane(Vector3 a, Vector3 b, Vector3 c) { normal = Vector3.Cross(b - a, c - a).normalized; distance = -Vector3.Dot(normal, a); }
        public bool GetSide(Vector3 p) => Vector3.Dot(normal, p) + distance > 0f;
    }

    /// <summary>
    /// Has no members here, unlike Unity's full 4x4 matrix.
    /// </summary>
    public struct Matrix4x4 { }

    /// <summary>
    /// Only the int conversions here; Unity also offers GetMask, NameToLayer and LayerToName.
    /// </summary>
    [Serializable]
    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
    }
}
