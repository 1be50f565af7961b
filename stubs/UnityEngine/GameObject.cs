// Stand-in for UnityEngine.GameObject: components by assignable type, SetActive, Find.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        internal bool m_IsPrefab; // a Resources asset: never alive itself

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }

        internal GameObject(string name, bool rect)
        {
            this.name = name;
            m_Transform = rect ? new RectTransform() : new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            UnityHost.s_Objects.Add(this);
        }

        public Transform transform { get { return m_Transform; } }
        public GameObject gameObject { get { return this; } }
        public int layer { get; set; }
        public bool activeSelf { get { return m_ActiveSelf; } }
        public bool activeInHierarchy { get { return !m_Destroyed && !m_IsPrefab && ActiveChain; } }

        internal bool ActiveChain
        {
            get
            {
                for (Transform t = m_Transform; t != null; t = t.m_Parent)
                    if (!t.m_GameObject.m_ActiveSelf) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (value == m_ActiveSelf) return;
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            UnityHost.ActivityChanged(this, was);
        }

        public static GameObject Find(string name)
        {
            // Only whole names are compared, so a path such as "Parent/Child" finds nothing here,
            // while Unity walks the hierarchy along a name that contains a slash.
            foreach (GameObject go in UnityHost.s_Objects)
                if (go.name == name && go.activeInHierarchy) return go;
            return null;
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        internal Component AddComponent(Type type)
        {
            foreach (Attribute a in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (FieldInfo f in a.GetType().GetFields())
                    if (f.GetValue(a) is Type req && GetComponent(req) == null) AddComponent(req);
            if (type == typeof(RectTransform) || type == typeof(Transform))
            {
                if (type == typeof(RectTransform) && !(m_Transform is RectTransform)) ReplaceTransform();
                return m_Transform;
            }
            Component c = AddNew(type);
            if (activeInHierarchy) UnityHost.Wake(c);
            return c;
        }

        internal Component AddNew(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_GameObject = this;
            m_Components.Add(c);
            if (c is Behaviour b) UnityHost.s_Behaviours.Add(b);
            return c;
        }

        void ReplaceTransform()
        {
            var r = new RectTransform();
            r.m_GameObject = this;
            r.CopyFrom(m_Transform);
            r.m_Parent = m_Transform.m_Parent;
            r.m_Children.AddRange(m_Transform.m_Children);
            foreach (Transform c in r.m_Children) c.m_Parent = r;
            if (r.m_Parent != null) r.m_Parent.m_Children[r.m_Parent.m_Children.IndexOf(m_Transform)] = r;
            m_Components[0] = r;
            m_Transform.m_Destroyed = true;
            m_Transform = r;
        }

        internal Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
                if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_Components)
                if (c is T t) return t;
            return default(T);
        }

        /// <summary>
        /// This is internal here, so outside code reaches it only through Component.GetComponents,
        /// while Unity's GameObject.GetComponents is public.
        /// </summary>
        internal T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (Component c in m_Components)
                if (c is T t) list.Add(t);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            if (!ActiveChain) return default(T);
            T[] all = GetComponentsInChildren<T>(false);
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            Collect(m_Transform, includeInactive, list);
            return list.ToArray();
        }

        static void Collect<T>(Transform t, bool includeInactive, List<T> list)
        {
            GameObject go = t.m_GameObject;
            if (!includeInactive && !go.ActiveChain) return;
            foreach (Component c in go.m_Components)
                if (c is T x) list.Add(x);
            foreach (Transform child in t.m_Children) Collect(child, includeInactive, list);
        }
    }
}
