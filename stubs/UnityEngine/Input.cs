// Stand-in for UnityEngine.Input: touches, keys and axes fed by UnityHost for one frame; the mouse follows the first touch.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        internal static Touch[] s_Touches = new Touch[0], s_NextTouches;
        internal static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>(), s_Up = new HashSet<KeyCode>(), s_Next = new HashSet<KeyCode>();
        internal static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();
        static Vector3 s_MousePosition;

        /// <summary>
        /// Only stored here and ignored by the touch reads, unlike Unity, which then reports one
        /// touch.
        /// </summary>
        public static bool multiTouchEnabled { get; set; }
        public static int touchCount { get { return s_Touches.Length; } }
        public static Touch GetTouch(int index) { return s_Touches[index]; }
        public static Vector3 mousePosition { get { return s_MousePosition; } }

        public static bool GetMouseButtonDown(int button) { return button == 0 && s_Touches.Length > 0 && s_Touches[0].phase == TouchPhase.Began; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && s_Touches.Length > 0 && s_Touches[0].phase == TouchPhase.Ended; }

        public static bool GetKeyDown(KeyCode key) { return s_Down.Contains(key); }
        /// <summary>
        /// True only on the press frame, unlike Unity, where it stays true while the key is held.
        /// </summary>
        public static bool GetKey(KeyCode key) { return s_Down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return s_Up.Contains(key); }

        /// <summary>
        /// An unknown axis gives 0 here, while Unity throws.
        /// </summary>
        public static float GetAxis(string axisName) { return s_Axes.TryGetValue(axisName, out float v) ? v : 0f; }

        // Called at the start of each frame: what the host set since the last frame becomes this frame's input.
        internal static void NextFrame()
        {
            s_Touches = s_NextTouches ?? new Touch[0];
            s_NextTouches = null;
            if (s_Touches.Length > 0) s_MousePosition = s_Touches[0].position;
            s_Up.Clear();
            s_Up.UnionWith(s_Down);
            s_Down.Clear();
            s_Down.UnionWith(s_Next);
            s_Next.Clear();
        }

        internal static void Reset()
        {
            s_Touches = new Touch[0];
            s_NextTouches = null;
            s_Down.Clear(); s_Up.Clear(); s_Next.Clear(); s_Axes.Clear();
            s_MousePosition = Vector3.zero;
        }
    }
}
