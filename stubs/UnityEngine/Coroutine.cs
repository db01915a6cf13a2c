// Stand-in for Unity's coroutine scheduler and yield instructions, stepped by HostStandIn.Host.Tick.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;
        public WaitForSeconds(float seconds) { Seconds = seconds; }
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private readonly float until;
        public WaitForSecondsRealtime(float time) { until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting => Time.realtimeSinceStartup < until;
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly System.Func<bool> predicate;
        public WaitUntil(System.Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly System.Func<bool> predicate;
        public WaitWhile(System.Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Phase { Start, Frame, EndOfFrame, Fixed }

        internal readonly MonoBehaviour Owner;
        internal readonly IEnumerator Routine;
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        private object waitingOn;
        private float resumeAt;
        private int yieldedFrame = -1;
        internal bool Done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            Routine = routine;
            stack.Push(routine);
        }

        internal void Stop() { Done = true; stack.Clear(); }

        /// <summary>Runs the routine on to its next wait, if what it waits on is over in this phase.</summary>
        internal void Step(Phase phase)
        {
            if (Done) return;
            if (yieldedFrame == Time.frameCount && phase != Phase.EndOfFrame) return;
            if (!Ready(phase)) return;
            waitingOn = null;
            while (stack.Count > 0)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (System.Exception e) { Debug.LogException(e); Finish(); return; }
                if (Done) return;
                if (!more) { stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { stack.Push(nested); continue; }
                waitingOn = y ?? Phase.Frame;
                yieldedFrame = Time.frameCount;
                if (y is WaitForSeconds w) resumeAt = Time.time + w.Seconds;
                return;
            }
            Finish();
        }

        private void Finish()
        {
            Done = true;
            Owner?.Routines.Remove(this);
        }

        private bool Ready(Phase phase)
        {
            switch (waitingOn)
            {
                case null: return true;
                case Phase p: return p == Phase.Frame ? phase == Phase.Frame : true;
                case WaitForSeconds _: return phase == Phase.Frame && Time.time + 1e-5f >= resumeAt;
                case WaitForEndOfFrame _: return phase == Phase.EndOfFrame;
                case WaitForFixedUpdate _: return phase == Phase.Fixed;
                case Coroutine c: return c.Done;
                case CustomYieldInstruction cy: return phase == Phase.Frame && !cy.keepWaiting;
                case AsyncOperation op: return op.isDone;
                default: return phase == Phase.Frame;
            }
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; protected set; } = true;
        /// <summary>
        /// Progress here is only ever 0 or 1, following isDone. Unity's AsyncOperation reports
        /// values in between while the operation runs.
        /// </summary>
        public float progress => isDone ? 1f : 0f;
    }
}
