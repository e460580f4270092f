// Stand-in for Unity's coroutines and yield instructions, resumed by the host's frame loop.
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

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Phase { Update, Fixed, EndOfFrame, Nested }

        static readonly List<Coroutine> running = new List<Coroutine>();

        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal readonly string methodName;
        internal Phase phase;
        internal double resumeAt;
        internal bool done;
        int frameStamp, fixedStamp;
        Coroutine waitingFor;

        Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            this.owner = owner;
            this.routine = routine;
            this.methodName = methodName;
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            // A null routine only logs the inactive-object message and gives null in this stub,
            // unlike Unity, which throws a NullReferenceException for a null routine.
            if (routine == null || !owner.gameObject.activeInHierarchy)
            {
                Debug.Log("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine(owner, routine, methodName);
            owner.routines.Add(c);
            running.Add(c);
            c.Step();
            return c;
        }

        internal void Stop()
        {
            done = true;
            owner.routines.Remove(this);
            running.Remove(this);
        }

        void Step()
        {
            frameStamp = Time.frameCount;
            fixedStamp = Host.fixedSteps;
            bool more = false;
            // What a routine throws is logged and ends it; the frame goes on, as in Unity.
            try
            {
                more = routine.MoveNext();
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
            if (!more)
            {
                Stop();
                return;
            }
            object y = routine.Current;
            phase = Phase.Update;
            resumeAt = 0;
            if (y is WaitForSeconds w)
                resumeAt = Host.time + w.seconds;
            else if (y is WaitForFixedUpdate)
                phase = Phase.Fixed;
            else if (y is WaitForEndOfFrame)
                phase = Phase.EndOfFrame;
            else if (y is Coroutine other)
            {
                phase = Phase.Nested;
                waitingFor = other;
            }
            else if (y is IEnumerator nested)
            {
                phase = Phase.Nested;
                waitingFor = Start(owner, nested, null);
            }
        }

        // Resumes every routine waiting for the given phase of the frame.
        internal static void Resume(Phase at)
        {
            foreach (Coroutine c in running.ToArray())
            {
                if (c.done)
                    continue;
                if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy)
                {
                    c.Stop();
                    continue;
                }
                // A routine resumes at most once a frame (or a physics step), never in the pass that started it.
                if (at == Phase.Fixed ? c.fixedStamp == Host.fixedSteps : at == Phase.Update && c.frameStamp == Time.frameCount)
                    continue;
                bool ready = c.phase == Phase.Nested
                    ? at == Phase.Update && (c.waitingFor == null || c.waitingFor.done)
                    : c.phase == at && (at != Phase.Update || Host.time >= c.resumeAt - 1e-6);
                if (ready)
                    c.Step();
            }
        }

        internal static void Clear() { running.Clear(); }
    }
}
