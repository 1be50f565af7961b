// Stand-in for Unity's Animator: a minimal state machine over a RuntimeAnimatorController read from JSON, firing its animation events.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        public int shortNameHash { get; internal set; }
        public float normalizedTime { get; internal set; }
        public float length { get; internal set; }
    }

    // The clips are art and not kept, so a clip is blank (length 0).
    public class AnimationClip : Object
    {
        public float length { get { return 0f; } }
        public float frameRate { get; set; } = 60f;

        /// <summary>
        /// The body is empty in this stub and the object is left unchanged, whereas Unity's
        /// SampleAnimation poses the object as the clip stands at that time.
        /// </summary>
        public void SampleAnimation(GameObject go, float time) { }
    }

    // Data: {"states":[{"name":"Show","length":1.5,"events":[{"time":1.5,"method":"Finish","parameter":""}]}]}.
    // The first state is the default one.
    public class RuntimeAnimatorController : Object
    {
        internal class Event { public float time; public string method, parameter; }

        internal class State { public string name; public int hash; public float length; public Event[] events; }

        internal List<State> m_States = new List<State>();

        public static RuntimeAnimatorController FromJson(string json)
        {
            var c = new RuntimeAnimatorController();
            using (JsonDocument doc = JsonDocument.Parse(json))
            {
                if (!doc.RootElement.TryGetProperty("states", out JsonElement states)) return c;
                foreach (JsonElement s in states.EnumerateArray())
                {
                    var st = new State { name = s.GetProperty("name").GetString(), events = new Event[0] };
                    st.hash = Animator.StringToHash(st.name);
                    if (s.TryGetProperty("length", out JsonElement l)) st.length = l.GetSingle();
                    if (s.TryGetProperty("events", out JsonElement evs))
                    {
                        var list = new List<Event>();
                        foreach (JsonElement e in evs.EnumerateArray())
                        {
                            var ev = new Event { method = e.GetProperty("method").GetString() };
                            if (e.TryGetProperty("time", out JsonElement t)) ev.time = t.GetSingle();
                            if (e.TryGetProperty("parameter", out JsonElement p))
                                ev.parameter = p.ValueKind == JsonValueKind.String ? p.GetString() : p.GetRawText();
                            list.Add(ev);
                        }
                        list.Sort((a, b) => a.time.CompareTo(b.time));
                        st.events = list.ToArray();
                    }
                    c.m_States.Add(st);
                }
            }
            return c;
        }

        internal State Find(int hash) { return m_States.Find(s => s.hash == hash); }
    }

    public class Animator : Behaviour
    {
        [SerializeField] RuntimeAnimatorController m_Controller;
        readonly Dictionary<string, bool> m_Bools = new Dictionary<string, bool>();
        readonly HashSet<string> m_Triggers = new HashSet<string>();
        // Each layer plays its own state.
        class Layer { public RuntimeAnimatorController.State state; public int hash; public float time; public bool entered; }
        readonly List<Layer> m_Layers = new List<Layer> { new Layer() };
        int m_Plays;

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return m_Controller; }
            set { m_Controller = value; m_Layers.Clear(); }
        }

        Layer At(int layer)
        {
            while (m_Layers.Count <= Math.Max(layer, 0)) m_Layers.Add(new Layer());
            return m_Layers[Math.Max(layer, 0)];
        }

        public static int StringToHash(string name) { byte[] b = Encoding.UTF8.GetBytes(name); return (int)Texture2D.Crc32(b, 0, b.Length); }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            Play(StringToHash(stateName), layer, normalizedTime);
        }

        // The state is current at once; layer -1 is the first layer.
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            Layer l = At(layer);
            l.hash = stateNameHash;
            l.state = m_Controller != null ? m_Controller.Find(stateNameHash) : null;
            l.time = l.state != null && !float.IsNegativeInfinity(normalizedTime) ? normalizedTime * l.state.length : 0f;
            l.entered = true;
            m_Plays++;
        }

        // The rule here: a trigger moves to the state named like it when the controller has that state,
        // or when there is no controller (every state then ends at once); otherwise it is only stored.
        public void SetTrigger(string name)
        {
            int hash = StringToHash(name);
            if (m_Controller == null || m_Controller.Find(hash) != null) { m_Triggers.Remove(name); Play(hash, 0, 0f); }
            else m_Triggers.Add(name);
        }

        public void ResetTrigger(string name) { m_Triggers.Remove(name); }
        public void SetBool(string name, bool value) { m_Bools[name] = value; }
        public bool GetBool(string name) { return m_Bools.TryGetValue(name, out bool v) && v; }

        // A state without a length (or unknown to the controller) has ended at once.
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            Layer l = At(layerIndex);
            float length = l.state != null ? l.state.length : 0f;
            return new AnimatorStateInfo { shortNameHash = l.hash, length = length, normalizedTime = length > 0f ? l.time / length : 1f };
        }

        // Unity rebinds a disabled animator: it starts again from the default state when enabled.
        void OnDisable() { m_Layers.Clear(); }

        // Time moves with the scaled clock; events passed on the way are sent, those at the start time included on entry.
        void Update()
        {
            if (At(0).hash == 0 && m_Controller != null && m_Controller.m_States.Count > 0) Play(m_Controller.m_States[0].hash, 0, 0f);
            int plays = m_Plays;
            foreach (Layer l in m_Layers.ToArray())
            {
                if (l.state == null) continue;
                float from = l.time;
                bool entered = l.entered;
                l.time += Time.deltaTime;
                l.entered = false;
                foreach (RuntimeAnimatorController.Event e in l.state.events)
                {
                    if (e.time < from || (e.time == from && !entered) || e.time > l.time) continue;
                    Send(gameObject, e.method, e.parameter);
                    if (plays != m_Plays || !this) return;
                }
            }
        }

        static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();

        // Calls the named method on the object's scripts, as Unity's animation events and camera messages do.
        internal static void Send(GameObject go, string method, string parameter)
        {
            foreach (MonoBehaviour c in go.GetComponents<MonoBehaviour>())
            {
                MethodInfo m = Find(c.GetType(), method);
                if (m == null) continue;
                ParameterInfo[] ps = m.GetParameters();
                object[] args = ps.Length == 0 ? null : new[] { Convert(parameter, ps[0].ParameterType) };
                m.Invoke(c, BindingFlags.DoNotWrapExceptions, null, args, null);
            }
        }

        static MethodInfo Find(Type type, string method)
        {
            if (s_Methods.TryGetValue((type, method), out MethodInfo m)) return m;
            for (Type t = type; m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = Array.Find(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                    x => x.Name == method && x.GetParameters().Length <= 1);
            return s_Methods[(type, method)] = m;
        }

        static object Convert(string s, Type type)
        {
            if (type == typeof(string)) return s ?? string.Empty;
            if (type == typeof(int)) return string.IsNullOrEmpty(s) ? 0 : int.Parse(s, CultureInfo.InvariantCulture);
            if (type == typeof(float)) return string.IsNullOrEmpty(s) ? 0f : float.Parse(s, CultureInfo.InvariantCulture);
            // A parameter of any type other than string, int or float gets that type's default
            // value here (null for a class). Unity's animation events can also pass an Object
            // reference or the AnimationEvent itself.
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }
    }
}
