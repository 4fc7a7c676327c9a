// Stand-in for the game engine's (UnityEngine) object model: objects, components, scripts and their
// lifecycle, in the order the engine runs them. Only the members that the game's scripts call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static int _nextId;
        private readonly int _id = ++_nextId;
        private string _name;
        internal bool destroyed;

        public virtual string name { get => _name; set => _name = value; }

        public int GetInstanceID() => _id;

        public override string ToString() => name;

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

        public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object o) => o is Object other ? this == other : o == null && IsNull(this);
        public override int GetHashCode() => _id;

        public static Object Instantiate(Object original) => Clone(original, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Clone(original, null, position, rotation);
        public static Object Instantiate(Object original, Transform parent) => Clone(original, parent);
        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone(original, null, position, rotation);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent);

        static Object Clone(Object original, Transform parent, Vector3? position = null, Quaternion? rotation = null)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original is Component c ? c.gameObject : original as GameObject;
            // Any other kind of object is returned itself, not copied, whereas Unity's Instantiate
            // clones every Object.
            if (source == null) return original;
            var map = new Dictionary<Object, Object>();
            GameObject copy = GameObject.CopyHierarchy(source, map);
            copy.name = source.name + "(Clone)";
            foreach (var pair in map.ToList()) GameObject.CopyFields(pair.Key, pair.Value, map);
            if (parent != null) copy.transform.SetParent(parent, false);
            if (position.HasValue) copy.transform.position = position.Value;
            if (rotation.HasValue) copy.transform.rotation = rotation.Value;
            if (copy.activeInHierarchy) copy.Activated();
            return map[original];
        }

        public static void Destroy(Object obj) => Engine.QueueDestroy(obj, 0);
        public static void Destroy(Object obj, float delay) => Engine.QueueDestroy(obj, delay);
        public static void DestroyImmediate(Object obj) => Engine.DestroyNow(obj);
        /// <summary>
        /// Does nothing here, and BeginLoad still clears every object, whereas in Unity such an
        /// object survives a scene load.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool isAsset;
        private bool _active = true;
        /// <summary>
        /// Any string is accepted here, whereas Unity throws when a tag is set that the project
        /// does not define.
        /// </summary>
        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            AddInternal(new Transform());
            Engine.objects.Add(this);
            foreach (var t in components) AddComponent(t);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public bool activeSelf => _active;
        public bool active { get => activeInHierarchy; set => SetActive(value); }
        public bool activeInHierarchy => _active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (value == _active) return;
            bool was = activeInHierarchy;
            _active = value;
            if (!was && activeInHierarchy) Activated();
            else if (was && !activeInHierarchy) Deactivated();
        }

        internal bool Live => !Engine.Loading && !isAsset && !destroyed;

        /// <summary>Awake (first time) then OnEnable for each script, object by object down the hierarchy.</summary>
        internal void Activated()
        {
            if (!Live) return;
            foreach (var c in components.ToList())
            {
                if (!activeInHierarchy) return;
                if (c is Behaviour b) b.Wake();
            }
            foreach (Transform child in transform.children.ToList())
                if (child.gameObject.activeSelf) child.gameObject.Activated();
        }

        internal void Deactivated()
        {
            if (!Live) return;
            foreach (var c in components.ToList())
                if (c is Behaviour b) b.Disable();
            foreach (Transform child in transform.children.ToList())
                if (child.gameObject.activeSelf) child.gameObject.Deactivated();
        }

        internal T AddInternal<T>(T c) where T : Component
        {
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform) || type == typeof(Transform))
            {
                if (type == typeof(RectTransform) && !(components[0] is RectTransform))
                {
                    var old = transform;
                    var rect = new RectTransform { gameObject = this, localPosition = old.localPosition, localRotation = old.localRotation, localScale = old.localScale };
                    components[0] = rect;
                    rect.TakePlaceOf(old);
                }
                return components[0];
            }
            var c = (Component)Activator.CreateInstance(type, true);
            AddInternal(c);
            if (c is Behaviour b && activeInHierarchy) b.Wake();
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        public Component GetComponent(string type) => components.FirstOrDefault(c => c.GetType().Name == type);
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public Component GetComponentInChildren(Type type) => GetComponentsInChildren<Component>().FirstOrDefault(type.IsInstanceOfType);
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
                if (t.gameObject.activeInHierarchy || t == transform) { var c = t.gameObject.GetComponent<T>(); if (c != null) return c; }
            return default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(this, found, includeInactive);
            return found.ToArray();
        }

        static void Collect<T>(GameObject go, List<T> found, bool includeInactive)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            found.AddRange(go.components.OfType<T>());
            foreach (Transform child in go.transform.children) Collect(child.gameObject, found, includeInactive);
        }

        /// <summary>Calls the named method, private or public, on each script of the object.</summary>
        public void SendMessage(string methodName, object value = null)
        {
            // A message that no script handles is dropped silently here, whereas Unity's
            // SendMessage by default logs an error when there is no receiver.
            foreach (var c in components.OfType<MonoBehaviour>().ToList())
                Engine.Call(c, methodName, value == null ? null : new[] { value });
        }

        public static GameObject Find(string name)
        {
            if (name.Contains('/'))
            {
                string[] parts = name.TrimStart('/').Split('/', 2);
                foreach (var root in Engine.Scene.Where(g => g.transform.parent == null && g.name == parts[0]))
                {
                    var t = root.transform.Find(parts[1]);
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            return Engine.Scene.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }

        /// <summary>
        /// A tag that is not defined gives null in this stub, unlike Unity, which throws.
        /// </summary>
        public static GameObject FindWithTag(string tag) => Engine.Scene.FirstOrDefault(g => g.tag == tag && g.activeInHierarchy);

        internal static GameObject CopyHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name) { _active = source._active, tag = source.tag };
            map[source] = copy;
            if (source.transform is RectTransform) copy.AddComponent<RectTransform>();
            map[source.transform] = copy.transform;
            foreach (var c in source.components.Skip(1))
            {
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.AddInternal(cc);
                map[c] = cc;
            }
            foreach (Transform child in source.transform.children)
            {
                var childCopy = CopyHierarchy(child.gameObject, map);
                childCopy.transform.SetParent(copy.transform, false);
            }
            return copy;
        }

        /// <summary>
        /// Copies the engine's components whole and a script's public fields, pointing every reference
        /// into the copied hierarchy at the copy.
        /// </summary>
        internal static void CopyFields(Object from, Object to, Dictionary<Object, Object> map)
        {
            if (from is Transform ft)
            {
                var tt = (Transform)to;
                tt.localPosition = ft.localPosition; tt.localRotation = ft.localRotation; tt.localScale = ft.localScale;
                if (ft is RectTransform fr) { ((RectTransform)tt).sizeDelta = fr.sizeDelta; }
                return;
            }
            if (!(from is Component fc)) return;
            ((Component)to).CopyState(fc);
            bool engineType = from.GetType().Assembly == typeof(Object).Assembly;
            for (Type type = from.GetType(); type != typeof(Behaviour) && type != typeof(Component) && type != typeof(MonoBehaviour); type = type.BaseType)
            {
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Fields that Unity does not serialize, such as a public one marked
                    // NonSerialized or a dictionary, are still copied here (the dictionary by
                    // reference), whereas Unity's clone keeps its own initial values for them.
                    if (!engineType && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    if (f.IsInitOnly && !engineType) continue;
                    f.SetValue(to, Remap(f.GetValue(from), map));
                }
            }
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case Object o: return o != null && map.TryGetValue(o, out var m) ? m : value;
                case Events.UnityEventBase e: return e.CopyPersistent(map);
                case Array a:
                    var arr = (Array)a.Clone();
                    for (int i = 0; i < arr.Length; i++) arr.SetValue(Remap(arr.GetValue(i), map), i);
                    return arr;
                case IList list when value.GetType().IsGenericType:
                    var copy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list) copy.Add(Remap(item, map));
                    return copy;
                default: return value;
            }
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        internal virtual void CopyState(Component from) { }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
        public void SendMessage(string methodName, object value = null) => gameObject.SendMessage(methodName, value);
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;
        internal bool awoken, running, started;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (value && awoken && gameObject.activeInHierarchy && gameObject.Live) Wake();
                else if (!value) Disable();
            }
        }

        internal override void CopyState(Component from) => _enabled = ((Behaviour)from)._enabled;

        internal void Wake()
        {
            if (!gameObject.Live) return;
            if (!awoken) { awoken = true; Engine.Call(this, "Awake"); }
            if (_enabled && !running && gameObject.activeInHierarchy) { running = true; Engine.Call(this, "OnEnable"); }
        }

        internal void Disable()
        {
            if (!running) return;
            running = false;
            Engine.Call(this, "OnDisable");
            // This also happens when a script is only disabled, whereas Unity keeps a disabled
            // script's coroutines and stops them only when its object is deactivated or the script
            // is destroyed.
            Engine.coroutines.RemoveAll(c => c.owner == this);
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // The routine starts even on an inactive object here, whereas Unity refuses and logs
            // an error when the game object is inactive.
            var c = new Coroutine(this, routine);
            Engine.coroutines.Add(c);
            c.Advance();
            return c;
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        private readonly IEnumerator _routine;
        internal bool done;
        private object _waitFor;
        private float _resumeAt;
        private int _frame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; _routine = routine; }

        internal bool Ready => !done && _frame < Engine.frameCount && (_waitFor switch
        {
            WaitForSeconds _ => Time.time >= _resumeAt - 1e-4f,
            Coroutine c => c.done,
            _ => true
        });

        internal void Advance()
        {
            _frame = Engine.frameCount;
            if (done || !_routine.MoveNext()) { done = true; return; }
            _waitFor = _routine.Current;
            if (_waitFor is WaitForSeconds w) _resumeAt = Time.time + w.seconds;
            if (_waitFor is IEnumerator nested) _waitFor = owner.StartCoroutine(nested);
        }
    }

    /// <summary>
    /// The engine's frame loop: the player and the tests build the scene between BeginLoad and EndLoad,
    /// then call Step once a frame.
    /// </summary>
    public static class Engine
    {
        public const float FrameTime = 1f / 30f;
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<(float at, Action action)> _timed = new List<(float, Action)>();
        private static readonly List<(float at, Object obj)> _destroys = new List<(float, Object)>();
        internal static int frameCount = 1;
        public static bool Loading { get; private set; }

        /// <summary>The exceptions that scripts threw since the scene was loaded.</summary>
        public static readonly List<Exception> Errors = new List<Exception>();

        internal static List<GameObject> Scene => objects.Where(g => !g.isAsset && !g.destroyed).ToList();

        /// <summary>The scene's objects, in the order they were made.</summary>
        public static IReadOnlyList<GameObject> Objects => Scene;

        /// <summary>Takes a prefab out of the scene: it is never part of it and gets no lifecycle.</summary>
        public static GameObject Asset(GameObject prefab)
        {
            foreach (var t in prefab.GetComponentsInChildren<Transform>(true)) t.gameObject.isAsset = true;
            return prefab;
        }

        /// <summary>Clears the scene and the clock; lifecycle is held back until EndLoad.</summary>
        public static void BeginLoad()
        {
            objects.Clear(); coroutines.Clear(); Errors.Clear(); _timed.Clear(); _destroys.Clear();
            Time.time = 0; frameCount = 1;
            Input.touches = new Touch[0];
            Resources.Clear();
            Loading = true;
        }

        public static void EndLoad()
        {
            Loading = false;
            foreach (var go in Scene)
                foreach (var b in go.components.OfType<Behaviour>().ToList())
                    if (go.activeInHierarchy) b.Wake();
        }

        /// <summary>Runs an action after the given seconds of game time (tween completions).</summary>
        internal static void After(float seconds, Action action) => _timed.Add((Time.time + seconds, action));

        public static void Step()
        {
            frameCount++;
            // deltaTime is always FrameTime here, whereas Unity's varies with the real length of
            // each frame.
            Time.deltaTime = FrameTime;
            Time.time += FrameTime;
            var live = Scene.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<Behaviour>()).ToList();
            // Only Start and Update are sent each frame here, whereas Unity also sends FixedUpdate
            // and LateUpdate.
            foreach (var b in live.OfType<MonoBehaviour>())
                if (b.running && !b.started) { b.started = true; Call(b, "Start"); }
            foreach (var b in live.OfType<MonoBehaviour>())
                if (b.running && b.started) Call(b, "Update");
            foreach (var c in coroutines.ToList())
                if (c.Ready && c.owner.running) c.Advance();
            coroutines.RemoveAll(c => c.done);
            foreach (var a in live.OfType<Animator>()) if (a.running) a.Tick(FrameTime);
            foreach (var t in _timed.Where(t => t.at <= Time.time + 1e-4f).ToList()) { _timed.Remove(t); t.action(); }
            foreach (var d in _destroys.Where(d => d.at <= Time.time + 1e-4f).ToList()) { _destroys.Remove(d); DestroyNow(d.obj); }
        }

        internal static void QueueDestroy(Object obj, float delay)
        {
            if (!ReferenceEquals(obj, null)) _destroys.Add((delay <= 0 ? float.MinValue : Time.time + delay, obj));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) go.Deactivated();
                foreach (var b in go.GetComponentsInChildren<Behaviour>(true)) if (b.awoken) Call(b, "OnDestroy");
                foreach (var c in go.GetComponentsInChildren<Component>(true)) { c.destroyed = true; c.gameObject.destroyed = true; }
                go.transform.parent?.children.Remove(go.transform);
                objects.RemoveAll(g => g.destroyed);
            }
            else if (obj is Component c)
            {
                if (c is Behaviour b) { b.Disable(); if (b.awoken) Call(b, "OnDestroy"); }
                c.gameObject.components.Remove(c);
                c.destroyed = true;
            }
            else obj.destroyed = true;
        }

        private static readonly Dictionary<(Type, string, Type), MethodInfo> _methods = new Dictionary<(Type, string, Type), MethodInfo>();

        /// <summary>The method of that name; of its overloads, the one that takes the argument's type (as a button's
        /// persistent call is bound to it), else the one with the fewest parameters.</summary>
        internal static MethodInfo Method(Type type, string name, Type argument = null)
        {
            if (!_methods.TryGetValue((type, name, argument), out var m))
            {
                for (Type t = type; t != null && m == null; t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(x => x.Name == name && x.GetParameters().Length <= 1)
                        .OrderBy(x => argument != null && x.GetParameters().Length == 1 && x.GetParameters()[0].ParameterType == argument ? 0 : 1)
                        .ThenBy(x => x.GetParameters().Length).FirstOrDefault();
                _methods[(type, name, argument)] = m;
            }
            return m;
        }

        /// <summary>Calls a script's message method, with its argument when the method takes one.</summary>
        internal static void Call(object target, string name, object[] args = null)
        {
            var m = Method(target.GetType(), name, args != null && args.Length > 0 ? args[0]?.GetType() : null);
            if (m == null) return;
            var ps = m.GetParameters();
            object[] pass = ps.Length == 0 ? null : new[] { args != null && args.Length > 0 ? Convert(args[0], ps[0].ParameterType) : (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) };
            Invoke(m, target, pass);
        }

        /// <summary>Runs a script's method as the engine does: a coroutine that it returns is started, an exception is logged.</summary>
        public static void Invoke(MethodInfo m, object target, object[] pass)
        {
            try
            {
                var result = m.Invoke(target, pass);
                if (result is IEnumerator routine && target is MonoBehaviour mb) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                // The engine logs a script's exception and goes on with the frame.
                Errors.Add(e.InnerException);
                Console.WriteLine("error: " + e.InnerException);
            }
        }

        static object Convert(object value, Type type) =>
            value == null || type.IsInstanceOfType(value) ? value : type.IsEnum ? Enum.ToObject(type, value) : System.Convert.ChangeType(value, type);
    }
}
