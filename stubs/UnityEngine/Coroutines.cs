// Stand-in for the Unity engine: coroutines and what they wait on (YieldInstruction, Coroutine, WaitForSeconds, WaitForEndOfFrame, AsyncOperation).
using System;
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
        public WaitForEndOfFrame() { }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal bool done;
        public bool isDone => done;
    }

    // A running routine of a MonoBehaviour. The first step runs inside StartCoroutine; later steps run
    // in the frame phase its yielded value asks for. It stops when its owner is destroyed or deactivated.
    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait { Frame, Seconds, Poll }
        MonoBehaviour owner;
        IEnumerator routine;
        int gen;
        internal bool done;
        Coroutine waiter;
        internal Wait wait;
        int frame;
        double until;
        Func<bool> poll;

        Coroutine() { }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner, routine = routine, gen = owner.coGen };
            if (routine == null) { co.done = true; Debug.LogError("StartCoroutine: the routine is null."); return co; }
            if (!owner.go.live)
            {
                co.done = true;
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return co;
            }
            co.Step();
            return co;
        }

        internal bool Stopped => !owner || gen != owner.coGen || !owner.go.live;

        internal bool Ready => wait switch
        {
            Wait.Frame => Time.frameCount > frame,
            Wait.Seconds => Time.frameCount > frame && Time.timeD >= until - 1e-5,
            _ => poll(),
        };

        internal void Step()
        {
            if (done) return;
            if (Stopped) { done = true; return; }
            bool more;
            try { more = routine.MoveNext(); }
            catch (Exception e) { Debug.LogError(e); more = false; }
            if (!more) { Finish(); return; }
            frame = Time.frameCount;
            switch (routine.Current)
            {
                case WaitForSeconds w: wait = Wait.Seconds; until = Time.timeD + w.seconds; Host.coroutines.Add(this); break;
                case WaitForEndOfFrame: Host.endOfFrame.Add(this); break;
                case Coroutine c: WaitFor(c); break;
                case IEnumerator e: WaitFor(Start(owner, e)); break;
                case AsyncOperation a: wait = Wait.Poll; poll = () => a.isDone; Host.coroutines.Add(this); break;
                // Any object with a public bool isDone property is waited on until that property
                // turns true, while Unity waits this way only for types it knows, such as
                // AsyncOperation and WWW, and resumes after one frame for any other object.
                case object o when o.GetType().GetProperty("isDone", BindingFlags.Public | BindingFlags.Instance) is PropertyInfo p && p.PropertyType == typeof(bool):
                    wait = Wait.Poll; poll = () => (bool)p.GetValue(o); Host.coroutines.Add(this); break;
                default: wait = Wait.Frame; Host.coroutines.Add(this); break;
            }
        }

        void WaitFor(Coroutine c)
        {
            if (c.done) { wait = Wait.Frame; Host.coroutines.Add(this); }
            else c.waiter = this;
        }

        void Finish()
        {
            done = true;
            var w = waiter;
            waiter = null;
            w?.Step();
        }
    }
}
