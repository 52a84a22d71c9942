// Stand-in for UnityEngine.GameObject (not the real engine): components, hierarchy activation, tags and layers, prefab assets.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal Transform m_transform;
        internal bool m_activeSelf = true;
        internal bool m_isAsset;
        internal bool m_dontDestroyOnLoad;
        private int m_layer;

        public GameObject(string name) : this(name, false) { }
        public GameObject(string name, params Type[] components) : this(name, false, components) { }

        internal GameObject(string name, bool asset, params Type[] components)
        {
            this.name = name;
            m_isAsset = asset;
            bool rect = Array.IndexOf(components, typeof(RectTransform)) >= 0;
            m_transform = rect ? new RectTransform() : new Transform();
            m_transform.m_gameObject = this;
            m_components.Add(m_transform);
            Host.Register(this);
            foreach (var t in components)
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public Transform transform => m_transform;
        public int layer { get => m_layer; set => m_layer = value < 0 || value > 31 ? 0 : value; }
        /// <summary>
        /// Any string is accepted as a tag in this stub, whereas Unity throws when the tag is not
        /// defined in the tag manager.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// This is a plain string comparison in this stub; Unity's CompareTag also logs an error
        /// for a tag that is not defined, and returns false.
        /// </summary>
        public bool CompareTag(string tag) => this.tag == tag;
        public bool activeSelf => m_activeSelf;
        public bool activeInHierarchy
        {
            get
            {
                for (var t = m_transform; t != null; t = t.m_parent)
                    if (!t.m_gameObject.m_activeSelf) return false;
                return !m_destroyed;
            }
        }
        public bool IsAsset => m_transform.root.m_gameObject.m_isAsset;

        public void SetActive(bool value)
        {
            if (m_activeSelf == value || m_destroyed) return;
            m_activeSelf = value;
            Host.RefreshTree(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType)
        {
            if (m_destroyed || componentType == null) return null;
            if (componentType.IsAbstract || !typeof(Component).IsAssignableFrom(componentType))
            {
                Debug.LogError("AddComponent asking for invalid type " + componentType);
                return null;
            }
            if (componentType.IsDefined(typeof(DisallowMultipleComponent), true) && GetComponent(componentType) != null)
            {
                Debug.LogWarning("Can't add component '" + componentType.Name + "' to " + name + " because such a component is already added");
                return null;
            }
            var c = (Component)Activator.CreateInstance(componentType, true);
            c.m_gameObject = this;
            m_components.Add(c);
            Host.Attach(c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in m_components) if (c is T t) return t;
            return default;
        }
        public Component GetComponent(Type type)
        {
            foreach (var c in m_components) if (type.IsInstanceOfType(c)) return c;
            return null;
        }
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var l = Collect<T>(true, includeInactive, false);
            return l.Count > 0 ? l[0] : default;
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive) => Collect<T>(true, includeInactive, false).ToArray();
        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive)
        {
            var l = Collect<T>(false, includeInactive, true);
            return l.Count > 0 ? l[0] : default;
        }

        private List<T> Collect<T>(bool children, bool includeInactive, bool parents)
        {
            var result = new List<T>();
            foreach (var c in CollectType(typeof(T), children, includeInactive, parents)) if (c is T t) result.Add(t);
            return result;
        }

        private List<Component> CollectType(Type type, bool children, bool includeInactive, bool parents)
        {
            var result = new List<Component>();
            void Take(GameObject go)
            {
                foreach (var c in go.m_components) if (type.IsInstanceOfType(c)) result.Add(c);
            }
            void Walk(Transform t)
            {
                if (!includeInactive && !t.m_gameObject.activeInHierarchy) return;
                Take(t.m_gameObject);
                foreach (var ch in t.m_children.ToArray()) Walk(ch);
            }
            if (children) Walk(m_transform);
            else if (parents)
            {
                for (var t = m_transform; t != null; t = t.m_parent)
                    if (includeInactive || t.m_gameObject.activeInHierarchy) Take(t.m_gameObject);
            }
            return result;
        }

        public static GameObject Find(string name)
        {
            foreach (var go in Host.AllGameObjects())
                if (!go.IsAsset && go.activeInHierarchy && (go.name == name || PathOf(go) == name.TrimStart('/'))) return go;
            return null;
        }
        private static string PathOf(GameObject go)
        {
            string p = go.name;
            for (var t = go.transform.parent; t != null; t = t.parent) p = t.name + "/" + p;
            return p;
        }
    }
}
