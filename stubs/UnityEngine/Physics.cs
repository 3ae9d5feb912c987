// Stand-in for Unity's physics, plain: colliders with world bounds (boxes), ray, sphere and capsule
// queries against them honouring layer masks and triggers, trigger enter/stay/exit each fixed step,
// OnCollisionEnter for a moving Rigidbody, CharacterController.Move standing on solid colliders.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Replaces Unity's physics with box tests. Each collider reduces to a local box, and only a
    /// BoxCollider turned away from identity is met as an oriented box; all others use their world
    /// bounds. Queries keep live colliders that pass the mask and trigger rules. Step moves
    /// non-kinematic Rigidbodies and stops them on contact, then pairs movers with triggers to send
    /// enter, stay and exit.
    /// </summary>
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    [Flags] public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }
    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

    public class PhysicMaterial : Object { public float bounciness, dynamicFriction = 0.6f, staticFriction = 0.6f; }

    public abstract class Collider : Component
    {
        [SerializeField] bool m_Enabled = true;
        public bool isTrigger;
        public PhysicMaterial material, sharedMaterial;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        internal bool Live => m_Enabled && !destroyed && go != null && go.activeInHierarchy;
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        /// <summary>The world-space box of the collider.</summary>
        public Bounds bounds => WorldBox(LocalBox());
        internal abstract Bounds LocalBox();
        /// <summary>A turned box is met as the box it is (a slope), not as its world bounds.</summary>
        internal bool Oriented => this is BoxCollider && transform.rotation != Quaternion.identity;
        protected Bounds WorldBox(Bounds local)
        {
            Vector3 min = local.min, max = local.max;
            var b = new Bounds(transform.TransformPoint(local.center), Vector3.zero);
            for (int i = 0; i < 8; i++)
                b.Encapsulate(transform.TransformPoint(new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z)));
            return b;
        }
        public Vector3 ClosestPoint(Vector3 p) => Oriented ? transform.TransformPoint(LocalBox().ClosestPoint(transform.InverseTransformPoint(p))) : bounds.ClosestPoint(p);
        public bool Raycast(Ray ray, out RaycastHit hit, float maxDistance) => Physics.RayBox(this, ray.origin, ray.direction, maxDistance, 0, out hit);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center, size = Vector3.one;
        internal override Bounds LocalBox() => new Bounds(center, size);
    }
    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        /// <summary>
        /// The sphere is kept as a cube of side twice the radius, so rays, overlaps and
        /// ClosestPoint meet its corners, which Unity's round sphere does not; the capsule below is
        /// boxed in the same way.
        /// </summary>
        internal override Bounds LocalBox() => new Bounds(center, Vector3.one * radius * 2);
    }
    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f, height = 2;
        public int direction = 1;
        internal override Bounds LocalBox()
        {
            Vector3 s = Vector3.one * radius * 2;
            s[direction] = Mathf.Max(height, radius * 2);
            return new Bounds(center, s);
        }
    }
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;
        public bool convex;
        /// <summary>
        /// The collider is the mesh's bounding box, or a unit box when there is no mesh or no
        /// vertices, and convex is not read; Unity collides with the mesh's own triangles.
        /// </summary>
        internal override Bounds LocalBox() => sharedMesh != null && sharedMesh.vertexCount > 0 ? sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.one);
    }
    /// <summary>
    /// Every terrain is the same flat box, 1000 by 0.1 by 1000, around the object's origin; Unity's
    /// terrain collider follows the terrain's heights.
    /// </summary>
    public class TerrainCollider : Collider { internal override Bounds LocalBox() => new Bounds(Vector3.zero, new Vector3(1000, 0.1f, 1000)); }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
        public Transform transform => collider != null ? collider.transform : null;
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
    }

    public struct ContactPoint
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public Collider otherCollider { get; internal set; }
    }

    public class Collision
    {
        public Collider collider { get; internal set; }
        public GameObject gameObject => collider.gameObject;
        public Transform transform => collider.transform;
        public Rigidbody rigidbody => collider.attachedRigidbody;
        public ContactPoint[] contacts { get; internal set; }
        public Vector3 relativeVelocity { get; internal set; }
        public Vector3 impulse => relativeVelocity;
    }

    public class ControllerColliderHit
    {
        public CharacterController controller { get; internal set; }
        public Collider collider { get; internal set; }
        public GameObject gameObject => collider.gameObject;
        public Transform transform => collider.transform;
        public Rigidbody rigidbody => collider.attachedRigidbody;
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public Vector3 moveDirection { get; internal set; }
        public float moveLength { get; internal set; }
    }

    public class CharacterController : Collider
    {
        public Vector3 center;
        /// <summary>
        /// Move never reads slopeLimit, skinWidth or minMoveDistance, so no slope is refused for
        /// steepness and tiny moves still happen; Unity honours them.
        /// </summary>
        public float height = 2, radius = 0.5f, slopeLimit = 45, stepOffset = 0.3f, skinWidth = 0.08f, minMoveDistance;
        public bool detectCollisions = true;
        public bool isGrounded { get; private set; }
        public Vector3 velocity { get; private set; }
        public CollisionFlags collisionFlags { get; private set; }
        internal override Bounds LocalBox() => new Bounds(center, new Vector3(radius * 2, Mathf.Max(height, radius * 2), radius * 2));

        public bool SimpleMove(Vector3 speed)
        {
            // speed.y is kept, and gravity is added as a fixed speed that does not build up;
            // Unity's SimpleMove ignores the y speed.
            Move((speed + Physics.gravity) * Time.deltaTime);
            return isGrounded;
        }

        /// <summary>Moves, axis by axis, stopping at solid colliders; stands on the ones below.</summary>
        public CollisionFlags Move(Vector3 motion)
        {
            Vector3 start = transform.position;
            CollisionFlags flags = CollisionFlags.None;
            var hits = new List<ControllerColliderHit>();
            for (int axis = 0; axis < 3; axis++)
            {
                int a = axis == 0 ? 1 : axis == 1 ? 0 : 2; // vertical first
                float d = motion[a];
                if (d == 0 && a != 1) continue;
                Vector3 step = Vector3.zero; step[a] = d;
                if (a == 1 && d == 0) step[1] = -0.001f;
                transform.position += step;
                Collider[] others = Physics.Solids().Where(c => c != this && !c.transform.IsChildOf(transform)).ToArray();
                Collider blocker = others.FirstOrDefault(c => Physics.Overlaps(c, Shrunk()));
                if (blocker == null) continue;
                Bounds me = bounds, other = blocker.bounds;
                Vector3 pos = transform.position, normal = Vector3.zero;
                Vector3 up = Vector3.up;
                float top = Physics.Top(blocker, me, ref up);
                if (a == 1)
                {
                    // the side it overlaps least is the side it is on: a body already sunk into a floor rises out of it
                    if (step.y < 0 || top - me.min.y < me.max.y - other.min.y) { pos.y += top - me.min.y; flags |= CollisionFlags.Below; normal = up; }
                    else if (blocker.Oriented) { pos.y -= step.y; flags |= CollisionFlags.Above; normal = Vector3.down; }
                    else { pos.y -= me.max.y - other.min.y; flags |= CollisionFlags.Above; normal = Vector3.down; }
                }
                else if (Math.Max(0, top - me.min.y) <= stepOffset && !others.Any(c => c != blocker && Physics.Overlaps(c, Shrunk(Math.Max(0, top - me.min.y)))))
                {
                    pos.y += Math.Max(0, top - me.min.y); flags |= CollisionFlags.Below; normal = up;
                }
                else
                {
                    pos[a] -= step[a];
                    flags |= CollisionFlags.Sides;
                    normal[a] = -Mathf.Sign(step[a]);
                }
                transform.position = pos;
                hits.Add(new ControllerColliderHit { controller = this, collider = blocker, point = blocker.ClosestPoint(me.center), normal = normal, moveDirection = motion.normalized, moveLength = motion.magnitude });
            }
            isGrounded = (flags & CollisionFlags.Below) != 0;
            collisionFlags = flags;
            velocity = Time.deltaTime > 0 ? (transform.position - start) / Time.deltaTime : Vector3.zero;
            foreach (ControllerColliderHit h in hits)
                foreach (MonoBehaviour mb in GetComponents<MonoBehaviour>()) Messages.Call(mb, "OnControllerColliderHit", h);
            return flags;
        }

        Bounds Shrunk(float lift = 0)
        {
            Bounds b = bounds;
            b.center += Vector3.up * lift;
            b.extents -= new Vector3(0.001f, 0.001f, 0.001f);
            return b;
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity, angularVelocity;
        public float mass = 1, drag, angularDrag = 0.05f, maxAngularVelocity = 7, sleepThreshold = 0.005f;
        public bool useGravity = true, isKinematic, freezeRotation, detectCollisions = true;
        internal readonly HashSet<Collider> contacts = new HashSet<Collider>();
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
        public void AddForce(Vector3 f) => AddForce(f, ForceMode.Force);
        /// <summary>
        /// velocity changes at once, so a read right after AddForce already shows it; Unity applies
        /// forces during the next physics step.
        /// </summary>
        public void AddForce(Vector3 f, ForceMode mode)
        {
            float dt = Time.fixedDeltaTime;
            switch (mode)
            {
                case ForceMode.Force: velocity += f * dt / mass; break;
                case ForceMode.Acceleration: velocity += f * dt; break;
                case ForceMode.Impulse: velocity += f / mass; break;
                default: velocity += f; break;
            }
        }
        public void AddForce(float x, float y, float z) => AddForce(new Vector3(x, y, z));
        public void AddTorque(Vector3 t) => angularVelocity += t * Time.fixedDeltaTime / mass;
        /// <summary>
        /// mode is ignored, and Step never turns a body, so angularVelocity does not change
        /// rotation here, unlike Unity.
        /// </summary>
        public void AddTorque(Vector3 t, ForceMode mode) => angularVelocity += t;
        public void MoveRotation(Quaternion r) => rotation = r;
        public void Sleep() { velocity = Vector3.zero; angularVelocity = Vector3.zero; }
        public bool IsSleeping() => velocity == Vector3.zero;
    }

    public static class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);
        public static bool queriesHitTriggers { get; set; } = true;
        public const int DefaultRaycastLayers = ~(1 << 2);
        public const int AllLayers = -1;
        static readonly Dictionary<(Collider, Collider), bool> triggerPairs = new Dictionary<(Collider, Collider), bool>();
        static readonly HashSet<(int, int)> ignoredLayers = new HashSet<(int, int)>();

        internal static void Reset() { triggerPairs.Clear(); ignoredLayers.Clear(); gravity = new Vector3(0, -9.81f, 0); queriesHitTriggers = true; }
        internal static void Unregister(Collider c)
        {
            foreach (var key in triggerPairs.Keys.Where(k => k.Item1 == c || k.Item2 == c).ToArray()) triggerPairs.Remove(key);
        }

        internal static IEnumerable<Collider> All() => Engine.LiveObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<Collider>()).Where(c => c.Live).ToArray();
        internal static IEnumerable<Collider> Solids() => All().Where(c => !c.isTrigger);

        static IEnumerable<Collider> Candidates(int mask, QueryTriggerInteraction q)
        {
            bool triggers = q == QueryTriggerInteraction.Collide || (q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
            return All().Where(c => (mask & (1 << c.gameObject.layer)) != 0 && (triggers || !c.isTrigger) && !(c is CharacterController cc && !cc.detectCollisions));
        }


        // ---- rays ----
        internal static bool RayBox(Collider c, Vector3 origin, Vector3 dir, float maxDistance, float inflate, out RaycastHit hit)
        {
            hit = default;
            bool turned = c.Oriented;
            Bounds b = turned ? c.LocalBox() : c.bounds;
            b.extents += Vector3.one * inflate;
            Vector3 start = origin, way = dir;
            if (turned)
            {
                // a turned box is crossed in its own space
                origin = c.transform.InverseTransformPoint(start);
                dir = c.transform.InverseTransformPoint(start + way) - origin;
            }
            if (b.Contains(origin)) return false;
            float tmin = 0, tmax = maxDistance;
            Vector3 n = Vector3.zero;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(dir[i]) < 1e-8f) { if (origin[i] < b.min[i] || origin[i] > b.max[i]) return false; continue; }
                float t1 = (b.min[i] - origin[i]) / dir[i], t2 = (b.max[i] - origin[i]) / dir[i];
                float sign = -1;
                if (t1 > t2) { float t = t1; t1 = t2; t2 = t; sign = 1; }
                if (t1 > tmin) { tmin = t1; n = Vector3.zero; n[i] = sign; }
                tmax = Math.Min(tmax, t2);
                if (tmin > tmax) return false;
            }
            // A swept sphere touches the collider itself at the point nearest its centre.
            Vector3 at = start + way * tmin;
            if (turned) n = c.transform.TransformDirection(n).normalized;
            hit = new RaycastHit { collider = c, distance = tmin, point = inflate > 0 ? c.ClosestPoint(at) : at, normal = n };
            return true;
        }

        static RaycastHit[] Cast(Vector3 origin, Vector3 direction, float maxDistance, float radius, int mask, QueryTriggerInteraction q)
        {
            Vector3 dir = direction.normalized;
            if (dir == Vector3.zero) return new RaycastHit[0];
            var hits = new List<RaycastHit>();
            foreach (Collider c in Candidates(mask, q))
                if (RayBox(c, origin, dir, maxDistance, radius, out RaycastHit h)) hits.Add(h);
            return hits.OrderBy(h => h.distance).ToArray();
        }

        public static bool Raycast(Vector3 origin, Vector3 direction) => Raycast(origin, direction, float.PositiveInfinity);
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance) => Raycast(origin, direction, maxDistance, DefaultRaycastLayers);
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int mask) => Raycast(origin, direction, maxDistance, mask, QueryTriggerInteraction.UseGlobal);
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int mask, QueryTriggerInteraction q) => Cast(origin, direction, maxDistance, 0, mask, q).Length > 0;
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit) => Raycast(origin, direction, out hit, float.PositiveInfinity);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance) => Raycast(origin, direction, out hit, maxDistance, DefaultRaycastLayers);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int mask) => Raycast(origin, direction, out hit, maxDistance, mask, QueryTriggerInteraction.UseGlobal);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int mask, QueryTriggerInteraction q)
        {
            RaycastHit[] hits = Cast(origin, direction, maxDistance, 0, mask, q);
            hit = hits.FirstOrDefault();
            return hits.Length > 0;
        }
        public static bool Raycast(Ray ray, out RaycastHit hit) => Raycast(ray.origin, ray.direction, out hit);
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance) => Raycast(ray.origin, ray.direction, out hit, maxDistance);
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int mask) => Raycast(ray.origin, ray.direction, out hit, maxDistance, mask);
        public static bool Raycast(Ray ray, float maxDistance, int mask) => Raycast(ray.origin, ray.direction, maxDistance, mask);
        /// <summary>
        /// Hits come sorted by distance; Unity's RaycastAll gives no order.
        /// </summary>
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int mask = DefaultRaycastLayers) => Cast(origin, direction, maxDistance, 0, mask, QueryTriggerInteraction.UseGlobal);
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int mask = DefaultRaycastLayers) => RaycastAll(ray.origin, ray.direction, maxDistance, mask);
        public static bool Linecast(Vector3 a, Vector3 b) => Linecast(a, b, DefaultRaycastLayers);
        public static bool Linecast(Vector3 a, Vector3 b, int mask) => Raycast(a, b - a, (b - a).magnitude, mask);
        public static bool Linecast(Vector3 a, Vector3 b, out RaycastHit hit) => Raycast(a, b - a, out hit, (b - a).magnitude);
        public static bool Linecast(Vector3 a, Vector3 b, out RaycastHit hit, int mask) => Raycast(a, b - a, out hit, (b - a).magnitude, mask);

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hit, float maxDistance = float.PositiveInfinity, int mask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            RaycastHit[] hits = Cast(origin, direction, maxDistance, radius, mask, q);
            hit = hits.FirstOrDefault();
            return hits.Length > 0;
        }
        public static bool SphereCast(Ray ray, float radius, out RaycastHit hit, float maxDistance = float.PositiveInfinity, int mask = DefaultRaycastLayers) => SphereCast(ray.origin, radius, ray.direction, out hit, maxDistance, mask);

        /// <summary>
        /// Only spheres at the two end points are swept, so a collider met only between them is
        /// missed; Unity sweeps the whole capsule.
        /// </summary>
        public static RaycastHit[] CapsuleCastAll(Vector3 p1, Vector3 p2, float radius, Vector3 direction, float maxDistance = float.PositiveInfinity, int mask = DefaultRaycastLayers)
            => Cast(p1, direction, maxDistance, radius, mask, QueryTriggerInteraction.UseGlobal).Concat(Cast(p2, direction, maxDistance, radius, mask, QueryTriggerInteraction.UseGlobal))
               .GroupBy(h => h.collider).Select(g => g.OrderBy(h => h.distance).First()).OrderBy(h => h.distance).ToArray();
        public static bool CapsuleCast(Vector3 p1, Vector3 p2, float radius, Vector3 direction, float maxDistance = float.PositiveInfinity, int mask = DefaultRaycastLayers) => CapsuleCastAll(p1, p2, radius, direction, maxDistance, mask).Length > 0;
        public static bool CapsuleCast(Vector3 p1, Vector3 p2, float radius, Vector3 direction, out RaycastHit hit, float maxDistance = float.PositiveInfinity, int mask = DefaultRaycastLayers)
        {
            RaycastHit[] hits = CapsuleCastAll(p1, p2, radius, direction, maxDistance, mask);
            hit = hits.FirstOrDefault();
            return hits.Length > 0;
        }

        // ---- overlaps ----
        static bool SphereTouches(Collider c, Vector3 p, float r) => (c.ClosestPoint(p) - p).sqrMagnitude <= r * r;

        /// <summary>Whether a collider meets a world box: its bounds, or for a turned box the separating axes of both.</summary>
        internal static bool Overlaps(Collider c, Bounds box)
        {
            if (!c.Oriented) return c.bounds.Intersects(box);
            Transform t = c.transform;
            Bounds l = c.LocalBox();
            Vector3 e = Vector3.Scale(l.extents, t.lossyScale), d = t.TransformPoint(l.center) - box.center;
            Vector3[] own = { t.right, t.up, t.forward };
            foreach (Vector3 a in new[] { Vector3.right, Vector3.up, Vector3.forward, own[0], own[1], own[2] })
            {
                float r = e.x * Math.Abs(Vector3.Dot(own[0], a)) + e.y * Math.Abs(Vector3.Dot(own[1], a)) + e.z * Math.Abs(Vector3.Dot(own[2], a))
                    + box.extents.x * Math.Abs(a.x) + box.extents.y * Math.Abs(a.y) + box.extents.z * Math.Abs(a.z);
                if (Math.Abs(Vector3.Dot(d, a)) > r) return false;
            }
            return true;
        }

        /// <summary>The height of a collider's top under a body's footprint (for a turned box, its highest point there, with its normal).</summary>
        internal static float Top(Collider c, Bounds body, ref Vector3 normal)
        {
            if (!c.Oriented) return c.bounds.max.y;
            float top = float.NegativeInfinity;
            foreach (Vector3 o in new[] { Vector3.zero, new Vector3(1, 0, 1), new Vector3(1, 0, -1), new Vector3(-1, 0, 1), new Vector3(-1, 0, -1) })
                if (RayBox(c, new Vector3(body.center.x + o.x * body.extents.x, body.max.y + 100, body.center.z + o.z * body.extents.z), Vector3.down, 200, 0, out RaycastHit h) && h.point.y > top)
                {
                    top = h.point.y;
                    normal = h.normal;
                }
            Bounds l = c.LocalBox();
            for (int i = 0; i < 8; i++)
            {
                Vector3 v = c.transform.TransformPoint(l.center + Vector3.Scale(l.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1)));
                if (v.y > top && Math.Abs(v.x - body.center.x) <= body.extents.x && Math.Abs(v.z - body.center.z) <= body.extents.z) top = v.y;
            }
            return top == float.NegativeInfinity ? c.bounds.max.y : top;
        }
        public static Collider[] OverlapSphere(Vector3 p, float radius) => OverlapSphere(p, radius, AllLayers);
        public static Collider[] OverlapSphere(Vector3 p, float radius, int mask, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => Candidates(mask, q).Where(c => SphereTouches(c, p, radius)).ToArray();
        public static bool CheckSphere(Vector3 p, float radius) => CheckSphere(p, radius, DefaultRaycastLayers);
        public static bool CheckSphere(Vector3 p, float radius, int mask, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => OverlapSphere(p, radius, mask, q).Length > 0;
        public static bool CheckCapsule(Vector3 a, Vector3 b, float radius, int mask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            // Nine spheres spaced from a to b are tested, so a thin collider between them can be
            // missed; Unity tests the exact capsule.
            for (int i = 0; i <= 8; i++) if (CheckSphere(Vector3.Lerp(a, b, i / 8f), radius, mask, q)) return true;
            return false;
        }
        /// <summary>
        /// orientation is ignored, and the box is tested against world bounds as if it were
        /// axis-aligned; Unity turns the box.
        /// </summary>
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int mask = AllLayers)
        {
            var box = new Bounds(center, halfExtents * 2);
            return Candidates(mask, QueryTriggerInteraction.UseGlobal).Where(c => c.bounds.Intersects(box)).ToArray();
        }

        // ---- the fixed step: rigidbodies, collisions and triggers ----
        internal static void Step()
        {
            float dt = Time.fixedDeltaTime;
            Collider[] all = All().ToArray();
            foreach (Rigidbody rb in Engine.LiveObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<Rigidbody>()).ToArray())
            {
                if (rb.destroyed || rb.isKinematic) continue;
                if (rb.useGravity) rb.velocity += gravity * dt;
                rb.velocity *= Mathf.Clamp01(1 - rb.drag * dt);
                Collider[] own = rb.GetComponentsInChildren<Collider>().Where(c => c.Live && !c.isTrigger).ToArray();
                // bodies already inside one another (spawned together) move apart freely
                var inside = new HashSet<Collider>(all.Where(o => o.attachedRigidbody != null && o.attachedRigidbody != rb && !o.attachedRigidbody.isKinematic && own.Any(m => m.bounds.Intersects(o.bounds))));
                rb.transform.position += rb.velocity * dt;
                bool Solid(Collider other) => !other.isTrigger && other.Live && other.attachedRigidbody != rb && !other.transform.IsChildOf(rb.transform);
                var touching = new HashSet<Collider>();
                foreach (Collider mine in own)
                    foreach (Collider other in all)
                        if (Solid(other) && !inside.Contains(other) && mine.bounds.Intersects(other.bounds)) touching.Add(other);
                Vector3 middle = own.Length > 0 ? own[0].bounds.center : rb.transform.position;
                foreach (Collider other in touching)
                {
                    Vector3 normal = (middle - other.bounds.ClosestPoint(middle)).normalized;
                    var hit = new Collision { collider = other, relativeVelocity = rb.velocity, contacts = new[] { new ContactPoint { point = other.bounds.ClosestPoint(middle), normal = normal, otherCollider = other } } };
                    bool first = rb.contacts.Add(other);
                    Send(rb.gameObject, first ? "OnCollisionEnter" : "OnCollisionStay", hit);
                    if (own.Length > 0)
                        Send(other.gameObject, first ? "OnCollisionEnter" : "OnCollisionStay", new Collision { collider = own[0], relativeVelocity = -rb.velocity, contacts = hit.contacts });
                }
                // a body that meets a solid collider stays where it was: it rests on the ground
                // and slides on it: its level move stays unless that runs into something
                if (touching.Count > 0)
                {
                    rb.transform.position -= rb.velocity * dt;
                    Vector3 level = new Vector3(rb.velocity.x, 0, rb.velocity.z) * dt;
                    rb.transform.position += level;
                    if (own.Any(mine => all.Any(other => Solid(other) && new Bounds(mine.bounds.center + 0.05f * Vector3.up, mine.bounds.size).Intersects(other.bounds))))
                        rb.transform.position -= level;
                    // Any contact zeroes the velocity, so PhysicMaterial bounciness and friction
                    // play no part; Unity's solver uses them.
                    rb.velocity = Vector3.zero;
                }
                foreach (Collider gone in rb.contacts.Where(c => !touching.Contains(c)).ToArray())
                {
                    rb.contacts.Remove(gone);
                    if (gone) Send(rb.gameObject, "OnCollisionExit", new Collision { collider = gone, contacts = new ContactPoint[0] });
                }
            }
            Triggers(all);
        }

        static void Triggers(Collider[] all)
        {
            var movers = all.Where(c => c is CharacterController || c.attachedRigidbody != null).ToArray();
            var now = new HashSet<(Collider, Collider)>();
            foreach (Collider m in movers)
                foreach (Collider o in all)
                {
                    if (o == m || (!m.isTrigger && !o.isTrigger)) continue;
                    if (o.attachedRigidbody != null && m.attachedRigidbody == o.attachedRigidbody) continue;
                    var key = m.id < o.id ? (m, o) : (o, m);
                    if (now.Contains(key) || !m.bounds.Intersects(o.bounds)) continue;
                    now.Add(key);
                }
            foreach (var key in now)
            {
                bool stay = triggerPairs.ContainsKey(key);
                triggerPairs[key] = true;
                string msg = stay ? "OnTriggerStay" : "OnTriggerEnter";
                SendTrigger(key.Item1, key.Item2, msg);
                SendTrigger(key.Item2, key.Item1, msg);
            }
            foreach (var key in triggerPairs.Keys.Where(k => !now.Contains(k)).ToArray())
            {
                triggerPairs.Remove(key);
                if (key.Item1.Live && key.Item2.Live)
                {
                    SendTrigger(key.Item1, key.Item2, "OnTriggerExit");
                    SendTrigger(key.Item2, key.Item1, "OnTriggerExit");
                }
            }
        }

        static void SendTrigger(Collider self, Collider other, string msg)
        {
            if (!self.Live || !other.Live) return;
            Send(self.gameObject, msg, other);
            Rigidbody rb = self.attachedRigidbody;
            if (rb != null && rb.gameObject != self.gameObject) Send(rb.gameObject, msg, other);
        }

        static void Send(GameObject go, string msg, object arg)
        {
            foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
            {
                // Disabled scripts are skipped; Unity also sends collision and trigger messages to
                // disabled MonoBehaviours.
                if (!mb.isActiveAndEnabled) continue;
                object r = Messages.Call(mb, msg, arg);
                if (r is System.Collections.IEnumerator e) mb.StartCoroutine(e);
            }
        }
    }
}
