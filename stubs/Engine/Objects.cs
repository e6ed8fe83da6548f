// Stand-in for Unity's object model: Object, GameObject, Component, Behaviour, MonoBehaviour, and the attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string objectName = "";

        public virtual string name { get => objectName; set => objectName = value ?? ""; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o != null;
        public override bool Equals(object other) => other is Object o ? this == o : other is null && this == null;
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        public override string ToString() => name + " (" + GetType().Name + ")";

        public static T Instantiate<T>(T original) where T : Object => Copies.Instantiate(original, null, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Copies.Instantiate(original, parent, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Copies.Instantiate(original, null, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => Copies.Instantiate(original, parent, position, rotation);

        /// <summary>Destroys a GameObject (with its children) or removes a component, at the end of the frame or after t seconds.</summary>
        public static void Destroy(Object obj, float t = 0f)
        {
            if (obj == null) return;
            EngineHost.pendingDestroys.Add((obj, EngineHost.now + t));
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // A child object here marks its whole hierarchy's root as kept; Unity's
            // DontDestroyOnLoad only works for root GameObjects (or components on them) and warns
            // when given a child.
            if (go != null) go.transform.root.gameObject.keptOnLoad = true;
        }

        /// <summary>The first component of type T on an active object of the loaded scenes.</summary>
        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object =>
            EngineHost.SceneObjects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool keptOnLoad, isPrefab, loading;
        bool active = true;
        Transform ownTransform;

        public GameObject(string name) : this(name, Type.EmptyTypes) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            isPrefab = EngineHost.buildingPrefabs > 0;
            loading = EngineHost.loading;
            ownTransform = (Transform)Attach(components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
            if (!isPrefab) EngineHost.objects.Add(this);
            foreach (Type t in components.Where(t => t != typeof(RectTransform) && t != typeof(Transform))) AddComponent(t);
        }

        public Transform transform => ownTransform;
        public GameObject gameObject => this;
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>True when this object's scripts run: in a loaded scene, built, active.</summary>
        internal bool Running => !isPrefab && !destroyed && active && !loading && (transform.parent == null || transform.parent.gameObject.Running);

        public void SetActive(bool value)
        {
            if (value != active) ChangeRunning(() => active = value);
        }

        /// <summary>Makes a change that may start or stop this subtree running, waking or sleeping each object that does.</summary>
        internal void ChangeRunning(Action change)
        {
            var before = Subtree().Select(g => (g, g.Running)).ToList();
            change();
            foreach (var (g, was) in before)
            {
                if (!was && g.Running) g.Wake();
                else if (was && !g.Running) g.Sleep();
            }
        }

        internal IEnumerable<GameObject> Subtree()
        {
            yield return this;
            foreach (Transform child in transform.children.ToList())
                foreach (GameObject g in child.gameObject.Subtree()) yield return g;
        }

        /// <summary>Awake once, then OnEnable, for each component, as the object becomes active.</summary>
        internal void Wake()
        {
            foreach (Component c in components.ToList())
            {
                if (!Running) return;
                c.Wake();
            }
        }

        internal void Sleep()
        {
            foreach (Component c in components.ToList())
            {
                c.Sleep();
                (c as MonoBehaviour)?.coroutines.Clear();
            }
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            Subtree().Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes<RequireComponent>(true))
                if (GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
            Component c = Attach((Component)Activator.CreateInstance(type));
            if (Running) c.Wake();
            return c;
        }

        internal Component Attach(Component c)
        {
            c.owner = this;
            components.Add(c);
            return c;
        }

        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            EngineHost.SceneObjects.Where(g => g.tag == tag && g.activeInHierarchy).ToArray();

        public static GameObject FindGameObjectWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
    }

    public class Component : Object
    {
        internal GameObject owner;
        public GameObject gameObject => owner;
        public Transform transform => owner.transform;
        public override string name { get => owner.name; set => owner.name = value; }
        public T GetComponent<T>() => owner.GetComponent<T>();

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        internal bool awoken;
        internal virtual bool IsEnabled => true;

        internal void Wake()
        {
            if (!awoken)
            {
                awoken = true;
                OnAwake();
            }
            if (IsEnabled && owner.Running) OnEnabled();
        }

        internal void Sleep()
        {
            if (awoken && IsEnabled) OnDisabled();
        }

        /// <summary>Engine-side hooks: the stand-in's own components use these instead of Unity's messages.</summary>
        internal virtual void OnAwake() { }
        internal virtual void OnEnabled() { }
        internal virtual void OnDisabled() { }
        internal virtual void EngineUpdate() { }
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;
        internal override bool IsEnabled => isEnabled;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (value == isEnabled) return;
                isEnabled = value;
                if (!awoken || !owner.Running) return;
                if (value) OnEnabled(); else OnDisabled();
            }
        }

        public bool isActiveAndEnabled => isEnabled && owner != null && owner.Running;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        internal override void OnAwake() => Messages.Send(this, "Awake");
        internal override void OnEnabled() => Messages.Send(this, "OnEnable");
        internal override void OnDisabled() => Messages.Send(this, "OnDisable");

        public Coroutine StartCoroutine(IEnumerator routine) => StartCoroutine(routine, null);

        /// <summary>Starts this script's coroutine method of that name, with its one argument if given.</summary>
        public Coroutine StartCoroutine(string methodName, object value = null)
        {
            MethodInfo method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            // If the script has no method of that name, method is null and this line throws; Unity
            // instead logs an error that the coroutine couldn't be started and goes on.
            return StartCoroutine((IEnumerator)method.Invoke(this, value == null ? null : new[] { value }), methodName);
        }

        Coroutine StartCoroutine(IEnumerator routine, string startedByName)
        {
            var co = new Coroutine(this, routine) { StartedByName = startedByName };
            coroutines.Add(co);
            co.Step();
            return co;
        }

        public void StopAllCoroutines() => coroutines.Clear();

        /// <summary>Stops the running coroutines that StartCoroutine(methodName) started; those started from an enumerator go on, as in Unity.</summary>
        public void StopCoroutine(string methodName) => coroutines.RemoveAll(c => c.StartedByName == methodName);

        public static void print(object message) => Debug.Log(message);
    }

    /// <summary>A running coroutine: resumed once a frame after Update until its iterator ends.</summary>
    public sealed class Coroutine
    {
        readonly MonoBehaviour owner;
        readonly IEnumerator routine;
        object waitingFor;
        double resumeAt;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; this.routine = routine; }

        internal string StartedByName;

        /// <summary>
        /// Only WaitForSeconds and WaitUntil hold a coroutine back here. Any other yielded value,
        /// including a Coroutine returned by StartCoroutine, lets it resume on the next frame;
        /// Unity waits until a yielded coroutine has finished.
        /// </summary>
        internal bool Ready => waitingFor switch
        {
            WaitForSeconds _ => EngineHost.now >= resumeAt - 1e-6,
            WaitUntil w => w.predicate(),
            _ => true,
        };

        internal void Step()
        {
            bool more;
            try { more = routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); more = false; }
            if (!more) { owner.coroutines.Remove(this); return; }
            waitingFor = routine.Current;
            if (waitingFor is WaitForSeconds w) resumeAt = EngineHost.now + w.seconds;
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitUntil
    {
        internal readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
    }

    /// <summary>Calls a script's message method (Awake, Start, Update...) by name, as Unity does, logging what it throws.</summary>
    static class Messages
    {
        static readonly Dictionary<(Type, string), MethodInfo> cache = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo Find(Type type, string name)
        {
            if (cache.TryGetValue((type, name), out MethodInfo m)) return m;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && m == null; t = t.BaseType)
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return cache[(type, name)] = m;
        }

        internal static void Send(Component c, string name)
        {
            MethodInfo m = Find(c.GetType(), name);
            if (m == null) return;
            try { m.Invoke(c, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }
    }

    /// <summary>Instantiate's deep copy: the hierarchy is copied, references inside it point at the copies.</summary>
    static class Copies
    {
        internal static T Instantiate<T>(T original, Transform parent, Vector3? position, Quaternion? rotation) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject
                ?? throw new ArgumentException("Instantiate needs a GameObject or a Component");
            var map = new Dictionary<Object, Object>();
            GameObject copy = CopyObject(source, map);
            copy.name = source.name + "(Clone)";
            foreach (var pair in map.ToList())
                if (pair.Key is Component from) CopyFields(from, pair.Value, map);
            Transform t = copy.transform;
            if (parent != null) t.SetParent(parent, false);
            if (position.HasValue) { t.position = position.Value; t.rotation = rotation.Value; }
            else if (parent == null) { t.localPosition = source.transform.position; t.localRotation = source.transform.rotation; }
            List<GameObject> made = copy.Subtree().ToList();
            foreach (GameObject g in made) g.loading = EngineHost.loading;
            foreach (GameObject g in made)
                if (g.Running) g.Wake();
            return original is GameObject ? (T)(Object)copy : (T)map[original];
        }

        static GameObject CopyObject(GameObject source, Dictionary<Object, Object> map)
        {
            bool rect = source.transform is RectTransform;
            var copy = new GameObject(source.name, rect ? new[] { typeof(RectTransform) } : Type.EmptyTypes)
            {
                tag = source.tag,
                layer = source.layer,
                loading = true,
            };
            if (!source.activeSelf) copy.SetActive(false);
            map[source] = copy;
            map[source.transform] = copy.transform;
            Transform st = source.transform, ct = copy.transform;
            ct.localPosition = st.localPosition;
            ct.localRotation = st.localRotation;
            ct.localScale = st.localScale;
            foreach (Component c in source.components.Where(c => !(c is Transform)))
            {
                Component made = copy.Attach((Component)Activator.CreateInstance(c.GetType()));
                if (c is Behaviour b) ((Behaviour)made).enabled = b.enabled;
                map[c] = made;
            }
            foreach (Transform child in st.children)
            {
                GameObject childCopy = CopyObject(child.gameObject, map);
                childCopy.transform.SetParent(ct, false);
            }
            return copy;
        }

        static readonly HashSet<Type> engineBases = new HashSet<Type> { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(RectTransform) };

        /// <summary>Copies every field as Unity serializes it; collections and engine-made classes are copied too, so copies share nothing.</summary>
        static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            // Every instance field is copied, including private ones without SerializeField, while
            // Unity's Instantiate copies only the fields it serializes. Fields it does not
            // serialize keep the new instance's own values.
            for (Type t = from.GetType(); t != typeof(object) && !engineBases.Contains(t); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (Copy(f.GetValue(from), map, out object value)) f.SetValue(to, value);
        }

        static bool Copy(object value, Dictionary<Object, Object> map, out object result)
        {
            result = value;
            switch (value)
            {
                case null: return true;
                case Object o: result = o == null ? null : map.TryGetValue(o, out Object mapped) ? mapped : o; return true;
                case string _: return true;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) { Copy(a.GetValue(i), map, out object e); arr.SetValue(e, i); }
                    result = arr;
                    return true;
                case IList list when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var copy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object e in list) { Copy(e, map, out object c); copy.Add(c); }
                    result = copy;
                    return true;
                // A delegate field is carried over unchanged, so the copy's delegate still targets
                // the source's objects; Unity does not serialize delegates, so its copy keeps the
                // field's own initial value.
                case Delegate _: return true;
            }
            Type type = value.GetType();
            if (type.IsValueType) return true;
            if (type.Assembly != typeof(Object).Assembly) return false;   // a script's own runtime object: keep the new instance's
            object clone = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
            CopyFields(value, clone, map);
            result = clone;
            return true;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        /// <summary>
        /// This stub accepts one required type; Unity's RequireComponent also has constructors that
        /// take two or three types.
        /// </summary>
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }
}
