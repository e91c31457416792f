// Stand-in for the Unity engine, which this machine lacks. It runs the game's scripts as Unity
// would, without rendering: one main thread runs about 60 frames a second (host input, Start,
// Update, coroutines, animators and directors, then the continuations posted to the thread's
// SynchronizationContext), calls messages by name, fills blank placeholders for a scene's
// engine-typed fields, instantiates prefabs and loads the scenes the host registers. The host
// (example/ or a test) drives it through the Engine class; its screen is Dump(), the texts shown.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// Drives the scripts from a frame loop on one thread. Each frame drains host actions, turns
    /// posted presses into this frame's keys and steps any scene load. It then sends Start and
    /// Update, steps coroutines, ticks engine behaviours and runs queued continuations. Scenes and
    /// Instantiate copies are built with messages held back, then get Awake and OnEnable. Hosts
    /// reach the loop only through Post, Invoke and WaitUntil.
    /// </summary>
    public static class Engine
    {
        static readonly List<GameObject> _objects = new();
        static readonly List<Component> _components = new();
        static readonly List<Coroutine> _coroutines = new();
        static readonly ConcurrentQueue<Action> _hostActions = new();
        static readonly ConcurrentQueue<Action> _continuations = new();
        static readonly Dictionary<int, Action> _scenes = new();
        static readonly HashSet<string> _reported = new();
        static readonly Dictionary<(Type, string), MethodInfo> _methods = new();
        static readonly Stopwatch _clock = Stopwatch.StartNew();
        static Thread _mainThread;
        static volatile bool _quit;
        static int _building;
        static (int index, AsyncOperation op)? _loading;
        internal static readonly HashSet<KeyCode> _pressed = new(), _keysDown = new();
        internal static float _time, _deltaTime;

        public static bool IsRunning => _mainThread is { IsAlive: true };

        #region Host
        /// <summary>Runs the frame loop on the calling thread until Application.Quit.</summary>
        public static void Run()
        {
            _mainThread = Thread.CurrentThread;
            _quit = false;
            SynchronizationContext.SetSynchronizationContext(new MainThreadContext());
            double last = _clock.Elapsed.TotalSeconds;
            while (!_quit)
            {
                double now = _clock.Elapsed.TotalSeconds;
                // Time.time is wall-clock seconds since the clock started, so it keeps what the
                // 0.1 s cap on deltaTime cuts; Unity advances Time.time by the capped deltaTime,
                // whose cap is a third of a second by default.
                _deltaTime = (float)Math.Min(now - last, 0.1);
                _time = (float)now;
                last = now;
                Frame();
                double spare = 1 / 60.0 - (_clock.Elapsed.TotalSeconds - now);
                if (spare > 0) Thread.Sleep(TimeSpan.FromSeconds(spare));
            }
        }

        /// <summary>Starts the frame loop on a thread of its own, unless it runs already.</summary>
        public static void Start()
        {
            if (IsRunning && !_quit) return;
            _mainThread?.Join();
            var ready = new ManualResetEventSlim();
            var thread = new Thread(() => { _hostActions.Enqueue(ready.Set); Run(); }) { IsBackground = true, Name = "Unity main" };
            thread.Start();
            ready.Wait();
        }

        public static void Post(Action action) => _hostActions.Enqueue(action);

        /// <summary>Runs on the main thread at the next frame and waits for it.</summary>
        public static T Invoke<T>(Func<T> func)
        {
            if (Thread.CurrentThread == _mainThread) return func();
            T result = default;
            Exception error = null;
            using var done = new ManualResetEventSlim();
            Post(() =>
            {
                try { result = func(); }
                catch (Exception e) { error = e; }
                done.Set();
            });
            if (!done.Wait(TimeSpan.FromSeconds(30))) throw new TimeoutException("main thread did not answer");
            if (error != null) throw new TargetInvocationException(error);
            return result;
        }

        public static void Invoke(Action action) => Invoke(() => { action(); return 0; });

        /// <summary>Checks the condition on the main thread once a frame until it holds or the time is up.</summary>
        public static bool WaitUntil(Func<bool> condition, double seconds)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (DateTime.UtcNow < end)
            {
                if (Invoke(condition)) return true;
                Thread.Sleep(15);
            }
            return false;
        }

        public static void RegisterScene(int buildIndex, Action build) => _scenes[buildIndex] = build;

        /// <summary>A GameObject kept out of the scene, as a prefab asset is: no messages, never shown.</summary>
        public static GameObject Prefab(string name) => new(name) { _asset = true };

        public static void PressKey(KeyCode key) => Post(() => _pressed.Add(key));

        /// <summary>The screen: the path and text of each shown text, in the order the objects were made.</summary>
        public static List<string> Dump()
        {
            var lines = new List<string>();
            foreach (var go in _objects.ToList())
            {
                var text = go.GetComponent<TMPro.TMP_Text>();
                if (go.activeInHierarchy && !string.IsNullOrEmpty(text?.text))
                    lines.Add(PathOf(go) + ": " + text.text);
            }
            return lines;
        }

        static string PathOf(GameObject go) => go.transform.parent is null ? go.name : PathOf(go.transform.parent.gameObject) + "/" + go.name;

        public static string DataPath { set => Application.dataPath = value; }
        public static string DeviceId { set => SystemInfo.deviceUniqueIdentifier = value; }
        #endregion

        #region Frame
        static void Frame()
        {
            _keysDown.Clear();
            int actions = _hostActions.Count;
            for (int i = 0; i < actions && _hostActions.TryDequeue(out var action); i++) Guard(action);
            _keysDown.UnionWith(_pressed);
            _pressed.Clear();

            StepSceneLoad();

            foreach (var mb in LiveBehaviours().Where(b => !b._started).ToList())
                if (Live(mb) && !mb._started)
                {
                    mb._started = true;
                    SendMessage(mb, "Start");
                }
            foreach (var mb in LiveBehaviours().Where(b => b._started))
                if (Live(mb)) SendMessage(mb, "Update");
            foreach (var co in _coroutines.ToList()) StepCoroutine(co);
            foreach (var b in _components.OfType<Behaviour>().Where(b => !(b is MonoBehaviour)).ToList())
                if (b.isActiveAndEnabled) Guard(b.Tick);

            int count = _continuations.Count;
            for (int i = 0; i < count && _continuations.TryDequeue(out var continuation); i++) Guard(continuation);
        }

        static List<MonoBehaviour> LiveBehaviours() => _components.OfType<MonoBehaviour>().Where(Live).ToList();
        static bool Live(Behaviour b) => !b._destroyed && b.enabled && b.gameObject.activeInHierarchy && _building == 0;

        internal static void Guard(Action action)
        {
            try { action(); }
            catch (Exception e) { Report(e); }
        }

        /// <summary>Written to stderr as Unity's console would, each distinct fault once.</summary>
        internal static void Report(Exception e)
        {
            if (e is TargetInvocationException { InnerException: not null }) e = e.InnerException;
            // Keyed by type, message and first stack line, so a repeated fault prints once;
            // Unity's console logs every occurrence.
            if (_reported.Add(e.GetType() + e.Message + e.StackTrace?.Split('\n')[0]))
                Console.Error.WriteLine(e);
        }

        internal static void SendMessage(Component target, string method)
        {
            var type = target.GetType();
            if (!_methods.TryGetValue((type, method), out var info))
            {
                for (var t = type; t != null && info == null; t = t.BaseType)
                    info = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                _methods[(type, method)] = info;
            }
            if (info != null) Guard(() => info.Invoke(target, null));
        }

        internal static void Enqueue(Action continuation) => _continuations.Enqueue(continuation);
        internal static bool OnMainThread => Thread.CurrentThread == _mainThread;

        internal static void Quit()
        {
            foreach (var mb in LiveBehaviours()) SendMessage(mb, "OnApplicationQuit");
            _quit = true;
        }
        #endregion

        #region Objects
        internal static void Register(GameObject go) => _objects.Add(go);
        internal static void Register(Component c) => _components.Add(c);

        /// <summary>Calls Awake, OnEnable and OnDisable as the object's state now asks.</summary>
        internal static void Refresh(GameObject go, bool children)
        {
            if (_building > 0) return;
            foreach (var mb in go._components.OfType<MonoBehaviour>().ToList())
            {
                bool active = go.activeInHierarchy && !mb._destroyed;
                if (active && !mb._awoken)
                {
                    mb._awoken = true;
                    SendMessage(mb, "Awake");
                }
                bool on = active && mb.enabled;
                if (on && !mb._enabledState)
                {
                    mb._enabledState = true;
                    SendMessage(mb, "OnEnable");
                }
                else if (!on && mb._enabledState)
                {
                    mb._enabledState = false;
                    SendMessage(mb, "OnDisable");
                }
            }
            if (children)
                foreach (var child in go.transform._children.ToList()) Refresh(child.gameObject, true);
        }

        /// <summary>Builds a scene or prefab copy with its messages held back until all of it exists.</summary>
        static void Build(Action build)
        {
            int before = _objects.Count;
            _building++;
            try { build(); }
            finally { _building--; }
            foreach (var go in _objects.Skip(before).ToList()) Refresh(go, false);
        }

        static readonly Assembly _engineAssembly = typeof(Object).Assembly;

        /// <summary>A blank scene: null serialized fields of engine types get blank stand-ins.</summary>
        internal static void FillPlaceholders(Component component)
        {
            if (component.GetType().Assembly == _engineAssembly) return;
            foreach (var field in SerializedFields(component.GetType()))
            {
                if (field.GetValue(component) != null) continue;
                var type = field.FieldType;
                object value = null;
                if (type == typeof(string)) value = "";
                else if (type.IsArray) value = Array.CreateInstance(type.GetElementType(), 0);
                else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) value = Activator.CreateInstance(type);
                else if (type.Assembly != _engineAssembly) continue;
                else if (type == typeof(GameObject)) value = Child(component, field.Name);
                else if (typeof(Transform).IsAssignableFrom(type)) value = Child(component, field.Name).transform;
                else if (typeof(Component).IsAssignableFrom(type)) value = Child(component, field.Name).AddComponent(type);
                else if (!type.IsAbstract && !type.IsValueType) value = Activator.CreateInstance(type, true);
                if (value is Object asset && !(value is Component) && !(value is GameObject)) asset.name = field.Name;
                field.SetValue(component, value);
            }
        }

        static GameObject Child(Component owner, string name)
        {
            var child = new GameObject(name);
            child.transform.SetParent(owner.transform);
            child.transform.localPosition = Vector3.zero;
            return child;
        }

        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (var t = type; t != null && t.Assembly != _engineAssembly; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly && !typeof(Delegate).IsAssignableFrom(f.FieldType))
                        yield return f;
        }

        /// <summary>Instantiate: the same hierarchy and component types, fields copied, references
        /// inside the prefab pointed at the copies; then Awake/OnEnable.</summary>
        internal static GameObject Clone(GameObject original, Transform parent)
        {
            var map = new Dictionary<Object, Object>();
            GameObject root = null;
            Build(() =>
            {
                root = CopyTree(original, map);
                root.name = original.name + "(Clone)";
                foreach (var pair in map.ToList())
                    if (pair.Key is Component from)
                    {
                        var type = from.GetType();
                        foreach (var f in type.Assembly == _engineAssembly ? EngineState(type) : SerializedFields(type))
                            f.SetValue(pair.Value, MapValue(f.GetValue(from), map));
                        if (from is Behaviour b) ((Behaviour)pair.Value)._enabled = b._enabled;
                    }
                root.transform._parent = parent;
                parent?._children.Add(root.transform);
            });
            return root;
        }

        static GameObject CopyTree(GameObject original, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(original.name) { _activeSelf = original._activeSelf };
            map[original] = copy;
            foreach (var c in original._components)
            {
                var cc = c is Transform ? copy.transform : (Component)Activator.CreateInstance(c.GetType(), true);
                if (!(c is Transform))
                {
                    cc.gameObject = copy;
                    copy._components.Add(cc);
                    Register(cc);
                }
                map[c] = cc;
            }
            foreach (var child in original.transform._children)
            {
                var childCopy = CopyTree(child.gameObject, map);
                childCopy.transform._parent = copy.transform;
                copy.transform._children.Add(childCopy.transform);
            }
            return copy;
        }

        static IEnumerable<FieldInfo> EngineState(Type type)
        {
            for (var t = type; t != typeof(Component) && t != typeof(Behaviour); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (f.Name != "_parent" && f.Name != "_children") yield return f;
        }

        static object MapValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case Object o: return map.TryGetValue(o, out var mapped) ? mapped : o;
                case Array a:
                    var array = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) array.SetValue(MapValue(a.GetValue(i), map), i);
                    return array;
                case IDictionary dictionary:
                    var table = (IDictionary)Activator.CreateInstance(value.GetType());
                    foreach (DictionaryEntry entry in dictionary) table[entry.Key] = MapValue(entry.Value, map);
                    return table;
                case IList list when value.GetType().IsGenericType:
                    var copy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list) copy.Add(MapValue(item, map));
                    return copy;
                // Objects of other classes keep the same reference, so a clone shares them with
                // its prefab, where Unity gives it its own copy of a serializable class;
                // dictionaries, which Unity does not serialize, are copied here.
                default: return value;
            }
        }

        internal static void Destroy(Object obj)
        {
            // Takes effect at once and sends no OnDestroy, where Unity's Object.Destroy waits
            // until the end of the frame and then sends OnDestroy.
            if (obj is null || obj._destroyed) return;
            if (obj is GameObject go)
            {
                foreach (var child in go.transform._children.ToList()) Destroy(child.gameObject);
                go._activeSelf = false;
                Refresh(go, false);
                foreach (var c in go._components) { c._destroyed = true; _components.Remove(c); }
                go.transform._parent?._children.Remove(go.transform);
                go._destroyed = true;
                _objects.Remove(go);
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb && mb._enabledState) { mb._enabledState = false; SendMessage(mb, "OnDisable"); }
                c._destroyed = true;
                c.gameObject._components.Remove(c);
                _components.Remove(c);
            }
            else obj._destroyed = true;
        }

        internal static T Find<T>() where T : Object =>
            _components.OfType<T>().FirstOrDefault(c => c is Component comp && comp.gameObject.activeInHierarchy && !comp._destroyed);
        #endregion

        #region Coroutines
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner, routine = routine };
            _coroutines.Add(co);
            // As in Unity, the first step runs at once.
            Advance(co);
            return co;
        }

        internal static void StopCoroutine(Coroutine co)
        {
            if (co == null) return;
            co.stopped = true;
            _coroutines.Remove(co);
        }

        static void StepCoroutine(Coroutine co)
        {
            if (co.stopped) return;
            if (co.owner._destroyed || !co.owner.gameObject.activeInHierarchy) { StopCoroutine(co); return; }
            // Only an unfinished AsyncOperation holds a coroutine back; any other yielded value, a
            // nested IEnumerator included, resumes it next frame, where Unity first runs a yielded
            // IEnumerator to its end.
            if (co.routine.Current is AsyncOperation op && !op.isDone) return;
            Advance(co);
        }

        static void Advance(Coroutine co)
        {
            bool more = false;
            try { more = co.routine.MoveNext(); }
            catch (Exception e) { Report(e); }
            if (!more) StopCoroutine(co);
        }
        #endregion

        #region Scenes
        internal static AsyncOperation LoadScene(int index)
        {
            var op = new AsyncOperation();
            _loading = (index, op);
            return op;
        }

        /// <summary>Progress moves to 0.9 over a few frames; then the old scene goes and the new one is built.</summary>
        static void StepSceneLoad()
        {
            if (_loading is not { } loading) return;
            if (loading.op.progress < 0.9f)
            {
                loading.op.progress = Math.Min(0.9f, loading.op.progress + 0.3f);
                return;
            }
            _loading = null;
            // Every root object goes, with no exception for DontDestroyOnLoad objects as in Unity,
            // and all coroutines end.
            foreach (var go in _objects.Where(o => o.transform.parent is null).ToList()) Destroy(go);
            _coroutines.Clear();
            // An unregistered index is reported, and the operation still ends done with an empty
            // scene; Unity refuses to load a scene that is not in the build.
            Guard(() => Build(_scenes[loading.index]));
            loading.op.progress = 1;
            loading.op.isDone = true;
        }
        #endregion
    }

    sealed class MainThreadContext : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object state) => Engine.Enqueue(() => d(state));
        public override void Send(SendOrPostCallback d, object state)
        {
            if (Engine.OnMainThread) d(state);
            else Engine.Invoke(() => d(state));
        }
        public override SynchronizationContext CreateCopy() => this;
    }
}
