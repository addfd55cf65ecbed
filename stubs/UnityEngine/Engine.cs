// Stand-in for the Unity engine's player loop and the phone's host side: scenes, life cycle, frames, Invoke, coroutines, host commands (engine not available here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        static TextWriter output;
        public static TextWriter Output { get => output ?? Console.Out; set => output = value; }
        public static void Print(string line) => Output.WriteLine(line);

        public static event Action<float> FixedStepped;
        public static event Action<float, float> Framed;
        public static event Action SceneUnloading;

        static readonly Dictionary<int, Action> scenes = new Dictionary<int, Action>();
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Component> components = new List<Component>();
        static readonly List<Object> pendingDestroys = new List<Object>();
        static readonly List<(Object obj, double due)> timedDestroys = new List<(Object, double)>();
        static int sequence, busy, pendingLoad = -1;
        static double fixedAccumulator;
        internal static bool loaded;

        public static bool ExitRequested { get; private set; }
        public static void RequestExit() => ExitRequested = true;
        public static void RegisterScene(int buildIndex, Action build) => scenes[buildIndex] = build;

        // ---- registry ----
        internal static void Register(GameObject go)
        {
            if (go.order != 0) return;
            go.order = ++sequence;
            objects.Add(go);
            foreach (var c in go.components) Register(c);
        }
        internal static void Register(Component c)
        {
            if (c.order != 0 || c.gameObjectRef.order == 0) return;
            c.order = ++sequence;
            components.Add(c);
        }
        internal static void ReplaceComponent(Component old, Component replacement)
        {
            int i = components.IndexOf(old);
            if (i < 0) return;
            components[i] = replacement;
            replacement.order = old.order;
            replacement.awoken = old.awoken; replacement.started = old.started;
        }

        public static List<T> Active<T>() where T : Component
        {
            var list = new List<T>();
            foreach (var c in components)
                if (c is T t && !c.destroyed && c.gameObjectRef.activeInHierarchy) list.Add(t);
            return list;
        }

        // ---- messages ----
        static readonly Dictionary<(Type, string), MethodInfo[]> methods = new Dictionary<(Type, string), MethodInfo[]>();

        static MethodInfo[] Methods(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out var found)) return found;
            var list = new List<MethodInfo>();
            for (var t = type; t != null && t != typeof(Object); t = t.BaseType)
                list.AddRange(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(m => m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1 && !list.Any(o => o.GetBaseDefinition() == m.GetBaseDefinition())));
            found = list.ToArray();
            methods[(type, name)] = found;
            return found;
        }
        static MethodInfo Find(Type type, string name, int parameters)
        {
            foreach (var m in Methods(type, name)) if (m.GetParameters().Length == parameters) return m;
            return null;
        }

        static void Call(Component c, MethodInfo m, object[] args)
        {
            try
            {
                var result = m.Invoke(c, args);
                // Any message or invoked method that returns an IEnumerator is run as a coroutine
                // here, Awake and Update included; Unity does this for Start but not for Awake or
                // Update.
                if (result is IEnumerator e && c is MonoBehaviour mb) StartCoroutine(mb, e);
            }
            catch (TargetInvocationException e) { Report(c, m.Name, e.InnerException); }
            catch (ArgumentException e) { Report(c, m.Name, e); }
        }
        static void Report(Component c, string method, Exception e) =>
            Print("Exception in " + c.GetType().Name + "." + method + ": " + e.GetType().Name + ": " + e.Message + Environment.NewLine + e.StackTrace);

        internal static void Send(Component c, string method)
        {
            var m = Find(c.GetType(), method, 0);
            if (m != null) Call(c, m, null);
        }

        /// <summary>
        /// Components with no method of that name are passed over without a word; Unity's
        /// SendMessage by default logs an error when nothing on the object receives the message.
        /// </summary>
        public static void SendMessage(GameObject go, string method, object arg)
        {
            if (!go || !go.activeInHierarchy) return;
            foreach (var c in go.components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || !mb.enabledFlag || mb.destroyed || !go.activeInHierarchy) continue;
                var m = Find(c.GetType(), method, 1);
                if (m != null && (arg == null || m.GetParameters()[0].ParameterType.IsInstanceOfType(arg))) Call(c, m, new[] { arg });
                else if ((m = Find(c.GetType(), method, 0)) != null) Call(c, m, null);
            }
        }

        // ---- life cycle ----
        internal static void Awaken(Component c)
        {
            if (c.awoken || c.destroyed) return;
            c.awoken = true;
            Send(c, "Awake");
            if (c is Behaviour b && b.enabledFlag && !b.destroyed && b.gameObjectRef.activeInHierarchy) Send(c, "OnEnable");
        }

        static void Walk(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (var child in go.transformRef.children.ToArray()) Walk(child.gameObject, list);
        }

        // go has just become active in hierarchy
        internal static void Activate(GameObject go)
        {
            var list = new List<GameObject>();
            Walk(go, list);
            foreach (var g in list)
                foreach (var c in g.components.ToArray())
                {
                    if (c.destroyed || !g.activeInHierarchy) continue;
                    if (!c.awoken) Awaken(c);
                    else if (c is Behaviour b && b.enabledFlag) Send(c, "OnEnable");
                }
        }

        // go is about to stop being active in hierarchy
        internal static void Deactivate(GameObject go)
        {
            var list = new List<GameObject>();
            Walk(go, list);
            foreach (var g in list)
            {
                if (!g.activeInHierarchy) continue;
                foreach (var c in g.components.ToArray())
                    if (c is Behaviour b && b.awoken && b.enabledFlag && !b.destroyed) Send(c, "OnDisable");
                foreach (var co in coroutines) if (co.owner.gameObjectRef == g) co.handle.done = true;
            }
        }

        static void Broadcast(string method)
        {
            int n = components.Count;
            for (int i = 0; i < n; i++)
            {
                var c = components[i];
                if (!c.started || c.destroyed || c is Behaviour b && !b.enabledFlag || !c.gameObjectRef.activeInHierarchy) continue;
                var m = Find(c.GetType(), method, 0);
                if (m != null) Call(c, m, null);
            }
        }

        static void RunStarts()
        {
            for (int i = 0; i < components.Count; i++)
            {
                var c = components[i];
                if (c.started || !c.awoken || c.destroyed || c is Behaviour b && !b.enabledFlag || !c.gameObjectRef.activeInHierarchy) continue;
                c.started = true;
                Send(c, "Start");
            }
        }

        // ---- destroy ----
        internal static void QueueDestroy(Object obj, float t)
        {
            if (obj is null || obj.destroyed) return;
            if (t > 0) timedDestroys.Add((obj, Time.timeD + t));
            else if (!pendingDestroys.Contains(obj)) pendingDestroys.Add(obj);
        }

        static void FlushDestroys()
        {
            for (int i = 0; i < timedDestroys.Count; i++)
                if (timedDestroys[i].due <= Time.timeD + 1e-9)
                {
                    QueueDestroy(timedDestroys[i].obj, 0);
                    timedDestroys.RemoveAt(i--);
                }
            while (pendingDestroys.Count > 0)
            {
                var batch = pendingDestroys.ToArray();
                pendingDestroys.Clear();
                foreach (var obj in batch) DestroyNow(obj);
            }
            objects.RemoveAll(g => g.destroyed);
            components.RemoveAll(c => c.destroyed);
        }

        static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                var list = new List<GameObject>();
                Walk(go, list);
                foreach (var g in list)
                {
                    bool active = g.activeInHierarchy;
                    foreach (var c in g.components.ToArray()) Destroyed(c, active);
                }
                go.transformRef.AttachTo(null);
                foreach (var g in list) g.destroyed = true;
            }
            else if (obj is Transform t) Print("Error: Destroying the transform component is not permitted: " + t.name);
            else if (obj is Component c)
            {
                Destroyed(c, c.gameObjectRef.activeInHierarchy);
                c.gameObjectRef.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        static void Destroyed(Component c, bool active)
        {
            if (c.destroyed) return;
            if (active && c.awoken && c is Behaviour b && b.enabledFlag) Send(c, "OnDisable");
            if (c.awoken) Send(c, "OnDestroy");
            c.destroyed = true;
        }

        // ---- Invoke ----
        class Invocation { public MonoBehaviour target; public string method; public double due; public int seq; }
        static readonly List<Invocation> invocations = new List<Invocation>();

        internal static void AddInvoke(MonoBehaviour mb, string method, float time) =>
            invocations.Add(new Invocation { target = mb, method = method, due = Time.timeD + Math.Max(0, time), seq = ++sequence });

        internal static void CancelInvoke(MonoBehaviour mb, string method) => invocations.RemoveAll(i => i.target == mb && i.method == method);

        static void RunInvokes()
        {
            var due = invocations.Where(i => i.due <= Time.timeD + 1e-9).OrderBy(i => i.due).ThenBy(i => i.seq).ToList();
            foreach (var inv in due)
            {
                if (!invocations.Remove(inv) || inv.target.destroyed) continue;
                var m = Find(inv.target.GetType(), inv.method, 0);
                if (m == null) Print("Trying to Invoke method: " + inv.target.GetType().Name + "." + inv.method + " couldn't be called.");
                else Call(inv.target, m, null);
            }
            invocations.RemoveAll(i => i.target.destroyed);
        }

        // ---- coroutines ----
        class Routine
        {
            public MonoBehaviour owner; public Coroutine handle = new Coroutine();
            public readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
            public double resumeAt; public Coroutine awaited; public int steppedFrame;
        }
        static readonly List<Routine> coroutines = new List<Routine>();

        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine)
        {
            if (routine == null) return null;
            if (!mb.gameObjectRef.activeInHierarchy)
            {
                Print("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
                return null;
            }
            var r = new Routine { owner = mb };
            r.stack.Push(routine);
            coroutines.Add(r);
            Step(r);
            return r.handle;
        }

        static void Step(Routine r)
        {
            r.steppedFrame = Time.frameCount;
            r.resumeAt = 0; r.awaited = null;
            while (true)
            {
                var top = r.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Report(r.owner, "coroutine", e); r.handle.done = true; return; }
                if (!more)
                {
                    r.stack.Pop();
                    if (r.stack.Count == 0) { r.handle.done = true; return; }
                    continue;
                }
                switch (top.Current)
                {
                    case IEnumerator nested: r.stack.Push(nested); continue;
                    case WaitForSeconds w: r.resumeAt = Time.timeD + w.seconds; return;
                    case Coroutine c: r.awaited = c; return;
                    default: return;
                }
            }
        }

        static void RunCoroutines()
        {
            foreach (var r in coroutines.ToArray())
            {
                if (r.handle.done || r.owner.destroyed || !r.owner.gameObjectRef.activeInHierarchy) { r.handle.done = true; continue; }
                if (r.steppedFrame >= Time.frameCount || r.resumeAt > Time.timeD + 1e-9 || r.awaited != null && !r.awaited.done) continue;
                Step(r);
            }
            coroutines.RemoveAll(r => r.handle.done);
        }

        // ---- frames ----
        public static void Frames(int n)
        {
            for (int i = 0; i < n && !ExitRequested; i++) Frame();
        }

        static void Frame()
        {
            busy++;
            try
            {
                Time.frameCount++;
                // Every frame is exactly a sixtieth of a second, whatever
                // Application.targetFrameRate holds; Unity measures the real time between frames
                // instead.
                Time.unscaledDelta = 1f / 60;
                Time.delta = Time.unscaledDelta * Time.timeScale;
                Time.timeD += Time.delta;
                RunStarts();
                fixedAccumulator += Time.delta;
                float frameDelta = Time.delta;
                while (Time.fixedDeltaTime > 0 && fixedAccumulator >= Time.fixedDeltaTime - 1e-7)
                {
                    fixedAccumulator -= Time.fixedDeltaTime;
                    Time.delta = Time.fixedDeltaTime;
                    Broadcast("FixedUpdate");
                    Raise(() => FixedStepped?.Invoke(Time.fixedDeltaTime));
                }
                Time.delta = frameDelta;
                Input.NextFrame();
                Broadcast("Update");
                RunInvokes();
                RunCoroutines();
                Raise(() => Framed?.Invoke(Time.deltaTime, Time.unscaledDeltaTime));
                Broadcast("LateUpdate");
                FlushDestroys();
            }
            finally { busy--; }
            FlushLoad();
        }

        static void Raise(Action raise)
        {
            try { raise(); }
            catch (Exception e) { Print("Exception: " + e.GetType().Name + ": " + e.Message + Environment.NewLine + e.StackTrace); }
        }

        // ---- scenes ----
        internal static void RequestLoad(int index)
        {
            // Outside a frame or host action the scene is swapped within this call; inside one it
            // waits until that ends. Unity's LoadScene never swaps the scene within the call
            // itself.
            if (busy > 0) pendingLoad = index;
            else LoadNow(index);
        }

        static void FlushLoad()
        {
            if (busy > 0 || pendingLoad < 0) return;
            int index = pendingLoad;
            pendingLoad = -1;
            LoadNow(index);
        }

        static void LoadNow(int index)
        {
            if (!scenes.TryGetValue(index, out var build)) { Print("error: no scene registered with build index " + index); return; }
            TearDown();
            busy++;
            try
            {
                build();
                FillBlanks();
                loaded = true;
                for (int i = 0; i < components.Count; i++)
                {
                    var c = components[i];
                    if (!c.awoken && !c.destroyed && c.gameObjectRef.activeInHierarchy) Awaken(c);
                }
                FlushDestroys();
            }
            finally { busy--; }
        }

        static void TearDown()
        {
            Raise(() => SceneUnloading?.Invoke());
            foreach (var go in objects.ToArray())
                if (!go.destroyed && go.transformRef.parentRef == null) DestroyNow(go);
            foreach (var go in objects) go.destroyed = true;
            foreach (var c in components) c.destroyed = true;
            objects.Clear(); components.Clear(); pendingDestroys.Clear(); timedDestroys.Clear();
            invocations.Clear(); coroutines.Clear();
            pendingLoad = -1; loaded = false; fixedAccumulator = 0;
        }

        public static void Reset()
        {
            busy = 0;
            TearDown();
            Time.Reset();
            Input.Reset();
            ExitRequested = false;
        }

        // ---- blank placeholders ----
        static readonly Assembly stubs = typeof(Object).Assembly;

        internal static bool IsSerialized(FieldInfo f) =>
            !f.IsStatic && !f.IsLiteral && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), true));

        static bool IsEngineObjectType(Type t) =>
            t.IsSubclassOf(typeof(Object)) && t.Assembly == stubs && !t.IsSubclassOf(typeof(ScriptableObject)) && BlankType(t) != null;

        static readonly Dictionary<Type, Type> concrete = new Dictionary<Type, Type>();
        static Type BlankType(Type t)
        {
            if (concrete.TryGetValue(t, out var c)) return c;
            // Fields typed Component, Behaviour or MonoBehaviour get no placeholder, and an
            // abstract engine type is filled with its first concrete subclass by name.
            if (t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)) c = null;
            else if (!t.IsAbstract) c = t;
            else c = stubs.GetTypes().Where(s => !s.IsAbstract && s.IsSubclassOf(t)).OrderBy(s => s.Name).FirstOrDefault();
            return concrete[t] = c;
        }

        static GameObject blankHolder;
        static readonly HashSet<object> visited = new HashSet<object>(ReferenceEqualityComparer.Instance);

        /// <summary>
        /// After a scene is built, each serialized field of an engine type that is empty or holds a
        /// destroyed object gets a placeholder: a new child of the owner named after the field
        /// (carrying the component, for component types) or a new asset. Unity leaves such fields
        /// unassigned, and using one throws.
        /// </summary>
        static void FillBlanks()
        {
            blankHolder = null;
            visited.Clear();
            for (int i = 0; i < components.Count; i++)
                if (!components[i].destroyed) Fill(components[i], components[i].gameObjectRef, 0);
            visited.Clear();
        }

        static void Fill(object obj, GameObject owner, int depth)
        {
            if (depth > 10 || !visited.Add(obj)) return;
            for (var t = obj.GetType(); t != null && t.Assembly != stubs; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!IsSerialized(f)) continue;
                    var ft = f.FieldType;
                    object value = f.GetValue(obj);
                    if (IsEngineObjectType(ft))
                    {
                        if (value == null || value is Object o && !o) f.SetValue(obj, Blank(ft, f.Name, owner));
                    }
                    else if (ft.IsArray && ft.GetArrayRank() == 1)
                    {
                        var et = ft.GetElementType();
                        if (IsEngineObjectType(et))
                        {
                            var arr = (Array)value;
                            // A null array of an engine type becomes a one-element array holding a
                            // placeholder, and a null list likewise gets one entry; Unity
                            // deserializes a missing array or list as empty.
                            if (arr == null) { arr = Array.CreateInstance(et, 1); f.SetValue(obj, arr); }
                            for (int i = 0; i < arr.Length; i++)
                                if (!(arr.GetValue(i) is Object o && o)) arr.SetValue(Blank(et, f.Name + i, owner), i);
                        }
                        else if (value != null) foreach (var e in (Array)value) Recurse(e, depth);
                    }
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
                    {
                        var et = ft.GetGenericArguments()[0];
                        if (IsEngineObjectType(et))
                        {
                            var list = (IList)value;
                            if (list == null) { list = (IList)Activator.CreateInstance(ft); list.Add(null); f.SetValue(obj, list); }
                            for (int i = 0; i < list.Count; i++)
                                if (!(list[i] is Object o && o)) list[i] = Blank(et, f.Name + i, owner);
                        }
                        else if (value != null) foreach (var e in (IList)value) Recurse(e, depth);
                    }
                    else Recurse(value, depth);
                }
        }

        static void Recurse(object value, int depth)
        {
            if (value == null || value is Component || value is GameObject) return;
            var t = value.GetType();
            if (t.Assembly == stubs || t.Assembly == typeof(object).Assembly || t.IsValueType || t.IsPrimitive) return;
            if (value is ScriptableObject || t.IsDefined(typeof(SerializableAttribute), false))
            {
                // Placeholders for fields inside ScriptableObjects and [Serializable] classes are
                // made under one inactive holder object per scene load rather than under a scene
                // object.
                if (blankHolder == null)
                {
                    blankHolder = new GameObject("Blanks");
                    blankHolder.SetActive(false);
                }
                Fill(value, blankHolder, depth + 1);
            }
        }

        static Object Blank(Type type, string name, GameObject owner)
        {
            type = BlankType(type);
            if (type == typeof(GameObject) || type.IsSubclassOf(typeof(Component)))
            {
                var go = new GameObject(name);
                go.transform.SetParent(owner.transform, false);
                if (type == typeof(GameObject)) return go;
                return go.AddComponent(type);
            }
            var asset = (Object)Activator.CreateInstance(type, true);
            asset.name = name;
            return asset;
        }

        // ---- host ----
        public static void Run(string[] args, TextReader input)
        {
            for (int i = 0; i < args.Length; i++)
                if (args[i] == "--seed" && i + 1 < args.Length && int.TryParse(args[i + 1], out int seed)) Random.InitState(seed);
            LoadNow(0);
            string line;
            while (!ExitRequested && (line = input.ReadLine()) != null)
                if (!Execute(line)) break;
        }

        public static bool Execute(string commandLine)
        {
            if (ExitRequested) return false;
            string line = commandLine?.Trim() ?? "";
            if (line.Length == 0 || line.StartsWith("#")) return true;
            var parts = line.Split((char[])null, 3, StringSplitOptions.RemoveEmptyEntries);
            try
            {
                switch (parts[0])
                {
                    case "wait":
                        Frames((int)Math.Round(ParseFloat(parts[1]) * 60));
                        break;
                    case "down": Input.Press(ParseFloat(parts[1]), ParseFloat(parts[2])); break;
                    case "move": Input.Move(ParseFloat(parts[1]), ParseFloat(parts[2])); break;
                    case "up": Input.Release(); break;
                    case "tap":
                        Input.Press(ParseFloat(parts[1]), ParseFloat(parts[2]));
                        Frames(1);
                        Input.Release();
                        break;
                    case "key":
                        if (!Enum.TryParse(parts[1], true, out KeyCode key)) throw new ArgumentException("unknown key " + parts[1]);
                        Input.PressKey(key);
                        Frames(1);
                        break;
                    case "click": HostCall(parts[1]); break;
                    case "set": HostSet(parts[1], parts.Length > 2 ? parts[2] : ""); break;
                    case "show": Print(parts[1] + " = " + Format(HostGet(parts[1]))); break;
                    default: Print("error: unknown command: " + line); break;
                }
            }
            catch (Exception e)
            {
                if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
                Print("error: " + line + ": " + e.Message);
            }
            return !ExitRequested;
        }

        static float ParseFloat(string s) => float.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);

        static readonly Dictionary<string, Type> typeCache = new Dictionary<string, Type>();
        static Type FindType(string name)
        {
            if (typeCache.TryGetValue(name, out var t)) return t;
            var ranked = AppDomain.CurrentDomain.GetAssemblies()
                .OrderBy(a => a == stubs ? 1 : a.FullName.StartsWith("System") || a.FullName.StartsWith("Microsoft") || a.FullName.StartsWith("xunit") ? 2 : 0);
            foreach (var a in ranked)
            {
                Type[] types;
                try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(x => x != null).ToArray(); }
                t = types.Where(x => x.Name == name && !x.IsNested).OrderBy(x => typeof(Component).IsAssignableFrom(x) ? 0 : 1).FirstOrDefault();
                if (t != null) break;
            }
            if (t == null) throw new ArgumentException("no type named " + name);
            return typeCache[name] = t;
        }

        // "Type[.i].a.b" -> (target object or null for statics, its type, remaining path)
        static (object target, Type type, List<string> path) Resolve(string spec)
        {
            var parts = spec.Split('.').ToList();
            var type = FindType(parts[0]);
            parts.RemoveAt(0);
            int index = 0;
            bool indexed = parts.Count > 0 && int.TryParse(parts[0], out index);
            if (indexed) parts.RemoveAt(0);
            if (!typeof(Component).IsAssignableFrom(type) || !indexed && parts.Count > 0 && HasStatic(type, parts[0]))
            {
                if (indexed) throw new ArgumentException(type.Name + " is not a component type");
                return (null, type, parts);
            }
            var found = Active<Component>().Where(type.IsInstanceOfType).ToList();
            if (index >= found.Count) throw new ArgumentException("no active " + type.Name + (index > 0 ? " #" + index : "") + " in the scene");
            return (found[index], type, parts);
        }

        static bool HasStatic(Type type, string name)
        {
            var flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;
            return type.GetProperty(name, flags) != null || type.GetField(name, flags) != null || type.GetMethod(name, flags, null, Type.EmptyTypes, null) != null;
        }

        static MemberInfo Member(Type type, string name, bool isStatic)
        {
            var flags = (isStatic ? BindingFlags.Static : BindingFlags.Instance) | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;
            for (var t = type; t != null; t = t.BaseType)
            {
                var p = t.GetProperty(name, flags | BindingFlags.DeclaredOnly);
                if (p != null && p.GetIndexParameters().Length == 0) return p;
                var f = t.GetField(name, flags | BindingFlags.DeclaredOnly);
                if (f != null) return f;
            }
            throw new ArgumentException(type.Name + " has no member " + name);
        }

        static Type MemberType(MemberInfo m) => m is FieldInfo f ? f.FieldType : ((PropertyInfo)m).PropertyType;
        static object GetMember(MemberInfo m, object target) => m is FieldInfo f ? f.GetValue(target) : ((PropertyInfo)m).GetValue(target);
        static void SetMember(MemberInfo m, object target, object value)
        {
            if (m is FieldInfo f) f.SetValue(target, value);
            else ((PropertyInfo)m).SetValue(target, value);
        }

        // one step of a path: "name" or "name[i]"
        static object Get(object target, Type type, string segment)
        {
            string name = segment; int index = -1;
            int b = segment.IndexOf('[');
            if (b > 0) { name = segment.Substring(0, b); index = int.Parse(segment.Substring(b + 1, segment.Length - b - 2)); }
            var value = GetMember(Member(type, name, target == null), target);
            if (index >= 0) value = ((IList)value)[index];
            if (value is Object o && !o) value = null;
            return value;
        }

        static object HostGet(string spec)
        {
            var (target, type, path) = Resolve(spec);
            if (path.Count == 0) return target;
            foreach (var segment in path)
            {
                target = Get(target, type, segment);
                if (target == null) return null;
                type = target.GetType();
            }
            return target;
        }

        static void HostCall(string spec)
        {
            var (target, type, path) = Resolve(spec);
            if (path.Count == 0) throw new ArgumentException("no method named");
            for (int i = 0; i < path.Count - 1; i++)
            {
                target = Get(target, type, path[i]) ?? throw new ArgumentException(path[i] + " is null");
                type = target.GetType();
            }
            var m = type.GetMethod(path[path.Count - 1], (target == null ? BindingFlags.Static : BindingFlags.Instance) | BindingFlags.Public, null, Type.EmptyTypes, null)
                ?? throw new ArgumentException(type.Name + " has no public parameterless method " + path[path.Count - 1]);
            busy++;
            try
            {
                var result = m.Invoke(target, null);
                if (result is IEnumerator e && target is MonoBehaviour mb) StartCoroutine(mb, e);
            }
            finally { busy--; }
            AfterHostAction();
        }

        static void HostSet(string spec, string raw)
        {
            var (target, type, path) = Resolve(spec);
            if (path.Count == 0) throw new ArgumentException("no member named");
            busy++;
            try { SetPath(target, type, path, 0, raw); }
            finally { busy--; }
            AfterHostAction();
        }

        static object SetPath(object target, Type type, List<string> path, int i, string raw)
        {
            var m = Member(type, path[i], target == null);
            if (i == path.Count - 1) { SetMember(m, target, ConvertValue(raw, MemberType(m))); return target; }
            var child = GetMember(m, target) ?? throw new ArgumentException(path[i] + " is null");
            child = SetPath(child, child.GetType(), path, i + 1, raw);
            if (MemberType(m).IsValueType) SetMember(m, target, child);
            return target;
        }

        static object ConvertValue(string raw, Type type)
        {
            if (type == typeof(string)) return raw;
            if (type == typeof(bool)) return bool.Parse(raw);
            if (type.IsEnum) return Enum.Parse(type, raw, true);
            return Convert.ChangeType(raw, type, CultureInfo.InvariantCulture);
        }

        static void AfterHostAction()
        {
            if (busy > 0) return;
            FlushDestroys();
            FlushLoad();
        }

        static string Format(object value)
        {
            switch (value)
            {
                case null: return "null";
                case bool b: return b ? "true" : "false";
                case string s: return s;
                case IFormattable f: return f.ToString(null, CultureInfo.InvariantCulture);
                case IEnumerable e when !(value is Object): return "[" + string.Join(", ", e.Cast<object>().Select(Format)) + "]";
                default: return value.ToString();
            }
        }
    }
}
