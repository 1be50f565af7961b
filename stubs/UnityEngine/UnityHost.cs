// The stand-in's hook: what Unity's player loop does, driven by the start program and tests (not a Unity API).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class UnityHost
    {
        public const float FrameTime = 1f / 30f;

        internal static readonly List<GameObject> s_Objects = new List<GameObject>();
        internal static readonly List<Behaviour> s_Behaviours = new List<Behaviour>();
        internal static readonly List<Object> s_DestroyQueue = new List<Object>();
        internal static readonly List<(string, bool)> s_SceneLoads = new List<(string, bool)>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<(MonoBehaviour, string, double)> s_Invokes = new List<(MonoBehaviour, string, double)>();
        static readonly Dictionary<string, Action> s_Scenes = new Dictionary<string, Action>();
        static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();
        static bool s_InEndOfFrame;

        public static bool QuitRequested { get; internal set; }

        public static void RegisterScene(string name, Action build) { s_Scenes[name] = build; }

        public static IEnumerable<GameObject> RootObjects
        {
            get
            {
                foreach (GameObject go in s_Objects.ToArray())
                    if (!go.m_IsPrefab && !go.m_Destroyed && go.m_Transform.m_Parent == null) yield return go;
            }
        }

        public static void SetTouches(params Touch[] touches) { Input.s_NextTouches = touches; }
        public static void PressKey(KeyCode key) { Input.s_Next.Add(key); }
        public static void SetAxis(string name, float value) { Input.s_Axes[name] = value; }

        public static void ApplicationPause(bool paused) { SendAll("OnApplicationPause", paused); }
        public static void ApplicationQuit() { SendAll("OnApplicationQuit", null); }

        // Destroys every object (with OnDisable/OnDestroy) and puts time, input, PlayerPrefs and Random back; scene builders stay.
        public static void Reset()
        {
            foreach (GameObject go in s_Objects.ToArray())
                if (go.m_Transform.m_Parent == null) DestroyNow(go);
            s_Objects.Clear();
            s_Behaviours.Clear();
            s_DestroyQueue.Clear();
            s_SceneLoads.Clear();
            s_Coroutines.Clear();
            s_Invokes.Clear();
            Resources.Clear();
            Time.Reset();
            Input.Reset();
            PlayerPrefs.Reload();
            Random.InitState(0);
            Debug.logger.logEnabled = true;
            QuitRequested = false;
        }

        public static void Run(int frames)
        {
            for (int i = 0; i < frames; i++) Step();
        }

        public static void Step()
        {
            Time.Advance();
            Input.NextFrame();
            foreach ((string name, bool single) in s_SceneLoads.ToArray())
            {
                s_SceneLoads.RemoveAt(0);
                if (single)
                    foreach (GameObject go in RootObjects) DestroyNow(go);
                if (s_Scenes.TryGetValue(name, out Action build)) build();
                else Debug.LogError("Scene '" + name + "' couldn't be loaded");
            }
            Behaviour[] all = s_Behaviours.ToArray();
            foreach (Behaviour b in all)
                if (Live(b) && b.m_Awoken && !b.m_Started)
                {
                    b.m_Started = true;
                    Send(b, "Start", null);
                }
            foreach (Behaviour b in all)
                if (Live(b) && b.m_Started) Send(b, "Update", null);
            foreach (var inv in s_Invokes.ToArray())
                if (Time.s_Time >= inv.Item3 - 1e-9)
                {
                    s_Invokes.Remove(inv);
                    if (!inv.Item1.m_Destroyed) Send(inv.Item1, inv.Item2, null);
                }
            RunCoroutines(false);
            foreach (Behaviour b in s_Behaviours.ToArray())
                if (Live(b) && b.m_Started) Send(b, "LateUpdate", null);
            s_InEndOfFrame = true;
            RunCoroutines(true);
            s_InEndOfFrame = false;
            while (s_DestroyQueue.Count > 0)
            {
                Object[] queue = s_DestroyQueue.ToArray();
                s_DestroyQueue.Clear();
                foreach (Object o in queue) DestroyNow(o);
            }
            s_Objects.RemoveAll(go => go.m_Destroyed);
            s_Behaviours.RemoveAll(b => b.m_Destroyed);
        }

        static bool Live(Behaviour b) { return !b.m_Destroyed && b.m_Enabled && b.m_GameObject.activeInHierarchy; }

        static void SendAll(string message, object arg)
        {
            foreach (Behaviour b in s_Behaviours.ToArray())
                if (!b.m_Destroyed && b.m_GameObject.activeInHierarchy) Send(b, message, arg);
        }

        // Instance methods only (private and inherited included); OnApplicationPause takes a bool, the rest nothing.
        static MethodInfo Message(Type type, string name)
        {
            if (s_Methods.TryGetValue((type, name), out MethodInfo found)) return found;
            bool withBool = name == "OnApplicationPause";
            for (Type t = type; t != null && t != typeof(object) && found == null; t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition) continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (withBool ? ps.Length == 1 && ps[0].ParameterType == typeof(bool) : ps.Length == 0) { found = m; break; }
                }
            s_Methods[(type, name)] = found;
            return found;
        }

        static void Send(Behaviour b, string name, object arg)
        {
            MethodInfo m = Message(b.GetType(), name);
            if (m == null) return;
            object result;
            try { result = m.Invoke(b, arg == null ? null : new[] { arg }); }
            catch (TargetInvocationException e) { Report(b, name, e.InnerException); return; }
            if (name == "Start" && result is IEnumerator routine && b is MonoBehaviour mb) mb.StartCoroutine(routine);
        }

        static void Report(Object o, string name, Exception e)
        {
            // Exceptions go straight to standard error rather than through Debug.LogException as
            // in Unity, so log handlers never see them.
            Console.Error.WriteLine(o.GetType().Name + "." + name + ": " + e);
        }

        internal static void SendEnable(Behaviour b)
        {
            b.m_EnableSent = true;
            Send(b, "OnEnable", null);
        }

        internal static void SendDisable(Behaviour b)
        {
            if (!b.m_EnableSent) return;
            b.m_EnableSent = false;
            Send(b, "OnDisable", null);
        }

        // Awake (once) and OnEnable, for a component of an active object.
        internal static void Wake(Component c)
        {
            if (!(c is Behaviour b) || b.m_Destroyed || !b.m_GameObject.activeInHierarchy) return;
            if (!b.m_Awoken)
            {
                b.m_Awoken = true;
                Send(b, "Awake", null);
            }
            if (b.m_Enabled && !b.m_EnableSent && !b.m_Destroyed && b.m_GameObject.activeInHierarchy) SendEnable(b);
        }

        static List<Component> Subtree(GameObject root)
        {
            var list = new List<Component>();
            var stack = new Stack<Transform>();
            stack.Push(root.m_Transform);
            while (stack.Count > 0)
            {
                Transform t = stack.Pop();
                list.AddRange(t.m_GameObject.m_Components);
                for (int i = t.m_Children.Count - 1; i >= 0; i--) stack.Push(t.m_Children[i]);
            }
            return list;
        }

        internal static void Activate(GameObject go)
        {
            foreach (Component c in Subtree(go)) Wake(c);
        }

        internal static void ActivityChanged(GameObject go, bool was)
        {
            bool now = go.activeInHierarchy;
            if (!was && now) Activate(go);
            else if (was && !now)
            {
                foreach (Component c in Subtree(go))
                    if (c is Behaviour b && !b.m_Destroyed) SendDisable(b);
                foreach (Coroutine co in s_Coroutines)
                    if (!co.m_Owner.m_GameObject.activeInHierarchy) co.m_Stopped = true;
            }
        }

        internal static void DestroyNow(Object o)
        {
            if (o.m_Destroyed || o is Transform) return;
            if (o is GameObject go)
            {
                List<Component> all = Subtree(go);
                foreach (Component c in all)
                    if (c is Behaviour b) SendDisable(b);
                foreach (Component c in all)
                    if (c is Behaviour b && b.m_Awoken && !b.m_Destroyed) Send(b, "OnDestroy", null);
                foreach (Component c in all)
                {
                    c.m_Destroyed = true;
                    c.m_GameObject.m_Destroyed = true;
                }
                Transform p = go.m_Transform.m_Parent;
                if (p != null) p.m_Children.Remove(go.m_Transform);
            }
            else if (o is Component c)
            {
                if (c is Behaviour b)
                {
                    SendDisable(b);
                    if (b.m_Awoken) Send(b, "OnDestroy", null);
                }
                c.m_GameObject.m_Components.Remove(c);
            }
            o.m_Destroyed = true;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { m_Owner = owner };
            c.m_Stack.Push(routine);
            s_Coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void AddInvoke(MonoBehaviour b, string name, float time) { s_Invokes.Add((b, name, Time.s_Time + time)); }

        // Runs the coroutine to its next yield; a yielded IEnumerator runs as a nested coroutine first.
        static void Advance(Coroutine c)
        {
            while (true)
            {
                IEnumerator top = c.m_Stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    string n = top.GetType().Name;
                    Report(c.m_Owner, n.StartsWith("<") ? n.Substring(1, n.IndexOf('>') - 1) : n, e);
                    c.m_Stopped = true;
                    return;
                }
                if (c.m_Stopped) return;
                if (!more)
                {
                    c.m_Stack.Pop();
                    if (c.m_Stack.Count == 0) { c.m_Stopped = true; return; }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested) { c.m_Stack.Push(nested); continue; }
                c.m_Wait = y;
                c.m_YieldFrame = Time.s_FrameCount;
                c.m_YieldedAtEnd = s_InEndOfFrame;
                if (y is WaitForSeconds w) c.m_WakeTime = Time.s_Time + w.m_Seconds;
                return;
            }
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in s_Coroutines.ToArray())
            {
                if (c.m_Stopped) continue;
                if (c.m_Owner.m_Destroyed || !c.m_Owner.m_GameObject.activeInHierarchy) { c.m_Stopped = true; continue; }
                // Any yielded value not tested below, including a Coroutine, resumes on the next
                // frame here, while Unity waits for a yielded Coroutine to finish.
                object w = c.m_Wait;
                bool ready;
                if (w is WaitForEndOfFrame) ready = endOfFrame && (c.m_YieldFrame < Time.s_FrameCount || !c.m_YieldedAtEnd);
                else if (endOfFrame || c.m_YieldFrame >= Time.s_FrameCount) ready = false;
                else if (w is WaitForSeconds) ready = Time.s_Time >= c.m_WakeTime - 1e-9;
                else if (w is AsyncOperation op) ready = op.isDone;
                else ready = true;
                if (ready) Advance(c);
            }
            s_Coroutines.RemoveAll(c => c.m_Stopped);
        }
    }
}
