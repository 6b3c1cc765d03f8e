// Stand-in for the Unity engine: the player's frame loop and life cycle, and the calls the start (play/) and tests make.
//
// How the start uses it:
//   Host.RegisterScene(0, "Splash", () => { ...new GameObject / AddComponent / set fields... });
//   Host.BeginPrefab(); ...build templates...; Host.EndPrefab();   // prefabs: never awake, not in the scene
//   Host.RegisterResource("items/Fuel", fuelPrefab);               // for Resources.Load/LoadAll
//   Host.LoadScene(0); Host.Run(2f); or Host.Step() per frame; stop when Host.QuitRequested.
//   Host.Reset() wipes everything (objects, registries, time) for a fresh game in the same process.
// A scene builder's objects get Awake (then Main) and OnEnable in creation order after the builder returns.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Host
    {
        // Settings.
        public static float FrameStep = 0.02f;       // unscaled seconds per frame
        public static bool DebugBuild;               // Debug.isDebugBuild
        public static bool Quiet;                    // true: Debug output is not written to stderr
        public static Action<string, string> OnLog;  // (kind: "Log" | "Warning" | "Error", message)

        // Records.
        public static bool QuitRequested { get; private set; }
        public static readonly List<string> OpenedUrls = new();
        public static readonly List<string> Screenshots = new();

        // Engine state.
        internal static readonly List<GameObject> scene = new();
        internal static int suppress, prefabMode;
        internal static readonly List<GameObject> pendingGos = new();
        internal static readonly List<Component> pendingComps = new();
        internal static readonly List<(Object obj, float time)> pendingDestroys = new();
        internal static readonly List<Coroutine> coroutines = new(), endOfFrame = new();
        internal static readonly List<(string path, Object obj)> resources = new();
        static readonly Dictionary<int, Action> scenesByIndex = new();
        static readonly Dictionary<string, Action> scenesByName = new();
        static readonly List<(object key, bool additive, AsyncOperation op)> pendingLoads = new();
        internal static bool quitPending, quitCancelled;
        internal static int targetFrameRate;

        public static void RegisterScene(int index, string name, Action build)
        {
            scenesByIndex[index] = build;
            if (name != null) scenesByName[name] = build;
        }

        public static void RegisterResource(string path, Object obj) => resources.Add((path, obj));

        // GameObjects created (or instantiated) between these calls are prefabs: templates outside the scene.
        public static void BeginPrefab() => prefabMode++;
        public static void EndPrefab() => prefabMode--;

        // Loads a scene at once (the start's first load); the game's own loads happen at the end of a frame.
        public static void LoadScene(int index) => Load(index, false, new AsyncOperation());
        public static void LoadScene(string name) => Load(name, false, new AsyncOperation());

        public static void Run(float seconds)
        {
            int frames = (int)Math.Ceiling(seconds / FrameStep - 1e-4);
            for (int i = 0; i < frames && !QuitRequested; i++) Step();
        }

        // One frame: Start, FixedUpdate + physics, Update, coroutines, LateUpdate, OnGUI, end of frame,
        // destroys, level loads, quit, input reset.
        public static void Step()
        {
            Time.Advance(FrameStep);
            RunStarts();
            // FixedUpdate and the physics step run once per frame, over the frame's whole
            // deltaTime, and only when that deltaTime is above zero. Unity instead runs
            // FixedUpdate zero or more times per frame, each at its fixed timestep.
            if (Time.deltaTime > 0)
            {
                Broadcast("FixedUpdate");
                Physics.Simulate(Time.deltaTime);
            }
            Broadcast("Update");
            foreach (var co in coroutines.ToArray())
            {
                if (co.done) { coroutines.Remove(co); continue; }
                if (!co.Ready) continue;
                coroutines.Remove(co);
                co.Step();
            }
            Broadcast("LateUpdate");
            GUIHost.RunFrame(() => Broadcast("OnGUI"));
            var eof = endOfFrame.ToArray();
            endOfFrame.Clear();
            foreach (var co in eof) co.Step();
            for (int n = 0; n < 10; n++)
            {
                var due = pendingDestroys.Where(d => d.time <= Time.time).ToList();
                if (due.Count == 0) break;
                foreach (var d in due) pendingDestroys.Remove(d);
                foreach (var d in due) Object.DestroyNow(d.obj);
            }
            var loads = pendingLoads.ToArray();
            pendingLoads.Clear();
            foreach (var l in loads) Load(l.key, l.additive, l.op);
            if (quitPending) DoQuit();
            Input.EndFrame();
        }

        public static void Reset()
        {
            foreach (var go in scene)
            {
                go.destroyed = true; go.live = false;
                foreach (var c in go.components) c.destroyed = true;
            }
            scene.Clear(); pendingGos.Clear(); pendingComps.Clear(); pendingDestroys.Clear();
            coroutines.Clear(); endOfFrame.Clear(); resources.Clear(); pendingLoads.Clear();
            scenesByIndex.Clear(); scenesByName.Clear(); OpenedUrls.Clear(); Screenshots.Clear();
            suppress = prefabMode = 0;
            quitPending = quitCancelled = QuitRequested = false;
            Time.Reset();
            Input.Reset(); GUIHost.Reset(); Physics.ResetState(); PlayerPrefs.Reload();
        }

        internal static void QueueLoad(object key, bool additive, AsyncOperation op) => pendingLoads.Add((key, additive, op));

        static void Load(object key, bool additive, AsyncOperation op)
        {
            Action build = null;
            if (key is int i) scenesByIndex.TryGetValue(i, out build);
            else scenesByName.TryGetValue((string)key, out build);
            if (build == null) Debug.LogError("Level '" + key + "' couldn't be loaded because it has not been added to the build settings.");
            else
            {
                if (!additive)
                    foreach (var go in scene.ToArray())
                        if (!go.destroyed && (object)go.transform.parentTr == null && !go.dontDestroy) Object.DestroyNow(go);
                suppress++;
                try { build(); }
                catch (Exception e) { Debug.LogError(e); }
                finally { Release(); }
            }
            op.done = true;
        }

        static void DoQuit()
        {
            quitPending = false;
            quitCancelled = false;
            foreach (var mb in LiveBehaviours(false)) Call(mb, "OnApplicationQuit");
            if (quitCancelled) return;
            QuitRequested = true;
            PlayerPrefs.Save();
        }

        // Ends a span where new objects wait: their Awake/OnEnable run now, in creation order.
        internal static void Release()
        {
            if (--suppress > 0) return;
            while (pendingGos.Count > 0 || pendingComps.Count > 0)
            {
                var changed = new List<Component>();
                foreach (var go in pendingGos.ToArray()) if (!go.destroyed) go.MarkLive(changed);
                changed.AddRange(pendingComps);
                pendingGos.Clear(); pendingComps.Clear();
                RunChanges(changed);
            }
        }

        internal static void RunChanges(List<Component> changed)
        {
            foreach (var c in changed)
                if (!c.destroyed && (object)c.go != null) { if (c.go.live) Activate(c); else Deactivate(c); }
        }

        // ---- life cycle ----

        internal static void Activate(Component c)
        {
            if (!(c is MonoBehaviour mb) || mb.destroyed) return;
            if (!mb.awoken)
            {
                mb.awoken = true;
                Call(mb, "Awake");
                if (mb.destroyed || !mb.go.live) return;
                Call(mb, "Main");
            }
            if (mb.enabledFlag && !mb.destroyed && mb.go.live) Enable(mb);
        }

        internal static void Deactivate(Component c)
        {
            if (!(c is MonoBehaviour mb)) return;
            Disable(mb);
            mb.coGen++;
        }

        internal static void Enable(MonoBehaviour mb)
        {
            if (mb.onEnabled) return;
            mb.onEnabled = true;
            Call(mb, "OnEnable");
        }

        internal static void Disable(MonoBehaviour mb)
        {
            if (!mb.onEnabled) return;
            mb.onEnabled = false;
            Call(mb, "OnDisable");
        }

        static IEnumerable<MonoBehaviour> LiveBehaviours(bool enabledOnly)
        {
            var list = new List<MonoBehaviour>();
            foreach (var go in scene)
                if (go.live)
                    foreach (var c in go.components)
                        if (c is MonoBehaviour mb && (!enabledOnly || mb.enabledFlag)) list.Add(mb);
            return list;
        }

        static void RunStarts()
        {
            for (int n = 0; n < 10; n++)
            {
                var todo = LiveBehaviours(true).Where(mb => !mb.started).ToList();
                if (todo.Count == 0) return;
                foreach (var mb in todo)
                    if (!mb.started && !mb.destroyed && mb.enabledFlag && mb.go.live)
                    {
                        mb.started = true;
                        Call(mb, "Start");
                    }
            }
        }

        static void Broadcast(string method)
        {
            foreach (var mb in LiveBehaviours(true))
                if (mb.started && mb.enabledFlag && !mb.destroyed && mb.go.live) Call(mb, method);
        }

        static readonly Dictionary<(Type, string), MethodInfo> lifeCache = new();
        static readonly Dictionary<(Type, string), MethodInfo[]> messageCache = new();

        // Calls a parameterless method declared anywhere below MonoBehaviour; an IEnumerator result runs as a coroutine.
        internal static void Call(MonoBehaviour mb, string name)
        {
            var type = mb.GetType();
            if (!lifeCache.TryGetValue((type, name), out var m))
                lifeCache[(type, name)] = m = Methods(type, name).FirstOrDefault(x => x.GetParameters().Length == 0);
            if (m == null) return;
            Invoke(mb, m, null);
        }

        static void Invoke(MonoBehaviour mb, MethodInfo m, object[] args)
        {
            try
            {
                if (m.Invoke(mb, args) is IEnumerator e) mb.StartCoroutine(e);
            }
            catch (TargetInvocationException e) { Debug.LogError(e.InnerException); }
            catch (Exception e) { Debug.LogError(e); }
        }

        static MethodInfo[] Methods(Type type, string name)
        {
            if (messageCache.TryGetValue((type, name), out var ms)) return ms;
            var list = new List<MethodInfo>();
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.GetParameters().Length <= 1 && !m.ContainsGenericParameters) list.Add(m);
            return messageCache[(type, name)] = list.ToArray();
        }

        // SendMessage to one object: every script on it with a fitting method gets the call. True if any did.
        internal static bool Send(GameObject go, string name, object arg)
        {
            if (!go.live) return false;
            bool any = false;
            foreach (var c in go.components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || mb.destroyed) continue;
                var ms = Methods(mb.GetType(), name);
                if (ms.Length == 0) continue;
                any = true;
                MethodInfo pick = null;
                object[] args = null;
                if (arg != null)
                {
                    pick = ms.FirstOrDefault(m => m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType.IsInstanceOfType(arg));
                    if (pick != null) args = new[] { arg };
                    else if (arg.GetType().IsPrimitive && (pick = ms.FirstOrDefault(m => m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType.IsPrimitive)) != null)
                        args = new[] { Convert.ChangeType(arg, pick.GetParameters()[0].ParameterType) };
                    else pick = ms.FirstOrDefault(m => m.GetParameters().Length == 0);
                }
                else
                {
                    pick = ms.FirstOrDefault(m => m.GetParameters().Length == 0);
                    if (pick == null)
                    {
                        pick = ms[0];
                        var pt = pick.GetParameters()[0].ParameterType;
                        args = new[] { pt.IsValueType ? Activator.CreateInstance(pt) : null };
                    }
                }
                if (pick == null) { Debug.LogError("Failed to call function " + name + " of class " + mb.GetType().Name + ": the argument does not fit."); continue; }
                Invoke(mb, pick, args);
            }
            return any;
        }

        static readonly Dictionary<string, Type> typeCache = new();

        internal static Type FindType(string name)
        {
            if (typeCache.TryGetValue(name, out var t)) return t;
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(x => x != null).ToArray(); }
                t = types.FirstOrDefault(x => x.Name == name && typeof(Component).IsAssignableFrom(x) && !x.IsAbstract);
                if (t != null) break;
            }
            return typeCache[name] = t;
        }

        internal static void Write(string kind, object message)
        {
            var text = message?.ToString() ?? "Null";
            OnLog?.Invoke(kind, text);
            if (!Quiet) Console.Error.WriteLine(kind == "Log" ? text : kind + ": " + text);
        }
    }
}
