// Stands in for the DragonBones Unity runtime: armatures play their animations by name and fire completion events as time passes.
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

namespace DragonBones
{
    public delegate void ListenerDelegate<T>(string type, T eventObject);

    public enum AnimationFadeOutMode
    {
        SameLayerAndGroup,
    }

    public class AnimationState
    {
        public string name;
        /// <summary>
        /// These are internal here, so code outside this library cannot read a state's time or play
        /// counts, while in the DragonBones runtime an AnimationState's timing and play counts are
        /// public.
        /// </summary>
        internal float duration;
        internal int playTimes;
        internal float currentTime;
        internal int currentPlayTimes;
        internal bool isCompleted;
    }

    public class EventObject
    {
        public const string LOOP_COMPLETE = "loopComplete";
        public const string COMPLETE = "complete";

        public string type;
        public AnimationState animationState;
    }

    internal class AnimationData
    {
        public float duration;
        public int playTimes;
    }

    public class Animation
    {
        private readonly UnityArmatureComponent m_armature;
        private readonly Dictionary<string, AnimationData> m_animations;
        private AnimationState m_state;

        internal Animation(UnityArmatureComponent armature, Dictionary<string, AnimationData> animations)
        {
            m_armature = armature;
            m_animations = animations;
        }

        /// <summary>
        /// A null name throws here, because the dictionary lookup in FadeIn rejects null keys,
        /// while the DragonBones runtime's Play with no name resumes the last animation or plays
        /// the armature's default one.
        /// </summary>
        public AnimationState Play(string animationName, int playTimes = -1)
        {
            return FadeIn(animationName, 0f, playTimes);
        }

        /// <summary>
        /// The stand-in has one layer and no blending: the new animation replaces the current one at once.
        /// A negative playTimes takes the data's count; 0 loops for ever.
        /// </summary>
        public AnimationState FadeIn(string animationName, float fadeInTime = -1f, int playTimes = -1, int layer = 0, string group = null, AnimationFadeOutMode fadeOutMode = AnimationFadeOutMode.SameLayerAndGroup, bool additiveBlending = false, bool displayControl = true, bool pauseFadeOut = true, bool pauseFadeIn = true)
        {
            AnimationData data;
            if (!m_animations.TryGetValue(animationName, out data))
            {
                return null;
            }
            m_state = new AnimationState();
            m_state.name = animationName;
            m_state.duration = data.duration;
            // An empty animation plays once, so its loop cannot spin.
            m_state.playTimes = data.duration > 0f ? (playTimes < 0 ? data.playTimes : playTimes) : 1;
            return m_state;
        }

        internal void AdvanceTime(float passedTime)
        {
            AnimationState state = m_state;
            if (state == null || state.isCompleted)
            {
                return;
            }
            state.currentTime += passedTime;
            while (!state.isCompleted && state.currentTime >= state.duration)
            {
                state.currentPlayTimes++;
                m_armature.DispatchEvent(EventObject.LOOP_COMPLETE, state);
                if (state.playTimes > 0 && state.currentPlayTimes >= state.playTimes)
                {
                    state.isCompleted = true;
                    state.currentTime = state.duration;
                    m_armature.DispatchEvent(EventObject.COMPLETE, state);
                }
                else
                {
                    state.currentTime -= state.duration;
                }
            }
        }
    }

    public class UnityArmatureComponent : MonoBehaviour
    {
        public string sortingLayerName;

        private Animation m_animation;
        private Dictionary<string, ListenerDelegate<EventObject>> m_listeners = new Dictionary<string, ListenerDelegate<EventObject>>();

        public Animation animation
        {
            get { return m_animation; }
        }

        internal void Init(Dictionary<string, AnimationData> animations)
        {
            m_animation = new Animation(this, animations);
        }

        public void AddEventListener(string type, ListenerDelegate<EventObject> listener)
        {
            ListenerDelegate<EventObject> listeners;
            m_listeners.TryGetValue(type, out listeners);
            m_listeners[type] = listeners + listener;
        }

        internal void DispatchEvent(string type, AnimationState state)
        {
            ListenerDelegate<EventObject> listeners;
            if (m_listeners.TryGetValue(type, out listeners))
            {
                EventObject eventObject = new EventObject();
                eventObject.type = type;
                eventObject.animationState = state;
                listeners(type, eventObject);
            }
        }

        private void Update()
        {
            m_animation.AdvanceTime(Time.deltaTime);
        }
    }

    public class UnityFactory
    {
        public static readonly UnityFactory factory = new UnityFactory();

        private const float DEFAULT_FRAME_RATE = 24f;

        private Dictionary<string, Dictionary<string, AnimationData>> m_armatures = new Dictionary<string, Dictionary<string, AnimationData>>();

        /// <summary>
        /// Reads the animations of each armature in the skeleton file (a TextAsset): name, duration in frames and
        /// play count. Bones, slots and meshes are art and are not read.
        /// </summary>
        public void LoadDragonBonesData(string dragonBonesJSONPath, string name = null, float scale = 0.01f)
        {
            // The parsed animations stay inside the factory and nothing is returned, while the
            // DragonBones runtime's LoadDragonBonesData returns the DragonBonesData it read.
            TextAsset asset = Resources.Load<TextAsset>(dragonBonesJSONPath);
            if (asset == null)
            {
                return;
            }
            JsonElement root = JsonSerializer.Deserialize<JsonElement>(asset.text);
            float rootFrameRate = ReadNumber(root, "frameRate", DEFAULT_FRAME_RATE);
            foreach (JsonElement armature in root.GetProperty("armature").EnumerateArray())
            {
                float frameRate = ReadNumber(armature, "frameRate", rootFrameRate);
                Dictionary<string, AnimationData> animations = new Dictionary<string, AnimationData>();
                foreach (JsonElement animation in armature.GetProperty("animation").EnumerateArray())
                {
                    AnimationData data = new AnimationData();
                    data.duration = ReadNumber(animation, "duration", 0f) / frameRate;
                    data.playTimes = (int)ReadNumber(animation, "playTimes", 1f);
                    animations[animation.GetProperty("name").GetString()] = data;
                }
                m_armatures[armature.GetProperty("name").GetString()] = animations;
            }
        }

        /// <summary>
        /// Textures are art, so there is nothing to load.
        /// </summary>
        public void LoadTextureAtlasData(string textureAtlasJSONPath, string name = null, float scale = 0f)
        {
        }

        /// <summary>
        /// Builds a new GameObject holding the armature, or null for an armature no loaded data has.
        /// </summary>
        public UnityArmatureComponent BuildArmatureComponent(string armatureName, string dragonBonesName = null, string skinName = null, string textureAtlasName = null, GameObject gameObject = null)
        {
            Dictionary<string, AnimationData> animations;
            if (!m_armatures.TryGetValue(armatureName, out animations))
            {
                return null;
            }
            // The gameObject argument is ignored and a new GameObject is always made, while the
            // DragonBones runtime builds the armature onto a GameObject that is passed in.
            UnityArmatureComponent component = new GameObject(armatureName).AddComponent<UnityArmatureComponent>();
            component.Init(animations);
            return component;
        }

        private static float ReadNumber(JsonElement element, string key, float defaultValue)
        {
            JsonElement value;
            return element.TryGetProperty(key, out value) ? value.GetSingle() : defaultValue;
        }
    }
}
