// Stand-in for the Unity engine, which no registry serves: a plain physics of axis-aligned boxes
// at their objects' world positions, enough for the scripts' bodies, contacts, rays and ground
// checks. Spin is not simulated.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum RigidbodyConstraints
    {
        None = 0, FreezeAll = 126
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public RigidbodyConstraints constraints;
        internal Vector3 force;

        // Applied at the next step over the frame's time, as Unity's default mode does on a body of mass 1.
        public void AddForce(Vector3 force) => this.force += force;

        // Spin is not simulated, and nothing reads it back.
        public void AddTorque(Vector3 torque)
        {
        }
    }

    public abstract class Collider : Component
    {
        public bool isTrigger;

        public abstract Bounds bounds { get; }
        internal bool hasBody => GetComponent<Rigidbody>() != null;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center, size = Vector3.one;

        public override Bounds bounds => new Bounds(transform.position + center, size);
    }

    public class CapsuleCollider : Collider
    {
        // Unity's default capsule: radius 0.5, height 2, centred on the object.
        public override Bounds bounds => new Bounds(transform.position, new Vector3(1, 2, 1));
    }

    public class Collision
    {
        public GameObject gameObject;
        public Rigidbody rigidbody;
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Collider collider;
        public Transform transform => collider.transform;
    }

    public static class LayerMask
    {
        // Numbered as first asked for, as the project's layer settings would list them.
        private static readonly List<string> _layers = new List<string> { "Default" };

        public static int NameToLayer(string layerName)
        {
            if (!_layers.Contains(layerName))
            {
                _layers.Add(layerName);
            }
            return _layers.IndexOf(layerName);
        }

        public static int GetMask(params string[] layerNames) => layerNames.Aggregate(0, (mask, name) => mask | 1 << NameToLayer(name));
    }

    public class Camera : Component
    {
        // A 60 degree view at 16:9.
        private const float TanHalfHeight = 0.57735f, Aspect = 16 / 9f;

        public Ray ViewportPointToRay(Vector3 pos) => new Ray(transform.position, transform.rotation * new Vector3((pos.x - 0.5f) * 2 * TanHalfHeight * Aspect, (pos.y - 0.5f) * 2 * TanHalfHeight, 1));
    }

    public static class Physics
    {
        private const float Gravity = 9.81f, Touching = 1e-4f;
        private static HashSet<(Collider, Collider)> _touching = new HashSet<(Collider, Collider)>();

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo) => Raycast(new Ray(origin, direction), out hitInfo);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo) => Raycast(ray, out hitInfo, float.PositiveInfinity);

        /// <summary>The nearest collider along the ray; one that holds the ray's start is seen past.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            foreach (Collider c in Colliders())
            {
                Bounds b = c.bounds;
                float near = 0, far = maxDistance;
                if (SqrDistance(b, ray.origin) > 0
                    && Slab(ray.origin.x, ray.direction.x, b.min.x, b.max.x, ref near, ref far)
                    && Slab(ray.origin.y, ray.direction.y, b.min.y, b.max.y, ref near, ref far)
                    && Slab(ray.origin.z, ray.direction.z, b.min.z, b.max.z, ref near, ref far))
                {
                    hitInfo = new RaycastHit { point = ray.GetPoint(near), collider = c };
                    maxDistance = near;
                }
            }
            return hitInfo.collider != null;
        }

        /// <summary>Whether spheres of radius along start to end, no further apart than the radius, touch those layers.</summary>
        public static bool CheckCapsule(Vector3 start, Vector3 end, float radius, int layerMask)
        {
            int steps = (int)MathF.Ceiling((end - start).magnitude / radius) + 1;
            foreach (Collider c in Colliders().Where(c => (layerMask & 1 << c.gameObject.layer) != 0))
            {
                for (int i = 0; i <= steps; i++)
                {
                    if (SqrDistance(c.bounds, start + (end - start) * ((float)i / steps)) <= radius * radius)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Moves the bodies, lifts them out of the ground (solid colliders with no body), then sends
        /// the messages for contacts that have just begun.
        /// </summary>
        internal static void Simulate()
        {
            List<Collider> all = Colliders();
            List<Collider> ground = all.FindAll(c => !c.isTrigger && !c.hasBody);
            foreach (Rigidbody rb in Engine.Scene().Select(o => o.GetComponent<Rigidbody>()).Where(rb => rb != null))
            {
                if (rb.constraints == RigidbodyConstraints.FreezeAll)
                {
                    rb.velocity = rb.force = Vector3.zero;
                    continue;
                }
                rb.velocity += rb.force * Time.deltaTime - Vector3.up * (Gravity * Time.deltaTime);
                rb.force = Vector3.zero;
                rb.transform.position += rb.velocity * Time.deltaTime;
                foreach (Collider c in all.Where(c => c.gameObject == rb.gameObject && !c.isTrigger))
                {
                    ground.ForEach(g => PushOut(rb, c.bounds, g.bounds));
                }
            }
            var touching = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < all.Count; i++)
            {
                for (int j = i + 1; j < all.Count; j++)
                {
                    Collider a = all[i], b = all[j];
                    if (a.gameObject == b.gameObject || !(a.hasBody || b.hasBody) || !Touch(a.bounds, b.bounds))
                    {
                        continue;
                    }
                    // Only a contact that has just begun sends its message.
                    touching.Add((a, b));
                    if (_touching.Contains((a, b)))
                    {
                        continue;
                    }
                    if (a.isTrigger || b.isTrigger)
                    {
                        Engine.SendAll(a.gameObject, "OnTriggerEnter", b);
                        Engine.SendAll(b.gameObject, "OnTriggerEnter", a);
                    } else
                    {
                        Engine.SendAll(a.gameObject, "OnCollisionEnter", new Collision { gameObject = b.gameObject, rigidbody = b.GetComponent<Rigidbody>() });
                        Engine.SendAll(b.gameObject, "OnCollisionEnter", new Collision { gameObject = a.gameObject, rigidbody = a.GetComponent<Rigidbody>() });
                    }
                }
            }
            _touching = touching;
        }

        private static List<Collider> Colliders() => Engine.Scene().SelectMany(o => o.components).OfType<Collider>().ToList();

        private static float SqrDistance(Bounds b, Vector3 p)
        {
            var nearest = new Vector3(Mathf.Clamp(p.x, b.min.x, b.max.x), Mathf.Clamp(p.y, b.min.y, b.max.y), Mathf.Clamp(p.z, b.min.z, b.max.z));
            return (p - nearest).sqrMagnitude;
        }

        private static bool Touch(Bounds a, Bounds b) =>
            a.min.x <= b.max.x + Touching && b.min.x <= a.max.x + Touching
            && a.min.y <= b.max.y + Touching && b.min.y <= a.max.y + Touching
            && a.min.z <= b.max.z + Touching && b.min.z <= a.max.z + Touching;

        // Narrows [near, far] to where the ray lies between min and max on one axis.
        private static bool Slab(float origin, float direction, float min, float max, ref float near, ref float far)
        {
            if (MathF.Abs(direction) < 1e-9f)
            {
                return origin >= min && origin <= max;
            }
            float t1 = (min - origin) / direction, t2 = (max - origin) / direction;
            near = MathF.Max(near, MathF.Min(t1, t2));
            far = MathF.Min(far, MathF.Max(t1, t2));
            return near <= far;
        }

        /// <summary>
        /// Moves the body out of the ground along the axis of least overlap and stops it on that
        /// axis; on top of the ground, friction also slows it to a stop.
        /// </summary>
        private static void PushOut(Rigidbody rb, Bounds b, Bounds g)
        {
            Vector3 up = g.max - b.min, down = b.max - g.min;
            float x = MathF.Min(up.x, down.x), y = MathF.Min(up.y, down.y), z = MathF.Min(up.z, down.z);
            if (x <= 0 || y <= 0 || z <= 0)
            {
                return;
            }
            Vector3 p = rb.transform.position, v = rb.velocity;
            if (y <= x && y <= z)
            {
                p.y += up.y < down.y ? up.y : -down.y;
                v.y = 0;
                float speed = MathF.Sqrt(v.x * v.x + v.z * v.z), slowed = MathF.Max(0, speed - Gravity * Time.deltaTime);
                if (up.y < down.y)
                {
                    v.x = speed > 0 ? v.x * slowed / speed : 0;
                    v.z = speed > 0 ? v.z * slowed / speed : 0;
                }
            } else if (x <= z)
            {
                p.x += up.x < down.x ? up.x : -down.x;
                v.x = 0;
            } else
            {
                p.z += up.z < down.z ? up.z : -down.z;
                v.z = 0;
            }
            rb.transform.position = p;
            rb.velocity = v;
        }
    }
}
