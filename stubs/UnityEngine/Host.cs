// Unity's player loop, for the host program (player/) and the tests: the objects of the level, the frame loop that sends
// Start, Update and LateUpdate, coroutines and Invoke, destruction at the end of the frame, level loading and prefabs.
// Messages are found by name through reflection, whatever their access, as Unity does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Host
    {
        static readonly List<GameObject> s_objects = new List<GameObject>();
        static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        static readonly List<Invocation> s_invokes = new List<Invocation>();
        static readonly List<KeyValuePair<Object, float>> s_destroys = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, GameObject> s_prefabCache = new Dictionary<string, GameObject>();
        static readonly Dictionary<string, MethodInfo[]> s_methods = new Dictionary<string, MethodInfo[]>();
        static readonly Dictionary<Type, FieldInfo[]> s_serialized = new Dictionary<Type, FieldInfo[]>();
        static string s_pendingLevel;
        static AsyncOperation s_pendingOp;

        class Invocation { public MonoBehaviour Owner; public string Method; public float At; public float Repeat; }

        internal static bool BuildingAssets;

        // Builds a level's root objects by name; answers false when the host has no entry for that level.
        public static Func<string, bool> LevelBuilder;

        // The prefab table: a Resources path and the code that builds that prefab (built once, kept out of the level).
        public static readonly Dictionary<string, Func<GameObject>> Prefabs = new Dictionary<string, Func<GameObject>>();

        // The other art in Resources that an untyped Resources.Load finds: a path and its type (a blank placeholder).
        public static readonly Dictionary<string, Type> Art = new Dictionary<string, Type>();

        // Where Resources.Load finds text assets: the src/Resources folder copied beside the program.
        public static string ResourcesPath = System.IO.Path.Combine(AppContext.BaseDirectory, "Resources");

        // Set when a level was asked for that the host has no entry for.
        public static string MissingLevel { get; private set; }

        public static int FrameCount { get; private set; }

        // Clears the level, the loop's state and the prefab cache, for a new start (the tests use it).
        public static void Reset(string persistentDataPath)
        {
            foreach (GameObject go in s_objects.Where(g => g.transform.parent == null).ToList()) DestroyNow(go);
            s_objects.Clear();
            s_coroutines.Clear();
            s_invokes.Clear();
            s_destroys.Clear();
            s_prefabCache.Clear();
            Prefabs.Clear();
            Art.Clear();
            s_pendingLevel = null;
            s_pendingOp = null;
            MissingLevel = null;
            LevelBuilder = null;
            FrameCount = 0;
            Time.Reset();
            Input.Reset();
            Screen.Reset();
            Application.loadedLevelName = "";
            Application.persistentDataPath = persistentDataPath;
            PlayerPrefs.Load();
        }

        // The code's loop is idle when nothing waits to run: no coroutine, Invoke, Start, destruction or level load.
        public static bool Idle
        {
            get
            {
                return s_coroutines.Count == 0 && s_invokes.Count == 0 && s_destroys.Count == 0 && s_pendingLevel == null
                    && !Behaviours().Any(b => b.onEnabled && !b.started);
            }
        }

        public static IEnumerable<GameObject> SceneObjects() { return s_objects.Where(g => !g.destroyed).ToList(); }

        public static GameObject LoadPrefab(string path)
        {
            if (s_prefabCache.TryGetValue(path, out GameObject cached)) return cached;
            if (!Prefabs.TryGetValue(path, out Func<GameObject> build)) return null;
            bool was = BuildingAssets;
            BuildingAssets = true;
            try { cached = build(); }
            finally { BuildingAssets = was; }
            cached.name = path.Substring(path.LastIndexOf('/') + 1);
            s_prefabCache[path] = cached;
            return cached;
        }

        internal static void Register(GameObject go) { s_objects.Add(go); }

        static IEnumerable<MonoBehaviour> Behaviours()
        {
            return s_objects.ToList().Where(g => !g.destroyed).SelectMany(g => g.components.OfType<MonoBehaviour>().ToList());
        }

        static IEnumerable<GameObject> Tree(GameObject go)
        {
            yield return go;
            foreach (Transform child in go.transform.children.ToList())
                foreach (GameObject g in Tree(child.gameObject)) yield return g;
        }

        // Runs one frame: Start, Update, Invoke, coroutines, LateUpdate, end of frame, destruction, level loading.
        public static void Frame()
        {
            FrameCount++;
            foreach (MonoBehaviour b in Behaviours())
            {
                if (b.destroyed || !b.onEnabled || b.started) continue;
                b.started = true;
                Send(b, "Start", new object[0]);
            }
            foreach (MonoBehaviour b in Behaviours())
                if (!b.destroyed && b.onEnabled && b.started) Send(b, "Update", new object[0], false);
            foreach (Invocation inv in s_invokes.ToList())
            {
                if (inv.At > Time.time) continue;
                if (inv.Repeat >= 0f) inv.At += Math.Max(inv.Repeat, Time.deltaTime);
                else s_invokes.Remove(inv);
                if (!inv.Owner.destroyed) Send(inv.Owner, inv.Method, new object[0]);
            }
            RunCoroutines(false);
            foreach (MonoBehaviour b in Behaviours())
                if (!b.destroyed && b.onEnabled && b.started) Send(b, "LateUpdate", new object[0], false);
            RunCoroutines(true);
            foreach (var pair in s_destroys.ToList())
            {
                if (pair.Value > Time.time) continue;
                s_destroys.Remove(pair);
                DestroyNow(pair.Key);
            }
            if (s_pendingLevel != null) LoadPendingLevel();
            Time.Advance();
        }

        // Runs frames until the code is idle or maxFrames ran; returns the frames run.
        public static int RunUntilIdle(int maxFrames)
        {
            int n = 0;
            while (n < maxFrames && MissingLevel == null && (n == 0 || !Idle)) { Frame(); n++; }
            return n;
        }

        // Builds the first level, as Unity loads the first scene.
        public static void LoadFirstLevel(string name)
        {
            Application.loadedLevelName = name;
            if (LevelBuilder == null || !LevelBuilder(name)) MissingLevel = name;
        }

        internal static AsyncOperation RequestLevel(string name)
        {
            s_pendingLevel = name;
            s_pendingOp = new AsyncOperation();
            return s_pendingOp;
        }

        static void LoadPendingLevel()
        {
            string name = s_pendingLevel;
            AsyncOperation op = s_pendingOp;
            s_pendingLevel = null;
            s_pendingOp = null;
            foreach (GameObject go in s_objects.Where(g => !g.destroyed && g.transform.parent == null && !g.keepOnLoad).ToList())
                DestroyNow(go);
            Application.loadedLevelName = name;
            Time.LevelLoaded();
            if (LevelBuilder == null || !LevelBuilder(name)) MissingLevel = name;
            op.isDone = true;
        }

        internal static void QueueDestroy(Object obj, float at)
        {
            if (obj.destroyPending) return;
            obj.destroyPending = true;
            s_destroys.Add(new KeyValuePair<Object, float>(obj, at));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                bool live = go.activeInHierarchy;
                foreach (GameObject g in Tree(go))   // parent before child, as Unity sends OnDestroy
                {
                    foreach (Component c in g.components.ToList()) Retire(c, live);
                    g.destroyed = true;
                    s_objects.Remove(g);
                }
                go.transform.AttachTo(null);
            }
            else if (obj is Component c)
            {
                Retire(c, c.gameObject.activeInHierarchy);
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        static void Retire(Component c, bool live)
        {
            if (c is MonoBehaviour b)
            {
                if (b.onEnabled && live) Disable(b);
                if (b.awoken) Send(b, "OnDestroy", new object[0]);
                StopCoroutines(b, x => true);
                CancelInvokes(b, null);
            }
            c.destroyed = true;
        }

        // As a scene or prefab gives them: serialized strings, arrays and lists are empty, not null. An array or list
        // of a class that is neither an Object nor [Serializable] is not serialized: it stays null.
        internal static void SerializedDefaults(Component c)
        {
            foreach (FieldInfo f in SerializedFields(c.GetType()))
            {
                if (f.GetValue(c) != null) continue;
                Type ft = f.FieldType;
                Type et = ft.IsArray ? ft.GetElementType() : ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>) ? ft.GetGenericArguments()[0] : null;
                if (et != null && et.IsClass && et != typeof(string) && !typeof(Object).IsAssignableFrom(et) && !et.IsDefined(typeof(SerializableAttribute), false)) continue;
                if (ft == typeof(string)) f.SetValue(c, "");
                else if (ft.IsArray) f.SetValue(c, Array.CreateInstance(ft.GetElementType(), 0));
                else if (et != null) f.SetValue(c, Activator.CreateInstance(ft));
            }
        }

        // The fields Unity serializes, of the class and its bases: public or [SerializeField], not [NonSerialized] or
        // readonly. Instantiate copies them; a new component's start empty.
        internal static FieldInfo[] SerializedFields(Type type)
        {
            if (s_serialized.TryGetValue(type, out FieldInfo[] fields)) return fields;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(Component); t = t.BaseType)
                list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsNotSerialized && !f.IsInitOnly));
            return s_serialized[type] = list.ToArray();
        }

        internal static void Wake(Component c)
        {
            if (!(c is MonoBehaviour b) || b.awoken) return;
            b.awoken = true;
            Send(b, "Awake", new object[0]);
            if (b.enabled0 && !b.destroyed && b.gameObject.activeInHierarchy) Enable(b);
        }

        internal static void Enable(Behaviour c)
        {
            if (!(c is MonoBehaviour b) || b.onEnabled || !b.awoken) return;
            b.onEnabled = true;
            Send(b, "OnEnable", new object[0]);
        }

        internal static void Disable(Behaviour c)
        {
            if (!(c is MonoBehaviour b) || !b.onEnabled) return;
            b.onEnabled = false;
            Send(b, "OnDisable", new object[0]);
        }

        // Sends Awake/OnEnable to what became active in this object's tree.
        internal static void Activate(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (GameObject g in Tree(go))
            {
                if (!g.activeInHierarchy) continue;
                foreach (Component c in g.components.ToList())
                {
                    if (!(c is MonoBehaviour b) || b.destroyed) continue;
                    if (!b.awoken) Wake(b);
                    else if (b.enabled0) Enable(b);
                }
            }
        }

        // Sends OnDisable to what this object's tree had active, and stops its coroutines, before it goes inactive.
        internal static void Deactivate(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (GameObject g in Tree(go))
                foreach (MonoBehaviour b in g.components.OfType<MonoBehaviour>().ToList())
                {
                    Disable(b);
                    StopCoroutines(b, x => true);
                }
        }

        // Calls a message by name, whatever its access, on the behaviour's class or its bases; an IEnumerator result
        // runs as a coroutine when asked. An exception is logged, as Unity does.
        internal static object Send(MonoBehaviour b, string method, object[] args, bool startCoroutine = true)
        {
            MethodInfo m = Method(b.GetType(), method, args.Length);
            if (m == null) return null;
            object[] call = m.GetParameters().Length == args.Length ? args : new object[m.GetParameters().Length];
            object result;
            try { result = m.Invoke(b, call); }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
            if (startCoroutine && result is IEnumerator routine) StartCoroutine(b, routine, method);
            return result;
        }

        static MethodInfo Method(Type type, string name, int argCount)
        {
            string key = type.FullName + ":" + name;
            if (!s_methods.TryGetValue(key, out MethodInfo[] found))
            {
                var list = new List<MethodInfo>();
                for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    list.AddRange(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(m => m.Name == name && !m.IsGenericMethodDefinition));
                s_methods[key] = found = list.ToArray();
            }
            return found.FirstOrDefault(m => m.GetParameters().Length == argCount)
                ?? found.FirstOrDefault(m => m.GetParameters().Length == 0)
                ?? found.FirstOrDefault();
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            var co = new Coroutine { Owner = owner, Routine = routine, MethodName = methodName };
            if (routine == null) { co.done = true; return co; }
            co.stack.Push(routine);
            Step(co);
            if (!co.done) s_coroutines.Add(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (Coroutine co in s_coroutines.Where(c => c.Owner == (object)owner && which(c)).ToList())
            {
                co.done = true;
                s_coroutines.Remove(co);
            }
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine co in s_coroutines.ToList())
            {
                if (co.done) { s_coroutines.Remove(co); continue; }
                if (co.Owner.destroyed) { co.done = true; s_coroutines.Remove(co); continue; }
                if (co.endOfFrame != endOfFrame || (!endOfFrame && co.lastFrame == FrameCount) || !Ready(co)) continue;
                Step(co);
                if (co.done) s_coroutines.Remove(co);
            }
        }

        static bool Ready(Coroutine co)
        {
            if (co.endOfFrame) return true;
            if (co.waitOn is Coroutine other) return other.done;
            if (co.waitOn != null)
            {
                PropertyInfo isDone = co.waitOn.GetType().GetProperty("isDone");
                return isDone == null || (bool)isDone.GetValue(co.waitOn, null);
            }
            return Time.time >= co.resumeAt;
        }

        static void Step(Coroutine co)
        {
            co.lastFrame = FrameCount;
            co.waitOn = null;
            co.endOfFrame = false;
            co.resumeAt = 0f;
            while (!co.done)
            {
                IEnumerator top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    co.done = true;
                    return;
                }
                if (co.done) return;
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) Finish(co);
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested) { co.stack.Push(nested); continue; }
                if (current is WaitForSeconds wait) co.resumeAt = Time.time + wait.seconds;
                else if (current is WaitForEndOfFrame) co.endOfFrame = true;
                else if (current is YieldInstruction && !(current is Coroutine) && !(current is AsyncOperation)) { }
                else co.waitOn = current;
                return;
            }
        }

        // A coroutine that waits on one that ends goes on in the same frame, as in Unity.
        static void Finish(Coroutine co)
        {
            co.done = true;
            foreach (Coroutine waiter in s_coroutines.Where(c => !c.done && c.waitOn == (object)co).ToList())
            {
                Step(waiter);
                if (waiter.done) s_coroutines.Remove(waiter);
            }
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float delay, float repeat)
        {
            s_invokes.Add(new Invocation { Owner = owner, Method = method, At = Time.time + delay, Repeat = repeat });
        }

        internal static void CancelInvokes(MonoBehaviour owner, string method)
        {
            s_invokes.RemoveAll(i => i.Owner == (object)owner && (method == null || i.Method == method));
        }

        internal static bool IsInvoking(MonoBehaviour owner, string method)
        {
            return s_invokes.Any(i => i.Owner == (object)owner && (method == null || i.Method == method));
        }

        // Sends a message to every live behaviour of the level, as Unity does for OnApplicationPause and the like.
        public static void Broadcast(string method, params object[] args)
        {
            foreach (MonoBehaviour b in Behaviours())
                if (!b.destroyed && b.onEnabled) Send(b, method, args);
        }
    }
}
