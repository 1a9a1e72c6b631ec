// Stand-in for the Unity engine (UnityEngine.GameObject): hierarchy, activation and components, state only.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_aComponents = new List<Component>();
        internal bool m_bActiveSelf = true;
        internal bool m_bDying;
        /// <summary>
        /// Any string is accepted as a tag here; Unity throws when a tag not defined in the project
        /// is set.
        /// </summary>
        public string tag = "Untagged";
        public int layer;

        public GameObject(string strName) : this(strName, typeof(Transform)) { }

        internal GameObject(string strName, Type kTransformType)
        {
            name = strName;
            Transform t = (Transform)Activator.CreateInstance(kTransformType, true);
            transform = t;
            Attach(t);
            Host.s_aObjects.Add(this);
        }

        public Transform transform { get; private set; }

        public GameObject gameObject { get { return this; } }

        public bool activeSelf { get { return m_bActiveSelf; } }

        public bool activeInHierarchy
        {
            get { return m_bActiveSelf && !m_bDying && !m_bDestroyed && (transform.m_pParent == null || transform.m_pParent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool bValue)
        {
            if (m_bActiveSelf != bValue)
            {
                m_bActiveSelf = bValue;
                Host.RefreshActivation(this);
            }
        }

        /// <summary>
        /// A tag that is not defined gives null in this stub, unlike Unity, which throws.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string strTag)
        {
            foreach (GameObject go in Host.s_aObjects.ToArray())
            {
                if (go.tag == strTag && go.activeInHierarchy)
                {
                    return go;
                }
            }
            return null;
        }

        internal void Attach(Component c)
        {
            c.m_pGameObject = this;
            m_aComponents.Add(c);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        // A behaviour added to an object active in the hierarchy gets Awake and OnEnable at once.
        public Component AddComponent(Type kType)
        {
            if (kType == typeof(RectTransform) && !(transform is RectTransform))
            {
                RectTransform r = new RectTransform();
                r.TakeOver(transform);
                m_aComponents[m_aComponents.IndexOf(transform)] = r;
                r.m_pGameObject = this;
                transform.m_bDestroyed = true;
                transform = r;
                return r;
            }
            Component c = (Component)Activator.CreateInstance(kType, true);
            Attach(c);
            if (c is Behaviour b)
            {
                Host.RefreshBehaviour(b);
            }
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_aComponents)
            {
                if (c is T t && !c.m_bDestroyed)
                {
                    return t;
                }
            }
            return default(T);
        }

        public T[] GetComponents<T>()
        {
            List<T> a = new List<T>();
            Collect(a, false, true);
            return a.ToArray();
        }

        public T GetComponentInChildren<T>(bool bIncludeInactive = false)
        {
            T[] a = GetComponentsInChildren<T>(bIncludeInactive);
            return a.Length > 0 ? a[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool bIncludeInactive = false)
        {
            List<T> a = new List<T>();
            Collect(a, bIncludeInactive, false);
            return a.ToArray();
        }

        private void Collect<T>(List<T> a, bool bIncludeInactive, bool bSelfOnly)
        {
            if (!bIncludeInactive && !bSelfOnly && !activeInHierarchy)
            {
                return;
            }
            foreach (Component c in m_aComponents)
            {
                if (c is T t && !c.m_bDestroyed)
                {
                    a.Add(t);
                }
            }
            if (!bSelfOnly)
            {
                foreach (Transform child in transform.m_aChildren)
                {
                    child.gameObject.Collect(a, bIncludeInactive, false);
                }
            }
        }

        public void SendMessage(string strMethod) { SendMessage(strMethod, null, SendMessageOptions.RequireReceiver); }

        public void SendMessage(string strMethod, SendMessageOptions eOptions) { SendMessage(strMethod, null, eOptions); }

        // Calls the method of that name (public or private) on every MonoBehaviour of this object, if it is active.
        public void SendMessage(string strMethod, object kValue, SendMessageOptions eOptions)
        {
            bool bFound = false;
            foreach (Component c in m_aComponents.ToArray())
            {
                if (c is MonoBehaviour m && !c.m_bDestroyed && activeInHierarchy)
                {
                    bFound |= Host.Call(m, strMethod, kValue);
                }
            }
            if (!bFound && eOptions == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + strMethod + " has no receiver!");
            }
        }
    }
}
