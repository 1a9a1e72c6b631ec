// Stand-in for the Unity engine's player loop (what Unity's player does itself): frames, messages, coroutines, Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Host
    {
        internal static readonly List<GameObject> s_aObjects = new List<GameObject>();
        internal static readonly List<Coroutine> s_aCoroutines = new List<Coroutine>();
        private static readonly List<KeyValuePair<Object, float>> s_aDoomed = new List<KeyValuePair<Object, float>>();
        private static readonly Dictionary<(Type, string, bool), MethodInfo> s_kMethods = new Dictionary<(Type, string, bool), MethodInfo>();

        // Runs one frame: Start, Update, coroutines, LateUpdate, triggers, end-of-frame coroutines, Destroy, input reset.
        public static void Tick(float fRealDeltaSeconds)
        {
            Time.Advance(fRealDeltaSeconds);
            Input.BeginFrame();
            List<MonoBehaviour> aAll = Behaviours();
            foreach (MonoBehaviour m in aAll)
            {
                if (m.m_bOnEnabled && !m.m_bStarted)
                {
                    m.m_bStarted = true;
                    Call(m, "Start", null);
                }
            }
            Run(aAll, "Update");
            RunCoroutines(false);
            Run(aAll, "LateUpdate");
            // No FixedUpdate message is ever sent, and this pass runs after LateUpdate; in Unity,
            // FixedUpdate and the physics step with its trigger callbacks come before Update in
            // the frame.
            Physics.TriggerPass();
            RunCoroutines(true);
            List<KeyValuePair<Object, float>> aDue = s_aDoomed.FindAll(kPair => Time.time >= kPair.Value);
            s_aDoomed.RemoveAll(kPair => Time.time >= kPair.Value);
            foreach (KeyValuePair<Object, float> kPair in aDue)
            {
                DestroyNow(kPair.Key);
            }
            Input.EndFrame();
        }

        private static List<MonoBehaviour> Behaviours()
        {
            List<MonoBehaviour> a = new List<MonoBehaviour>();
            foreach (GameObject go in s_aObjects.ToArray())
            {
                foreach (Component c in go.m_aComponents)
                {
                    if (c is MonoBehaviour m)
                    {
                        a.Add(m);
                    }
                }
            }
            return a;
        }

        private static void Run(List<MonoBehaviour> aAll, string strMessage)
        {
            foreach (MonoBehaviour m in aAll)
            {
                if (m.m_bOnEnabled && m.m_bStarted)
                {
                    Call(m, strMessage, null);
                }
            }
        }

        // Calls a message method (public or private, also declared on a base class); false when there is none.
        internal static bool Call(MonoBehaviour m, string strMethod, object kArg)
        {
            MethodInfo pMethod = FindMethod(m.GetType(), strMethod, kArg != null);
            if (pMethod == null)
            {
                return false;
            }
            try
            {
                object[] aArgs = pMethod.GetParameters().Length == 0 ? null : new object[] { kArg };
                object kResult = pMethod.Invoke(m, aArgs);
                // Any message method that returns an IEnumerator runs here as a coroutine,
                // including Awake and Update. Unity runs only some of them, such as Start, that
                // way and reports a script error for methods like Update.
                if (kResult is IEnumerator e && m.gameObject.activeInHierarchy)
                {
                    m.StartCoroutine(e);
                }
            }
            catch (TargetInvocationException ex)
            {
                Debug.LogException(ex.InnerException);
            }
            catch (ArgumentException ex)
            {
                Debug.LogException(ex);
            }
            return true;
        }

        // The most derived method of that name; with an argument one taking a parameter is preferred, else one taking none.
        private static MethodInfo FindMethod(Type kType, string strMethod, bool bArg)
        {
            if (s_kMethods.TryGetValue((kType, strMethod, bArg), out MethodInfo pFound))
            {
                return pFound;
            }
            for (Type t = kType; t != null && t != typeof(MonoBehaviour) && pFound == null; t = t.BaseType)
            {
                foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    int iCount = mi.GetParameters().Length;
                    if (mi.Name == strMethod && iCount <= 1 && (pFound == null || iCount == (bArg ? 1 : 0)))
                    {
                        pFound = mi;
                    }
                }
            }
            s_kMethods[(kType, strMethod, bArg)] = pFound;
            return pFound;
        }

        // Brings every behaviour under go in line with activeInHierarchy (Awake once, OnEnable/OnDisable), parents first.
        internal static void RefreshActivation(GameObject go)
        {
            if (go.m_bDestroyed)
            {
                return;
            }
            foreach (Component c in go.m_aComponents.ToArray())
            {
                if (c is Behaviour b)
                {
                    RefreshBehaviour(b);
                }
            }
            foreach (Transform t in go.transform.m_aChildren.ToArray())
            {
                RefreshActivation(t.gameObject);
            }
        }

        internal static void RefreshBehaviour(Behaviour b)
        {
            if (b.m_bDestroyed)
            {
                return;
            }
            bool bActive = b.gameObject.activeInHierarchy;
            if (bActive && !b.m_bAwoken)
            {
                b.m_bAwoken = true;
                if (b is MonoBehaviour m)
                {
                    Call(m, "Awake", null);
                }
            }
            bool bOn = b.m_bEnabled && !b.m_bDestroyed && b.gameObject.activeInHierarchy;
            if (bOn != b.m_bOnEnabled)
            {
                b.m_bOnEnabled = bOn;
                if (bOn)
                {
                    b.EngineEnable();
                }
                if (b is MonoBehaviour m)
                {
                    Call(m, bOn ? "OnEnable" : "OnDisable", null);
                }
                if (!bOn)
                {
                    b.EngineDisable();
                }
            }
            if (!b.gameObject.activeInHierarchy && b is MonoBehaviour mb)
            {
                mb.StopAllCoroutines();
            }
        }

        internal static void Step(Coroutine co)
        {
            while (!co.m_bDone)
            {
                bool bMore;
                try
                {
                    bMore = co.m_pRoutine.MoveNext();
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                    bMore = false;
                }
                if (!bMore)
                {
                    Finish(co);
                    return;
                }
                object y = co.m_pRoutine.Current;
                co.m_iFrame = Time.frameCount;
                co.m_pWaitFor = null;
                co.m_fWakeTime = 0f;
                co.m_bEndOfFrame = false;
                if (y is WaitForSeconds w)
                {
                    co.m_fWakeTime = Time.time + w.m_fSeconds;
                    return;
                }
                if (y is WaitForEndOfFrame)
                {
                    co.m_bEndOfFrame = true;
                    return;
                }
                Coroutine pInner = y as Coroutine;
                if (y is IEnumerator e)
                {
                    pInner = co.m_pOwner.StartCoroutine(e);
                    co.m_pNested = pInner;
                }
                if (pInner == null || !pInner.m_bDone)
                {
                    co.m_pWaitFor = pInner;
                    return;
                }
            }
        }

        private static void Finish(Coroutine co)
        {
            co.m_bDone = true;
            foreach (Coroutine pWaiting in s_aCoroutines.ToArray())
            {
                if (pWaiting.m_pWaitFor == co && !pWaiting.m_bDone)
                {
                    Step(pWaiting);
                }
            }
        }

        private static void RunCoroutines(bool bEndOfFrame)
        {
            foreach (Coroutine co in s_aCoroutines.ToArray())
            {
                if (co.m_bDone)
                {
                    continue;
                }
                if (!co.m_pOwner || !co.m_pOwner.gameObject.activeInHierarchy)
                {
                    co.m_bDone = true;
                    continue;
                }
                if (co.m_bEndOfFrame != bEndOfFrame || (!bEndOfFrame && co.m_iFrame >= Time.frameCount))
                {
                    continue;
                }
                if ((co.m_pWaitFor != null && !co.m_pWaitFor.m_bDone) || Time.time < co.m_fWakeTime)
                {
                    continue;
                }
                Step(co);
            }
            s_aCoroutines.RemoveAll(co => co.m_bDone);
        }

        internal static void ScheduleDestroy(Object obj, float fDelay)
        {
            s_aDoomed.Add(new KeyValuePair<Object, float>(obj, Time.time + fDelay));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_bDestroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                go.m_bDying = true;
                RefreshActivation(go);
                Teardown(go);
                if (go.transform.m_pParent != null)
                {
                    go.transform.m_pParent.m_aChildren.Remove(go.transform);
                }
            }
            else if (obj is Behaviour b)
            {
                b.m_bEnabled = false;
                RefreshBehaviour(b);
                if (b.m_bAwoken && b is MonoBehaviour m)
                {
                    Call(m, "OnDestroy", null);
                    m.StopAllCoroutines();
                }
                b.gameObject.m_aComponents.Remove(b);
                b.m_bDestroyed = true;
            }
            else if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not allowed.");
            }
            else
            {
                if (obj is Component c)
                {
                    c.gameObject.m_aComponents.Remove(c);
                }
                obj.m_bDestroyed = true;
            }
        }

        private static void Teardown(GameObject go)
        {
            foreach (Component c in go.m_aComponents.ToArray())
            {
                if (c is MonoBehaviour m && m.m_bAwoken)
                {
                    Call(m, "OnDestroy", null);
                    m.StopAllCoroutines();
                }
            }
            foreach (Transform t in go.transform.m_aChildren.ToArray())
            {
                Teardown(t.gameObject);
            }
            foreach (Component c in go.m_aComponents)
            {
                c.m_bDestroyed = true;
            }
            go.m_bDestroyed = true;
            s_aObjects.Remove(go);
        }
    }
}
