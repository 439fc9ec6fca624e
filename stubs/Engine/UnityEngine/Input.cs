// Stand-in for UnityEngine.Input: the phone's touches and keys. The host queues what the user
// does (a key press, a tap, a swipe); each queued frame of input is seen by exactly one frame of
// the player loop.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode { None = 0, Backspace = 8, Return = 13, Escape = 27, Space = 32, Mouse0 = 323 }

    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
        public int tapCount { get; set; }
    }

    public static class Input
    {
        sealed class InputFrame
        {
            public readonly List<KeyCode> Keys = new List<KeyCode>();
            public readonly List<Touch> Touches = new List<Touch>();
        }

        static readonly Queue<InputFrame> queued = new Queue<InputFrame>();
        static InputFrame current = new InputFrame();

        public static int touchCount => current.Touches.Count;
        public static Touch GetTouch(int index) => current.Touches[index];
        public static bool GetKeyDown(KeyCode key) => current.Keys.Contains(key);
        public static Vector3 mousePosition => current.Touches.Count > 0 ? (Vector3)current.Touches[0].position : Vector3.zero;

        /// <summary>Queues a key press for the next frame that has no input yet.</summary>
        public static void PressKey(KeyCode key)
        {
            var frame = new InputFrame();
            frame.Keys.Add(key);
            queued.Enqueue(frame);
        }

        /// <summary>Queues a touch that moves from one point to another over the given frames.</summary>
        public static void Swipe(Vector2 from, Vector2 to, int frames)
        {
            frames = Mathf.Max(frames, 1);
            var last = from;
            for (int i = 0; i <= frames; i++)
            {
                var p = Vector2.Lerp(from, to, (float)i / frames);
                var phase = i == 0 ? TouchPhase.Began : i == frames ? TouchPhase.Ended : TouchPhase.Moved;
                var frame = new InputFrame();
                frame.Touches.Add(new Touch { position = p, deltaPosition = p - last, phase = phase, tapCount = 1 });
                queued.Enqueue(frame);
                last = p;
            }
        }

        /// <summary>Queues a tap: a touch that begins and ends at one point.</summary>
        public static void Tap(Vector2 at) => Swipe(at, at, 1);

        internal static void NextFrame() => current = queued.Count > 0 ? queued.Dequeue() : new InputFrame();
    }
}
