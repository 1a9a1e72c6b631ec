// Stand-in for the Unity engine's animation (Animation, AnimationClip, Animator): state only, nothing moves.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public AnimationClip(string strName, float fLength)
        {
            name = strName;
            length = fLength;
        }

        public float length { get; private set; }

        /// <summary>
        /// Empty here; Unity samples the clip onto go at fTime.
        /// </summary>
        public void SampleAnimation(GameObject go, float fTime) { }
    }

    public class AnimationState
    {
        public AnimationClip clip;
        public string name;
        public float speed = 1f;
        public float time;

        public float length { get { return clip.length; } }
    }

    public class Animation : Behaviour
    {
        private List<AnimationState> m_aStates = new List<AnimationState>();
        private AnimationState m_pPlaying;
        private float m_fStartTime;
        public AnimationClip clip;

        // The state of the clip of that name (the default clip counts too), or null.
        public AnimationState this[string strName]
        {
            get
            {
                foreach (AnimationState s in m_aStates)
                {
                    if (s.name == strName)
                    {
                        return s;
                    }
                }
                if (clip != null && clip.name == strName)
                {
                    AddClip(clip, strName);
                    return m_aStates[m_aStates.Count - 1];
                }
                return null;
            }
        }

        public void AddClip(AnimationClip pClip, string strName)
        {
            m_aStates.Add(new AnimationState { clip = pClip, name = strName });
            if (clip == null)
            {
                clip = pClip;
            }
        }

        // Playing until the clip's length (scaled time) has passed.
        public bool isPlaying { get { return m_pPlaying != null && Time.time - m_fStartTime < m_pPlaying.length; } }

        public bool Play() { return clip != null && Play(clip.name); }

        public bool Play(string strName)
        {
            AnimationState s = this[strName];
            if (s == null)
            {
                return false;
            }
            m_pPlaying = s;
            m_fStartTime = Time.time;
            return true;
        }

        public void Stop() { m_pPlaying = null; }

        public void Rewind() { m_fStartTime = Time.time; }
    }

    public class RuntimeAnimatorController : Object { }

    public struct AnimatorStateInfo
    {
        internal string m_strName;

        public bool IsName(string strName) { return m_strName == strName; }
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<string, object> m_kParameters = new Dictionary<string, object>();
        private string m_strState = string.Empty;
        public float speed = 1f;
        public RuntimeAnimatorController runtimeAnimatorController;

        public void SetTrigger(string strName) { m_kParameters[strName] = true; }

        public void SetBool(string strName, bool bValue) { m_kParameters[strName] = bValue; }

        public void SetFloat(string strName, float fValue) { m_kParameters[strName] = fValue; }

        public void Play(string strState) { m_strState = strState; }

        /// <summary>
        /// Layer and normalized time are ignored here; Unity starts the state on that layer at that
        /// point.
        /// </summary>
        public void Play(string strState, int iLayer, float fNormalizedTime) { m_strState = strState; }

        /// <summary>
        /// Switches at once here; Unity blends over fDuration.
        /// </summary>
        public void CrossFade(string strState, float fDuration) { m_strState = strState; }

        /// <summary>
        /// iLayer is ignored here: this gives the state last passed to Play or CrossFade, whereas
        /// Unity reports that layer's state.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int iLayer) { return new AnimatorStateInfo { m_strName = m_strState }; }
    }
}
