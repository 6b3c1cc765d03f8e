// Stand-in for the Unity engine: Bounds (axis-aligned boxes).
namespace UnityEngine
{
    /// <summary>
    /// Constructor, center, min, max and the methods are internal here, and extents and size
    /// read-only; in Unity all are public, and extents and size settable.
    /// </summary>
    public struct Bounds
    {
        internal Vector3 center;
        Vector3 _extents;

        internal Bounds(Vector3 center, Vector3 size) { this.center = center; _extents = size * 0.5f; }

        public Vector3 extents => _extents;
        public Vector3 size => _extents * 2f;
        internal Vector3 min => center - _extents;
        internal Vector3 max => center + _extents;

        internal bool Contains(Vector3 p)
        {
            Vector3 a = min, b = max;
            return p.x >= a.x && p.x <= b.x && p.y >= a.y && p.y <= b.y && p.z >= a.z && p.z <= b.z;
        }

        internal bool Intersects(Bounds o)
        {
            Vector3 a = min, b = max, c = o.min, d = o.max;
            return a.x <= d.x && b.x >= c.x && a.y <= d.y && b.y >= c.y && a.z <= d.z && b.z >= c.z;
        }

        internal void Encapsulate(Vector3 p)
        {
            Vector3 a = min, b = max;
            a = new Vector3(System.Math.Min(a.x, p.x), System.Math.Min(a.y, p.y), System.Math.Min(a.z, p.z));
            b = new Vector3(System.Math.Max(b.x, p.x), System.Math.Max(b.y, p.y), System.Math.Max(b.z, p.z));
            center = (a + b) * 0.5f;
            _extents = (b - a) * 0.5f;
        }
    }
}
