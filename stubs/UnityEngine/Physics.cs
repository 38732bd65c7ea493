// Stand-in for the Unity engine's physics (UnityEngine): colliders as oriented boxes, ray and box
// queries, trigger messages, and bodies that move by their velocities and are carried by joints
// (no gravity, no collisions).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public abstract class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        internal abstract Vector3 LocalCenter { get; }
        internal abstract Vector3 LocalSize { get; }

        // The collider as a box in the world: centre, axes and half extents
        internal Vector3 Center => transform.TransformPoint(LocalCenter);
        internal Vector3[] Axes
        {
            get
            {
                Quaternion r = transform.rotation;
                return new[] { r * Vector3.right, r * Vector3.up, r * Vector3.forward };
            }
        }
        internal Vector3 HalfExtents
        {
            get
            {
                Vector3 s = Vector3.Scale(LocalSize * 0.5f, transform.lossyScale);
                return new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z));
            }
        }

        public Vector3 ClosestPoint(Vector3 position)
        {
            Vector3 center = Center, half = HalfExtents, result = center;
            Vector3[] axes = Axes;
            for (int i = 0; i < 3; i++)
            {
                float h = i == 0 ? half.x : i == 1 ? half.y : half.z;
                result += axes[i] * Mathf.Clamp(Vector3.Dot(position - center, axes[i]), -h, h);
            }
            return result;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        internal override Vector3 LocalCenter => center;
        internal override Vector3 LocalSize => size;
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        internal override Vector3 LocalCenter => center;
        /// <summary>
        /// The sphere is treated as a cube whose side is the diameter, so overlaps, raycasts and
        /// ClosestPoint reach into its corners, unlike Unity's round sphere.
        /// </summary>
        internal override Vector3 LocalSize => Vector3.one * radius * 2f;
    }

    public class Rigidbody : Component
    {
        /// <summary>
        /// Step uses none of useGravity, detectCollisions, mass or maxAngularVelocity, so no
        /// gravity and no angular speed limit apply; Unity pulls bodies with gravity and clamps
        /// angular speed to maxAngularVelocity.
        /// </summary>
        public bool isKinematic, useGravity = true, detectCollisions = true;
        public float mass = 1f, maxAngularVelocity = 7f;
        public Vector3 velocity, angularVelocity;

        /// <summary>
        /// Empty here; Unity recomputes the inertia tensor from the colliders.
        /// </summary>
        public void ResetInertiaTensor() { }
    }

    public class Joint : Component
    {
        public Rigidbody connectedBody;
        public bool enablePreprocessing = true;
        internal Rigidbody heldBody;
        internal Vector3 heldPosition;
        internal Quaternion heldRotation;
    }

    public class FixedJoint : Joint { }

    public class SpringJoint : Joint
    {
        /// <summary>
        /// Step uses none of these, so a SpringJoint holds its body as rigidly as a FixedJoint; in
        /// Unity it pulls with a spring force between the distances.
        /// </summary>
        public float spring, damper, minDistance, maxDistance;
    }

    public static class Physics
    {
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        // What is to be destroyed at the end of the frame is no longer queried
        static Collider[] Colliders() => Host.objects.Where(o => o.activeInHierarchy && !o.Doomed).SelectMany(o => o.components.OfType<Collider>()).Where(c => c.enabled && !c.doomed).ToArray();

        internal static void Step()
        {
            var active = Host.objects.Where(o => o.activeInHierarchy).ToArray();
            foreach (var body in active.SelectMany(o => o.components.OfType<Rigidbody>()).ToArray())
            {
                if (body.isKinematic)
                    continue;
                body.transform.position += body.velocity * Time.deltaTime;
                float speed = body.angularVelocity.magnitude;
                if (speed > 0)
                    body.transform.rotation = Quaternion.AngleAxis(speed * Time.deltaTime * Mathf.Rad2Deg, body.angularVelocity) * body.transform.rotation;
            }
            // A joint carries its connected body with the pose it had to the joint's body when they joined
            foreach (var joint in active.SelectMany(o => o.components.OfType<Joint>()).ToArray())
            {
                if (!joint.connectedBody)
                    continue;
                Transform own = joint.transform, held = joint.connectedBody.transform;
                if (joint.heldBody != joint.connectedBody)
                {
                    joint.heldBody = joint.connectedBody;
                    joint.heldPosition = own.InverseTransformPoint(held.position);
                    joint.heldRotation = Quaternion.Inverse(own.rotation) * held.rotation;
                }
                held.position = own.TransformPoint(joint.heldPosition);
                held.rotation = own.rotation * joint.heldRotation;
            }
            UpdateTriggers();
        }

        static void UpdateTriggers()
        {
            var colliders = Colliders();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < colliders.Length; i++)
                for (int j = i + 1; j < colliders.Length; j++)
                {
                    Collider a = colliders[i], b = colliders[j];
                    // No Rigidbody is needed for trigger messages here; Unity sends them only when
                    // at least one of the two has a Rigidbody.
                    if ((a.isTrigger || b.isTrigger) && a.gameObject != b.gameObject && Overlap(a.Center, a.Axes, a.HalfExtents, b))
                        now.Add((a, b));
                }
            foreach (var pair in now.Except(touching).ToArray())
                Message(pair, "OnTriggerEnter");
            foreach (var pair in touching.Except(now).ToArray())
                if (pair.Item1 && pair.Item2)
                    Message(pair, "OnTriggerExit");
            touching = now;
        }

        static void Message((Collider, Collider) pair, string message)
        {
            foreach (var script in pair.Item1.gameObject.components.ToArray())
                Host.Send(script, message, pair.Item2);
            foreach (var script in pair.Item2.gameObject.components.ToArray())
                Host.Send(script, message, pair.Item1);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            var hits = RaycastAll(ray, maxDistance);
            hitInfo = hits.OrderBy(h => h.distance).FirstOrDefault();
            return hits.Length > 0;
        }

        /// <summary>
        /// No layer is checked here; Unity's default mask leaves out colliders on the Ignore
        /// Raycast layer.
        /// </summary>
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance)
        {
            var hits = new List<RaycastHit>();
            foreach (var collider in Colliders())
            {
                // Slabs of the box along its three axes
                Vector3 center = collider.Center, half = collider.HalfExtents;
                Vector3[] axes = collider.Axes;
                float near = float.NegativeInfinity, far = float.PositiveInfinity;
                Vector3 normal = Vector3.zero;
                bool miss = false;
                for (int i = 0; i < 3 && !miss; i++)
                {
                    float h = i == 0 ? half.x : i == 1 ? half.y : half.z;
                    float origin = Vector3.Dot(ray.origin - center, axes[i]);
                    float direction = Vector3.Dot(ray.direction, axes[i]);
                    if (Math.Abs(direction) < 1e-8f)
                    {
                        miss = Math.Abs(origin) > h;
                        continue;
                    }
                    float t1 = (-h - origin) / direction, t2 = (h - origin) / direction;
                    if (Math.Min(t1, t2) > near)
                    {
                        near = Math.Min(t1, t2);
                        normal = axes[i] * (direction > 0 ? -1f : 1f);
                    }
                    far = Math.Min(far, Math.Max(t1, t2));
                }
                // A ray that starts inside a collider does not hit it
                if (!miss && near >= 0 && near <= far && near <= maxDistance)
                    hits.Add(new RaycastHit { normal = normal, distance = near, collider = collider });
            }
            return hits.ToArray();
        }

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation)
        {
            Vector3[] axes = { orientation * Vector3.right, orientation * Vector3.up, orientation * Vector3.forward };
            return Colliders().Where(c => Overlap(center, axes, halfExtents, c)).ToArray();
        }

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents) => OverlapBox(center, halfExtents, Quaternion.identity);

        public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results, Quaternion orientation)
        {
            var found = OverlapBox(center, halfExtents, orientation);
            int count = Math.Min(found.Length, results.Length);
            Array.Copy(found, results, count);
            return count;
        }

        // Separating axis test of two oriented boxes
        static bool Overlap(Vector3 center, Vector3[] axes, Vector3 half, Collider other)
        {
            Vector3 otherCenter = other.Center, otherHalf = other.HalfExtents;
            Vector3[] otherAxes = other.Axes;
            var tests = axes.Concat(otherAxes).ToList();
            foreach (var a in axes)
                foreach (var b in otherAxes)
                {
                    Vector3 cross = Vector3.Cross(a, b);
                    if (cross.magnitude > 1e-4f)
                        tests.Add(cross.normalized);
                }
            foreach (var axis in tests)
            {
                float distance = Math.Abs(Vector3.Dot(otherCenter - center, axis));
                if (distance > Radius(axes, half, axis) + Radius(otherAxes, otherHalf, axis))
                    return false;
            }
            return true;
        }

        static float Radius(Vector3[] axes, Vector3 half, Vector3 axis) =>
            half.x * Math.Abs(Vector3.Dot(axes[0], axis)) + half.y * Math.Abs(Vector3.Dot(axes[1], axis)) + half.z * Math.Abs(Vector3.Dot(axes[2], axis));
    }
}
