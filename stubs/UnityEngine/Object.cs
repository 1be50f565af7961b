// Stand-in for UnityEngine.Object: fake null, deferred Destroy, Instantiate as a deep clone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int s_NextId;
        internal int m_InstanceId = ++s_NextId;
        internal bool m_Destroyed;
        string m_Name = "";

        public virtual string name { get { return m_Name; } set { m_Name = value; } }

        /// <summary>
        /// IDs here count up from 1 for every object made, while Unity gives objects created at
        /// runtime negative IDs.
        /// </summary>
        public int GetInstanceID() { return m_InstanceId; }

        static bool IsNull(Object o) { return o is null || o.m_Destroyed; }

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }
        public override bool Equals(object o) { return o is Object u ? this == u : o == null && IsNull(this); }
        public override int GetHashCode() { return m_InstanceId; }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        public static void Destroy(Object obj) { if (obj is not null) UnityHost.s_DestroyQueue.Add(obj); }
        public static void DestroyObject(Object obj) { Destroy(obj); }
        public static void DestroyImmediate(Object obj) { if (obj is not null) UnityHost.DestroyNow(obj); }

        public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original, null, false, null); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Clone(original, parent, false, null); }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Clone(original, parent, worldPositionStays, null); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Clone(original, null, false, (position, rotation)); }
        public static Object Instantiate(Object original, Transform parent) { return Clone(original, parent, false, null); }

        // Serialized copy of a GameObject hierarchy (or a shallow copy of an asset such as a Material).
        static Object Clone(Object original, Transform parent, bool worldStays, (Vector3, Quaternion)? pose)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcRoot = original is GameObject g ? g : original is Component c ? c.gameObject : null;
            if (srcRoot == null)
            {
                // An asset is copied field by field, so its reference fields such as lists stay
                // shared with the original, whereas Unity's Instantiate gives the clone its own
                // copies of serialized data.
                Object copy = (Object)original.MemberwiseClone();
                copy.m_InstanceId = ++s_NextId;
                copy.m_Name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            GameObject root = CloneObjects(srcRoot.transform, map);
            foreach (var pair in map)
                if (pair.Key is Component from && !(from is Transform)) CopyFields(from, pair.Value, map);
            root.m_Name = srcRoot.name + "(Clone)";
            Transform t = root.transform, st = srcRoot.transform;
            if (pose.HasValue) { t.position = pose.Value.Item1; t.rotation = pose.Value.Item2; }
            else if (parent != null)
            {
                if (worldStays) { t.position = st.position; t.rotation = st.rotation; }
                t.SetParent(parent, worldStays);
            }
            UnityHost.Activate(root);
            return map[original];
        }

        static GameObject CloneObjects(Transform src, Dictionary<Object, Object> map)
        {
            GameObject s = src.gameObject;
            var go = new GameObject(s.name, src is RectTransform);
            go.m_ActiveSelf = s.m_ActiveSelf;
            go.layer = s.layer;
            Transform t = go.transform;
            t.CopyFrom(src);
            map[s] = go;
            map[src] = t;
            foreach (Component c in s.m_Components)
            {
                if (c is Transform) continue;
                Component n = go.AddNew(c.GetType());
                map[c] = n;
            }
            foreach (Transform child in src.m_Children)
                CloneObjects(child, map).transform.SetParent(t, false);
            return go;
        }

        static readonly object Skip = new object();

        internal static object New(Type t)
        {
            return t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                ? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
        }

        // Engine types copy all their fields; game types only the serialized ones (public or [SerializeField]).
        internal static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth = 0)
        {
            for (Type type = from.GetType(); type != null && type != typeof(MonoBehaviour) && type != typeof(Behaviour)
                && type != typeof(Component) && type != typeof(Object) && type != typeof(object); type = type.BaseType)
            {
                bool engine = type.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!engine && !IsSerialized(f)) continue;
                    object v = CopyValue(f.GetValue(from), f.FieldType, map, depth);
                    if (v != Skip) f.SetValue(to, v);
                }
            }
            if (from is Behaviour b) ((Behaviour)to).m_Enabled = b.m_Enabled;
        }

        internal static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsNotSerialized) return false;
            return f.IsPublic || f.IsDefined(typeof(SerializeField), true);
        }

        static object CopyValue(object v, Type type, Dictionary<Object, Object> map, int depth)
        {
            if (v == null) return null;
            if (v is Object o) return map != null && map.TryGetValue(o, out Object n) ? n : o;
            Type vt = v.GetType();
            if (vt.IsValueType || v is string) return v;
            if (depth > 7) return Skip;
            if (v is Array a)
            {
                Type et = vt.GetElementType();
                Array r = Array.CreateInstance(et, a.Length);
                for (int i = 0; i < a.Length; i++)
                {
                    object e = CopyValue(a.GetValue(i), et, map, depth + 1);
                    if (e == Skip) return Skip;
                    r.SetValue(e, i);
                }
                return r;
            }
            if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type et = vt.GetGenericArguments()[0];
                var r = (IList)Activator.CreateInstance(vt);
                foreach (object x in (IList)v)
                {
                    object e = CopyValue(x, et, map, depth + 1);
                    if (e == Skip) return Skip;
                    r.Add(e);
                }
                return r;
            }
            if (vt.IsSerializable && !vt.IsAbstract && !typeof(Delegate).IsAssignableFrom(vt) && vt.Namespace != "System.Collections.Generic")
            {
                object r = New(vt);
                CopyFields(v, r, map, depth + 1);
                return r;
            }
            return Skip;
        }
    }
}
