// Stand-in for the engine's object model (Object, GameObject, Component, Transform, MonoBehaviour):
// not the engine's code; written from the engine's documented behaviour so the game's scripts run.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Imitates the engine's object model. Objects and components are kept in the engine's lists,
    /// destruction is queued, activation sends Awake and OnEnable, and Instantiate copies a
    /// hierarchy by reflection. Unity's ToString gives the name followed by the type in
    /// parentheses; this one gives the name alone.
    /// </summary>
    public class Object
    {
        internal bool destroyed;
        private string _name;

        public virtual string name { get => _name; set => _name = value; }

        // The engine's null rule: a destroyed object equals null and converts to false.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o != null;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name;

        public static void Destroy(Object obj) { if (obj != null) Engine.destroyQueue.Add(obj); }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // Unity applies DontDestroyOnLoad only to root objects and warns otherwise; this stub
            // marks the root of whatever object it is given.
            if (go != null) go.transform.root.gameObject.keepOnLoad = true;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (GameObject go in Engine.objects.ToList())
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                if (go is T t) return t;
                foreach (Component c in go.components)
                    if (c is T found && !c.destroyed) return found;
            }
            return null;
        }

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null, false, default, default);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false, default, default);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent = null) where T : Object =>
            Instantiate(original, parent, true, position, rotation);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            Instantiate(original, null, true, position, rotation);

        // A fresh tree: each component a new instance with its serialized fields copied, references
        // into the original remapped to the copy; Awake and OnEnable run once the tree is built.
        private static T Instantiate<T>(T original, Transform parent, bool placed, Vector3 position, Quaternion rotation) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject copy = CloneTree(source, map);
            copy.name = source.name + "(Clone)";
            if (parent != null) copy.transform.SetParent(parent, false);
            if (placed)
            {
                copy.transform.position = position;
                copy.transform.rotation = rotation;
            }
            foreach (var pair in map.Where(p => p.Key is Component && p.Key is not Transform))
                SerializedCopy.CopyFields(pair.Key, pair.Value, map);
            foreach (GameObject go in map.Values.OfType<GameObject>()) go.isPrefab = copy.isPrefab;
            if (!copy.isPrefab) copy.Activate();
            return (T)map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name, false) { tag = source.tag, layer = source.layer, activeSelf = source.activeSelf };
            map[source] = go;
            map[source.transform] = go.transform;
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localRotation = source.transform.localRotation;
            go.transform.localScale = source.transform.localScale;
            foreach (Component c in source.components.Where(c => c is not Transform))
            {
                var clone = (Component)Activator.CreateInstance(c.GetType(), true);
                clone.gameObject = go;
                go.components.Add(clone);
                map[c] = clone;
            }
            foreach (Transform child in source.transform)
                CloneTree(child.gameObject, map).transform.SetParent(go.transform, false);
            return go;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool keepOnLoad, isPrefab;
        internal readonly List<IDisposable> disposeOnDestroy = new List<IDisposable>();

        public string tag = "Untagged";
        public int layer;
        public bool activeSelf { get; internal set; } = true;
        public Transform transform { get; }
        public GameObject gameObject => this;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true) { }

        internal GameObject(string name, bool live)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            if (live) Engine.objects.Add(this);
        }

        public bool activeInHierarchy => activeSelf && !isPrefab && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (activeSelf == value) return;
            if (!value) ForEachBehaviour(b => b.Disable());
            activeSelf = value;
            if (value) Activate();
        }

        internal void Activate()
        {
            if (!activeInHierarchy) return;
            if (!Engine.objects.Contains(this)) Engine.objects.Add(this);
            foreach (Component c in components.ToList()) (c as Behaviour)?.Enable();
            foreach (Transform child in transform) child.gameObject.Activate();
        }

        private void ForEachBehaviour(Action<Behaviour> action)
        {
            if (!activeInHierarchy) return;
            foreach (Component c in components.ToList())
                if (c is Behaviour b) action(b);
            foreach (Transform child in transform) child.gameObject.ForEachBehaviour(action);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>
        /// Unlike Unity, this ignores RequireComponent, so required components are not added along
        /// with the new one.
        /// </summary>
        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            if (activeInHierarchy) (c as Behaviour)?.Enable();
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();

        public T[] GetComponentsInChildren<T>()
        {
            var result = new List<T>(GetComponents<T>());
            foreach (Transform child in transform)
                if (child.gameObject.activeSelf) result.AddRange(child.gameObject.GetComponentsInChildren<T>());
            return result.ToArray();
        }

        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
        /// <summary>
        /// This compares strings only, without the check Unity makes that the tag is defined.
        /// </summary>
        public bool CompareTag(string tag) => this.tag == tag;

        internal void DestroyTree()
        {
            if (destroyed) return;
            foreach (Transform child in transform.ToList()) child.gameObject.DestroyTree();
            ForEachBehaviour(b => b.Disable());
            foreach (Component c in components.ToList()) c.DestroyComponent();
            foreach (IDisposable d in disposeOnDestroy.ToList()) d.Dispose();
            destroyed = true;
            transform.SetParent(null);
            Engine.objects.Remove(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public bool CompareTag(string tag) => gameObject.CompareTag(tag);

        internal virtual void DestroyComponent()
        {
            destroyed = true;
            gameObject.components.Remove(this);
        }
    }

    public class Transform : Component, IEnumerable
    {
        private readonly List<Transform> children = new List<Transform>();
        private Transform _parent;

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent { get => _parent; set => SetParent(value); }
        public Transform root => _parent == null ? this : _parent.root;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
        internal List<Transform> ToList() => children.ToList();

        public Vector3 lossyScale => _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale);

        public Vector3 position
        {
            get => _parent == null ? localPosition : _parent.TransformPoint(localPosition);
            set => localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => _parent == null ? localRotation : _parent.rotation * localRotation;
            set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;

        /// <summary>
        /// The world point is built from the lossy scale and the world rotation. That matches
        /// Unity's matrix only where no rotated child sits under a non-uniformly scaled parent.
        /// </summary>
        public Vector3 TransformPoint(Vector3 point) => position + rotation * Vector3.Scale(lossyScale, point);

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 local = Quaternion.Inverse(rotation) * (point - position), scale = lossyScale;
            return new Vector3(local.x / scale.x, local.y / scale.y, local.z / scale.z);
        }

        public void SetParent(Transform newParent) => SetParent(newParent, true);

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            _parent?.children.Remove(this);
            _parent = newParent;
            newParent?.children.Add(this);
            if (newParent != null && newParent.gameObject.isPrefab) MarkPrefab(gameObject);
            if (!worldPositionStays) return;
            position = worldPosition;
            rotation = worldRotation;
        }

        private static void MarkPrefab(GameObject go)
        {
            go.isPrefab = true;
            Engine.objects.Remove(go);
            foreach (Transform child in go.transform) MarkPrefab(child.gameObject);
        }

        public void LookAt(Transform target) => LookAt(target.position);

        public void LookAt(Vector3 worldPosition)
        {
            Vector3 direction = worldPosition - position;
            if (direction.sqrMagnitude > 0f) rotation = Quaternion.LookRotation(direction, Vector3.up);
        }

        public void Rotate(Vector3 eulers) => rotation = rotation * Quaternion.Euler(eulers);
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;
        internal bool awoken, started, onEnabled;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (value) Enable(); else Disable();
            }
        }

        public bool isActiveAndEnabled => _enabled && gameObject.activeInHierarchy && !destroyed;

        internal void Enable()
        {
            if (destroyed || gameObject.isPrefab || !gameObject.activeInHierarchy) return;
            if (!awoken)
            {
                awoken = true;
                Engine.Send(this, "Awake");
            }
            if (_enabled && !onEnabled && !destroyed)
            {
                onEnabled = true;
                Engine.Send(this, "OnEnable");
            }
        }

        internal void Disable()
        {
            if (!onEnabled) return;
            onEnabled = false;
            Engine.Send(this, "OnDisable");
        }

        internal override void DestroyComponent()
        {
            if (destroyed) return;
            Disable();
            if (awoken) Engine.Send(this, "OnDestroy");
            base.DestroyComponent();
        }
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>
        /// Unity refuses to start a coroutine on an inactive object and logs an error; this stub
        /// starts it whether or not the object is active.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(this, routine);
            coroutine.MoveNext();
            if (!coroutine.done) Engine.coroutines.Add(coroutine);
            return coroutine;
        }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Unity's CreateInstance sends Awake and OnEnable to the new object; this one only
        /// constructs it.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject => Activator.CreateInstance<T>();
    }

    // Copies what the engine serializes: public and [SerializeField] fields of serializable types,
    // [Serializable] values by value, references into the copied tree remapped.
    internal static class SerializedCopy
    {
        internal static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // The engine's own components keep their state in properties with public setters.
                    bool engineState = t.Assembly == typeof(Object).Assembly && (f.Name == "_enabled"
                        || (f.Name.EndsWith(">k__BackingField") && t.GetProperty(f.Name[1..f.Name.IndexOf('>')])?.SetMethod?.IsPublic == true));
                    bool serialized = engineState || (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly;
                    if (serialized && IsSerializable(f.FieldType)) f.SetValue(to, Copy(f.GetValue(from), map));
                }
            }
        }

        private static bool IsSerializable(Type t)
        {
            if (t.IsArray) return IsSerializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
                || (t.IsValueType && t.Namespace == "UnityEngine") || (t.IsDefined(typeof(SerializableAttribute), false) && !t.IsGenericTypeDefinition);
        }

        private static object Copy(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case string or ValueType: return value;
                case Array array:
                    var newArray = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++) newArray.SetValue(Copy(array.GetValue(i), map), i);
                    return newArray;
                case IList list:
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list) newList.Add(Copy(item, map));
                    return newList;
            }
            object copy = Activator.CreateInstance(value.GetType(), true);
            CopyFields(value, copy, map);
            return copy;
        }
    }

    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    /// <summary>
    /// The header text, the range bounds and the required component type are dropped here, while
    /// Unity's attributes keep them.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public class RequireComponent : Attribute { public RequireComponent(Type type) { } }
    [AttributeUsage(AttributeTargets.Method)] public class RuntimeInitializeOnLoadMethodAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
        public int order { get; set; }
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field)]
    public class FormerlySerializedAsAttribute : Attribute { public FormerlySerializedAsAttribute(string oldName) { } }
}
