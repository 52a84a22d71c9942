// Stand-in for UnityEngine's physics queries (not the real engine): layers, colliders (sphere, axis-aligned box, capsule),
// Rigidbody, and ray / sphere queries over the colliders of active scene objects.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public partial struct LayerMask
    {
        private int m_Mask;
        private static readonly string[] s_names = new string[32];
        static LayerMask()
        {
            // Layer names come from this fixed table, not from project settings as in Unity.
            string[] n = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null, "effect", "character", "piece", "terrain", "item", "ghost",
                "character_trigger", "static_solid", "piece_nonsolid", "character_ghost", "hitbox", "skybox", "Default_small", "WaterVolume", "weapon", "blocker",
                "pathblocker", "viewblock", "character_net", "character_noenv", "vehicle", "smoke" };
            Array.Copy(n, s_names, n.Length);
        }
        public int value => m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };
        public static int NameToLayer(string layerName) => Array.IndexOf(s_names, layerName);
        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (var n in layerNames) { int l = NameToLayer(n); if (l >= 0) mask |= 1 << l; }
            return mask;
        }
        public override string ToString() => m_Mask.ToString();
    }

    public partial class Collider : Component
    {
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>(true);

        internal bool Queryable(int layerMask)
        {
            if (m_destroyed || m_gameObject == null || !m_gameObject.activeInHierarchy || m_gameObject.IsAsset) return false;
            if ((layerMask & (1 << m_gameObject.layer)) == 0) return false;
            return true;
        }
        // Ray against the shape. Rays starting inside report no hit, as in Unity.
        internal virtual bool Cast(Vector3 origin, Vector3 dir, out float distance, out Vector3 normal) { distance = 0f; normal = Vector3.zero; return false; }
        /// <summary>
        /// A collider type without a ClosestPoint override treats every point as on its surface, so
        /// it overlaps every sphere query. One without a Cast override is never hit by a ray.
        /// Unity's colliders do neither.
        /// </summary>
        public virtual Vector3 ClosestPoint(Vector3 position) => position;
        internal static float MaxAbs(Vector3 v) => Math.Max(Math.Abs(v.x), Math.Max(Math.Abs(v.y), Math.Abs(v.z)));
    }

    public partial class SphereCollider : Collider
    {
        public float radius { get; set; } = 0.5f;
        /// <summary>
        /// There is no center offset: the sphere always sits on the transform position, while
        /// Unity's SphereCollider has a center property.
        /// </summary>
        public Vector3 WorldCenter => transform.position;
        public float WorldRadius => radius * MaxAbs(transform.lossyScale);
        public override Vector3 ClosestPoint(Vector3 position)
        {
            var d = position - WorldCenter;
            return d.magnitude <= WorldRadius ? position : WorldCenter + d.normalized * WorldRadius;
        }
        internal override bool Cast(Vector3 origin, Vector3 dir, out float distance, out Vector3 normal)
            => Physics.RaySphere(origin, dir, WorldCenter, WorldRadius, out distance, out normal);
    }

    public partial class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        /// <summary>
        /// The box ignores rotation and stays aligned to the world axes, while Unity's BoxCollider
        /// turns with its transform.
        /// </summary>
        public Bounds bounds
        {
            get
            {
                var s = Vector3.Scale(size, transform.lossyScale);
                return new Bounds(transform.TransformPoint(center), new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)));
            }
        }
        public override Vector3 ClosestPoint(Vector3 position) => bounds.ClosestPoint(position);
        internal override bool Cast(Vector3 origin, Vector3 dir, out float distance, out Vector3 normal)
        {
            var b = bounds;
            return Physics.RayBox(origin, dir, b.min, b.max, out distance, out normal);
        }
    }

    public partial class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;

        // The capsule runs along its local Y axis.
        public void Segment(out Vector3 a, out Vector3 b, out float r)
        {
            var s = transform.lossyScale;
            r = radius * Math.Max(Math.Abs(s.x), Math.Abs(s.z));
            float half = Math.Max(0f, height * Math.Abs(s.y) * 0.5f - r);
            var c = transform.TransformPoint(center);
            var w = (transform.rotation * Vector3.up).normalized * half;
            a = c - w;
            b = c + w;
        }
        public override Vector3 ClosestPoint(Vector3 position)
        {
            Segment(out var a, out var b, out float r);
            var p = Physics.ClosestOnSegment(position, a, b);
            var d = position - p;
            return d.magnitude <= r ? position : p + d.normalized * r;
        }
        internal override bool Cast(Vector3 origin, Vector3 dir, out float distance, out Vector3 normal)
        {
            Segment(out var a, out var b, out float r);
            return Physics.RayCapsule(origin, dir, a, b, r, out distance, out normal);
        }
    }

    public partial class Rigidbody : Component
    {
    }

    public partial struct RaycastHit
    {
        internal Collider m_Collider;
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider => m_Collider;
    }

    public static partial class Physics
    {
        public const int DefaultRaycastLayers = -5;
        public const int AllLayers = -1;
        private const float Inf = float.PositiveInfinity;
        private const QueryTriggerInteraction G = QueryTriggerInteraction.UseGlobal;
        // ---- rays ----
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Inf, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = G)
            => Raycast(origin, direction, out _, maxDistance, layerMask, queryTriggerInteraction);
        /// <summary>
        /// Every query here ignores queryTriggerInteraction and has no triggers, while Unity
        /// includes or skips trigger colliders by that setting.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Inf, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = G)
            => Closest(Cast(origin, direction, maxDistance, layerMask), out hitInfo);
        /// <summary>
        /// Hits come sorted nearest first because Cast sorts them, while Unity leaves the order of
        /// RaycastAll and RaycastNonAlloc results undefined.
        /// </summary>
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Inf, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = G)
            => Cast(origin, direction, maxDistance, layerMask).ToArray();
        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = Inf, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = G)
            => Fill(Cast(origin, direction, maxDistance, layerMask), results);
        public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = G)
            => Linecast(start, end, out _, layerMask, queryTriggerInteraction);
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = G)
        {
            var d = end - start;
            return Raycast(start, d, out hitInfo, d.magnitude, layerMask, queryTriggerInteraction);
        }

        // ---- overlaps ----
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = G)
            => Overlap(InSphere(position, radius), layerMask).ToArray();
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = G)
            => Fill(Overlap(InSphere(position, radius), layerMask), results);
        private static Func<Collider, bool> InSphere(Vector3 p, float r) => c => (c.ClosestPoint(p) - p).sqrMagnitude <= r * r;
        private static List<Collider> Overlap(Func<Collider, bool> test, int layerMask)
        {
            var list = new List<Collider>();
            foreach (var c in Host.s_colliders.ToArray()) if (c.Queryable(layerMask) && test(c)) list.Add(c);
            return list;
        }

        private static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
        {
            var hits = new List<RaycastHit>();
            var dir = direction.normalized;
            if (dir.sqrMagnitude == 0f) return hits;
            foreach (var c in Host.s_colliders.ToArray())
            {
                if (!c.Queryable(layerMask) || !c.Cast(origin, dir, out float d, out Vector3 n) || d > maxDistance) continue;
                hits.Add(new RaycastHit { point = origin + dir * d, normal = n, distance = d, m_Collider = c });
            }
            hits.Sort((x, y) => x.distance.CompareTo(y.distance));
            return hits;
        }

        private static bool Closest(List<RaycastHit> hits, out RaycastHit hit)
        {
            hit = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }

        private static int Fill<T>(List<T> found, T[] results)
        {
            int n = Math.Min(found.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = found[i];
            return n;
        }

        // ---- shape math (directions are unit length) ----
        internal static bool RaySphere(Vector3 o, Vector3 d, Vector3 c, float r, out float t, out Vector3 n)
        {
            t = 0f; n = Vector3.zero;
            var m = o - c;
            float b = Vector3.Dot(m, d), cc = m.sqrMagnitude - r * r;
            if (cc <= 0f) return false;
            float disc = b * b - cc;
            if (b > 0f || disc < 0f) return false;
            t = -b - (float)Math.Sqrt(disc);
            n = (o + d * t - c).normalized;
            return true;
        }

        internal static bool RayBox(Vector3 o, Vector3 d, Vector3 min, Vector3 max, out float t, out Vector3 n)
        {
            t = 0f; n = Vector3.zero;
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            int axis = -1;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1E-12f)
                {
                    if (o[i] < min[i] || o[i] > max[i]) return false;
                    continue;
                }
                float t1 = (min[i] - o[i]) / d[i], t2 = (max[i] - o[i]) / d[i];
                if (t1 > t2) { var s = t1; t1 = t2; t2 = s; }
                if (t1 > tmin) { tmin = t1; axis = i; }
                if (t2 < tmax) tmax = t2;
                if (tmin > tmax) return false;
            }
            if (tmax < 0f || tmin < 0f) return false;
            t = tmin;
            var nn = Vector3.zero;
            if (axis >= 0) nn[axis] = d[axis] > 0f ? -1f : 1f;
            n = nn;
            return true;
        }

        internal static bool RayCapsule(Vector3 o, Vector3 d, Vector3 a, Vector3 b, float r, out float t, out Vector3 n)
        {
            t = 0f; n = Vector3.zero;
            if ((ClosestOnSegment(o, a, b) - o).sqrMagnitude <= r * r) return false;
            float best = float.PositiveInfinity;
            Vector3 bestN = Vector3.zero;
            if (RaySphere(o, d, a, r, out float ta, out Vector3 na) && ta < best) { best = ta; bestN = na; }
            if (RaySphere(o, d, b, r, out float tb, out Vector3 nb) && tb < best) { best = tb; bestN = nb; }
            var ab = b - a;
            float len = ab.magnitude;
            if (len > 1E-06f)
            {
                var u = ab / len;
                var dp = d - u * Vector3.Dot(d, u);
                var mp = (o - a) - u * Vector3.Dot(o - a, u);
                float qa = dp.sqrMagnitude, qb = 2f * Vector3.Dot(dp, mp), qc = mp.sqrMagnitude - r * r;
                float disc = qb * qb - 4f * qa * qc;
                if (qa > 1E-12f && disc >= 0f)
                {
                    float tc = (-qb - (float)Math.Sqrt(disc)) / (2f * qa);
                    if (tc >= 0f && tc < best)
                    {
                        var p = o + d * tc;
                        float s = Vector3.Dot(p - a, u);
                        if (s >= 0f && s <= len) { best = tc; bestN = (p - (a + u * s)).normalized; }
                    }
                }
            }
            if (float.IsPositiveInfinity(best)) return false;
            t = best; n = bestN;
            return true;
        }

        internal static Vector3 ClosestOnSegment(Vector3 p, Vector3 a, Vector3 b)
        {
            var ab = b - a;
            float l = ab.sqrMagnitude;
            if (l < 1E-12f) return a;
            return a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / l);
        }
    }
}
