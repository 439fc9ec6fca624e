// Stand-in for Unity's coroutines and yield instructions. A coroutine runs to its first yield when
// started, then the player loop resumes it: null waits a frame, WaitForSeconds waits game time,
// WaitForEndOfFrame resumes at the frame's end, a nested enumerator or Coroutine runs to its end
// first, CustomYieldInstruction and AsyncOperation are polled each frame.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    /// <summary>
    /// Ready has no case for this type, so it resumes on the next frame like null; Unity resumes
    /// after the next fixed-timestep update.
    /// </summary>
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float until;
        public WaitForSecondsRealtime(float time) { until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting => Time.realtimeSinceStartup < until;
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        public virtual bool isDone { get; internal set; }
        /// <summary>
        /// Only 0 or 1 here; Unity reports intermediate progress while the operation runs.
        /// </summary>
        public virtual float progress => isDone ? 1f : 0f;
        /// <summary>
        /// A handler added after Complete has run is never called, while Unity calls a late handler
        /// at once.
        /// </summary>
        public event Action<AsyncOperation> completed;
        internal void Complete()
        {
            isDone = true;
            completed?.Invoke(this);
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        object waitingOn;
        int yieldFrame;
        float resumeAt;

        internal readonly MonoBehaviour Owner;
        internal readonly IEnumerator Root;
        internal bool Done { get; private set; }
        internal string MethodName { get; }

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            Root = routine;
            stack.Push(routine);
            var typeName = routine.GetType().Name;
            if (typeName.StartsWith("<") && typeName.Contains(">")) MethodName = typeName.Substring(1, typeName.IndexOf('>') - 1);
        }

        internal void Stop()
        {
            Done = true;
            Player.Remove(this);
        }

        internal bool Ready(bool endOfFrame)
        {
            if (endOfFrame) return waitingOn is WaitForEndOfFrame;
            switch (waitingOn)
            {
                case WaitForEndOfFrame _:
                    return false;
                case WaitForSeconds _:
                    return Time.time >= resumeAt - 0.0001f;
                case CustomYieldInstruction custom:
                    return !custom.keepWaiting;
                case Coroutine nested:
                    return nested.Done;
                case AsyncOperation op:
                    return op.isDone;
                default:
                    return Time.frameCount > yieldFrame;
            }
        }

        internal void Step()
        {
            while (!Done)
            {
                var top = stack.Peek();
                bool moved = false;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Stop();
                    return;
                }
                if (!moved)
                {
                    stack.Pop();
                    if (stack.Count == 0)
                    {
                        Stop();
                        return;
                    }
                    continue;
                }
                var current = top.Current;
                if (current is IEnumerator nested && !(current is CustomYieldInstruction))
                {
                    stack.Push(nested);
                    continue;
                }
                waitingOn = current;
                yieldFrame = Time.frameCount;
                if (current is WaitForSeconds w) resumeAt = Time.time + w.seconds;
                return;
            }
        }
    }
}
