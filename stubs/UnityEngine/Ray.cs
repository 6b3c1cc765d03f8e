// Stand-in for the Unity engine: Ray and RaycastHit (what the physics queries return).
namespace UnityEngine
{
    public struct Ray
    {
        internal Vector3 origin;
        internal Vector3 direction;

        internal Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }

        internal Vector3 GetPoint(float distance) => origin + direction * distance;
    }

    public struct RaycastHit
    {
        internal Vector3 point;
        internal Vector3 normal;
        internal float distance;
        Collider _collider;

        public Collider collider { get => _collider; internal set => _collider = value; }
        public Transform transform => _collider != null ? _collider.transform : null;
        // The rigidbody the collider belongs to: on its own object or the nearest parent.
        public Rigidbody rigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    var rb = t.GetComponent(typeof(Rigidbody)) as Rigidbody;
                    if (rb != null) return rb;
                }
                return null;
            }
        }
    }
}
