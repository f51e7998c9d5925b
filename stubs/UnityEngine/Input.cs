// Stand-in for UnityEngine.Input (Unity is not run here): the mouse and touch state that the host sets from its input.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public enum KeyCode { None = 0, Escape = 27, Space = 32, Return = 13 }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        static bool s_down, s_wasDown;
        static int s_changedFrame = -1;
        static readonly HashSet<KeyCode> s_keys = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; private set; }
        public static bool multiTouchEnabled { get; set; }
        public static Touch[] touches { get; private set; } = new Touch[0];
        public static int touchCount { get { return touches.Length; } }

        public static bool GetMouseButton(int button) { return button == 0 && s_down; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && s_down && !s_wasDown && s_changedFrame == Host.FrameCount + 1; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && !s_down && s_wasDown && s_changedFrame == Host.FrameCount + 1; }
        public static bool GetKey(KeyCode key) { return s_keys.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return s_keys.Contains(key); }

        // The host's input for the next frame: the pointer pressed or moved at a screen position, or released.
        public static void SetPointer(bool down, Vector3 position)
        {
            s_wasDown = s_down;
            s_down = down;
            s_changedFrame = Host.FrameCount + 1;
            TouchPhase phase = down ? (s_wasDown ? TouchPhase.Moved : TouchPhase.Began) : TouchPhase.Ended;
            mousePosition = position;
            touches = down || s_wasDown ? new[] { new Touch { position = position, phase = phase } } : new Touch[0];
        }

        // Called by the host each frame before the input of that frame: a touch that ended is gone, a key is let go.
        public static void NextFrame()
        {
            s_keys.Clear();
            if (s_changedFrame == Host.FrameCount + 1) return;
            s_wasDown = s_down;
            if (!s_down) touches = new Touch[0];
            else touches = new[] { new Touch { position = mousePosition, phase = TouchPhase.Stationary } };
        }

        public static void SetKey(KeyCode key, bool down) { if (down) s_keys.Add(key); else s_keys.Remove(key); }

        internal static void Reset()
        {
            s_down = s_wasDown = false;
            s_changedFrame = -1;
            s_keys.Clear();
            mousePosition = Vector3.zero;
            touches = new Touch[0];
        }
    }
}
