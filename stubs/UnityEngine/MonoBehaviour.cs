// Stand-in for the Unity engine (MonoBehaviour, coroutines and yield instructions).
using System;
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        // Runs the routine up to its first yield now; the player loop resumes it (Host.Tick).
        public Coroutine StartCoroutine(IEnumerator kRoutine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine { m_pOwner = this, m_pRoutine = kRoutine };
            Host.s_aCoroutines.Add(co);
            Host.Step(co);
            return co;
        }

        public void StopCoroutine(Coroutine co)
        {
            if (co != null)
            {
                co.Stop();
            }
        }

        public void StopCoroutine(IEnumerator kRoutine)
        {
            foreach (Coroutine co in Host.s_aCoroutines)
            {
                if (co.m_pRoutine == kRoutine)
                {
                    co.Stop();
                }
            }
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine co in Host.s_aCoroutines)
            {
                if (co.m_pOwner == (object)this)
                {
                    co.m_bDone = true;
                }
            }
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_pOwner;
        internal IEnumerator m_pRoutine;
        internal bool m_bDone;
        internal Coroutine m_pWaitFor;
        internal float m_fWakeTime;
        internal bool m_bEndOfFrame;
        internal int m_iFrame;
        internal Coroutine m_pNested;

        // A routine yielded as an IEnumerator runs as part of this one and stops with it.
        internal void Stop()
        {
            for (Coroutine co = this; co != null; co = co.m_pNested)
            {
                co.m_bDone = true;
            }
        }
    }

    // Waits this many seconds of scaled time (Time.time).
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_fSeconds;

        public WaitForSeconds(float fSeconds) { m_fSeconds = fSeconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current { get { return null; } }

        public bool MoveNext() { return keepWaiting; }

        public void Reset() { }
    }
}
