// Stand-in for the Unity engine (UnityEngine.Object): names, Unity's null, Destroy, Instantiate, FindObjectsOfType.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static int s_iNextId;
        internal bool m_bDestroyed;
        private string m_strName;
        private readonly int m_iId = ++s_iNextId;

        public int GetInstanceID() { return m_iId; }

        public virtual string name { get { return m_strName; } set { m_strName = value; } }

        public static bool operator ==(Object a, Object b)
        {
            bool bNullA = (object)a == null || a.m_bDestroyed;
            bool bNullB = (object)b == null || b.m_bDestroyed;
            if (bNullA || bNullB)
            {
                return bNullA && bNullB;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object o) { return (object)o != null && !o.m_bDestroyed; }

        public override bool Equals(object o) { return o is Object u ? this == u : (o == null && m_bDestroyed); }

        /// <summary>
        /// Hashes by object identity here, whereas Unity's Object.GetHashCode returns the instance
        /// ID.
        /// </summary>
        public override int GetHashCode() { return base.GetHashCode(); }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }

        // Destroyed at the end of the frame, or once fDelay seconds (scaled) have passed.
        public static void Destroy(Object obj, float fDelay)
        {
            if (obj)
            {
                Host.ScheduleDestroy(obj, fDelay);
            }
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj)
            {
                Host.DestroyNow(obj);
            }
        }

        public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original, null, false, Vector3.zero, Quaternion.identity); }

        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Clone(original, parent, false, Vector3.zero, Quaternion.identity); }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Clone(original, null, true, position, rotation); }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Clone(original, parent, true, position, rotation); }

        // Components of live objects that are active in the hierarchy.
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> aResult = new List<T>();
            foreach (GameObject go in Host.s_aObjects.ToArray())
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                if (go is T g)
                {
                    aResult.Add(g);
                }
                foreach (Component c in go.m_aComponents.ToArray())
                {
                    if (c is T t && !c.m_bDestroyed)
                    {
                        aResult.Add(t);
                    }
                }
            }
            return aResult.ToArray();
        }

        private static Object Clone(Object original, Transform parent, bool bWorld, Vector3 kPos, Quaternion kRot)
        {
            if (!original)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject pSource = original as GameObject ?? (original as Component)?.gameObject;
            if (pSource == null)
            {
                // For an object that is neither a GameObject nor a Component, this stub makes a
                // shallow field copy, so reference fields are shared and the readonly m_iId is
                // copied too, giving the clone the same GetInstanceID as the original; Unity gives
                // every instance a new ID and copies serialized data.
                Object pCopy = (Object)original.MemberwiseClone();
                pCopy.name = original.name + "(Clone)";
                return pCopy;
            }
            Dictionary<object, object> kMap = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject pClone = CloneTree(pSource, kMap);
            pClone.name = pSource.name + "(Clone)";
            foreach (KeyValuePair<object, object> kPair in kMap)
            {
                if (kPair.Key is Component c && !(c is Transform))
                {
                    CopyFields(c, (Component)kPair.Value, kMap);
                }
            }
            Transform t = pClone.transform;
            if (parent != null)
            {
                t.m_pParent = parent;
                parent.m_aChildren.Add(t);
            }
            if (bWorld)
            {
                t.position = kPos;
                t.rotation = kRot;
            }
            Host.RefreshActivation(pClone);
            return (Object)kMap[original];
        }

        private static GameObject CloneTree(GameObject src, Dictionary<object, object> kMap)
        {
            GameObject go = new GameObject(src.name, src.transform.GetType());
            go.tag = src.tag;
            go.layer = src.layer;
            go.m_bActiveSelf = src.m_bActiveSelf;
            kMap[src] = go;
            Transform st = src.transform;
            Transform t = go.transform;
            kMap[st] = t;
            t.localPosition = st.localPosition;
            t.localRotation = st.localRotation;
            t.localScale = st.localScale;
            if (st is RectTransform sr)
            {
                CopyFields(sr, t, kMap);
            }
            foreach (Component c in src.m_aComponents)
            {
                if (c is Transform || c.m_bDestroyed)
                {
                    continue;
                }
                Component pNew = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(pNew);
                if (c is Behaviour b)
                {
                    ((Behaviour)pNew).m_bEnabled = b.m_bEnabled;
                }
                kMap[c] = pNew;
            }
            foreach (Transform child in st.m_aChildren)
            {
                GameObject pChild = CloneTree(child.gameObject, kMap);
                pChild.transform.m_pParent = t;
                t.m_aChildren.Add(pChild.transform);
            }
            return go;
        }

        private static void CopyFields(object src, object dst, Dictionary<object, object> kMap)
        {
            for (Type type = src.GetType(); type != null && !s_aEngineBases.Contains(type); type = type.BaseType)
            {
                foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Copies every instance field whose type passes Copies, whatever its access or
                    // attributes, so private and [NonSerialized] fields reach the clone; Unity's
                    // Instantiate copies only serialized fields.
                    if (!f.IsInitOnly && Copies(f.FieldType))
                    {
                        f.SetValue(dst, Remap(f.GetValue(src), kMap));
                    }
                }
            }
        }

        // Values, strings, engine objects, arrays, lists, events and the game's own data classes are copied; other
        // references (dictionaries, sets, delegates, sockets...) are not shared: the clone keeps what its constructor made.
        private static bool Copies(Type t)
        {
            return t.IsValueType || t == typeof(string) || t.IsArray || typeof(Object).IsAssignableFrom(t) || typeof(Events.UnityEventBase).IsAssignableFrom(t)
                || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                || (!typeof(Delegate).IsAssignableFrom(t) && !(t.Namespace ?? string.Empty).StartsWith("System", StringComparison.Ordinal));
        }

        private static readonly HashSet<Type> s_aEngineBases = new HashSet<Type> { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform) };

        private static object Remap(object v, Dictionary<object, object> kMap)
        {
            if (v == null)
            {
                return null;
            }
            if (v is Object && kMap.TryGetValue(v, out object pMapped))
            {
                return pMapped;
            }
            if (v is Events.UnityEventBase e)
            {
                return e.Copy();
            }
            if (v is Array a)
            {
                Array b = (Array)a.Clone();
                for (int i = 0; i < b.Length; i++)
                {
                    b.SetValue(Remap(b.GetValue(i), kMap), i);
                }
                return b;
            }
            Type t = v.GetType();
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList src = (IList)v;
                IList dst = (IList)Activator.CreateInstance(t);
                foreach (object o in src)
                {
                    dst.Add(Remap(o, kMap));
                }
                return dst;
            }
            return v;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }
}
