// Stand-in for UnityEngine.Object (not the real engine): names, instance ids, destroyed-equals-null, Destroy, Instantiate.
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
    public partial class Object
    {
        private static int s_nextId;
        internal int m_instanceId;
        internal bool m_destroyed;
        internal bool m_destroying;
        private string m_name = "";

        public Object()
        {
            m_instanceId = Interlocked.Increment(ref s_nextId);
            if (!(this is GameObject) && !(this is Component)) Host.RegisterLoose(this);
        }

        internal void EnsureId() { if (m_instanceId == 0) m_instanceId = Interlocked.Increment(ref s_nextId); }

        public virtual string name { get => m_name; set => m_name = value ?? ""; }

        internal static bool Alive(Object o) => (object)o != null && !o.m_destroyed;

        public static bool operator ==(Object x, Object y)
        {
            bool xn = !Alive(x), yn = !Alive(y);
            if (xn || yn) return xn && yn;
            return ReferenceEquals(x, y);
        }
        public static bool operator !=(Object x, Object y) => !(x == y);
        public static implicit operator bool(Object exists) => Alive(exists);

        public override bool Equals(object other)
        {
            if (other is Object o) return this == o;
            return other == null && m_destroyed;
        }
        public override int GetHashCode() => m_instanceId;
        public override string ToString() => Alive(this) ? name + " (" + GetType().FullName + ")" : "null";

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if ((object)obj == null || obj.m_destroyed) return;
            Host.QueueDestroy(obj, Time.time + t);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // Marks the root of whatever hierarchy it is given, while Unity acts only on root
            // objects and warns otherwise.
            if (go != null) go.transform.root.gameObject.m_dontDestroyOnLoad = true;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Host.Clone(original, null, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Host.Clone(original, parent, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Host.Clone(original, null, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Host.Clone(original, parent, position, rotation);

        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            var list = new List<T>();
            foreach (var o in Host.FindObjects(typeof(T), includeInactive, false)) list.Add((T)o);
            return list.ToArray();
        }
    }
}
