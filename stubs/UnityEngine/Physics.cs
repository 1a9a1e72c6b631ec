// Stand-in for the Unity engine's physics, plain: sphere and box colliders, Raycast, OverlapSphere, trigger messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;

        public Ray(Vector3 kOrigin, Vector3 kDirection) { origin = kOrigin; direction = kDirection.normalized; }

        public Vector3 GetPoint(float fDistance) { return origin + direction * fDistance; }
    }

    public struct Plane
    {
        public Vector3 normal;
        public float distance;

        public Plane(Vector3 kNormal, Vector3 kPoint)
        {
            normal = kNormal.normalized;
            distance = -Vector3.Dot(normal, kPoint);
        }

        // Distance along the ray to the plane; false when the ray runs parallel or away.
        public bool Raycast(Ray r, out float fEnter)
        {
            float d = Vector3.Dot(r.direction, normal);
            float n = -Vector3.Dot(r.origin, normal) - distance;
            fEnter = 0f;
            if (Math.Abs(d) < 1e-8f)
            {
                return false;
            }
            fEnter = n / d;
            return fEnter > 0f;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Collider collider;

        public Transform transform { get { return collider == null ? null : collider.transform; } }
    }

    public struct LayerMask
    {
        public int value;

        public static implicit operator int(LayerMask m) { return m.value; }

        public static implicit operator LayerMask(int i) { return new LayerMask { value = i }; }
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public Vector3 center;

        internal Vector3 WorldCenter { get { return transform.TransformPoint(center); } }

        // Axis-aligned world bounds: min and max corners.
        internal virtual void WorldBounds(out Vector3 kMin, out Vector3 kMax) { kMin = kMax = WorldCenter; }

        internal virtual bool Raycast(Ray r, out float fDistance) { fDistance = 0f; return false; }
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;

        internal float WorldRadius
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            }
        }

        internal override void WorldBounds(out Vector3 kMin, out Vector3 kMax)
        {
            Vector3 r = Vector3.one * WorldRadius;
            kMin = WorldCenter - r;
            kMax = WorldCenter + r;
        }

        internal override bool Raycast(Ray r, out float fDistance)
        {
            Vector3 m = r.origin - WorldCenter;
            float b = Vector3.Dot(m, r.direction);
            float c = m.sqrMagnitude - WorldRadius * WorldRadius;
            float d = b * b - c;
            fDistance = 0f;
            // A ray starting inside the sphere (c <= 0) is reported as a hit at distance 0 through
            // the clamp below; Unity's raycasts do not detect a collider whose volume contains the
            // ray's origin.
            if (d < 0f || (c > 0f && b > 0f))
            {
                return false;
            }
            fDistance = Math.Max(0f, -b - (float)Math.Sqrt(d));
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;

        internal override void WorldBounds(out Vector3 kMin, out Vector3 kMax)
        {
            Vector3 h = Vector3.Scale(size, transform.lossyScale) * 0.5f;
            Quaternion q = transform.rotation;
            Vector3 e = Vector3.zero;
            foreach (Vector3 kAxis in new[] { Vector3.right * h.x, Vector3.up * h.y, Vector3.forward * h.z })
            {
                Vector3 a = q * kAxis;
                e += new Vector3(Math.Abs(a.x), Math.Abs(a.y), Math.Abs(a.z));
            }
            kMin = WorldCenter - e;
            kMax = WorldCenter + e;
        }

        // Slab test in the box's own space.
        internal override bool Raycast(Ray r, out float fDistance)
        {
            Quaternion qInv = Quaternion.Inverse(transform.rotation);
            Vector3 s = transform.lossyScale;
            Vector3 o = qInv * (r.origin - WorldCenter);
            Vector3 d = qInv * r.direction;
            Vector3 h = Vector3.Scale(size, s) * 0.5f;
            // With fNear starting at 0, a ray starting inside the box reports a hit at distance 0;
            // Unity's raycasts skip colliders that contain the origin.
            float fNear = 0f;
            float fFar = float.MaxValue;
            fDistance = 0f;
            for (int i = 0; i < 3; i++)
            {
                float fH = Math.Abs(h[i]);
                if (Math.Abs(d[i]) < 1e-8f)
                {
                    if (o[i] < -fH || o[i] > fH)
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (-fH - o[i]) / d[i];
                float t2 = (fH - o[i]) / d[i];
                fNear = Math.Max(fNear, Math.Min(t1, t2));
                fFar = Math.Min(fFar, Math.Max(t1, t2));
                if (fNear > fFar)
                {
                    return false;
                }
            }
            fDistance = fNear;
            return true;
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 position { get { return transform.position; } set { transform.position = value; } }

        public Vector3 velocity;
        public bool useGravity = true;
    }

    public static class Physics
    {
        private static readonly HashSet<(Collider, Collider)> s_kTouching = new HashSet<(Collider, Collider)>();

        private static List<Collider> Live(int iMask)
        {
            List<Collider> a = new List<Collider>();
            foreach (GameObject go in Host.s_aObjects.ToArray())
            {
                // A mask of 0 passes every layer here; in Unity a layer mask of 0 selects no
                // layer, so a query with it finds nothing.
                if (!go.activeInHierarchy || (iMask != 0 && iMask != -1 && (iMask & (1 << go.layer)) == 0))
                {
                    continue;
                }
                foreach (Component c in go.m_aComponents)
                {
                    if (c is Collider col && col.enabled && !c.m_bDestroyed)
                    {
                        a.Add(col);
                    }
                }
            }
            return a;
        }

        public static bool Raycast(Ray kRay, out RaycastHit kHit) { return Raycast(kRay, out kHit, float.PositiveInfinity, -1); }

        public static bool Raycast(Ray kRay, out RaycastHit kHit, float fMaxDistance) { return Raycast(kRay, out kHit, fMaxDistance, -1); }

        // Nearest hit among active colliders whose layer is in the mask (0 or -1: every layer).
        public static bool Raycast(Ray kRay, out RaycastHit kHit, float fMaxDistance, int iLayerMask)
        {
            kHit = default(RaycastHit);
            float fBest = fMaxDistance;
            bool bHit = false;
            foreach (Collider c in Live(iLayerMask))
            {
                if (c.Raycast(kRay, out float fDist) && fDist <= fBest)
                {
                    fBest = fDist;
                    bHit = true;
                    kHit.collider = c;
                    kHit.distance = fDist;
                    kHit.point = kRay.GetPoint(fDist);
                }
            }
            return bHit;
        }

        public static Collider[] OverlapSphere(Vector3 kCenter, float fRadius) { return OverlapSphere(kCenter, fRadius, -1); }

        public static Collider[] OverlapSphere(Vector3 kCenter, float fRadius, int iLayerMask)
        {
            List<Collider> a = new List<Collider>();
            foreach (Collider c in Live(iLayerMask))
            {
                if (SphereTouches(kCenter, fRadius, c))
                {
                    a.Add(c);
                }
            }
            return a.ToArray();
        }

        private static bool SphereTouches(Vector3 p, float r, Collider c)
        {
            if (c is SphereCollider s)
            {
                float f = r + s.WorldRadius;
                return (s.WorldCenter - p).sqrMagnitude <= f * f;
            }
            // Boxes are tested through their world axis-aligned bounds, so a rotated box counts as
            // the larger box that encloses it; Unity tests the box's actual oriented shape.
            c.WorldBounds(out Vector3 kMin, out Vector3 kMax);
            Vector3 q = new Vector3(Mathf.Clamp(p.x, kMin.x, kMax.x), Mathf.Clamp(p.y, kMin.y, kMax.y), Mathf.Clamp(p.z, kMin.z, kMax.z));
            return (q - p).sqrMagnitude <= r * r;
        }

        private static bool Touch(Collider a, Collider b)
        {
            if (a is SphereCollider s)
            {
                return SphereTouches(s.WorldCenter, s.WorldRadius, b);
            }
            if (b is SphereCollider t)
            {
                return SphereTouches(t.WorldCenter, t.WorldRadius, a);
            }
            a.WorldBounds(out Vector3 kMinA, out Vector3 kMaxA);
            b.WorldBounds(out Vector3 kMinB, out Vector3 kMaxB);
            // Two boxes overlap here when their axis-aligned world bounds do, which for rotated
            // boxes can report contact that Unity's exact test would not.
            return kMinA.x <= kMaxB.x && kMaxA.x >= kMinB.x && kMinA.y <= kMaxB.y && kMaxA.y >= kMinB.y && kMinA.z <= kMaxB.z && kMaxA.z >= kMinB.z;
        }

        // Once a frame: OnTriggerEnter/Stay/Exit(Collider other) to both objects of each pair with a trigger.
        internal static void TriggerPass()
        {
            List<Collider> aAll = Live(-1);
            HashSet<(Collider, Collider)> kNow = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < aAll.Count; i++)
            {
                for (int j = i + 1; j < aAll.Count; j++)
                {
                    Collider a = aAll[i];
                    Collider b = aAll[j];
                    // No Rigidbody is required on either collider here; Unity sends trigger
                    // messages only when at least one collider of the pair has a Rigidbody
                    // attached.
                    if ((a.isTrigger || b.isTrigger) && a.gameObject != b.gameObject && Touch(a, b))
                    {
                        kNow.Add(s_kTouching.Contains((b, a)) ? (b, a) : (a, b));
                    }
                }
            }
            foreach ((Collider, Collider) kPair in kNow)
            {
                Send(kPair, s_kTouching.Contains(kPair) ? "OnTriggerStay" : "OnTriggerEnter");
            }
            foreach ((Collider, Collider) kPair in s_kTouching)
            {
                if (!kNow.Contains(kPair) && kPair.Item1 && kPair.Item2 && kPair.Item1.gameObject.activeInHierarchy && kPair.Item2.gameObject.activeInHierarchy)
                {
                    Send(kPair, "OnTriggerExit");
                }
            }
            s_kTouching.Clear();
            s_kTouching.UnionWith(kNow);
        }

        private static void Send((Collider, Collider) kPair, string strMessage)
        {
            Deliver(kPair.Item1, kPair.Item2, strMessage);
            Deliver(kPair.Item2, kPair.Item1, strMessage);
        }

        private static void Deliver(Collider pTo, Collider pOther, string strMessage)
        {
            if (!pTo || !pTo.gameObject.activeInHierarchy)
            {
                return;
            }
            foreach (Component c in pTo.gameObject.m_aComponents.ToArray())
            {
                if (c is MonoBehaviour m && m.m_bOnEnabled)
                {
                    Host.Call(m, strMessage, pOther);
                }
            }
        }
    }
}
