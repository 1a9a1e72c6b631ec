/*
 * Deactivates its GameObject once more than the given number of seconds has passed since Init. The
 * value -1 marks it idle, so it fires once per Init and re-arms only on another Init, not on
 * reactivation.
 */
using UnityEngine;

    public class DeactivateAfter : MonoBehaviour
    {
        private float m_fStartTime = -1;
        private float m_fDeactivateTime = -1;

        public void Init(float fTime)
        {
            m_fStartTime = Time.time;
            m_fDeactivateTime = fTime;
        }

        private void Update()
        {
            if (m_fDeactivateTime <= -1)
            {
                return;
            }
            if (Time.time - m_fStartTime > m_fDeactivateTime)
            {
                m_fDeactivateTime = -1;
                gameObject.SetActive(false);
            }
        }
    }
