// Stand-in for the Unity engine (UnityEngine): plain physics. Gravity and integration of
// rigidbodies, bodies resting on a terrain's top, and overlap enter/exit messages between colliders.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Steps simplified rigid bodies. Each step adds gravity (when used) and drag to every
    /// non-kinematic body on an active object, then moves and turns it, and lifts it onto the flat
    /// top of any terrain it has sunk into. It then tests all enabled colliders pairwise, as
    /// oriented boxes or spheres, to send enter and exit messages.
    /// </summary>
    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

    public class Rigidbody : Component
    {
        public float mass = 1f;
        public float drag = 0f;
        public float angularDrag = 0.05f;
        public bool useGravity = true;
        public bool isKinematic;
        public bool detectCollisions = true;
        /// <summary>Metres per second.</summary>
        public Vector3 velocity;
        /// <summary>Radians per second.</summary>
        public Vector3 angularVelocity;

        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
        public void MovePosition(Vector3 p) => position = p;
        public void MoveRotation(Quaternion q) => rotation = q;

        static Vector3 Change(Vector3 v, float mass, ForceMode mode) => mode switch
        {
            ForceMode.Force => v / mass * Time.fixedDeltaTime,
            ForceMode.Acceleration => v * Time.fixedDeltaTime,
            ForceMode.Impulse => v / mass,
            _ => v,
        };

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (!isKinematic) velocity += Change(force, mass, mode);
        }

        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            // Torque is divided by mass here, while Unity scales it by the body's inertia tensor.
            if (!isKinematic) angularVelocity += Change(torque, mass, mode);
        }

        /// <summary>Pushes away from the centre, fading to nothing at the radius.</summary>
        public void AddExplosionForce(float force, Vector3 center, float radius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
        {
            // upwardsModifier is ignored here; in Unity it moves the apparent explosion point
            // below the body so that the push lifts it.
            Vector3 d = position - center;
            float dist = d.magnitude;
            if (dist >= radius || dist < 1e-5f) return;
            AddForce(d / dist * force * (1f - dist / radius), mode);
        }
    }

    /// <summary>
    /// Only the other object and its collider are given here; Unity's Collision also carries
    /// contact points, impulse and relative velocity.
    /// </summary>
    public class Collision
    {
        public GameObject gameObject;
        public Collider collider;
    }

    public abstract class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        internal abstract Physics.Shape Shape();
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        internal override Physics.Shape Shape()
        {
            Vector3 s = transform.lossyScale;
            Quaternion r = transform.rotation;
            return new Physics.Shape
            {
                center = transform.TransformPoint(center),
                axes = new[] { r * Vector3.right, r * Vector3.up, r * Vector3.forward },
                half = new Vector3(Math.Abs(s.x * size.x), Math.Abs(s.y * size.y), Math.Abs(s.z * size.z)) / 2f,
            };
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        internal override Physics.Shape Shape()
        {
            Vector3 s = transform.lossyScale;
            return new Physics.Shape
            {
                center = transform.TransformPoint(center),
                radius = radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z))),
            };
        }
    }

    /// <summary>A flat top over the terrain's footprint (terrainData.size from the object's position).</summary>
    public class TerrainCollider : Collider
    {
        /// <summary>
        /// The terrain is a flat box from its position up to size.y, not the heightmap that Unity
        /// collides against.
        /// </summary>
        internal Vector3 Size => GetComponent<Terrain>().terrainData.size;
        internal override Physics.Shape Shape() => new Physics.Shape
        {
            center = transform.position + Size / 2f,
            axes = new[] { Vector3.right, Vector3.up, Vector3.forward },
            half = Size / 2f,
        };
    }

    public class TerrainData : Object
    {
        public Vector3 size;
    }

    public class Terrain : Behaviour
    {
        public TerrainData terrainData;
    }

    public static class Physics
    {
        internal static Vector3 gravity = new Vector3(0, -9.81f, 0);
        /// <summary>Touching pairs of the last step, in the order the colliders were found.</summary>
        internal static readonly List<(Collider, Collider)> contacts = new List<(Collider, Collider)>();

        internal class Shape
        {
            public Vector3 center, half;
            public Vector3[] axes;
            public float radius;
            public bool IsSphere => axes == null;

            public Vector3 Min()
            {
                if (IsSphere) return center - Vector3.one * radius;
                Vector3 e = Vector3.zero;
                for (int i = 0; i < 3; i++)
                {
                    float h = i == 0 ? half.x : i == 1 ? half.y : half.z;
                    e += new Vector3(Math.Abs(axes[i].x), Math.Abs(axes[i].y), Math.Abs(axes[i].z)) * h;
                }
                return center - e;
            }

            Vector3 Closest(Vector3 p)
            {
                Vector3 d = p - center, q = center;
                for (int i = 0; i < 3; i++)
                {
                    float h = i == 0 ? half.x : i == 1 ? half.y : half.z;
                    q += axes[i] * Mathf.Clamp(Vector3.Dot(d, axes[i]), -h, h);
                }
                return q;
            }

            float Radius(Vector3 axis) =>
                Math.Abs(Vector3.Dot(axes[0], axis)) * half.x + Math.Abs(Vector3.Dot(axes[1], axis)) * half.y + Math.Abs(Vector3.Dot(axes[2], axis)) * half.z;

            public bool Overlaps(Shape o)
            {
                if (IsSphere && o.IsSphere) return (center - o.center).magnitude <= radius + o.radius;
                if (IsSphere) return o.Overlaps(this);
                if (o.IsSphere) return (Closest(o.center) - o.center).magnitude <= o.radius;
                var tests = axes.Concat(o.axes).ToList();
                foreach (var a in axes) foreach (var b in o.axes) tests.Add(Vector3.Cross(a, b));
                Vector3 t = o.center - center;
                foreach (var axis in tests)
                {
                    if (axis.sqrMagnitude < 1e-8f) continue;
                    Vector3 n = axis.normalized;
                    if (Math.Abs(Vector3.Dot(t, n)) > Radius(n) + o.Radius(n)) return false;
                }
                return true;
            }
        }

        static IEnumerable<GameObject> Active() => Engine.sceneObjects.ToList().Where(g => !g.destroyed && g.activeInHierarchy);

        internal static void Step(float dt)
        {
            var all = Active().ToList();
            var terrains = all.SelectMany(g => g.GetComponents<TerrainCollider>()).Where(t => t.enabled).ToList();
            foreach (var rb in all.SelectMany(g => g.GetComponents<Rigidbody>()).Where(r => !r.isKinematic).ToList())
            {
                if (rb.useGravity) rb.velocity += gravity * dt;
                rb.velocity *= 1f / (1f + rb.drag * dt);
                rb.angularVelocity *= 1f / (1f + rb.angularDrag * dt);
                rb.position += rb.velocity * dt;
                Vector3 w = rb.angularVelocity * dt;
                float angle = w.magnitude;
                if (angle > 1e-7f)
                {
                    Vector3 a = w / angle * (float)Math.Sin(angle / 2);
                    rb.rotation = (new Quaternion(a.x, a.y, a.z, (float)Math.Cos(angle / 2)) * rb.rotation).Normalized();
                }
                // Bodies are never pushed apart from each other here, only lifted onto terrain
                // tops, while Unity resolves every contact between solid colliders.
                Rest(rb, terrains, dt);
            }
            Contacts(all);
        }

        /// <summary>A body over a terrain's footprint whose solid colliders dip just below its top is lifted onto it.</summary>
        static void Rest(Rigidbody rb, List<TerrainCollider> terrains, float dt)
        {
            var solid = rb.GetComponentsInChildren<Collider>().Where(c => c.enabled && !c.isTrigger && !(c is TerrainCollider)).ToList();
            if (solid.Count == 0) return;
            float bottom = solid.Min(c => c.Shape().Min().y);
            Vector3 p = rb.position;
            foreach (var t in terrains)
            {
                Vector3 o = t.transform.position, s = t.Size;
                float top = o.y + s.y;
                if (p.x < o.x || p.x > o.x + s.x || p.z < o.z || p.z > o.z + s.z || bottom >= top || bottom < top - 1f) continue;
                rb.position = p + new Vector3(0, top - bottom, 0);
                Vector3 v = rb.velocity;
                float keep = Math.Max(0f, 1f - 4f * dt);
                rb.velocity = new Vector3(v.x * keep, Math.Max(v.y, 0f), v.z * keep);
                rb.angularVelocity *= keep;
                return;
            }
        }

        static void Contacts(List<GameObject> all)
        {
            var colliders = all.SelectMany(g => g.GetComponents<Collider>())
                .Where(c => c.enabled && (c.attachedRigidbody == null || c.attachedRigidbody.detectCollisions)).ToList();
            var shapes = colliders.ToDictionary(c => c, c => c.Shape());
            var now = new List<(Collider, Collider)>();
            for (int i = 0; i < colliders.Count; i++)
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider a = colliders[i], b = colliders[j];
                    Rigidbody ra = a.attachedRigidbody, rb = b.attachedRigidbody;
                    if ((ra == null && rb == null) || ra == rb) continue;
                    if (shapes[a].Overlaps(shapes[b])) now.Add((a, b));
                }
            var before = new HashSet<(Collider, Collider)>(contacts);
            foreach (var (a, b) in now.Where(p => !before.Contains(p)).ToList())
            {
                if (a.isTrigger || b.isTrigger) { Tell(a, "OnTriggerEnter", b); Tell(b, "OnTriggerEnter", a); }
                else { Tell(a, "OnCollisionEnter", Hit(b)); Tell(b, "OnCollisionEnter", Hit(a)); }
            }
            var touching = new HashSet<(Collider, Collider)>(now);
            foreach (var (a, b) in contacts.Where(p => !touching.Contains(p)).ToList())
            {
                // Pairs that include a trigger send no exit message here, unlike Unity's
                // OnTriggerExit, and no Stay message is ever sent.
                if (a.destroyed || b.destroyed || a.isTrigger || b.isTrigger) continue;
                Tell(a, "OnCollisionExit", Hit(b)); Tell(b, "OnCollisionExit", Hit(a));
            }
            contacts.Clear();
            contacts.AddRange(now);
        }

        static Collision Hit(Collider c) => new Collision { gameObject = c.gameObject, collider = c };

        static void Tell(Collider to, string message, object arg)
        {
            if (!to.enabled || to.destroyed) return;
            Engine.Send(to.gameObject, message, arg);
            var rb = to.attachedRigidbody;
            if (rb != null && rb.gameObject != to.gameObject) Engine.Send(rb.gameObject, message, arg);
        }
    }
}
