// Stand-in for UnityEngine's 2-D physics: Rigidbody2D, the 2-D colliders and their collision and trigger reports (engine not available here).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic, Kinematic, Static }

    [Flags]
    public enum RigidbodyConstraints2D { None = 0, FreezePositionX = 1, FreezePositionY = 2, FreezePosition = 3, FreezeRotation = 4, FreezeAll = 7 }

    public enum ForceMode2D { Force, Impulse }

    public class PhysicsMaterial2D : Object
    {
        /// <summary>
        /// Only bounciness is held and applied in this stub; Unity's PhysicsMaterial2D also has
        /// friction, and its contacts slow sliding bodies by it.
        /// </summary>
        public float bounciness;

        public PhysicsMaterial2D() { }
        public PhysicsMaterial2D(string name) { this.name = name; }
    }

    public class Rigidbody2D : Component
    {
        public RigidbodyType2D bodyType;
        public RigidbodyConstraints2D constraints;
        public float gravityScale = 1f; // kept; nothing here pulls
        public float mass = 1f;
        public bool simulated = true;
        public PhysicsMaterial2D sharedMaterial;
        /// <summary>
        /// Velocity here changes only through AddForce, contacts and direct setting, since there is
        /// no linear or angular drag; Unity's Rigidbody2D applies drag each step.
        /// </summary>
        public Vector2 velocity;
        public float angularVelocity; // degrees per second
        internal Vector2 force;       // summed until the next step

        public Rigidbody2D() { Physics2DWorld.Touch(); }

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            if (bodyType != RigidbodyType2D.Dynamic) return;
            if (mode == ForceMode2D.Impulse) velocity += force / mass;
            else this.force += force;
        }

        internal bool Frozen(RigidbodyConstraints2D c) => (constraints & c) != 0;
    }

    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;
        public PhysicsMaterial2D sharedMaterial;

        protected Collider2D() { Physics2DWorld.Touch(); }

        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();

        // Shape in the collider's own space: a circle when LocalRadius >= 0, else a box of half size LocalHalf.
        internal virtual float LocalRadius => -1f;
        internal virtual Vector2 LocalCenter => offset;
        internal virtual Vector2 LocalHalf => Vector2.zero;
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
        internal override float LocalRadius => radius;
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        internal override Vector2 LocalHalf => size / 2;
    }

    // Collides as the box bounding its points.
    public class PolygonCollider2D : Collider2D
    {
        public Vector2[] points = Pentagon();

        static Vector2[] Pentagon()
        {
            var p = new Vector2[5];
            for (int i = 0; i < 5; i++) p[i] = new Vector2(-MathF.Sin(i * 0.4f * MathF.PI), MathF.Cos(i * 0.4f * MathF.PI)) * 0.5f;
            return p;
        }

        void Bounds(out Vector2 min, out Vector2 max)
        {
            min = max = Vector2.zero;
            if (points == null || points.Length == 0) return;
            min = max = points[0];
            foreach (var p in points)
            {
                min = new Vector2(MathF.Min(min.x, p.x), MathF.Min(min.y, p.y));
                max = new Vector2(MathF.Max(max.x, p.x), MathF.Max(max.y, p.y));
            }
        }

        internal override Vector2 LocalCenter { get { Bounds(out var min, out var max); return offset + (min + max) / 2; } }
        internal override Vector2 LocalHalf { get { Bounds(out var min, out var max); return (max - min) / 2; } }
    }

    public struct ContactPoint2D
    {
        public Vector2 point { get; internal set; }
        public Vector2 normal { get; internal set; } // points away from the other collider
    }

    // What one side is told: collider, rigidbody, gameObject and transform are the other side's.
    public class Collision2D
    {
        public Collider2D collider { get; internal set; }
        public Collider2D otherCollider { get; internal set; }
        public Rigidbody2D rigidbody { get; internal set; }
        public Rigidbody2D otherRigidbody { get; internal set; }
        public Vector2 relativeVelocity { get; internal set; }
        internal ContactPoint2D[] contacts;

        public GameObject gameObject => rigidbody != null ? rigidbody.gameObject : collider.gameObject;
        public Transform transform => gameObject.transform;

        /// <summary>
        /// Each collision here carries exactly one contact, so this copies at most one point; Unity
        /// can report several, for example two where a box rests flat on another box.
        /// </summary>
        public int GetContacts(ContactPoint2D[] into)
        {
            int n = Math.Min(into.Length, contacts.Length);
            Array.Copy(contacts, into, n);
            return n;
        }
    }

    // The world: each fixed step moves the bodies in sub-steps, finds touching colliders, pushes dynamic
    // bodies out, bounces them, and afterwards reports each new touch once to both sides.
    static class Physics2DWorld
    {
        const float Skin = 1e-3f;    // still touching when this close
        const int MaxSubSteps = 1000;

        struct Shape { public bool circle; public Vector2 c, ax, ay, h; public float r; }

        struct Meeting
        {
            public Collider2D a, b;
            public Rigidbody2D ra, rb;
            public bool trigger;
            public Vector2 point, n, va, vb; // n points from a to b
        }

        sealed class RefEq<T> : IEqualityComparer<T>
        {
            public bool Equals(T x, T y) => ReferenceEquals(x, y);
            public int GetHashCode(T o) => RuntimeHelpers.GetHashCode(o);
        }

        sealed class PairEq : IEqualityComparer<(Collider2D, Collider2D)>
        {
            public bool Equals((Collider2D, Collider2D) x, (Collider2D, Collider2D) y) => ReferenceEquals(x.Item1, y.Item1) && ReferenceEquals(x.Item2, y.Item2);
            public int GetHashCode((Collider2D, Collider2D) p) => RuntimeHelpers.GetHashCode(p.Item1) * 31 + RuntimeHelpers.GetHashCode(p.Item2);
        }

        static readonly HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>(new PairEq());
        static bool any3D;

        static Physics2DWorld()
        {
            Engine.FixedStepped += Step;
            Engine.SceneUnloading += touching.Clear;
        }

        internal static void Touch(bool is3D = false) { any3D |= is3D; }

        static bool Moves(Rigidbody2D rb) => rb != null && rb.bodyType != RigidbodyType2D.Static;
        static bool Dynamic(Rigidbody2D rb) => rb != null && rb.bodyType == RigidbodyType2D.Dynamic;
        static float InverseMass(Rigidbody2D rb) => Dynamic(rb) ? 1f / (rb.mass > 0 ? rb.mass : 1f) : 0f;
        static Vector2 Velocity(Rigidbody2D rb) => rb != null ? rb.velocity : Vector2.zero;

        static Vector2 Free(Rigidbody2D rb, Vector2 v)
        {
            if (rb == null) return v;
            if (rb.Frozen(RigidbodyConstraints2D.FreezePositionX)) v.x = 0;
            if (rb.Frozen(RigidbodyConstraints2D.FreezePositionY)) v.y = 0;
            return v;
        }

        static bool TakesPart(Collider2D c, out Rigidbody2D rb)
        {
            rb = null;
            if (c == null || !c.enabled || !c.gameObject.activeInHierarchy) return false;
            rb = c.attachedRigidbody;
            return rb == null || rb.simulated;
        }

        static void Step(float dt)
        {
            if (any3D)
                foreach (var body in Engine.Active<Rigidbody>()) body.Step(dt);

            var cols = new List<Collider2D>();
            var owners = new List<Rigidbody2D>();
            var live = new HashSet<Collider2D>(new RefEq<Collider2D>());
            foreach (var c in Engine.Active<Collider2D>())
                if (TakesPart(c, out var rb)) { cols.Add(c); owners.Add(rb); live.Add(c); }
            touching.RemoveWhere(p => !live.Contains(p.Item1) || !live.Contains(p.Item2));

            var bodies = new List<Rigidbody2D>();
            foreach (var rb in Engine.Active<Rigidbody2D>())
            {
                if (Dynamic(rb) && rb.simulated) rb.velocity += rb.force * dt * InverseMass(rb);
                rb.force = Vector2.zero;
                if (!rb.simulated || !Moves(rb)) continue;
                rb.velocity = Free(rb, rb.velocity);
                if (rb.Frozen(RigidbodyConstraints2D.FreezeRotation)) rb.angularVelocity = 0;
                bodies.Add(rb);
            }

            var shapes = new Shape[cols.Count];
            for (int i = 0; i < cols.Count; i++) shapes[i] = ShapeOf(cols[i]);

            // Sub-steps: no body moves more than a quarter of its smallest collider per sub-step, so it
            // meets anything in its way while its centre is still outside.
            int steps = 1;
            foreach (var rb in bodies)
            {
                float least = float.MaxValue;
                for (int i = 0; i < cols.Count; i++)
                    if (ReferenceEquals(owners[i], rb)) least = MathF.Min(least, Extent(shapes[i]));
                if (least == float.MaxValue) continue;
                float move = rb.velocity.magnitude * dt;
                steps = Math.Max(steps, (int)MathF.Ceiling(move / (MathF.Max(least, 0.01f) / 4)));
            }
            steps = Math.Min(steps, MaxSubSteps);

            var touches = new List<Meeting>();
            float h = dt / steps;
            for (int s = 0; s < steps; s++)
            {
                foreach (var rb in bodies) Move(rb, h);
                for (int i = 0; i < cols.Count; i++) shapes[i] = ShapeOf(cols[i]);
                for (int i = 0; i < cols.Count; i++)
                    for (int j = i + 1; j < cols.Count; j++)
                        Check(i, j, cols, owners, shapes, touches);
            }

            foreach (var t in touches) Report(t);
        }

        static void Move(Rigidbody2D rb, float h)
        {
            var t = rb.transform;
            if (rb.velocity != Vector2.zero)
            {
                var p = t.position;
                p.x += rb.velocity.x * h;
                p.y += rb.velocity.y * h;
                t.position = p;
            }
            if (rb.angularVelocity != 0)
                t.rotation = Quaternion.AngleAxis(rb.angularVelocity * h, Vector3.forward) * t.rotation;
        }

        static void Check(int i, int j, List<Collider2D> cols, List<Rigidbody2D> owners, Shape[] shapes, List<Meeting> touches)
        {
            Collider2D a = cols[i], b = cols[j];
            Rigidbody2D ra = owners[i], rb = owners[j];
            if (ra != null && ReferenceEquals(ra, rb)) return;
            if (!Moves(ra) && !Moves(rb)) return;
            bool trigger = a.isTrigger || b.isTrigger;
            if (!trigger && !Dynamic(ra) && !Dynamic(rb)) return;

            var key = (a, b);
            if (!Contact(shapes[i], shapes[j], out var n, out var depth, out var point)) { touching.Remove(key); return; }
            if (touching.Add(key))
                touches.Add(new Meeting { a = a, b = b, ra = ra, rb = rb, trigger = trigger, point = point, n = n, va = Velocity(ra), vb = Velocity(rb) });
            if (trigger) return;

            float bounce = MathF.Max(Bounciness(a, ra), Bounciness(b, rb));
            if (!Resolve(ra, rb, n, depth, bounce)) return;
            for (int k = 0; k < cols.Count; k++)
                if (owners[k] != null && (ReferenceEquals(owners[k], ra) || ReferenceEquals(owners[k], rb))) shapes[k] = ShapeOf(cols[k]);
        }

        static float Bounciness(Collider2D c, Rigidbody2D rb)
        {
            var m = c.sharedMaterial != null ? c.sharedMaterial : rb != null ? rb.sharedMaterial : null;
            return m != null ? m.bounciness : 0f;
        }

        // Pushes the dynamic side(s) apart along n (by inverse mass, within their constraints) and
        // bounces their velocities; false when nothing could move.
        static bool Resolve(Rigidbody2D ra, Rigidbody2D rb, Vector2 n, float depth, float bounce)
        {
            // Contacts here change only linear velocity and position; Unity also gives dynamic
            // bodies an angular impulse at off-centre contacts, so they spin unless rotation is
            // frozen.
            float wa = InverseMass(ra), wb = InverseMass(rb);
            Vector2 pa = Free(ra, n), pb = Free(rb, n);
            float k = wa * Vector2.Dot(pa, pa) + wb * Vector2.Dot(pb, pb);
            if (k <= 1e-9f) return false;
            if (depth > 0)
            {
                float l = depth / k;
                if (wa > 0) Shift(ra, pa * (-wa * l));
                if (wb > 0) Shift(rb, pb * (wb * l));
            }
            float vn = Vector2.Dot(Velocity(rb) - Velocity(ra), n);
            if (vn < 0)
            {
                float imp = -(1 + bounce) * vn / k;
                if (wa > 0) ra.velocity -= pa * (wa * imp);
                if (wb > 0) rb.velocity += pb * (wb * imp);
            }
            return depth > 0;
        }

        static void Shift(Rigidbody2D rb, Vector2 d)
        {
            var p = rb.transform.position;
            p.x += d.x;
            p.y += d.y;
            rb.transform.position = p;
        }

        /// <summary>
        /// Only the enter messages are sent, once when a pair starts touching; Unity also sends
        /// OnCollisionStay2D, OnCollisionExit2D, OnTriggerStay2D and OnTriggerExit2D, which nothing
        /// here produces.
        /// </summary>
        static void Report(Meeting t)
        {
            if (!TakesPart(t.a, out _) || !TakesPart(t.b, out _)) return;
            if (t.trigger)
            {
                Send(t.a, t.ra, "OnTriggerEnter2D", t.b);
                Send(t.b, t.rb, "OnTriggerEnter2D", t.a);
                return;
            }
            Send(t.a, t.ra, "OnCollisionEnter2D", new Collision2D
            {
                collider = t.b, otherCollider = t.a, rigidbody = t.rb, otherRigidbody = t.ra, relativeVelocity = t.vb - t.va,
                contacts = new[] { new ContactPoint2D { point = t.point, normal = -t.n } }
            });
            Send(t.b, t.rb, "OnCollisionEnter2D", new Collision2D
            {
                collider = t.a, otherCollider = t.b, rigidbody = t.ra, otherRigidbody = t.rb, relativeVelocity = t.va - t.vb,
                contacts = new[] { new ContactPoint2D { point = t.point, normal = t.n } }
            });
        }

        static void Send(Collider2D c, Rigidbody2D rb, string method, object arg)
        {
            var go = c.gameObject;
            Engine.SendMessage(go, method, arg);
            if (rb != null && !ReferenceEquals(rb.gameObject, go)) Engine.SendMessage(rb.gameObject, method, arg);
        }

        static Shape ShapeOf(Collider2D c)
        {
            var t = c.transform;
            Vector3 s = t.lossyScale;
            float ang = t.rotation.eulerAngles.z * MathF.PI / 180f;
            var sh = new Shape { ax = new Vector2(MathF.Cos(ang), MathF.Sin(ang)), ay = new Vector2(-MathF.Sin(ang), MathF.Cos(ang)) };
            Vector2 lc = c.LocalCenter;
            Vector3 p = t.position;
            sh.c = new Vector2(p.x, p.y) + sh.ax * (lc.x * s.x) + sh.ay * (lc.y * s.y);
            float r = c.LocalRadius;
            if (r >= 0)
            {
                sh.circle = true;
                sh.r = r * MathF.Max(MathF.Abs(s.x), MathF.Abs(s.y));
            }
            else
            {
                Vector2 half = c.LocalHalf;
                sh.h = new Vector2(half.x * MathF.Abs(s.x), half.y * MathF.Abs(s.y));
            }
            return sh;
        }

        static float Extent(Shape s) => s.circle ? 2 * s.r : 2 * MathF.Min(s.h.x, s.h.y);

        // Whether a and b touch; n is the unit normal from a towards b, depth how far they overlap.
        static bool Contact(Shape a, Shape b, out Vector2 n, out float depth, out Vector2 point)
        {
            if (a.circle && b.circle)
            {
                Vector2 d = b.c - a.c;
                float dist = d.magnitude;
                n = dist > 1e-6f ? d / dist : Vector2.up;
                depth = a.r + b.r - dist;
                point = a.c + n * (a.r - depth / 2);
            }
            else if (a.circle) CircleBox(a, b, out n, out depth, out point);
            else if (b.circle) { CircleBox(b, a, out n, out depth, out point); n = -n; }
            else BoxBox(a, b, out n, out depth, out point);
            return depth > -Skin;
        }

        static void CircleBox(Shape c, Shape b, out Vector2 n, out float depth, out Vector2 point)
        {
            Vector2 d = c.c - b.c;
            float px = Vector2.Dot(d, b.ax), py = Vector2.Dot(d, b.ay);
            float qx = Mathf.Clamp(px, -b.h.x, b.h.x), qy = Mathf.Clamp(py, -b.h.y, b.h.y);
            Vector2 outward; // box space, from the box towards the circle
            if (qx == px && qy == py)
            {
                float dx = b.h.x - MathF.Abs(px), dy = b.h.y - MathF.Abs(py);
                if (dx < dy) { outward = new Vector2(Mathf.Sign(px), 0); depth = c.r + dx; qx = Mathf.Sign(px) * b.h.x; }
                else { outward = new Vector2(0, Mathf.Sign(py)); depth = c.r + dy; qy = Mathf.Sign(py) * b.h.y; }
            }
            else
            {
                var e = new Vector2(px - qx, py - qy);
                float dist = e.magnitude;
                outward = e / dist;
                depth = c.r - dist;
            }
            n = -(b.ax * outward.x + b.ay * outward.y);
            point = b.c + b.ax * qx + b.ay * qy;
        }

        static void BoxBox(Shape a, Shape b, out Vector2 n, out float depth, out Vector2 point)
        {
            Vector2 d = b.c - a.c;
            n = Vector2.up;
            depth = float.MaxValue;
            for (int i = 0; i < 4; i++)
            {
                Vector2 u = i == 0 ? a.ax : i == 1 ? a.ay : i == 2 ? b.ax : b.ay;
                float dist = Vector2.Dot(d, u);
                float overlap = Reach(a, u) + Reach(b, u) - MathF.Abs(dist);
                if (overlap < depth) { depth = overlap; n = dist < 0 ? -u : u; }
            }
            point = (Nearest(a, b.c) + Nearest(b, a.c)) / 2;
        }

        static float Reach(Shape s, Vector2 u) => s.h.x * MathF.Abs(Vector2.Dot(s.ax, u)) + s.h.y * MathF.Abs(Vector2.Dot(s.ay, u));

        static Vector2 Nearest(Shape box, Vector2 p)
        {
            Vector2 d = p - box.c;
            return box.c + box.ax * Mathf.Clamp(Vector2.Dot(d, box.ax), -box.h.x, box.h.x) + box.ay * Mathf.Clamp(Vector2.Dot(d, box.ay), -box.h.y, box.h.y);
        }
    }
}
