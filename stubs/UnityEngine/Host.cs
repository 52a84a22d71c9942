// Stand-in for the Unity player loop (not the real engine): the host's driving calls (Step, Run, Reset, NewPrefab,
// RunOnMainThread) plus the object registry, lifecycle messages, coroutines, Destroy and Instantiate behind them.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static partial class Host
    {
        private const BindingFlags InstanceAll = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private static readonly List<GameObject> s_objects = new List<GameObject>();
        private static readonly List<WeakReference<Object>> s_loose = new List<WeakReference<Object>>();
        private static readonly List<MonoBehaviour> s_monos = new List<MonoBehaviour>();
        internal static readonly List<Collider> s_colliders = new List<Collider>();
        private static readonly List<KeyValuePair<Object, float>> s_destroyQueue = new List<KeyValuePair<Object, float>>();
        private static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        private static readonly ConcurrentQueue<Action> s_mainThread = new ConcurrentQueue<Action>();
        private static readonly ConcurrentDictionary<string, MethodInfo> s_messages = new ConcurrentDictionary<string, MethodInfo>();
        private static readonly ConcurrentDictionary<Type, FieldInfo[]> s_fields = new ConcurrentDictionary<Type, FieldInfo[]>();
        private static readonly MethodInfo s_memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        // Exceptions thrown by lifecycle messages, coroutines and queued work (Unity logs them and carries on).
        public static readonly List<Exception> Errors = new List<Exception>();

        // ---- host driving calls ----

        public static void Step(float dt = 1f / 60f)
        {
            if (dt < 0f) dt = 0f;
            Time.s_frameCount++;
            Time.s_unscaledDeltaTime = dt;
            Time.s_unscaledTime += dt;
            // Scaled and unscaled time are equal in this stub: unlike Unity, no Time.timeScale or
            // Time.maximumDeltaTime is applied to dt.
            Time.s_deltaTime = dt;
            Time.s_time += Time.s_deltaTime;
            Input.NextFrame();
            Compact();

            foreach (var m in s_monos.ToArray())
            {
                if (!m.m_live || m.m_started || m.m_destroyed) continue;
                m.m_started = true;
                if (Message(m, "Start") is IEnumerator e) StartCoroutine(m, e);
            }

            // Unlike Unity's loop, no FixedUpdate or physics step runs here; each Step sends only
            // Start, Update, LateUpdate and OnGUI.
            Broadcast("Update");
            ResumeCoroutines(Ready);
            Broadcast("LateUpdate");

            GUI.BeginPass();
            // OnGUI gets a single Repaint event per Step, whereas Unity calls OnGUI several times
            // a frame, for Layout and Repaint and for each input event.
            Event.current = new Event { type = EventType.Repaint };
            try { Broadcast("OnGUI"); }
            finally { Event.current = null; }

            // Queued destruction runs after OnGUI in this stub, so OnGUI still sees objects whose
            // destruction came due this frame; Unity destroys them after the Update loop but
            // before rendering.
            RunDestroyQueue();
            while (s_mainThread.TryDequeue(out var action)) Guard(action);
        }

        public static void Run(float seconds)
        {
            int frames = (int)Math.Ceiling(seconds * 60f - 1E-04f);
            for (int i = 0; i < frames; i++) Step(1f / 60f);
        }

        public static void Reset()
        {
            foreach (var go in s_objects.ToArray())
                if (Object.Alive(go) && go.transform.m_parent == null && !go.m_isAsset && !go.m_dontDestroyOnLoad) DestroyNow(go);
            RunDestroyQueue();
            GUI.Drawn.Clear();
            Compact();
        }

        public static GameObject NewPrefab(string name) => new GameObject(name, true);

        public static void RunOnMainThread(Action action) { if (action != null) s_mainThread.Enqueue(action); }

        // ---- registry ----

        internal static void Register(GameObject go) { lock (s_objects) s_objects.Add(go); }
        internal static void RegisterLoose(Object o) { lock (s_loose) s_loose.Add(new WeakReference<Object>(o)); }
        internal static List<GameObject> AllGameObjects()
        {
            lock (s_objects)
            {
                var list = new List<GameObject>(s_objects.Count);
                foreach (var go in s_objects) if (Object.Alive(go)) list.Add(go);
                return list;
            }
        }

        internal static List<Object> FindObjects(Type type, bool includeInactive, bool includeAssets)
        {
            var result = new List<Object>();
            bool wantGo = type.IsAssignableFrom(typeof(GameObject));
            foreach (var go in AllGameObjects())
            {
                if (!includeAssets && go.IsAsset) continue;
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (wantGo) result.Add(go);
                foreach (var c in go.m_components) if (!c.m_destroyed && type.IsInstanceOfType(c)) result.Add(c);
            }
            if (includeAssets)
                lock (s_loose)
                {
                    s_loose.RemoveAll(w => !w.TryGetTarget(out var o) || o.m_destroyed);
                    foreach (var w in s_loose) if (w.TryGetTarget(out var o) && type.IsInstanceOfType(o)) result.Add(o);
                }
            return result;
        }

        internal static IEnumerable<Type> SafeTypes(Assembly a)
        {
            try { return a.GetTypes(); }
            catch (ReflectionTypeLoadException e) { var l = new List<Type>(); foreach (var t in e.Types) if (t != null) l.Add(t); return l; }
        }

        private static void Compact()
        {
            lock (s_objects) s_objects.RemoveAll(o => o.m_destroyed);
            s_monos.RemoveAll(m => m.m_destroyed);
            s_colliders.RemoveAll(c => c.m_destroyed);
            s_coroutines.RemoveAll(c => c.m_done);
            if (Time.frameCount % 600 == 0) lock (s_loose) s_loose.RemoveAll(w => !w.TryGetTarget(out var o) || o.m_destroyed);
        }

        // ---- lifecycle ----

        internal static void Track(Component c)
        {
            if (c is MonoBehaviour m) s_monos.Add(m);
            if (c is Collider col) s_colliders.Add(col);
        }

        internal static void Attach(Component c) { Track(c); Refresh(c); }

        internal static void Refresh(Component c)
        {
            var go = c.m_gameObject;
            if (c.m_destroyed || c.m_destroying || go == null) return;
            bool live = !go.m_destroyed && go.activeInHierarchy && !go.IsAsset;
            if (live && !c.m_awoken)
            {
                c.m_awoken = true;
                if (c is MonoBehaviour) Message(c, "Awake");
                if (c.m_destroyed || c.m_destroying) return;
                live = !go.m_destroyed && go.activeInHierarchy && !go.IsAsset;
            }
            bool want = live && (!(c is Behaviour b) || b.m_enabled);
            if (want == c.m_live) return;
            c.m_live = want;
            if (c is MonoBehaviour mb)
            {
                if (!want && !go.activeInHierarchy) StopCoroutines(mb, x => true);
                Message(c, want ? "OnEnable" : "OnDisable");
            }
        }

        internal static void RefreshTree(GameObject root)
        {
            var list = new List<Transform>();
            void Walk(Transform t) { list.Add(t); foreach (var ch in t.m_children) Walk(ch); }
            Walk(root.m_transform);
            foreach (var t in list)
                foreach (var c in t.m_gameObject.m_components.ToArray()) Refresh(c);
        }

        private static void Broadcast(string message)
        {
            foreach (var m in s_monos.ToArray())
                if (m.m_live && m.m_started && !m.m_destroyed && FindMessage(m.GetType(), message) != null) Message(m, message);
        }

        internal static MethodInfo FindMessage(Type type, string name)
        {
            return s_messages.GetOrAdd(type.AssemblyQualifiedName + ":" + name, _ =>
            {
                for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType)
                    foreach (var m in t.GetMethods(InstanceAll))
                        if (m.Name == name && m.GetParameters().Length == 0 && !m.IsGenericMethodDefinition) return m;
                return null;
            });
        }

        // Calls a lifecycle message found by name (any access, base classes too); exceptions are logged as Unity does.
        public static object Message(Object target, string name)
        {
            var m = FindMessage(target.GetType(), name);
            if (m == null) return null;
            try { return m.Invoke(target, null); }
            catch (TargetInvocationException e) { Report(e.InnerException ?? e); }
            return null;
        }

        private static void Guard(Action a)
        {
            try { a(); }
            catch (Exception e) { Report(e); }
        }

        private static void Report(Exception e)
        {
            lock (Errors) Errors.Add(e);
            Debug.LogException(e);
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (owner.m_gameObject == null || !owner.m_gameObject.activeInHierarchy || owner.m_gameObject.IsAsset || owner.m_destroyed)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { m_owner = owner };
            c.m_stack.Push(routine);
            s_coroutines.Add(c);
            Advance(c);
            return c;
        }

        private static void Advance(Coroutine c)
        {
            while (!c.m_done)
            {
                var top = c.m_stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { c.m_done = true; Report(e); return; }
                if (c.m_done) return;
                if (!moved)
                {
                    c.m_stack.Pop();
                    if (c.m_stack.Count == 0) { c.m_done = true; return; }
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator inner) { c.m_stack.Push(inner); continue; }
                c.m_wait = y;
                c.m_lastFrame = Time.frameCount;
                if (y is WaitForSeconds w) c.m_waitUntil = Time.time + w.m_Seconds;
                return;
            }
        }

        private static bool Ready(Coroutine c)
        {
            switch (c.m_wait)
            {
                case Coroutine other: return other.m_done;
                case WaitForSeconds _: return Time.time >= c.m_waitUntil - 1E-05f && Time.frameCount > c.m_lastFrame;
                // Any other yielded value, null included, resumes after the next frame's Update;
                // Unity instead resumes WaitForEndOfFrame later in the same frame and
                // WaitForFixedUpdate after the physics step.
                default: return Time.frameCount > c.m_lastFrame;
            }
        }

        private static void ResumeCoroutines(Func<Coroutine, bool> ready)
        {
            foreach (var c in s_coroutines.ToArray())
            {
                if (c.m_done) continue;
                var owner = c.m_owner;
                if (owner.m_destroyed || owner.m_gameObject == null || !owner.m_gameObject.activeInHierarchy) { c.m_done = true; continue; }
                if (ready(c)) Advance(c);
            }
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> match)
        {
            foreach (var c in s_coroutines) if (c.m_owner == (object)owner && match(c)) c.m_done = true;
        }

        // ---- destroy ----

        internal static void QueueDestroy(Object obj, float due) { lock (s_destroyQueue) s_destroyQueue.Add(new KeyValuePair<Object, float>(obj, due)); }

        private static void RunDestroyQueue()
        {
            while (true)
            {
                var due = new List<Object>();
                lock (s_destroyQueue)
                {
                    for (int i = s_destroyQueue.Count - 1; i >= 0; i--)
                    {
                        var e = s_destroyQueue[i];
                        if (e.Key.m_destroyed) s_destroyQueue.RemoveAt(i);
                        else if (e.Value <= Time.s_time + 1E-05f) { due.Insert(0, e.Key); s_destroyQueue.RemoveAt(i); }
                    }
                }
                if (due.Count == 0) return;
                foreach (var o in due) DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (!Object.Alive(obj) || obj.m_destroying) return;
            switch (obj)
            {
                case GameObject go: DestroyGameObject(go); break;
                case Transform _: Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); break;
                case Component c:
                    c.m_destroying = true;
                    EndComponent(c);
                    c.m_gameObject.m_components.Remove(c);
                    c.m_destroyed = true;
                    break;
                default:
                    obj.m_destroying = true;
                    if (obj is ScriptableObject) { Message(obj, "OnDisable"); Message(obj, "OnDestroy"); }
                    obj.m_destroyed = true;
                    break;
            }
        }

        private static void EndComponent(Component c)
        {
            if (c.m_live && c is MonoBehaviour) Message(c, "OnDisable");
            c.m_live = false;
            if (c is MonoBehaviour mb)
            {
                if (c.m_awoken) Message(c, "OnDestroy");
                StopCoroutines(mb, x => true);
            }
        }

        private static void DestroyGameObject(GameObject root)
        {
            var list = new List<GameObject>();
            void Walk(Transform t) { list.Add(t.m_gameObject); foreach (var ch in t.m_children) Walk(ch); }
            Walk(root.m_transform);
            foreach (var go in list) go.m_destroying = true;
            foreach (var go in list)
                foreach (var c in go.m_components.ToArray())
                    if (c.m_live && c is MonoBehaviour) { c.m_live = false; Message(c, "OnDisable"); }
            foreach (var go in list)
                foreach (var c in go.m_components.ToArray()) { c.m_destroying = true; EndComponent(c); }
            root.m_transform.m_parent?.m_children.Remove(root.m_transform);
            foreach (var go in list)
            {
                foreach (var c in go.m_components) c.m_destroyed = true;
                go.m_destroyed = true;
            }
        }

        // ---- Instantiate ----

        internal static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation)
        {
            if (!Object.Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(new RefEq());
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            var comps = new List<KeyValuePair<Component, Component>>();
            GameObject Build(GameObject s, Transform parentCopy)
            {
                var g = new GameObject(s.name, true, s.m_transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
                if (parentCopy != null) { g.m_transform.m_parent = parentCopy; parentCopy.m_children.Add(g.m_transform); g.m_isAsset = false; }
                g.layer = s.layer;
                g.tag = s.tag;
                g.m_activeSelf = s.m_activeSelf;
                var st = s.m_transform;
                g.m_transform.m_localPosition = st.m_localPosition;
                g.m_transform.m_localRotation = st.m_localRotation;
                g.m_transform.m_localScale = st.m_localScale;
                map[s] = g;
                map[st] = g.m_transform;
                comps.Add(new KeyValuePair<Component, Component>(st, g.m_transform));
                foreach (var c in s.m_components)
                {
                    if (c is Transform || c.m_destroyed) continue;
                    var cc = (Component)s_memberwiseClone.Invoke(c, null);
                    cc.m_instanceId = 0;
                    cc.EnsureId();
                    cc.m_gameObject = g;
                    cc.m_awoken = cc.m_live = cc.m_started = cc.m_destroying = false;
                    g.m_components.Add(cc);
                    map[c] = cc;
                    comps.Add(new KeyValuePair<Component, Component>(c, cc));
                }
                foreach (var ch in st.m_children.ToArray()) if (!ch.m_destroyed) Build(ch.m_gameObject, g.m_transform);
                return g;
            }
            var root = Build(src, null);
            // Every non-constant instance field below the stop type is copied here, private and
            // [NonSerialized] ones included, and each clone comes from MemberwiseClone, so no
            // constructor or field initializer runs; Unity's Instantiate copies only serialized
            // fields and leaves the rest as the new instance's own initializers set them.
            foreach (var p in comps) CopyFields(p.Key, p.Value, map, p.Key is Transform ? typeof(Transform) : typeof(Component));

            root.name = src.name + "(Clone)";
            var rt = root.m_transform;
            bool useWorld = position != null || parent == null;
            Vector3 wp = position ?? src.m_transform.position;
            Quaternion wr = position != null ? rotation ?? Quaternion.identity : src.m_transform.rotation;
            root.m_isAsset = false;
            if (parent != null) { rt.m_parent = parent; parent.m_children.Add(rt); }
            if (useWorld) { rt.position = wp; rt.rotation = wr; }
            foreach (var p in comps) if (!(p.Value is Transform)) Track(p.Value);
            RefreshTree(root);
            return map[original] as Object;
        }

        private sealed class RefEq : IEqualityComparer<object>
        {
            public new bool Equals(object a, object b) => ReferenceEquals(a, b);
            public int GetHashCode(object o) => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(o);
        }

        private static FieldInfo[] FieldsBelow(Type type, Type stop)
        {
            return s_fields.GetOrAdd(type, t =>
            {
                var list = new List<FieldInfo>();
                for (var x = t; x != null && x != stop && x != typeof(Component) && x != typeof(Object) && x != typeof(object); x = x.BaseType)
                    foreach (var f in x.GetFields(InstanceAll)) if (!f.IsLiteral) list.Add(f);
                return list.ToArray();
            });
        }

        private static void CopyFields(object from, object to, Dictionary<object, object> map, Type stop)
        {
            foreach (var f in FieldsBelow(from.GetType(), stop))
                f.SetValue(to, CopyValue(f.GetValue(from), map));
        }

        // Serialized-data copy: Objects inside the copied tree are remapped, arrays/lists and [Serializable] classes are
        // copied deeply, other collections shallowly, everything else is shared.
        private static object CopyValue(object v, Dictionary<object, object> map)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
            var t = v.GetType();
            if (t.IsValueType || v is string || v is Delegate || v is Type || v is MemberInfo) return v;
            if (map.TryGetValue(v, out var done)) return done;
            if (v is Array arr)
            {
                var copy = (Array)arr.Clone();
                map[v] = copy;
                if (!t.GetElementType().IsPrimitive)
                    for (int i = 0; i < arr.Length; i++) copy.SetValue(CopyValue(arr.GetValue(i), map), i);
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                map[v] = list;
                foreach (var e in (IList)v) list.Add(CopyValue(e, map));
                return list;
            }
            // Collections of system types such as Dictionary or HashSet are copied into the clone
            // here, though Unity does not serialize them and so would not carry their contents
            // over.
            if (t.Assembly == typeof(object).Assembly || t.Namespace != null && t.Namespace.StartsWith("System"))
            {
                if (v is IEnumerable && t.IsGenericType)
                    try
                    {
                        var cmp = t.GetProperty("Comparer")?.GetValue(v);
                        var c = cmp != null ? Activator.CreateInstance(t, v, cmp) : Activator.CreateInstance(t, v);
                        map[v] = c;
                        return c;
                    }
                    catch { }
                return v;
            }
            if (!t.IsSerializable) return v;
            var clone = s_memberwiseClone.Invoke(v, null);
            map[v] = clone;
            for (var x = t; x != null && x != typeof(object); x = x.BaseType)
                foreach (var f in x.GetFields(InstanceAll))
                    if (!f.IsLiteral) f.SetValue(clone, CopyValue(f.GetValue(v), map));
            return clone;
        }
    }
}
