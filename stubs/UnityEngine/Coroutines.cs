// Stand-in for the Unity engine (UnityEngine): coroutines and the yield instructions they wait on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Coroutines are stepped by the host's frame loop. StartCoroutine runs a routine at once up to
    /// its first wait. Each StepCoroutines pass, run after Update and again at the end of the
    /// frame, resumes the coroutines whose wait is over. A yielded enumerator is kept on a
    /// per-coroutine stack and runs to its end before its parent continues. A yield the pass does
    /// not recognise, null included, resumes on the next frame.
    /// </summary>
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour _owner;
        internal IEnumerator _root;
        internal string _methodName;
        internal readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        internal object _waitingOn;
        internal float _resumeTime;
        internal int _lastStepFrame;
        internal bool _done;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float _seconds;

        public WaitForSeconds(float seconds)
        {
            _seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    // An IEnumerator that keeps a coroutine waiting while keepWaiting is true.
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current => null;

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public virtual void Reset()
        {
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> _predicate;

        public WaitUntil(Func<bool> predicate)
        {
            _predicate = predicate;
        }

        public override bool keepWaiting => !_predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> _predicate;

        public WaitWhile(Func<bool> predicate)
        {
            _predicate = predicate;
        }

        public override bool keepWaiting => _predicate();
    }

    // Loads here finish at once; a scene load is held at progress 0.9 while allowSceneActivation is false,
    // and activates at the next frame once allowed.
    public class AsyncOperation : YieldInstruction
    {
        internal bool _done = true;
        internal Action _activate;

        public bool isDone => _done;

        public float progress => _done ? 1f : 0.9f;

        public bool allowSceneActivation { get; set; } = true;

        internal void Finish()
        {
            _done = true;
            _activate?.Invoke();
            _activate = null;
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        internal Object _asset;

        public Object asset => _asset;
    }

    internal static partial class Engine
    {
        internal static readonly List<Coroutine> _coroutines = new List<Coroutine>();

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            if (!Object.IsAlive(owner) || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { _owner = owner, _root = routine, _methodName = methodName };
            c._stack.Push(routine);
            _coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> match)
        {
            foreach (Coroutine c in _coroutines)
            {
                if (c._owner == owner && !c._done && match(c))
                {
                    c._done = true;
                }
            }
        }

        // Runs the coroutine up to its next wait; a yielded IEnumerator runs nested to its end first.
        private static void Step(Coroutine c)
        {
            c._lastStepFrame = Time.frameCount;
            c._waitingOn = null;
            while (!c._done)
            {
                if (c._stack.Count == 0)
                {
                    c._done = true;
                    return;
                }
                IEnumerator top = c._stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, c._owner);
                    c._done = true;
                    return;
                }
                if (c._done)
                {
                    return;
                }
                if (!more)
                {
                    c._stack.Pop();
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested)
                {
                    c._stack.Push(nested);
                    continue;
                }
                c._waitingOn = y;
                if (y is WaitForSeconds w)
                {
                    c._resumeTime = Time.time + w._seconds;
                }
                return;
            }
        }

        private static bool Ready(Coroutine c, bool endOfFrame)
        {
            object w = c._waitingOn;
            if (w is WaitForEndOfFrame)
            {
                return endOfFrame;
            }
            if (endOfFrame || c._lastStepFrame == Time.frameCount)
            {
                return false;
            }
            switch (w)
            {
                case WaitForSeconds _:
                    return Time.time >= c._resumeTime;
                case Coroutine other:
                    return other._done;
                case AsyncOperation op:
                    return op.isDone;
                default:
                    return true;
            }
        }

        internal static void StepCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in _coroutines.ToArray())
            {
                if (c._done)
                {
                    continue;
                }
                if (!Object.IsAlive(c._owner) || !c._owner.gameObject.activeInHierarchy)
                {
                    c._done = true;
                    continue;
                }
                if (Ready(c, endOfFrame))
                {
                    Step(c);
                }
            }
            _coroutines.RemoveAll(c => c._done);
        }
    }
}
