// Stand-in for Unity's Input: no touches, keys or buttons until the host sets them (Set... below); a
// press or release set between frames shows in ...Down/...Up during the next frame that runs.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public enum KeyCode { None = 0, Escape = 27, D = 100, T = 116 }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        sealed class Button
        {
            internal bool held;
            internal int changedFrame = -1;
        }

        static readonly Dictionary<int, Button> mouse = new Dictionary<int, Button>();
        static readonly Dictionary<KeyCode, Button> keys = new Dictionary<KeyCode, Button>();
        static Touch[] current = new Touch[0];

        /// <summary>
        /// Setting this changes nothing here, because SetTouches reports every touch it is given,
        /// whereas Unity reports at most one touch when multi-touch is off.
        /// </summary>
        public static bool multiTouchEnabled { get; set; } = true;
        public static Vector3 mousePosition { get; private set; }
        /// <summary>
        /// Always zero here; Unity reports the device's accelerometer.
        /// </summary>
        public static Vector3 acceleration { get { return Vector3.zero; } }
        public static int touchCount { get { return current.Length; } }
        public static Touch[] touches { get { return current.ToArray(); } }
        public static Touch GetTouch(int index) { return current[index]; }

        static Button Of<T>(Dictionary<T, Button> table, T id)
        {
            Button b;
            if (!table.TryGetValue(id, out b)) table[id] = b = new Button();
            return b;
        }

        static void Set(Button b, bool down)
        {
            if (b.held == down) return;
            b.held = down;
            b.changedFrame = Time.frameCount + 1;
        }

        static bool Now(Button b) { return b.changedFrame == Time.frameCount; }

        public static bool GetMouseButton(int button) { return Of(mouse, button).held; }
        public static bool GetMouseButtonDown(int button) { Button b = Of(mouse, button); return b.held && Now(b); }
        public static bool GetMouseButtonUp(int button) { Button b = Of(mouse, button); return !b.held && Now(b); }
        public static bool GetKey(KeyCode key) { return Of(keys, key).held; }
        public static bool GetKeyDown(KeyCode key) { Button b = Of(keys, key); return b.held && Now(b); }
        public static bool GetKeyUp(KeyCode key) { Button b = Of(keys, key); return !b.held && Now(b); }

        public static void ResetInputAxes()
        {
            mouse.Clear();
            keys.Clear();
            current = new Touch[0];
            mousePosition = Vector3.zero;
        }

        // The host's side: what the player's fingers, mouse and keys do now.
        public static void SetTouches(params Touch[] touchesNow) { current = (touchesNow ?? new Touch[0]).ToArray(); }
        public static void SetMousePosition(Vector3 position) { mousePosition = position; }
        public static void SetMouseButton(int button, bool down) { Set(Of(mouse, button), down); }
        public static void SetKey(KeyCode key, bool down) { Set(Of(keys, key), down); }
    }
}
