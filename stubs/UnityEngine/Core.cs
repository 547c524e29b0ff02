// Stand-in for Unity's core: Object, GameObject, Component, Transform, RectTransform, Behaviour,
// MonoBehaviour with its messages and coroutines, and the frame loop (Engine) that the start
// program drives. Objects, parents, children and active state are kept for real; nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's object model in memory. Objects, components and transforms keep their
    /// parents, children and active state. Engine turns active-state changes into Awake, OnEnable
    /// and OnDisable, and once per Frame drives Start, Update, coroutines, LateUpdate and the
    /// queued destroys. Instantiate copies a whole tree field by field, with references inside the
    /// tree remapped to the copy.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    public class Object
    {
        public string name { get; set; }
        internal bool _destroyed;

        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o._destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool an = ReferenceEquals(a, null) || a._destroyed, bn = ReferenceEquals(b, null) || b._destroyed;
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => ReferenceEquals(this, o);
        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);
        /// <summary>
        /// Gives just the name, unlike Unity, whose ToString adds the type in parentheses after the
        /// name.
        /// </summary>
        public override string ToString() => name;

        /// <summary>
        /// Only components and game objects wait here for the end of the frame; any other Object is
        /// marked destroyed at once, whereas Unity delays every Destroy until after the current
        /// Update loop.
        /// </summary>
        public static void Destroy(Object obj) => Engine.Destroy(obj);

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null, true);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            GameObject source = original is Component c ? c.gameObject : original as GameObject;
            if (source == null)
                return (T)Engine.Copy(original, new Dictionary<object, object>(ReferenceEqualityComparer.Instance));
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject copy = Engine.CopyTree(source, map);
            copy.transform.SetParent(parent, worldPositionStays);
            Engine.Refresh(copy);
            return (T)map[original];
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal bool _active = true;
        internal bool _asset;
        /// <summary>
        /// Any string is taken as a tag here, unlike Unity, where setting a tag that is not defined
        /// in the project throws.
        /// </summary>
        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true) { }

        // A RectTransform among the components takes the place of the Transform, as on UI objects.
        public GameObject(string name, params Type[] components) : this(name, false)
        {
            AddComponent(Array.IndexOf(components, typeof(RectTransform)) >= 0 ? typeof(RectTransform) : typeof(Transform));
            foreach (Type type in components)
                if (type != typeof(RectTransform) && type != typeof(Transform)) AddComponent(type);
        }

        internal GameObject(string name, bool withTransform)
        {
            this.name = name;
            Engine.AllObjects.Add(this);
            if (withTransform)
                AddComponent<Transform>();
        }

        public GameObject gameObject => this;
        public Transform transform => (Transform)_components[0];
        public bool activeSelf => _active;
        public bool activeInHierarchy =>
            !_destroyed && _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (_active == value) return;
            _active = value;
            Engine.Refresh(this);
        }

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            component.name = name;
            _components.Add(component);
            Engine.Refresh(this);
            return component;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public T GetComponent<T>()
        {
            foreach (Component c in _components)
                if (c is T t && !c._destroyed) return t;
            return default;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (Component c in _components)
                if (c is T t && !c._destroyed) list.Add(t);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(transform, includeInactive, list);
            return list.ToArray();
        }

        private static void Collect<T>(Transform t, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy) return;
            list.AddRange(t.gameObject.GetComponents<T>());
            foreach (Transform child in t._children)
                Collect(child, includeInactive, list);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform _parent;
        internal List<Transform> _children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent
        {
            get => _parent;
            set => SetParent(value, true);
        }

        public int childCount => _children.Count;
        public Transform GetChild(int index) => _children[index];
        public IEnumerator GetEnumerator() => new List<Transform>(_children).GetEnumerator();

        public Matrix4x4 localToWorldMatrix =>
            (_parent != null ? _parent.localToWorldMatrix : Matrix4x4.identity) * Matrix4x4.TRS(localPosition, localRotation, localScale);
        public Vector3 MultiplyPoint(Vector3 p) => localToWorldMatrix.MultiplyPoint3x4(p);

        public Vector3 position
        {
            get => _parent != null ? _parent.localToWorldMatrix.MultiplyPoint3x4(localPosition) : localPosition;
            set => localPosition = _parent != null ? _parent.InverseTransformPoint(value) : value;
        }

        public Quaternion rotation
        {
            get => _parent != null ? _parent.rotation * localRotation : localRotation;
            set => localRotation = _parent != null ? Quaternion.Inverse(_parent.rotation) * value : value;
        }

        public Vector3 lossyScale
        {
            get
            {
                Vector3 s = _parent != null ? _parent.lossyScale : Vector3.one;
                return Vector3.Scale(s, localScale);
            }
        }

        public Vector3 localEulerAngles
        {
            get => localRotation.eulerAngles;
            set => localRotation = Quaternion.Euler(value);
        }

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        public Vector3 up
        {
            get => rotation * Vector3.up;
            set => rotation = Quaternion.FromToRotation(Vector3.up, value);
        }
        public Vector3 right => rotation * Vector3.right;
        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 local = Quaternion.Inverse(rotation) * (p - position);
            Vector3 s = lossyScale;
            return new Vector3(s.x != 0 ? local.x / s.x : 0, s.y != 0 ? local.y / s.y : 0, s.z != 0 ? local.z / s.z : 0);
        }

        public void SetParent(Transform newParent) => SetParent(newParent, true);

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 pos = position;
            Quaternion rot = rotation;
            Vector3 scale = lossyScale;
            _parent?._children.Remove(this);
            _parent = newParent;
            newParent?._children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = newParent != null ? newParent.lossyScale : Vector3.one;
                localScale = new Vector3(ps.x != 0 ? scale.x / ps.x : 0, ps.y != 0 ? scale.y / ps.y : 0, ps.z != 0 ? scale.z / ps.z : 0);
            }
            Engine.Refresh(gameObject);
        }

        public bool IsChildOf(Transform other)
        {
            for (Transform t = this; t != null; t = t._parent)
                if (t == other) return true;
            return false;
        }

        /// <summary>
        /// Does nothing for an object without a parent, unlike Unity, which moves a root object to
        /// the end of the scene's root order.
        /// </summary>
        public void SetAsLastSibling()
        {
            if (_parent == null) return;
            _parent._children.Remove(this);
            _parent._children.Add(this);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100f, 100f);
        /// <summary>
        /// These are plain fields here, not tied to sizeDelta or the anchors, unlike Unity, where
        /// the offsets are worked out from the rectangle and setting them changes its size and
        /// position.
        /// </summary>
        public Vector2 offsetMin;
        public Vector2 offsetMax;

        /// <summary>
        /// Reads and writes localPosition directly, unlike Unity, where anchoredPosition is the
        /// pivot's offset from the anchors' reference point.
        /// </summary>
        public Vector2 anchoredPosition
        {
            get => localPosition;
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }

        // Bottom left, top left, top right, bottom right, in world space.
        public void GetWorldCorners(Vector3[] corners)
        {
            Rect r = rect;
            corners[0] = MultiplyPoint(new Vector3(r.x, r.y, 0));
            corners[1] = MultiplyPoint(new Vector3(r.x, r.y + r.height, 0));
            corners[2] = MultiplyPoint(new Vector3(r.x + r.width, r.y + r.height, 0));
            corners[3] = MultiplyPoint(new Vector3(r.x + r.width, r.y, 0));
        }

        // Anchors are taken as one point, so the rectangle is the size around the pivot.
        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (gameObject != null) Engine.Refresh(gameObject);
            }
        }

        public bool isActiveAndEnabled => _enabled && gameObject != null && gameObject.activeInHierarchy;
    }

    public class YieldInstruction { }

    public class WaitForSeconds : YieldInstruction
    {
        internal readonly float _seconds;
        public WaitForSeconds(float seconds) { _seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour _owner;
        internal readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        internal object _waiting;
        internal float _resumeAt;
        internal bool _done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            _owner = owner;
            _stack.Push(routine);
        }

        // Runs until the next yield that waits; false once the routine has ended.
        internal bool Step()
        {
            if (_done) return false;
            if (_waiting is WaitForSeconds && Time.time < _resumeAt) return true;
            if (_waiting is Coroutine inner && !inner._done) return true;
            if (_waiting is AsyncOperation op && !op.isDone) return true;
            _waiting = null;
            while (_stack.Count > 0)
            {
                IEnumerator top = _stack.Peek();
                if (!top.MoveNext())
                {
                    _stack.Pop();
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested)
                {
                    _stack.Push(nested);
                    continue;
                }
                if (current is WaitForSeconds wait)
                    _resumeAt = Time.time + wait._seconds;
                _waiting = current;
                if (current is Coroutine c && c._done) continue;
                if (current is AsyncOperation a && a.isDone) continue;
                return true;
            }
            _done = true;
            return false;
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(this, routine);
            // Starts the routine even when the object is inactive, unlike Unity, which refuses
            // with an error; here such a coroutine is only dropped later, by Frame or Refresh.
            if (coroutine.Step())
                Engine._coroutines.Add(coroutine);
            return coroutine;
        }

        public void StopCoroutine(Coroutine coroutine)
        {
            if (coroutine == null) return;
            coroutine._done = true;
            Engine._coroutines.Remove(coroutine);
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in Engine._coroutines.ToArray())
                if (c._owner == this) StopCoroutine(c);
        }

        internal bool _awoken, _onEnabled, _started;
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        /// <summary>
        /// Both follow game time: unscaledDeltaTime equals deltaTime and realtimeSinceStartup
        /// equals time, so neither tracks the wall clock as it does in Unity.
        /// </summary>
        public static float unscaledDeltaTime => deltaTime;
        public static float realtimeSinceStartup => time;
        public static int frameCount { get; internal set; }
    }

    public static class Debug
    {
        // Messages go to the error stream, so they never mix with the screen the start prints.
        public static bool quiet = Environment.GetEnvironmentVariable("GAME_QUIET") != null;
        public static void Log(object message) { if (!quiet) Console.Error.WriteLine(message); }
        public static void LogWarning(object message) { if (!quiet) Console.Error.WriteLine("warning: " + message); }
        public static void LogError(object message) => Console.Error.WriteLine("error: " + message);
    }

    // The frame loop: the start program builds a scene and calls Frame for each frame.
    public static class Engine
    {
        public static readonly List<GameObject> AllObjects = new List<GameObject>();
        internal static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        private static readonly List<Object> _destroyQueue = new List<Object>();
        private static readonly Dictionary<(Type, string), MethodInfo> _methods = new Dictionary<(Type, string), MethodInfo>();

        // While true, new components wait for Activate before they get Awake and OnEnable, as the
        // objects of a scene file are all read before any of them wakes.
        public static bool Loading;

        // Builds the scene named by SceneManager.LoadScene; set by the start program.
        public static Action<string> SceneBuilder;
        public static string PendingScene { get; private set; }
        internal static void RequestScene(string name) => PendingScene = name;
        public static string CurrentScene { get; private set; }

        // Takes a built object out of the scene, as a prefab asset that Instantiate copies.
        public static void MakePrefab(GameObject go)
        {
            go._asset = true;
            foreach (Transform t in go.GetComponentsInChildren<Transform>(true))
                AllObjects.Remove(t.gameObject);
        }

        // Wakes every object of the scene once it is built.
        public static void Activate()
        {
            Loading = false;
            foreach (GameObject go in AllObjects.ToArray())
                if (go.transform.parent == null) Refresh(go);
        }

        public static void LoadScene(string name)
        {
            foreach (GameObject go in AllObjects.ToArray())
                if (go.transform.parent == null) DestroyNow(go);
            _destroyQueue.Clear();
            _coroutines.Clear();
            AllObjects.Clear();
            PendingScene = null;
            CurrentScene = name;
            Loading = true;
            SceneBuilder?.Invoke(name);
            Activate();
        }

        public static void Frame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Time.frameCount++;
            List<MonoBehaviour> live = Live();
            foreach (MonoBehaviour b in live)
                if (!b._started && b.isActiveAndEnabled && !b._destroyed) { b._started = true; Send(b, "Start"); }
            foreach (MonoBehaviour b in live)
                if (b._started && b.isActiveAndEnabled && !b._destroyed) Send(b, "Update");
            foreach (Coroutine c in _coroutines.ToArray())
            {
                if (c._done || c._owner._destroyed || !c._owner.gameObject.activeInHierarchy)
                    _coroutines.Remove(c);
                else if (!c.Step())
                    _coroutines.Remove(c);
            }
            foreach (MonoBehaviour b in Live())
                if (b._started && b.isActiveAndEnabled && !b._destroyed) Send(b, "LateUpdate");
            foreach (Object o in _destroyQueue.ToArray())
                DestroyNow(o);
            _destroyQueue.Clear();
            if (PendingScene != null)
                LoadScene(PendingScene);
        }

        // Ends the run as closing the game does: every live behaviour hears OnApplicationQuit.
        public static void Quit()
        {
            foreach (MonoBehaviour b in Live())
                if (!b._destroyed) Send(b, "OnApplicationQuit");
        }

        // Runs frames of deltaTime until the given seconds have passed.
        public static void Advance(float seconds, float deltaTime = 1f / 30f)
        {
            for (float t = 0; t < seconds - 1E-4f; t += deltaTime)
                Frame(deltaTime);
        }

        private static List<MonoBehaviour> Live()
        {
            var list = new List<MonoBehaviour>();
            foreach (GameObject go in AllObjects.ToArray())
                foreach (Component c in go._components)
                    if (c is MonoBehaviour b) list.Add(b);
            return list;
        }

        internal static void Destroy(Object obj)
        {
            if (obj == null) return;
            if (obj is Component || obj is GameObject)
            {
                if (!_destroyQueue.Contains(obj)) _destroyQueue.Add(obj);
            }
            else
                obj._destroyed = true;
        }

        private static void DestroyNow(Object obj)
        {
            if (obj._destroyed) return;
            if (obj is GameObject go)
            {
                go._active = false;
                Refresh(go);
                foreach (Transform child in go.transform._children.ToArray())
                    DestroyNow(child.gameObject);
                foreach (Component c in go._components)
                {
                    if (c is MonoBehaviour b && b._awoken) Send(b, "OnDestroy");
                    c._destroyed = true;
                }
                go.transform._parent?._children.Remove(go.transform);
                go._destroyed = true;
                AllObjects.Remove(go);
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour b)
                {
                    if (b._onEnabled) { b._onEnabled = false; Send(b, "OnDisable"); }
                    if (b._awoken) Send(b, "OnDestroy");
                }
                c._destroyed = true;
                c.gameObject._components.Remove(c);
            }
        }

        // Brings the messages of an object and its children in line with their active state:
        // Awake once the object is first active, OnEnable and OnDisable as it turns on and off.
        internal static void Refresh(GameObject go)
        {
            if (Loading || go._asset || go._destroyed) return;
            bool active = go.activeInHierarchy;
            foreach (Component c in go._components.ToArray())
            {
                if (!(c is MonoBehaviour b) || b._destroyed) continue;
                if (active && !b._awoken)
                {
                    b._awoken = true;
                    Send(b, "Awake");
                }
                bool on = active && b.enabled && !b._destroyed;
                if (on && !b._onEnabled)
                {
                    b._onEnabled = true;
                    Send(b, "OnEnable");
                }
                else if (!on && b._onEnabled)
                {
                    b._onEnabled = false;
                    Send(b, "OnDisable");
                }
            }
            if (!active)
                _coroutines.RemoveAll(c => c._owner.gameObject == go);
            foreach (Transform child in go.transform._children.ToArray())
                Refresh(child.gameObject);
        }

        private static void Send(MonoBehaviour target, string message)
        {
            Type type = target.GetType();
            if (!_methods.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; t != null && method == null; t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                _methods[(type, message)] = method;
            }
            if (method == null) return;
            try
            {
                object result = method.Invoke(target, null);
                if (result is IEnumerator routine) target.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                // An exception thrown in a message stops the whole frame here, unlike Unity, which
                // logs it and goes on with the other behaviours.
                throw new Exception(type.Name + "." + message + ": " + e.InnerException.Message, e.InnerException);
            }
        }

        // Copies an object tree as Instantiate does: every component's serialized fields, with
        // references into the original tree pointing at the copy.
        internal static GameObject CopyTree(GameObject source, Dictionary<object, object> map)
        {
            var pairs = new List<(Component, Component)>();
            GameObject copy = CopyObjects(source, map, pairs);
            foreach (var (from, to) in pairs)
            {
                for (Type t = from.GetType(); t != typeof(Object); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        bool engine = t.Assembly == typeof(Engine).Assembly;
                        if (!engine && (f.IsInitOnly || f.IsNotSerialized || !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null)) continue;
                        if (t == typeof(Component) || t == typeof(MonoBehaviour)) continue;
                        f.SetValue(to, Copy(f.GetValue(from), map));
                    }
                }
            }
            return copy;
        }

        private static GameObject CopyObjects(GameObject source, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            // The copy keeps the source's name, unlike Unity, which adds "(Clone)" to the name of
            // the root of an instantiated tree.
            var copy = new GameObject(source.name, false) { tag = source.tag, layer = source.layer, _active = source._active };
            map[source] = copy;
            foreach (Component c in source._components)
            {
                var nc = (Component)Activator.CreateInstance(c.GetType());
                nc.gameObject = copy;
                nc.name = copy.name;
                copy._components.Add(nc);
                map[c] = nc;
                pairs.Add((c, nc));
            }
            foreach (Transform child in source.transform._children)
                CopyObjects(child.gameObject, map, pairs);
            return copy;
        }

        internal static object Copy(object value, Dictionary<object, object> map)
        {
            if (value == null) return null;
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string || value is Delegate) return value;
            if (map.TryGetValue(value, out object mapped)) return mapped;
            if (value is Object && map.Count > 0) return value;
            if (value is Array array)
            {
                var na = (Array)array.Clone();
                map[value] = na;
                for (int i = 0; i < na.Length; i++) na.SetValue(Copy(array.GetValue(i), map), i);
                return na;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                map[value] = list;
                foreach (object item in (IList)value) list.Add(Copy(item, map));
                return list;
            }
            // A Dictionary or other such collection is shared between the original and the copy,
            // unlike Unity, where a field it cannot serialize keeps the new component's own
            // initial value.
            if (type.Namespace == "System.Collections.Generic" || type.Namespace?.StartsWith("System") == true && !type.IsValueType)
                return value;
            object clone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(value, null);
            if (!type.IsValueType) map[value] = clone;
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    f.SetValue(clone, Copy(f.GetValue(value), map));
            return clone;
        }
    }
}
