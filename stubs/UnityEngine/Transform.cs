// Stand-in for the Unity engine: Transform (hierarchy and world/local maths).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Vector3 lp = new Vector3(0, 0, 0), ls = new Vector3(1, 1, 1);
        internal Quaternion lr = Quaternion.identity;
        internal Transform parentTr;
        internal readonly List<Transform> children = new();

        internal Transform() { }

        public Vector3 localPosition { get => lp; set => lp = value; }
        public Quaternion localRotation { get => lr; set => lr = value; }
        public Vector3 localScale { get => ls; set => ls = value; }

        public Vector3 position
        {
            get => (object)parentTr == null ? lp : parentTr.TransformPoint(lp);
            set => lp = (object)parentTr == null ? value : parentTr.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => (object)parentTr == null ? lr : parentTr.rotation * lr;
            set => lr = (object)parentTr == null ? value : Inverse(parentTr.rotation) * value;
        }

        /// <summary>
        /// Unity can also read eulerAngles; here it can only be set, through the rotation setter.
        /// </summary>
        public Vector3 eulerAngles { set => rotation = Quaternion.Euler(value); }

        public Vector3 forward => rotation * new Vector3(0, 0, 1);
        public Vector3 right => rotation * new Vector3(1, 0, 0);
        public Vector3 up => rotation * new Vector3(0, 1, 0);

        // Setting the parent keeps the world position, rotation and scale (Unity 4).
        public Transform parent
        {
            get => parentTr;
            set
            {
                if (!value) value = null;
                if (ReferenceEquals(value, parentTr)) return;
                for (var p = value; p != null; p = p.parentTr) if (ReferenceEquals(p, this)) return;
                var wp = position; var wr = rotation; var ws = LossyScale();
                SetParentRaw(value);
                position = wp; rotation = wr;
                if (value != null)
                {
                    var ps = value.LossyScale();
                    ls = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
                }
                else ls = ws;
                go.UpdateLive();
            }
        }

        public int childCount => children.Count;

        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        public void DetachChildren()
        {
            foreach (var c in children.ToArray()) c.parent = null;
        }

        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            var p = (object)parentTr == null ? position : parentTr.InverseTransformPoint(position);
            var v = Inverse(lr) * (p - lp);
            return new Vector3(Div(v.x, ls.x), Div(v.y, ls.y), Div(v.z, ls.z));
        }

        public void LookAt(Transform target) => LookAt(target.position, Vector3.up);
        public void LookAt(Transform target, Vector3 worldUp) => LookAt(target.position, worldUp);
        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            var dir = worldPosition - position;
            if (dir.sqrMagnitude > 1e-12f) rotation = Quaternion.LookRotation(dir, worldUp);
        }

        public void Rotate(Vector3 eulerAngles) => lr = lr * Quaternion.Euler(eulerAngles);

        /// <summary>
        /// TransformPoint is public in Unity; here only this assembly can call it.
        /// </summary>
        internal Vector3 TransformPoint(Vector3 p)
        {
            var v = lp + lr * Vector3.Scale(ls, p);
            return (object)parentTr == null ? v : parentTr.TransformPoint(v);
        }

        /// <summary>
        /// Unity exposes this as the read-only lossyScale property; here it is an internal method.
        /// </summary>
        internal Vector3 LossyScale() => (object)parentTr == null ? ls : Vector3.Scale(parentTr.LossyScale(), ls);

        internal void SetParentRaw(Transform p)
        {
            parentTr?.children.Remove(this);
            parentTr = p;
            p?.children.Add(this);
        }

        static float Div(float a, float b) => b == 0 ? 0 : a / b;

        static Quaternion Inverse(Quaternion q)
        {
            float n = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
            if (n <= 0) return q;
            q.x = -q.x / n; q.y = -q.y / n; q.z = -q.z / n; q.w = q.w / n;
            return q;
        }
    }
}
