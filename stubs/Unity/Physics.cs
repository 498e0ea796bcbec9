// Stand-in for the Unity engine: 2D colliders, Physics2D.RaycastAll against their axis-aligned boxes, and the
// collision and trigger messages sent when two boxes start or stop touching. Nothing is simulated.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }

        static Collider2D()
        {
            Physics2D.Hook();
        }

        internal virtual Vector2 BoxSize => Vector2.zero;

        /// <summary>The world box: the position plus the offset, the size times the lossy scale.</summary>
        internal void GetBox(out Vector2 min, out Vector2 max)
        {
            Vector3 scale = Vector3.one;
            for (Transform t = transform; t != null; t = t.parent)
                scale = Vector3.Scale(scale, t.localScale);
            Vector2 half = new Vector2(Mathf.Abs(BoxSize.x * scale.x), Mathf.Abs(BoxSize.y * scale.y)) / 2f;
            Vector2 middle = (Vector2)transform.position + new Vector2(offset.x * scale.x, offset.y * scale.y);
            min = middle - half;
            max = middle + half;
        }

        internal override void CopyFrom(Component source)
        {
            base.CopyFrom(source);
            Collider2D other = (Collider2D)source;
            isTrigger = other.isTrigger;
            offset = other.offset;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = new Vector2(1f, 1f);

        internal override Vector2 BoxSize => size;

        internal override void CopyFrom(Component source)
        {
            base.CopyFrom(source);
            size = ((BoxCollider2D)source).size;
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;

        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public class Collision2D
    {
        public Collider2D collider { get; internal set; }
        public GameObject gameObject => collider.gameObject;
        public Transform transform => collider.transform;
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        /// <summary>Pairs touching at the last step, with whether either one was a trigger then.</summary>
        static readonly Dictionary<(Collider2D, Collider2D), bool> touching = new Dictionary<(Collider2D, Collider2D), bool>();

        static bool hooked;

        /// <summary>Joins the frame loop once, when the first collider is made.</summary>
        internal static void Hook()
        {
            if (hooked)
                return;
            hooked = true;
            StandIn.BeforeUpdate += Step;
            StandIn.OnReset += touching.Clear;
        }

        /// <summary>
        /// Every enabled collider on an active object whose layer is in the mask and whose box the ray meets within
        /// distance, nearest first. A ray that starts inside a box hits it at distance 0.
        /// </summary>
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            Vector2 d = direction.normalized;
            List<RaycastHit2D> hits = new List<RaycastHit2D>();
            foreach (Collider2D c in Live())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0)
                    continue;
                c.GetBox(out Vector2 min, out Vector2 max);
                float near = 0f, far = distance;
                if (Slab(origin.x, d.x, min.x, max.x, ref near, ref far) && Slab(origin.y, d.y, min.y, max.y, ref near, ref far))
                    hits.Add(new RaycastHit2D { collider = c, distance = near, point = origin + d * near });
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }

        /// <summary>Narrows [near, far] to the part of the ray between min and max on one axis; false when empty.</summary>
        static bool Slab(float origin, float direction, float min, float max, ref float near, ref float far)
        {
            if (direction == 0f)
                return origin >= min && origin <= max;
            float t1 = (min - origin) / direction, t2 = (max - origin) / direction;
            if (t1 > t2)
                (t1, t2) = (t2, t1);
            near = Mathf.Max(near, t1);
            far = Mathf.Min(far, t2);
            return near <= far;
        }

        static List<Collider2D> Live()
        {
            return StandIn.AllObjects.Where(go => go.activeInHierarchy).SelectMany(go => go.GetComponents<Collider2D>()).Where(c => c.enabled).ToList();
        }

        /// <summary>
        /// Once a frame: pairs of colliders on different objects whose boxes overlap or touch. A pair that starts
        /// touching gets OnCollisionEnter2D (OnTriggerEnter2D when either is a trigger) on both objects, a pair
        /// that stops gets the Exit message.
        /// </summary>
        static void Step()
        {
            List<Collider2D> live = Live();
            Vector2[] min = new Vector2[live.Count], max = new Vector2[live.Count];
            for (int i = 0; i < live.Count; i++)
                live[i].GetBox(out min[i], out max[i]);

            // The list keeps creation order, so a pair is keyed the same way every frame.
            Dictionary<(Collider2D, Collider2D), bool> now = new Dictionary<(Collider2D, Collider2D), bool>();
            for (int i = 0; i < live.Count; i++)
            {
                for (int j = i + 1; j < live.Count; j++)
                {
                    if (live[i].gameObject == live[j].gameObject)
                        continue;
                    if (min[i].x > max[j].x || min[j].x > max[i].x || min[i].y > max[j].y || min[j].y > max[i].y)
                        continue;
                    var key = (live[i], live[j]);
                    now[key] = touching.TryGetValue(key, out bool wasTrigger) ? wasTrigger : live[i].isTrigger || live[j].isTrigger;
                }
            }

            foreach (var pair in touching.Keys.Where(k => !now.ContainsKey(k)).ToList())
                Send(pair.Item1, pair.Item2, touching[pair], "Exit");
            foreach (var pair in now.Keys.Where(k => !touching.ContainsKey(k)).ToList())
                Send(pair.Item1, pair.Item2, now[pair], "Enter");

            touching.Clear();
            foreach (var entry in now)
                touching[entry.Key] = entry.Value;
        }

        static void Send(Collider2D a, Collider2D b, bool trigger, string phase)
        {
            Deliver(a, b, trigger, phase);
            Deliver(b, a, trigger, phase);
        }

        /// <summary>The message to the object of self about other; nothing when self's object is gone.</summary>
        static void Deliver(Collider2D self, Collider2D other, bool trigger, string phase)
        {
            if (self == null || other == null)
                return;
            if (trigger)
                self.gameObject.Send("OnTrigger" + phase + "2D", other);
            else
                self.gameObject.Send("OnCollision" + phase + "2D", new Collision2D { collider = other });
        }
    }
}
