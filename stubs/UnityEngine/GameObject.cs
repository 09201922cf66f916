// Stand-in for the Unity engine (UnityEngine): GameObject, its components and children.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// A GameObject holds its components in a list whose first entry is its transform, and its
    /// place in the scene comes from that transform's parent and children. Adding a behaviour
    /// registers it with Engine and runs Awake and OnEnable at once if the object is active.
    /// SetActive walks the subtree again to send OnEnable and OnDisable and to stop coroutines.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal bool _activeSelf = true;
        internal bool _isAsset;
        internal bool _dontDestroyOnLoad;
        private Transform _transform;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            Init(name, false);
        }

        internal GameObject(string name, bool asset, Transform transform = null)
        {
            Init(name, asset, transform);
        }

        private void Init(string name, bool asset, Transform transform = null)
        {
            this.name = name;
            _isAsset = asset;
            // Every object gets a RectTransform here, even one outside any UI; Unity gives a plain
            // Transform to an object created this way.
            _transform = transform ?? new RectTransform();
            _transform._gameObject = this;
            _components.Add(_transform);
            if (!asset)
            {
                Engine.AddRoot(_transform);
            }
        }

        public Transform transform => _transform;

        public GameObject gameObject => this;

        /// <summary>
        /// Any string is accepted as a tag here. Unity throws a UnityException for a tag that is
        /// not defined in the project.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public bool CompareTag(string tag) => this.tag == tag;

        public bool activeSelf => _activeSelf;

        public bool activeInHierarchy
        {
            get
            {
                if (!_activeSelf || _isAsset || _destroyed)
                {
                    return false;
                }
                Transform parent = _transform._parent;
                return ReferenceEquals(parent, null) || parent._gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (_activeSelf == value || _destroyed)
            {
                return;
            }
            _activeSelf = value;
            Engine.RefreshHierarchy(this);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            // Every object already has a RectTransform as its transform.
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                return _transform;
            }
            // As the engine does, components named by [RequireComponent] are added first.
            foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type required in new[] { r.m_Type0, r.m_Type1 })
                {
                    if (required != null && GetComponent(required) == null)
                    {
                        AddComponent(required);
                    }
                }
            }
            var c = (Component)Activator.CreateInstance(componentType, true);
            InitSerializedLists(c);
            AttachComponent(c);
            return c;
        }

        // As the engine's serializer does, a serialized list or array field is never null.
        private static void InitSerializedLists(Component c)
        {
            for (Type t = c.GetType(); t != null && t != typeof(Component); t = t.BaseType)
            {
                foreach (var f in t.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
                {
                    bool serialized = (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsInitOnly && !f.IsNotSerialized;
                    Type ft = f.FieldType;
                    if (serialized && f.GetValue(c) == null && (ft.IsArray || (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>))))
                    {
                        f.SetValue(c, ft.IsArray ? Array.CreateInstance(ft.GetElementType(), 0) : Activator.CreateInstance(ft));
                    }
                }
            }
        }

        internal void AttachComponent(Component c)
        {
            c._gameObject = this;
            _components.Add(c);
            if (c is MonoBehaviour mb && !_isAsset)
            {
                Engine.Register(mb);
                Engine.Refresh(mb);
            }
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in _components)
            {
                if (type.IsInstanceOfType(c) && IsAlive(c))
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            return _components.Where(c => c is T && IsAlive(c)).Cast<T>().ToArray();
        }

        public Component[] GetComponents(Type type)
        {
            return _components.Where(c => type.IsInstanceOfType(c) && IsAlive(c)).ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();
        }

        // Depth first, this object first and always; its children only while active unless includeInactive.
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            var found = new List<Component>();
            CollectInChildren(type, true, includeInactive, found);
            return found.ToArray();
        }

        private void CollectInChildren(Type type, bool self, bool includeInactive, List<Component> found)
        {
            if (!self && !includeInactive && !activeInHierarchy)
            {
                return;
            }
            found.AddRange(GetComponents(type));
            foreach (Transform child in _transform._children.ToArray())
            {
                child._gameObject.CollectInChildren(type, false, includeInactive, found);
            }
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            return GetComponentsInParent<T>(includeInactive).FirstOrDefault();
        }

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            return GetComponentsInParent(typeof(T), includeInactive).Cast<T>().ToArray();
        }

        public Component[] GetComponentsInParent(Type type, bool includeInactive = false)
        {
            var found = new List<Component>();
            for (Transform t = _transform; !ReferenceEquals(t, null); t = t._parent)
            {
                if (includeInactive || t._gameObject.activeInHierarchy)
                {
                    found.AddRange(t._gameObject.GetComponents(type));
                }
            }
            return found.ToArray();
        }
    }
}
