// Stand-in for the Unity engine: physics (Rigidbody, colliders, joints, scene queries and contact messages).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        Vector3 v, w, dv, acc, dw, angAcc;
        float m = 1f;

        public Vector3 velocity { get => v; set => v = value; }
        public Vector3 angularVelocity { get => w; set => w = value; }
        public float mass { get => m; set => m = value; }
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public bool freezeRotation { get; set; }

        float M => Math.Max(m, 1e-7f);

        public void AddForce(Vector3 force) => AddForce(force, ForceMode.Force);
        public void AddForce(Vector3 force, ForceMode mode)
        {
            switch (mode)
            {
                case ForceMode.Impulse: dv += force / M; break;
                case ForceMode.VelocityChange: dv += force; break;
                case ForceMode.Acceleration: acc += force; break;
                default: acc += force / M; break;
            }
        }
        public void AddRelativeForce(Vector3 force) => AddForce(transform.rotation * force, ForceMode.Force);
        public void AddRelativeForce(Vector3 force, ForceMode mode) => AddForce(transform.rotation * force, mode);

        // Torques use the mass as a plain moment of inertia.
        public void AddTorque(Vector3 torque) => AddTorque(torque, ForceMode.Force);
        public void AddTorque(Vector3 torque, ForceMode mode)
        {
            switch (mode)
            {
                case ForceMode.Impulse: dw += torque / M; break;
                case ForceMode.VelocityChange: dw += torque; break;
                case ForceMode.Acceleration: angAcc += torque; break;
                default: angAcc += torque / M; break;
            }
        }
        public void AddRelativeTorque(Vector3 torque) => AddTorque(transform.rotation * torque, ForceMode.Force);
        public void AddRelativeTorque(Vector3 torque, ForceMode mode) => AddTorque(transform.rotation * torque, mode);

        // A force along the line from the point to the body, falling off linearly to zero at the radius.
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius)
        {
            Vector3 d = transform.position - explosionPosition;
            float dist = d.magnitude;
            if (explosionRadius > 0 && dist > explosionRadius) return;
            float scale = explosionRadius > 0 ? 1f - dist / explosionRadius : 1f;
            Vector3 dir = dist > 1e-6f ? d / dist : Vector3.up;
            AddForce(dir * (explosionForce * scale), ForceMode.Force);
        }

        /// <summary>
        /// Step never applies gravity, whatever useGravity holds, unlike Unity, which adds
        /// Physics.gravity to every non-kinematic body that uses gravity.
        /// </summary>
        internal void Step(float dt)
        {
            Vector3 pv = dv + acc * dt, pw = dw + angAcc * dt;
            dv = acc = dw = angAcc = Vector3.zero;
            if (isKinematic) return;
            v = (v + pv) * Mathf.Clamp01(1f - drag * dt);
            w = (w + pw) * Mathf.Clamp01(1f - angularDrag * dt);
            var t = transform;
            // Bodies move with no contact response, so they pass through other colliders, where
            // Unity's solver would stop them or push them apart.
            t.position = t.position + v * dt;
            if (freezeRotation) return;
            float speed = w.magnitude;
            if (speed > 1e-7f) t.rotation = Quaternion.AngleAxis(speed * dt * Mathf.Rad2Deg, w / speed) * t.rotation;
        }
    }

    public class Collider : Component
    {
        public bool isTrigger { get; set; }

        // The world axis-aligned box around the collider's (rotated, scaled) local box.
        public Bounds bounds
        {
            get
            {
                LocalBox(out Vector3 c, out Vector3 s);
                var t = transform;
                Vector3 scale = Vector3.one;
                for (var p = t; p != null; p = p.parent) scale = Vector3.Scale(scale, p.localScale);
                Quaternion r = t.rotation;
                Vector3 h = Vector3.Scale(s, scale) * 0.5f;
                Vector3 ax = r * new Vector3(h.x, 0, 0), ay = r * new Vector3(0, h.y, 0), az = r * new Vector3(0, 0, h.z);
                Vector3 ext = new Vector3(Math.Abs(ax.x) + Math.Abs(ay.x) + Math.Abs(az.x),
                    Math.Abs(ax.y) + Math.Abs(ay.y) + Math.Abs(az.y), Math.Abs(ax.z) + Math.Abs(ay.z) + Math.Abs(az.z));
                return new Bounds(t.position + r * Vector3.Scale(c, scale), ext * 2f);
            }
        }

        internal virtual void LocalBox(out Vector3 center, out Vector3 size) { center = Vector3.zero; size = Vector3.one; }

        // The rigidbody on this object or the nearest parent.
        internal Rigidbody attachedRigidbody
        {
            get
            {
                for (var t = transform; t != null; t = t.parent)
                    if (t.GetComponent(typeof(Rigidbody)) is Rigidbody rb && rb) return rb;
                return null;
            }
        }

        // A mesh's bounds from a MeshFilter on the same object, if it has vertices.
        internal bool FilterBox(out Vector3 center, out Vector3 size)
        {
            var mf = GetComponent(typeof(MeshFilter)) as MeshFilter;
            return MeshBox(mf ? mf.sharedMesh : null, out center, out size);
        }

        internal static bool MeshBox(Mesh mesh, out Vector3 center, out Vector3 size)
        {
            center = Vector3.zero; size = Vector3.one;
            if (mesh == null || !mesh.hasBounds) return false;
            center = mesh.bounds.center; size = mesh.bounds.size;
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        Vector3 c, s = Vector3.one;
        bool set;

        public Vector3 center { get => c; set { c = value; set = true; } }
        public Vector3 size { get => s; set { s = value; set = true; } }

        // Unset, the box fits the object's mesh, as it does when added beside one.
        internal override void LocalBox(out Vector3 center, out Vector3 size)
        {
            if (set || !FilterBox(out center, out size)) { center = c; size = s; }
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        public bool convex { get; set; }

        // Without a mesh of its own it takes the object's MeshFilter mesh; an empty mesh is a unit box.
        internal override void LocalBox(out Vector3 center, out Vector3 size)
        {
            if (!MeshBox(sharedMesh, out center, out size)) FilterBox(out center, out size);
        }
    }

    public class Collision
    {
        internal Collider collider;
        internal Collision(Collider other) { collider = other; }

        // The object hit: its rigidbody's transform, else the collider's.
        public Transform transform
        {
            get
            {
                var rb = collider.attachedRigidbody;
                return rb ? rb.transform : collider.transform;
            }
        }
    }

    public class Joint : Component
    {
        public Vector3 anchor { get; set; }
        public Rigidbody connectedBody { get; set; }

        internal Rigidbody lockedTo;
        internal Vector3 relPos;
        internal Quaternion relRot;
        internal virtual bool Locked => false;
    }

    public class ConfigurableJoint : Joint
    {
        public ConfigurableJointMotion xMotion { get; set; } = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion yMotion { get; set; } = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion zMotion { get; set; } = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion angularXMotion { get; set; } = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion angularYMotion { get; set; } = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion angularZMotion { get; set; } = ConfigurableJointMotion.Free;
        public JointProjectionMode projectionMode { get; set; }
        public float projectionDistance { get; set; } = 0.1f;
        public float projectionAngle { get; set; } = 5f;

        internal override bool Locked =>
            xMotion == ConfigurableJointMotion.Locked && yMotion == ConfigurableJointMotion.Locked && zMotion == ConfigurableJointMotion.Locked &&
            angularXMotion == ConfigurableJointMotion.Locked && angularYMotion == ConfigurableJointMotion.Locked && angularZMotion == ConfigurableJointMotion.Locked;
    }

    public static class Physics
    {
        const int DefaultRaycastLayers = ~(1 << 2), AllLayers = -1;
        static HashSet<long> touching = new();
        static readonly HashSet<long> ignored = new();

        // Host.Reset: forgets contacts and ignored pairs and restores the device defaults of this part.
        internal static void ResetState()
        {
            touching.Clear(); ignored.Clear();
            Screen.SetResolution(1280, 720, false);
            Screen.lockCursor = false; Screen.showCursor = true;
            QualitySettings.currentLevel = QualityLevel.Good;
            AudioListener.volume = 1f;
            AudioSource.HostLog.Clear();
        }

        static long Key(Object a, Object b)
        {
            int x = a.GetInstanceID(), y = b.GetInstanceID();
            if (x > y) (x, y) = (y, x);
            return ((long)x << 32) | (uint)y;
        }

        static Collider[] Live() => (Collider[])Object.FindObjectsOfType(typeof(Collider));
        static bool InMask(Collider c, int mask) => (mask & (1 << c.gameObject.layer)) != 0;

        public static bool Raycast(Ray ray, out RaycastHit hitInfo) =>
            Raycast(ray.origin, ray.direction, out hitInfo, float.PositiveInfinity, DefaultRaycastLayers);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance, int layerMask)
        {
            hitInfo = default;
            bool any = false;
            foreach (var h in Cast(origin, direction, distance, layerMask))
                if (!any || h.distance < hitInfo.distance) { hitInfo = h; any = true; }
            return any;
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float distance, int layerMask) =>
            Cast(origin, direction, distance, layerMask).ToArray();

        // Slab test of the ray against each collider's world box; a ray starting inside a box does not hit it.
        static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float distance, int layerMask)
        {
            var hits = new List<RaycastHit>();
            float len = direction.magnitude;
            if (len < 1e-7f) return hits;
            Vector3 d = direction / len;
            float[] o = { origin.x, origin.y, origin.z }, dd = { d.x, d.y, d.z };
            foreach (var c in Live())
            {
                if (!InMask(c, layerMask)) continue;
                // Rays are tested against the collider's world axis-aligned box, not its real
                // shape, so a rotated box or a mesh can be hit where Unity would miss it or report
                // another point.
                Bounds b = c.bounds;
                Vector3 mn = b.min, mx = b.max;
                float[] lo = { mn.x, mn.y, mn.z }, hi = { mx.x, mx.y, mx.z };
                float tmin = 0f, tmax = distance;
                int axis = -1;
                bool miss = false, inside = true;
                for (int i = 0; i < 3 && !miss; i++)
                {
                    if (o[i] < lo[i] || o[i] > hi[i]) inside = false;
                    if (Math.Abs(dd[i]) < 1e-9f) { if (o[i] < lo[i] || o[i] > hi[i]) miss = true; continue; }
                    float t1 = (lo[i] - o[i]) / dd[i], t2 = (hi[i] - o[i]) / dd[i];
                    if (t1 > t2) (t1, t2) = (t2, t1);
                    if (t1 > tmin) { tmin = t1; axis = i; }
                    if (t2 < tmax) tmax = t2;
                    if (tmin > tmax) miss = true;
                }
                if (miss || inside) continue;
                Vector3 n = Vector3.zero;
                if (axis == 0) n.x = -Math.Sign(d.x); else if (axis == 1) n.y = -Math.Sign(d.y); else if (axis == 2) n.z = -Math.Sign(d.z);
                var hit = new RaycastHit { collider = c };
                hit.point = origin + d * tmin;
                hit.normal = n;
                hit.distance = tmin;
                hits.Add(hit);
            }
            return hits;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius) => OverlapSphere(position, radius, AllLayers);

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
        {
            var found = new List<Collider>();
            foreach (var c in Live())
            {
                if (!InMask(c, layerMask)) continue;
                // Overlap is tested against the same world box, not against the collider's real
                // shape as Unity does.
                Bounds b = c.bounds;
                Vector3 mn = b.min, mx = b.max;
                float dx = Math.Max(Math.Max(mn.x - position.x, 0), position.x - mx.x);
                float dy = Math.Max(Math.Max(mn.y - position.y, 0), position.y - mx.y);
                float dz = Math.Max(Math.Max(mn.z - position.z, 0), position.z - mx.z);
                if (dx * dx + dy * dy + dz * dz <= radius * radius) found.Add(c);
            }
            return found.ToArray();
        }

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            if (!collider1 || !collider2) return;
            if (ignore) ignored.Add(Key(collider1, collider2)); else ignored.Remove(Key(collider1, collider2));
        }

        // Host: one physics step. Moves the bodies, holds locked joints, then sends OnTriggerEnter /
        // OnCollisionEnter for each pair of colliders (at least one with a rigidbody) that began to overlap.
        public static void Simulate(float dt)
        {
            if (dt <= 0) return;
            foreach (var rb in (Rigidbody[])Object.FindObjectsOfType(typeof(Rigidbody))) rb.Step(dt);
            foreach (var j in (Joint[])Object.FindObjectsOfType(typeof(Joint))) HoldJoint(j);

            var cols = Live();
            var boxes = new Bounds[cols.Length];
            var bodies = new Rigidbody[cols.Length];
            for (int i = 0; i < cols.Length; i++) { boxes[i] = cols[i].bounds; bodies[i] = cols[i].attachedRigidbody; }
            var now = new HashSet<long>();
            var enters = new List<(Collider, Collider)>();
            for (int i = 0; i < cols.Length; i++)
            {
                if (bodies[i] == null) continue;
                for (int j = 0; j < cols.Length; j++)
                {
                    if (j == i || (bodies[j] != null && j < i) || ReferenceEquals(bodies[i], bodies[j])) continue;
                    // No layer collision matrix is consulted, while Unity skips pairs whose layers
                    // are set to ignore each other.
                    if (!boxes[i].Intersects(boxes[j])) continue;
                    long k = Key(cols[i], cols[j]);
                    if (ignored.Contains(k) || !now.Add(k)) continue;
                    if (!touching.Contains(k)) enters.Add((cols[i], cols[j]));
                }
            }
            touching = now;
            // Only Enter messages are sent, while Unity also sends OnTriggerStay, OnTriggerExit,
            // OnCollisionStay and OnCollisionExit.
            foreach (var (a, b) in enters)
            {
                // A pair of kinematic bodies still gets OnCollisionEnter here, though Unity sends
                // collision messages only when at least one body is non-kinematic.
                if (a.isTrigger || b.isTrigger) { Send(a, "OnTriggerEnter", b); Send(b, "OnTriggerEnter", a); }
                else { Send(a, "OnCollisionEnter", new Collision(b)); Send(b, "OnCollisionEnter", new Collision(a)); }
            }
        }

        static void Send(Collider self, string message, object arg)
        {
            if (!self || !self.gameObject.live) return;
            self.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
            var rb = self.attachedRigidbody;
            if (rb && rb.gameObject != self.gameObject && rb.gameObject.live)
                rb.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
        }

        // A joint locked on every axis keeps its body at the pose it had against the connected body.
        static void HoldJoint(Joint j)
        {
            var cb = j.connectedBody;
            var body = j.GetComponent(typeof(Rigidbody)) as Rigidbody;
            // Without a connected body the joint is released here, while Unity holds such a joint
            // to a fixed point in world space.
            if (!j.Locked || !cb || !body || body.isKinematic) { j.lockedTo = null; return; }
            Transform t = body.transform, ct = cb.transform;
            var inv = Quaternion.Inverse(ct.rotation);
            if (!ReferenceEquals(j.lockedTo, cb))
            {
                j.lockedTo = cb;
                j.relPos = inv * (t.position - ct.position);
                j.relRot = inv * t.rotation;
                return;
            }
            t.position = ct.position + ct.rotation * j.relPos;
            t.rotation = ct.rotation * j.relRot;
            body.velocity = cb.velocity;
        }
    }
}
