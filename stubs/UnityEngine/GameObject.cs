// Stand-in for the Unity engine: GameObject (components, active state, Find, AddComponent, messages).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// GameObject.Find here compares the whole name only, so a name containing '/' finds nothing.
    /// Unity instead treats such a name as a path and walks the hierarchy.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new();
        internal bool activeSelf = true, live, dontDestroy, isPrefab;
        Transform tr;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            objName = name;
            isPrefab = Host.prefabMode > 0;
            if (!isPrefab) Host.scene.Add(this);
            tr = new Transform();
            Attach(tr);
            UpdateLive();
        }
        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (var t in components) AddComponent(t);
        }

        public Transform transform => tr;
        public GameObject gameObject => this;
        /// <summary>
        /// Any int is stored here. Unity instead logs an error for a layer outside 0 to 31.
        /// </summary>
        public int layer { get; set; }
        public Camera camera => GetComponent(typeof(Camera)) as Camera;
        public Collider collider => GetComponent(typeof(Collider)) as Collider;
        public Rigidbody rigidbody => GetComponent(typeof(Rigidbody)) as Rigidbody;

        // This object's own flag; updates and Find follow the whole parent chain.
        public bool active
        {
            get => activeSelf;
            set { if (activeSelf == value) return; activeSelf = value; UpdateLive(); }
        }

        public void SetActiveRecursively(bool state)
        {
            foreach (var go in Tree()) go.activeSelf = state;
            UpdateLive();
        }

        public static GameObject Find(string name)
        {
            foreach (var go in Host.scene) if (go.live && go.objName == name) return go;
            return null;
        }

        internal void Attach(Component c)
        {
            c.go = this;
            components.Add(c);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(string className)
        {
            var type = Host.FindType(className);
            if (type == null) { Debug.LogError("AddComponent: class '" + className + "' not found."); return null; }
            return AddComponent(type);
        }
        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent rc in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (req != null && GetComponent(req) == null) AddComponent(req);
            var c = (Component)Activator.CreateInstance(componentType, true);
            Attach(c);
            if (c is MonoBehaviour) Copier.ApplyDefaults(c);
            if (Host.suppress > 0) Host.pendingComps.Add(c);
            else if (live) Host.Activate(c);
            return c;
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in components) if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T GetComponent<T>() where T : Component => (T)GetComponent(typeof(T));
        public Component GetComponent(string type)
        {
            foreach (var c in components)
                if (!c.destroyed)
                    for (var t = c.GetType(); t != null; t = t.BaseType) if (t.Name == type) return c;
            return null;
        }

        public Component[] GetComponents(Type type) => Typed(type, components.Where(c => !c.destroyed && type.IsInstanceOfType(c)));
        public T[] GetComponents<T>() where T : Component => (T[])GetComponents(typeof(T));

        public Component[] GetComponentsInChildren(Type type) => GetComponentsInChildren(type, false);
        internal Component[] GetComponentsInChildren(Type type, bool includeInactive) =>
            Typed(type, Tree(includeInactive).SelectMany(g => g.components).Where(c => !c.destroyed && type.IsInstanceOfType(c)));
        public T[] GetComponentsInChildren<T>() where T : Component => (T[])GetComponentsInChildren(typeof(T), false);

        internal Component GetComponentInChildren(Type type)
        {
            foreach (var g in Tree(false))
                foreach (var c in g.components) if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        static Component[] Typed(Type type, IEnumerable<Component> items)
        {
            var list = items.ToList();
            var arr = (Component[])Array.CreateInstance(type, list.Count);
            for (int i = 0; i < list.Count; i++) arr[i] = list[i];
            return arr;
        }

        // This object first, then its children depth-first; inactive children (and their trees) skipped unless asked.
        internal List<GameObject> Tree(bool includeInactive = true)
        {
            var list = new List<GameObject>();
            void Walk(GameObject g)
            {
                list.Add(g);
                foreach (var ch in g.tr.children.ToArray())
                    if (!ch.go.destroyed && (includeInactive || ch.go.activeSelf)) Walk(ch.go);
            }
            Walk(this);
            return list;
        }

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!Host.Send(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public void BroadcastMessage(string methodName) => BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void BroadcastMessage(string methodName, object parameter) => BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver);
        public void BroadcastMessage(string methodName, SendMessageOptions options) => BroadcastMessage(methodName, null, options);
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            bool any = false;
            foreach (var g in Tree(false)) any |= Host.Send(g, methodName, parameter);
            if (!any && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
        }

        // Recomputes "active in hierarchy" for this tree and runs Awake/OnEnable or OnDisable where it changed.
        internal void UpdateLive()
        {
            if (Host.suppress > 0) { Host.pendingGos.Add(this); return; }
            var changed = new List<Component>();
            MarkLive(changed);
            Host.RunChanges(changed);
        }

        // Sets the flags of the whole tree first (so Find and coroutines see it), callbacks come after.
        internal void MarkLive(List<Component> changed)
        {
            var p = tr.parentTr;
            bool want = !destroyed && !isPrefab && activeSelf && ((object)p == null || p.go.live);
            if (want != live) { live = want; changed.AddRange(components); }
            foreach (var ch in tr.children.ToArray()) ch.go.MarkLive(changed);
        }

        internal void DestroyTree()
        {
            var all = Tree();
            foreach (var g in all)
                if (g.live) { g.live = false; foreach (var c in g.components.ToArray()) Host.Deactivate(c); }
            foreach (var g in all)
                foreach (var c in g.components.ToArray())
                    if (!c.destroyed) c.DestroyComponent(false);
            foreach (var g in all) { g.destroyed = true; g.components.Clear(); Host.scene.Remove(g); }
            tr.SetParentRaw(null);
        }
    }
}
