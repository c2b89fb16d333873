// Stand-in for the Unity engine (UnityEngine): coroutines, yield instructions and async operations.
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

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal Func<bool> doneWhen;
        internal Func<float> progressOf;
        public bool isDone { get { return doneWhen == null || doneWhen(); } }
        public float progress { get { return isDone ? 1f : progressOf != null ? progressOf() : 0f; } }
        /// <summary>
        /// Nothing here reads allowSceneActivation, so isDone and progress ignore it. In Unity,
        /// setting it to false holds a scene load at progress 0.9 with isDone false.
        /// </summary>
        public bool allowSceneActivation { get; set; } = true;
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal object wait;
        internal int frame;
        internal float until;
        internal bool done;
    }

    public static partial class EngineHost
    {
        static readonly List<Coroutine> routines = new List<Coroutine>();

        internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner, routine = routine };
            routines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopRoutines(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var c in routines)
                if (c.owner == owner && (routine == null || c.routine == routine)) c.done = true;
        }

        // Runs the coroutine to its next yield and records what it waits for.
        static void Advance(Coroutine c)
        {
            try
            {
                if (!c.routine.MoveNext()) { c.done = true; return; }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                c.done = true;
                return;
            }
            var y = c.routine.Current;
            c.frame = Time.frameCount;
            if (y is WaitForSeconds w) c.until = Time.time + w.seconds;
            else if (y is IEnumerator e && !(y is CustomYieldInstruction)) y = StartRoutine(c.owner, e);
            c.wait = y;
        }

        static bool Ready(Coroutine c, bool endOfFrame)
        {
            if (c.wait is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame || Time.frameCount <= c.frame) return false;
            switch (c.wait)
            {
                case WaitForSeconds _: return Time.time >= c.until;
                case AsyncOperation op: return op.isDone;
                case CustomYieldInstruction cy: return !cy.keepWaiting;
                case Coroutine inner: return inner.done;
                default: return true;
            }
        }

        static void TickRoutines(bool endOfFrame)
        {
            foreach (var c in routines.ToArray())
            {
                if (c.done) continue;
                var g = c.owner.gameObject;
                if (c.owner.destroyed || g == null || g.destroyed || !g.activeInHierarchy) { c.done = true; continue; }
                if (Ready(c, endOfFrame)) Advance(c);
            }
            routines.RemoveAll(c => c.done);
        }
    }
}
