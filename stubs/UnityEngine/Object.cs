// Stand-in for the Unity engine: Object (instance ids, names, Unity-null, Destroy, Find, Instantiate).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        internal int id = ++nextId;
        internal string objName = "";
        internal bool destroyed;

        /// <summary>
        /// On a destroyed object this getter still returns the stored name, while Unity throws a
        /// MissingReferenceException for the access.
        /// </summary>
        public string name
        {
            get => this is Component c && (object)c.go != null ? c.go.objName : objName;
            set { if (this is Component c && (object)c.go != null) c.go.objName = value; else objName = value; }
        }

        public int GetInstanceID() => id;

        public override string ToString() => destroyed ? "null" : name + " (" + GetType().FullName + ")";

        static bool Dead(Object o) => (object)o == null || o.destroyed;
        public static bool operator ==(Object a, Object b) => Dead(a) ? Dead(b) : !Dead(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !Dead(o);

        // Destroy takes effect at the end of the frame (or after t scaled seconds).
        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (Dead(obj)) return;
            Host.pendingDestroys.Add((obj, Time.time + t));
        }

        public static void DestroyImmediate(Object obj) => DestroyNow(obj);

        internal static void DestroyNow(Object obj)
        {
            if (Dead(obj)) return;
            if (obj is GameObject go) go.DestroyTree();
            else if (obj is Transform t) Debug.LogError("Can't destroy Transform component of '" + t.name + "'.");
            else if (obj is Component c) c.DestroyComponent(true);
            else obj.destroyed = true;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            if (target is Component c) target = c.go;
            // Any GameObject is flagged here, child or root, while Unity applies DontDestroyOnLoad
            // only to root GameObjects and logs a warning otherwise.
            if (target is GameObject go) go.dontDestroy = true;
        }

        public static Object FindObjectOfType(Type type)
        {
            var all = FindObjectsOfType(type);
            return all.Length > 0 ? all[0] : null;
        }

        // Live objects of the scene only (active in hierarchy), as a typed array.
        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Object>();
            foreach (var go in Host.scene.ToArray())
            {
                if (!go.live) continue;
                if (type.IsInstanceOfType(go)) found.Add(go);
                foreach (var c in go.components) if (!c.destroyed && type.IsInstanceOfType(c)) found.Add(c);
            }
            var arr = Array.CreateInstance(type, found.Count);
            for (int i = 0; i < found.Count; i++) arr.SetValue(found[i], i);
            return (Object[])arr;
        }

        public static Object Instantiate(Object original) => Copier.Instantiate(original, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Copier.Instantiate(original, position, rotation);

        internal Object ShallowClone()
        {
            var o = (Object)MemberwiseClone();
            o.id = ++nextId;
            o.destroyed = false;
            return o;
        }
    }

    // Instantiate: deep copy of a GameObject tree with references inside the tree remapped, and the
    // serializer's defaults for fields of the game's scripts.
    internal static class Copier
    {
        static readonly Assembly engine = typeof(Object).Assembly;
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new();

        internal static Object Instantiate(Object original, Vector3? pos, Quaternion? rot)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is GameObject || original is Component)
            {
                var srcGo = original is Component c ? c.go : (GameObject)original;
                var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
                GameObject copy;
                Host.suppress++;
                try
                {
                    copy = CopyTree(srcGo, null, map);
                    copy.objName = srcGo.objName + "(Clone)";
                    var t = copy.transform;
                    if (pos.HasValue) { t.localPosition = pos.Value; t.localRotation = rot.Value; }
                    else { t.localPosition = srcGo.transform.position; t.localRotation = srcGo.transform.rotation; }
                    foreach (var pair in map.ToArray())
                        if (pair.Key is Component sc && !(sc is Transform)) CopyFields(sc, (Component)pair.Value, map);
                }
                finally { Host.Release(); }
                return map[original];
            }
            var clone = original.ShallowClone();
            clone.objName = original.objName + "(Clone)";
            for (var type = clone.GetType(); type != typeof(Object); type = type.BaseType)
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.FieldType.IsValueType && f.FieldType != typeof(string))
                        f.SetValue(clone, CopyValue(f.GetValue(clone), null, 0, true));
            return clone;
        }

        static GameObject CopyTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.objName);
            go.activeSelf = src.activeSelf;
            go.layer = src.layer;
            map[src] = go;
            map[src.transform] = go.transform;
            var t = go.transform;
            t.lp = src.transform.lp; t.lr = src.transform.lr; t.ls = src.transform.ls;
            if (parent != null) t.SetParentRaw(parent);
            foreach (var c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(nc);
                map[c] = nc;
            }
            foreach (var child in src.transform.children.ToArray()) CopyTree(child.go, t, map);
            return go;
        }

        static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            if (src is Behaviour sb) ((Behaviour)dst).enabledFlag = sb.enabledFlag;
            foreach (var f in Fields(src.GetType()))
            {
                bool engineType = f.DeclaringType.Assembly == engine;
                f.SetValue(dst, CopyValue(f.GetValue(src), map, 0, engineType));
            }
            if (dst is MonoBehaviour) ApplyDefaults(dst);
        }

        // The fields an Instantiate copies: for the game's scripts the serialized ones (public, not
        // [NonSerialized], of a serializable type); for engine classes every instance field.
        internal static FieldInfo[] Fields(Type type)
        {
            lock (fieldCache)
            {
                if (fieldCache.TryGetValue(type, out var fs)) return fs;
                var list = new List<FieldInfo>();
                for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (t.Assembly == engine || Serialized(f)) list.Add(f);
                return fieldCache[type] = list.ToArray();
            }
        }

        /// <summary>
        /// Only public fields count as serialized here, so Instantiate copies and ApplyDefaults
        /// fill no others, while Unity also serializes non-public fields marked [SerializeField].
        /// </summary>
        static bool Serialized(FieldInfo f) =>
            f.IsPublic && !f.IsNotSerialized && !f.IsInitOnly && SerializableType(f.FieldType);

        static bool SerializableType(Type t)
        {
            if (t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            var elem = ElementType(t);
            if (elem != null) return ElementType(elem) == null && SerializableType(elem);
            return PlainSerializable(t);
        }

        static bool PlainSerializable(Type t) =>
            t.IsClass && !t.IsAbstract && !t.IsGenericType && t.IsDefined(typeof(SerializableAttribute), false)
            && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t) && !typeof(IEnumerable).IsAssignableFrom(t);

        static Type ElementType(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 ? t.GetElementType() : null;
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return t.GetGenericArguments()[0];
            return null;
        }

        // Copies one value: Objects are remapped into the copy, arrays/lists/dictionaries copied
        // element by element, [Serializable] plain classes deep-copied, the rest kept.
        static object CopyValue(object v, Dictionary<Object, Object> map, int depth, bool engineOwned)
        {
            if (v == null || v is string || v.GetType().IsValueType) return v;
            if (v is Object o) return map != null && map.TryGetValue(o, out var m) ? m : v;
            if (depth > 7) return v;
            var type = v.GetType();
            if (v is Array a)
            {
                if (a.Rank != 1) return a.Clone();
                var na = Array.CreateInstance(type.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, depth + 1, engineOwned), i);
                return na;
            }
            if (v is IList l && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(type);
                foreach (var e in l) nl.Add(CopyValue(e, map, depth + 1, engineOwned));
                return nl;
            }
            if (v is IDictionary d && type.GetConstructor(Type.EmptyTypes) != null)
            {
                var nd = (IDictionary)Activator.CreateInstance(type);
                foreach (DictionaryEntry e in d) nd[e.Key] = CopyValue(e.Value, map, depth + 1, engineOwned);
                return nd;
            }
            if (PlainSerializable(type) && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                var n = Activator.CreateInstance(type, true);
                for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (engineOwned || Serialized(f)) f.SetValue(n, CopyValue(f.GetValue(v), map, depth + 1, engineOwned));
                return n;
            }
            return v;
        }

        // The serializer's defaults in a script the engine builds: null strings become "", null
        // arrays and lists empty, null [Serializable] plain classes a new instance (one level deep).
        internal static void ApplyDefaults(object target, int depth = 0)
        {
            var type = target.GetType();
            IEnumerable<FieldInfo> fields = target is Component ? Fields(type).Where(f => f.DeclaringType.Assembly != engine)
                : type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Where(Serialized);
            foreach (var f in fields)
            {
                if (f.GetValue(target) != null) continue;
                var ft = f.FieldType;
                if (ft == typeof(string)) f.SetValue(target, "");
                else if (ft.IsArray) f.SetValue(target, Array.CreateInstance(ft.GetElementType(), 0));
                else if (ElementType(ft) != null) f.SetValue(target, Activator.CreateInstance(ft));
                else if (depth == 0 && PlainSerializable(ft) && ft.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                {
                    var n = Activator.CreateInstance(ft, true);
                    ApplyDefaults(n, depth + 1);
                    f.SetValue(target, n);
                }
            }
        }
    }
}
