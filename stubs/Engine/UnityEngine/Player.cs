// The player loop of the engine stand-in: it does what Unity's player does each frame, in Unity's
// order: Start for behaviours that have not started, Update, due Invokes, coroutines, LateUpdate,
// WaitForEndOfFrame coroutines, then the objects destroyed during the frame. Time moves by a fixed
// step a frame; the host (the start program, or a test) calls Frame/Run.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class Player
    {
        sealed class InvokeEntry
        {
            public MonoBehaviour Target;
            public string Method;
            public float Due;
            public float Rate;
        }

        static readonly List<Behaviour> behaviours = new List<Behaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static readonly MainThreadContext mainThread = new MainThreadContext();

        // Unity's main-thread synchronization context: work posted to it (an awaited task, a
        // BackgroundWorker's completion) runs on the main thread during the next frame.
        sealed class MainThreadContext : SynchronizationContext
        {
            readonly Queue<KeyValuePair<SendOrPostCallback, object>> posted = new Queue<KeyValuePair<SendOrPostCallback, object>>();

            public override void Post(SendOrPostCallback d, object state)
            {
                lock (posted) posted.Enqueue(new KeyValuePair<SendOrPostCallback, object>(d, state));
            }

            public override void Send(SendOrPostCallback d, object state) => d(state);
            public override SynchronizationContext CreateCopy() => this;

            public void Drain()
            {
                while (true)
                {
                    KeyValuePair<SendOrPostCallback, object> work;
                    lock (posted)
                    {
                        if (posted.Count == 0) return;
                        work = posted.Dequeue();
                    }
                    Safe(() => work.Key(work.Value));
                }
            }
        }

        /// <summary>Makes the calling thread the game's main thread, as Unity's player does.</summary>
        public static void UseThisThread() => SynchronizationContext.SetSynchronizationContext(mainThread);

        /// <summary>Seconds of game time a frame lasts.</summary>
        public static float FrameTime = 1f / 30f;

        /// <summary>When set, Run sleeps so frames keep pace with the wall clock.</summary>
        public static bool PaceToRealTime;

        public static bool QuitRequested { get; private set; }

        internal static void Register(Behaviour b)
        {
            if (!behaviours.Contains(b)) behaviours.Add(b);
        }

        internal static void Unregister(Behaviour b) => behaviours.Remove(b);

        internal static void Safe(Action action)
        {
            try
            {
                action();
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Wires what a scene's editor would have wired on an object the host builds: unset
        /// serialized references of the game's components get blank objects, as for assets.
        /// </summary>
        public static void FillUnsetReferences(GameObject root)
        {
            AssetReader.FillBlanks(root, 0);
            foreach (var g in root.SelfAndDescendants()) g.inScene = root.inScene;
        }

        /// <summary>Runs frames for the given seconds of game time.</summary>
        public static void Run(float seconds)
        {
            int frames = Math.Max(1, (int)Math.Ceiling(seconds / FrameTime - 0.0001));
            for (int i = 0; i < frames && !QuitRequested; i++)
            {
                var start = clock.Elapsed.TotalSeconds;
                Frame();
                if (PaceToRealTime)
                {
                    var left = FrameTime - (clock.Elapsed.TotalSeconds - start);
                    if (left > 0) Thread.Sleep(TimeSpan.FromSeconds(left));
                }
            }
        }

        /// <summary>Runs one frame.</summary>
        public static void Frame()
        {
            Time.Advance(FrameTime);
            Input.NextFrame();

            foreach (var b in behaviours.ToArray())
            {
                if (b is MonoBehaviour mb && !mb.started && mb.isActiveAndEnabled)
                {
                    mb.started = true;
                    mb.Message("Start");
                }
            }

            SendToActive("Update");
            mainThread.Drain();
            RunInvokes();
            StepCoroutines(false);
            SendToActive("LateUpdate");
            GUILayout.BeginPass();
            SendToActive("OnGUI");
            GUILayout.EndPass();
            StepCoroutines(true);
            RunDestroys();
        }

        static void SendToActive(string message)
        {
            foreach (var b in behaviours.ToArray())
                if (b is MonoBehaviour mb && mb.started && mb.isActiveAndEnabled && mb.HasMessage(message))
                    mb.Message(message);
        }

        /// <summary>Sends a message with an argument to every awake behaviour (OnApplicationPause, ...).</summary>
        public static void Broadcast(string message, object argument)
        {
            foreach (var b in behaviours.ToArray())
                if (b is MonoBehaviour mb && !mb.destroyed) mb.CallMessage(message, argument);
        }

        /// <summary>Ends the game as Unity does: OnApplicationQuit to every behaviour.</summary>
        public static void Quit()
        {
            if (QuitRequested) return;
            foreach (var b in behaviours.ToArray())
                if (b is MonoBehaviour mb && !mb.destroyed) mb.Message("OnApplicationQuit");
            QuitRequested = true;
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (obj is ScriptableObject || obj is Sprite || !(obj is GameObject || obj is Component))
            {
                obj.destroyed = true;
                return;
            }
            destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        static void RunDestroys()
        {
            foreach (var pair in destroyQueue.ToArray())
            {
                if (pair.Value > Time.time + 0.0001f) continue;
                destroyQueue.Remove(pair);
                var obj = pair.Key;
                Safe(() => obj.DestroyNow());
            }
        }

        internal static void AddInvoke(MonoBehaviour target, string method, float delay, float rate)
        {
            invokes.Add(new InvokeEntry { Target = target, Method = method, Due = Time.time + delay, Rate = rate });
        }

        internal static void CancelInvoke(MonoBehaviour target, string method) =>
            invokes.RemoveAll(e => e.Target == (object)target && (method == null || e.Method == method));

        internal static bool IsInvoking(MonoBehaviour target, string method) =>
            invokes.Exists(e => e.Target == (object)target && (method == null || e.Method == method));

        static void RunInvokes()
        {
            foreach (var e in invokes.ToArray())
            {
                if (!invokes.Contains(e) || e.Due > Time.time + 0.0001f) continue;
                if (e.Target.destroyed)
                {
                    invokes.Remove(e);
                    continue;
                }
                if (e.Rate > 0) e.Due += e.Rate;
                else invokes.Remove(e);
                if (e.Target.gameObject.activeInHierarchy) e.Target.CallMessage(e.Method, null);
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine(owner, routine);
            owner.coroutines.Add(c);
            coroutines.Add(c);
            c.Step();
            return c;
        }

        internal static void Remove(Coroutine c)
        {
            coroutines.Remove(c);
            c.Owner.coroutines.Remove(c);
        }

        static void StepCoroutines(bool endOfFrame)
        {
            foreach (var c in coroutines.ToArray())
                if (!c.Done && c.Ready(endOfFrame)) c.Step();
        }
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        public static float realtimeSinceStartup => unscaledTime;

        internal static void Advance(float step)
        {
            frameCount++;
            unscaledDeltaTime = step;
            unscaledTime += step;
            deltaTime = step * timeScale;
            time += deltaTime;
        }
    }
}
