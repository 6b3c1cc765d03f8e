// Stand-in for the Unity engine: Resources (the objects the start registered by path).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Resources
    {
        public static Object Load(string path) => Load(path, typeof(Object));

        public static Object Load(string path, Type systemTypeInstance)
        {
            foreach (var (p, o) in Host.resources)
                if (p == path && As(o, systemTypeInstance) is Object r) return r;
            return null;
        }

        // Everything registered under the folder (any depth), as an array of the asked type.
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            var prefix = path.TrimEnd('/') + "/";
            var found = new List<Object>();
            foreach (var (p, o) in Host.resources)
                if ((p == path || p.StartsWith(prefix) || path == "") && As(o, systemTypeInstance) is Object r) found.Add(r);
            var arr = (Object[])Array.CreateInstance(systemTypeInstance, found.Count);
            for (int i = 0; i < found.Count; i++) arr[i] = found[i];
            return arr;
        }

        // A prefab answers for the components on its root.
        static Object As(Object o, Type t)
        {
            if (!o) return null;
            if (t.IsInstanceOfType(o)) return o;
            if (o is GameObject g && typeof(Component).IsAssignableFrom(t)) return g.GetComponent(t);
            if (o is Component c && t == typeof(GameObject)) return c.gameObject;
            return null;
        }
    }
}
