// Stand-in for the Unity engine (UnityEngine.Events): events that hold listeners and run them on Invoke.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public abstract class UnityEventBase
    {
        // A copy with its own list of the same listeners (used by Instantiate).
        internal abstract UnityEventBase Copy();
    }

    public class UnityEvent : UnityEventBase
    {
        private List<UnityAction> m_aListeners = new List<UnityAction>();

        public void AddListener(UnityAction kCall) { m_aListeners.Add(kCall); }

        public void Invoke()
        {
            foreach (UnityAction kCall in m_aListeners.ToArray())
            {
                kCall();
            }
        }

        internal override UnityEventBase Copy()
        {
            UnityEvent e = (UnityEvent)MemberwiseClone();
            e.m_aListeners = new List<UnityAction>(m_aListeners);
            return e;
        }
    }
}
