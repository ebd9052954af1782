// Stand-in for the Unity engine: coroutines and yield instructions, resumed by the engine loop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
    public class YieldInstruction {
        /// <summary>Stand-in only: true while the coroutine that yielded this must wait.</summary>
        internal virtual bool KeepWaiting { get { return false; } }
    }

    public sealed class WaitForSeconds : YieldInstruction {
        readonly float seconds;
        float until = float.NaN;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
        internal override bool KeepWaiting {
            get {
                // The deadline is fixed at the first check and never cleared, so yielding the same
                // instance again later does not wait; Unity waits the full time on each yield of a
                // reused instance.
                if (float.IsNaN(until)) until = Time.time + seconds;
                return Time.time < until;
            }
        }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction {
        readonly DateTime until;
        public WaitForSecondsRealtime(float time) { until = DateTime.UtcNow.AddSeconds(time); }
        public override bool keepWaiting { get { return DateTime.UtcNow < until; } }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
    /// <summary>
    /// Here it resumes in the loop's ordinary coroutine pass, as a plain yield does; Unity resumes
    /// it after the next physics step.
    /// </summary>
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return !predicate(); } }
    }

    public sealed class WaitWhile : CustomYieldInstruction {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return predicate(); } }
    }

    public class AsyncOperation : YieldInstruction {
        internal volatile bool done;
        public bool isDone { get { return done; } }
        /// <summary>
        /// Jumps from 0 to 1 here, unlike Unity, which reports progress in between.
        /// </summary>
        public virtual float progress { get { return done ? 1f : 0f; } }
        public int priority { get; set; }
        public event Action<AsyncOperation> completed;
        internal void Complete() { done = true; completed?.Invoke(this); }
        internal override bool KeepWaiting { get { return !done; } }
    }

    public sealed class Coroutine : YieldInstruction {
        readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal readonly IEnumerator Root;
        internal string methodName;
        object waitingOn;
        public bool Finished { get; private set; }

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; Root = routine; stack.Push(routine); }
        internal override bool KeepWaiting { get { return !Finished; } }
        internal bool WaitsForEndOfFrame { get { return waitingOn is WaitForEndOfFrame; } }

        internal void Stop() { Finished = true; stack.Clear(); owner.coroutines.Remove(this); }

        /// <summary>Resumes the routine if what it waits on is over; endOfFrame is true in the end-of-frame pass.</summary>
        internal void Resume(bool endOfFrame) {
            if (Finished) return;
            if (waitingOn is WaitForEndOfFrame != endOfFrame) return;
            if (waitingOn is YieldInstruction y && !(waitingOn is WaitForEndOfFrame) && y.KeepWaiting) return;
            Step();
        }

        internal void Step() {
            waitingOn = null;
            while (!Finished && stack.Count > 0) {
                IEnumerator top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) {
                    Debug.LogException(e, owner);
                    Stop();
                    return;
                }
                if (Finished) return;
                if (!more) { stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator nested) { stack.Push(nested); continue; }
                waitingOn = y;
                return;
            }
            if (stack.Count == 0) Stop();
        }
    }
}
