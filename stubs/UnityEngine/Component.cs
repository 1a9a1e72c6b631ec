// Stand-in for the Unity engine (Component, Behaviour, Transform, RectTransform): hierarchy and positions, state only.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_pGameObject;

        public GameObject gameObject { get { return m_pGameObject; } }

        public Transform transform { get { return m_pGameObject.transform; } }

        public override string name { get { return m_pGameObject.name; } set { m_pGameObject.name = value; } }

        public T GetComponent<T>() { return m_pGameObject.GetComponent<T>(); }

        public T[] GetComponents<T>() { return m_pGameObject.GetComponents<T>(); }

        public T GetComponentInChildren<T>(bool bIncludeInactive = false) { return m_pGameObject.GetComponentInChildren<T>(bIncludeInactive); }

        public T[] GetComponentsInChildren<T>(bool bIncludeInactive = false) { return m_pGameObject.GetComponentsInChildren<T>(bIncludeInactive); }

        public void SendMessage(string strMethod) { m_pGameObject.SendMessage(strMethod); }

        public void SendMessage(string strMethod, SendMessageOptions eOptions) { m_pGameObject.SendMessage(strMethod, eOptions); }

        public void SendMessage(string strMethod, object kValue, SendMessageOptions eOptions = SendMessageOptions.RequireReceiver) { m_pGameObject.SendMessage(strMethod, kValue, eOptions); }
    }

    public class Behaviour : Component
    {
        internal bool m_bEnabled = true;
        internal bool m_bAwoken;
        internal bool m_bOnEnabled;
        internal bool m_bStarted;

        // Turning a behaviour on or off calls OnEnable / OnDisable when its object is active.
        public bool enabled
        {
            get { return m_bEnabled; }
            set
            {
                if (m_bEnabled != value)
                {
                    m_bEnabled = value;
                    Host.RefreshBehaviour(this);
                }
            }
        }

        // Engine components' own reaction to being enabled/disabled (e.g. playOnAwake).
        internal virtual void EngineEnable() { }

        internal virtual void EngineDisable() { }
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform m_pParent;
        internal readonly List<Transform> m_aChildren = new List<Transform>();

        public Vector3 localPosition { get; set; } = Vector3.zero;

        public Quaternion localRotation { get; set; } = Quaternion.identity;

        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent { get { return m_pParent; } set { SetParent(value, true); } }

        public int childCount { get { return m_aChildren.Count; } }

        public Transform GetChild(int i) { return m_aChildren[i]; }

        public IEnumerator GetEnumerator() { return m_aChildren.ToArray().GetEnumerator(); }

        public void SetParent(Transform pParent) { SetParent(pParent, true); }

        // Children are kept in the order they were linked.
        public void SetParent(Transform pParent, bool bWorldPositionStays)
        {
            if (ReferenceEquals(pParent, m_pParent))
            {
                return;
            }
            Vector3 kPos = position;
            Quaternion kRot = rotation;
            Vector3 kScale = lossyScale;
            if (m_pParent != null)
            {
                m_pParent.m_aChildren.Remove(this);
            }
            m_pParent = pParent;
            if (pParent != null)
            {
                pParent.m_aChildren.Add(this);
            }
            if (bWorldPositionStays)
            {
                position = kPos;
                rotation = kRot;
                Vector3 p = pParent == null ? Vector3.one : pParent.lossyScale;
                localScale = new Vector3(Div(kScale.x, p.x), Div(kScale.y, p.y), Div(kScale.z, p.z));
            }
            Host.RefreshActivation(gameObject);
        }

        private static float Div(float a, float b) { return b == 0f ? 0f : a / b; }

        // Finds a child by name, or by a path of names "a/b/c" (inactive children too).
        public Transform Find(string strPath)
        {
            Transform t = this;
            foreach (string strName in strPath.Split('/'))
            {
                Transform pFound = null;
                foreach (Transform child in t.m_aChildren)
                {
                    if (child.name == strName && !child.m_bDestroyed)
                    {
                        pFound = child;
                        break;
                    }
                }
                if (pFound == null)
                {
                    return null;
                }
                t = pFound;
            }
            return t;
        }

        public Vector3 lossyScale { get { return m_pParent == null ? localScale : Vector3.Scale(m_pParent.lossyScale, localScale); } }

        public Vector3 position
        {
            get { return m_pParent == null ? localPosition : m_pParent.TransformPoint(localPosition); }
            set { localPosition = m_pParent == null ? value : m_pParent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return m_pParent == null ? localRotation : m_pParent.rotation * localRotation; }
            set { localRotation = m_pParent == null ? value : Quaternion.Inverse(m_pParent.rotation) * value; }
        }

        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }

        public Vector3 forward { get { return rotation * Vector3.forward; } }

        /// <summary>
        /// Uses only rotation and lossyScale, so under a rotated, unevenly scaled parent this stub
        /// leaves out the skew that Unity's TransformPoint keeps through the full
        /// localToWorldMatrix. The position getter and InverseTransformPoint build on this too.
        /// </summary>
        public Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 v = Quaternion.Inverse(rotation) * (p - position);
            Vector3 s = lossyScale;
            return new Vector3(Div(v.x, s.x), Div(v.y, s.y), Div(v.z, s.z));
        }

        public void LookAt(Vector3 kPoint, Vector3 kUp)
        {
            Vector3 d = kPoint - position;
            if (d.sqrMagnitude > 0f)
            {
                rotation = Quaternion.LookRotation(d, kUp);
            }
        }
    }

    public class RectTransform : Transform
    {
        // Replaces a plain Transform in the hierarchy (AddComponent<RectTransform>).
        internal void TakeOver(Transform t)
        {
            localPosition = t.localPosition;
            localRotation = t.localRotation;
            localScale = t.localScale;
            m_pParent = t.m_pParent;
            if (m_pParent != null)
            {
                m_pParent.m_aChildren[m_pParent.m_aChildren.IndexOf(t)] = this;
            }
            foreach (Transform child in t.m_aChildren)
            {
                child.m_pParent = this;
                m_aChildren.Add(child);
            }
        }
    }
}
