// Part of the engine stand-in (not Unity): physics with boxes only. Colliders, the character controller,
// rigidbodies that fall and rest on boxes, ray casts, box overlaps, trigger contacts and layer masks.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    public struct LayerMask
    {
        static readonly string[] Names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", "Player", "Interactable" };
        int _mask;
        public int value { get => _mask; set => _mask = value; }
        public static implicit operator int(LayerMask m) => m._mask;
        public static implicit operator LayerMask(int v) => new LayerMask { _mask = v };
        public static int NameToLayer(string layerName) => layerName == null ? -1 : Array.IndexOf(Names, layerName);
        public static int GetMask(params string[] layerNames)
        {
            int m = 0;
            foreach (var n in layerNames) { int l = NameToLayer(n); if (l >= 0) m |= 1 << l; }
            return m;
        }
    }

    // An oriented box: center, unit axes, half extents along them.
    internal struct Box
    {
        public Vector3 c, h, a0, a1, a2;
        public Box(Vector3 center, Vector3 half, Quaternion r)
        {
            c = center; h = new Vector3(Mathf.Abs(half.x), Mathf.Abs(half.y), Mathf.Abs(half.z));
            a0 = r * Vector3.right; a1 = r * Vector3.up; a2 = r * Vector3.forward;
        }
        Vector3 A(int i) => i == 0 ? a0 : i == 1 ? a1 : a2;
        float H(int i) => i == 0 ? h.x : i == 1 ? h.y : h.z;
        float Radius(Vector3 l) => h.x * Mathf.Abs(Vector3.Dot(a0, l)) + h.y * Mathf.Abs(Vector3.Dot(a1, l)) + h.z * Mathf.Abs(Vector3.Dot(a2, l));

        public void Bounds(out Vector3 min, out Vector3 max)
        {
            var e = new Vector3(Radius(Vector3.right), Radius(Vector3.up), Radius(Vector3.forward));
            min = c - e; max = c + e;
        }

        public bool Contains(Vector3 p)
        {
            var d = p - c;
            for (int i = 0; i < 3; i++) if (Mathf.Abs(Vector3.Dot(d, A(i))) >= H(i)) return false;
            return true;
        }

        // Slab test in the box's frame; d is a unit direction.
        public bool Cast(Vector3 o, Vector3 d, out float t, out Vector3 normal)
        {
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            var p = o - c; t = 0f; normal = Vector3.zero;
            for (int i = 0; i < 3; i++)
            {
                var a = A(i);
                float e = Vector3.Dot(p, a), f = Vector3.Dot(d, a), hh = H(i);
                if (Mathf.Abs(f) < 1e-9f) { if (e < -hh || e > hh) return false; continue; }
                float t1 = (-hh - e) / f, t2 = (hh - e) / f;
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > tmin) { tmin = t1; normal = f > 0f ? -a : a; }
                if (t2 < tmax) tmax = t2;
                if (tmin > tmax) return false;
            }
            t = tmin;
            return tmin >= 0f;
        }

        // Separating axis test.
        public static bool Overlap(Box a, Box b)
        {
            var d = b.c - a.c;
            bool Apart(Vector3 l) => Mathf.Abs(Vector3.Dot(d, l)) > a.Radius(l) + b.Radius(l) + 1e-6f;
            for (int i = 0; i < 3; i++) if (Apart(a.A(i)) || Apart(b.A(i))) return false;
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                {
                    var l = Vector3.Cross(a.A(i), b.A(j));
                    if (l.sqrMagnitude > 1e-8f && Apart(l.normalized)) return false;
                }
            return true;
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (var t = transform; t != null; t = t.parent)
                {
                    var rb = t.gameObject.GetComponent<Rigidbody>();
                    if (rb != null) return rb;
                }
                return null;
            }
        }
        internal virtual bool GetBox(out Box box) { box = default; return false; } // a bare Collider has no shape
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override bool GetBox(out Box box)
        {
            box = new Box(transform.TransformPoint(center), Vector3.Scale(size, transform.lossyScale) * 0.5f, transform.rotation);
            return true;
        }
    }

    public class CharacterController : Collider
    {
        public Vector3 center { get; set; }
        public float height { get; set; } = 2f;
        public float radius { get; set; } = 0.5f;
        public bool isGrounded { get; private set; }

        internal override bool GetBox(out Box box)
        {
            // The controller is an upright axis-aligned box of half size radius, height/2 and
            // radius that ignores the transform's rotation and scale, unlike Unity's capsule,
            // which scales with the transform.
            box = new Box(transform.position + center, new Vector3(radius, height * 0.5f, radius), Quaternion.identity);
            return true;
        }

        // Moves freely (walls do not block) and stands on the top of a solid box the bottom reaches.
        public void Move(Vector3 motion)
        {
            if (!enabled || !gameObject.activeInHierarchy)
            {
                Debug.LogWarning("CharacterController.Move called on inactive controller");
                return;
            }
            // Only landing is handled: slope limit, step offset and wall contacts take no part,
            // and Move returns no CollisionFlags as Unity's does.
            GetBox(out var b);
            b.Bounds(out var min, out var max);
            isGrounded = Physics.Ground(Physics.Colliders(), min, max, motion, transform, out float top);
            if (isGrounded) motion.y = top - min.y;
            transform.position += motion;
        }
    }

    public class Rigidbody : Component
    {
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public float mass { get; set; } = 1f;
        public Vector3 linearVelocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        internal Vector3 _dv, _accel; // applied at the next step, as Unity does

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Force: _accel += force / mass; break;
                case ForceMode.Acceleration: _accel += force; break;
                case ForceMode.Impulse: _dv += force / mass; break;
                case ForceMode.VelocityChange: _dv += force; break;
            }
        }
    }

    public struct RaycastHit
    {
        internal Collider _collider;
        public Collider collider => _collider;
        public Transform transform
        {
            get
            {
                if (_collider == null) return null;
                var rb = _collider.attachedRigidbody;
                return rb != null ? rb.transform : _collider.transform;
            }
        }
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
    }

    public static partial class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2, DefaultRaycastLayers = ~IgnoreRaycastLayer, AllLayers = ~0;
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        const float Skin = 0.01f;
        static readonly Dictionary<(int, int), (Collider a, Collider b)> _contacts = new();

        internal static void Reset()
        {
            _contacts.Clear();
            gravity = new Vector3(0f, -9.81f, 0f);
        }

        internal static List<Collider> Colliders() => Engine.Live().Where(g => g.activeInHierarchy)
            .SelectMany(g => g._components.OfType<Collider>()).Where(c => !c._destroyed && c.enabled).ToList();

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
            => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default;
            var d = direction.normalized;
            if (d.sqrMagnitude == 0f) return false;
            bool found = false;
            foreach (var c in Colliders())
            {
                if (((1 << c.gameObject.layer) & layerMask) == 0 || !c.GetBox(out var box) || box.Contains(origin)) continue;
                if (box.Cast(origin, d, out float t, out var n) && t <= maxDistance && (!found || t < hitInfo.distance))
                {
                    hitInfo = new RaycastHit { _collider = c, point = origin + d * t, normal = n, distance = t };
                    found = true;
                }
            }
            return found;
        }

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = AllLayers)
        {
            var q = new Box(center, halfExtents, orientation);
            return Colliders().Where(c => ((1 << c.gameObject.layer) & layerMask) != 0 && c.GetBox(out var b) && Box.Overlap(q, b)).ToArray();
        }

        // The highest top face of a solid box (outside `self`) that a box [min,max] moving by delta reaches from above.
        internal static bool Ground(List<Collider> colliders, Vector3 min, Vector3 max, Vector3 delta, Transform self, out float top)
        {
            top = float.NegativeInfinity;
            if (delta.y > 0f) return false;
            float b0 = min.y, b1 = min.y + delta.y;
            foreach (var c in colliders)
            {
                if (c.isTrigger || c.transform.IsChildOf(self) || !c.GetBox(out var box)) continue;
                box.Bounds(out var lo, out var hi);
                if (b0 < hi.y - Skin || b1 > hi.y + Skin || hi.y <= top) continue;
                if (min.x + delta.x > hi.x || max.x + delta.x < lo.x || min.z + delta.z > hi.z || max.z + delta.z < lo.z) continue;
                top = hi.y;
            }
            return top > float.NegativeInfinity;
        }

        internal static void Simulate(float dt)
        {
            var bodies = Engine.Live().Where(g => g.activeInHierarchy)
                .SelectMany(g => g._components.OfType<Rigidbody>()).Where(r => !r._destroyed).ToList();
            var colliders = Colliders();
            foreach (var rb in bodies) Step(rb, dt, colliders);
            Contacts(colliders);
        }

        /// <summary>
        /// Bodies only come to rest on box tops; they pass sideways through walls and through one
        /// another and never bounce or roll, unlike Unity's solver.
        /// </summary>
        static void Step(Rigidbody rb, float dt, List<Collider> colliders)
        {
            var dv = rb._dv + rb._accel * dt;
            rb._dv = rb._accel = Vector3.zero;
            if (rb.isKinematic) return;
            rb.linearVelocity += dv + (rb.useGravity ? gravity * dt : Vector3.zero);
            var t = rb.transform;
            var w = rb.angularVelocity;
            if (w.sqrMagnitude > 0f) t.rotation = Quaternion.AngleAxis(w.magnitude * dt * Mathf.Rad2Deg, w.normalized) * t.rotation;

            Vector3 min = t.position, max = t.position;
            bool any = false;
            foreach (var c in colliders)
            {
                if (c.isTrigger || c.attachedRigidbody != rb || !c.GetBox(out var box)) continue;
                box.Bounds(out var lo, out var hi);
                if (!any) { min = lo; max = hi; any = true; continue; }
                min = new Vector3(Mathf.Min(min.x, lo.x), Mathf.Min(min.y, lo.y), Mathf.Min(min.z, lo.z));
                max = new Vector3(Mathf.Max(max.x, hi.x), Mathf.Max(max.y, hi.y), Mathf.Max(max.z, hi.z));
            }
            // A body that starts inside a solid box with its centre above the top is pushed out onto the top, as in Unity.
            float centre = (min.y + max.y) * 0.5f;
            if (Ground(colliders, new Vector3(min.x, centre, min.z), max, new Vector3(0f, min.y - centre, 0f), t, out float lift) && lift > min.y)
            {
                t.position += Vector3.up * (lift - min.y);
                min.y = lift;
            }
            var delta = rb.linearVelocity * dt;
            if (Ground(colliders, min, max, delta, t, out float top))
            {
                delta.y = top - min.y;
                // Landing zeroes the whole velocity, horizontal part included, and all spin, where
                // in Unity the solver and friction decide what remains.
                rb.linearVelocity = Vector3.zero;
                rb.angularVelocity = Vector3.zero;
            }
            t.position += delta;
        }

        static bool Moves(Collider c) => c.attachedRigidbody != null || c is CharacterController || c.GetComponent<CharacterController>() != null;

        static void Contacts(List<Collider> colliders)
        {
            var list = new List<(Collider c, Box b)>();
            foreach (var c in colliders) if (c.GetBox(out var b)) list.Add((c, b));
            var now = new Dictionary<(int, int), (Collider a, Collider b)>();
            for (int i = 0; i < list.Count; i++)
                for (int j = i + 1; j < list.Count; j++)
                {
                    var (a, ba) = list[i];
                    var (b, bb) = list[j];
                    // Only pairs that include a trigger are tracked, so OnCollisionEnter,
                    // OnCollisionStay and OnCollisionExit are never sent, unlike Unity, which
                    // sends them for touching solid colliders with a rigidbody.
                    if (!a.isTrigger && !b.isTrigger || a.gameObject == b.gameObject) continue;
                    var ra = a.attachedRigidbody;
                    if (ra != null && ra == b.attachedRigidbody) continue;
                    if (!Moves(a) && !Moves(b) || !Box.Overlap(ba, bb)) continue;
                    now[a._id < b._id ? (a._id, b._id) : (b._id, a._id)] = (a, b);
                }
            // As in Unity, a collider disabled, deactivated or destroyed while it overlaps sends no exit.
            bool Present(Collider c) => c && c.enabled && c.gameObject.activeInHierarchy;
            foreach (var kv in _contacts.ToList())
                if (!now.ContainsKey(kv.Key))
                {
                    _contacts.Remove(kv.Key);
                    if (Present(kv.Value.a) && Present(kv.Value.b)) Notify("OnTriggerExit", kv.Value);
                }
            // Only enter and exit messages are sent; OnTriggerStay, which Unity sends on every
            // physics step while a pair overlaps, is never sent here.
            foreach (var kv in now)
                if (_contacts.TryAdd(kv.Key, kv.Value)) Notify("OnTriggerEnter", kv.Value);
        }

        static void Notify(string message, (Collider a, Collider b) pair)
        {
            Send(message, pair.a, pair.b);
            Send(message, pair.b, pair.a);
        }

        // To every script on the collider's object and on its rigidbody's object (Unity also sends to disabled scripts).
        static void Send(string message, Collider self, Collider other)
        {
            var targets = new List<GameObject> { self.gameObject };
            var rb = self.attachedRigidbody;
            if (rb != null && rb.gameObject != self.gameObject) targets.Add(rb.gameObject);
            foreach (var g in targets)
            {
                if (!g || !g.activeInHierarchy) continue;
                foreach (var m in g._components.OfType<MonoBehaviour>().ToList())
                    if (m) Engine.Send(m, message, other);
            }
        }
    }
}
