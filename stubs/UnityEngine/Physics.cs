// Stand-in for Unity's physics engine: rigid bodies without gravity, sphere and box colliders (boxes axis-aligned),
// one step per fixed update that moves the bodies, pushes touching pairs apart, reflects their velocities and sends
// OnCollisionEnter when a pair starts touching; Physics.OverlapSphere.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public Vector3 velocity, angularVelocity;
        public float mass = 1;

        public void AddForce(Vector3 force) => velocity += force / mass * Time.fixedDeltaTime;

        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius)
        {
            Vector3 away = transform.position - explosionPosition;
            if (away.magnitude < explosionRadius)
            {
                AddForce(away.normalized * explosionForce * (1 - away.magnitude / explosionRadius));
            }
        }

        /// <summary>Nothing to do here: a body at rest costs this stand-in nothing.</summary>
        public void Sleep() { }
    }

    public class Collider : Component { }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
        internal float worldRadius => radius * new[] { transform.lossyScale.x, transform.lossyScale.y, transform.lossyScale.z }.Max(Math.Abs);
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;
        internal Vector3 halfSize => Vector3.Scale(size, transform.lossyScale) / 2;
    }

    public class Collision
    {
        public GameObject gameObject { get; internal set; }
    }

    public static class Physics
    {
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        public static Collider[] OverlapSphere(Vector3 position, float radius) =>
            Object.FindObjectsOfType<Collider>().Where(c => Touches(position, radius, c, c.transform.position, out _, out _)).ToArray();

        /// <summary>
        /// Does a sphere at position touch the collider when that stands at colliderPosition? The normal points from the
        /// collider to the sphere; depth is how far they overlap.
        /// </summary>
        static bool Touches(Vector3 position, float radius, Collider other, Vector3 colliderPosition, out Vector3 normal, out float depth)
        {
            Vector3 offset = position - colliderPosition;
            if (other is SphereCollider sphere)
            {
                normal = offset.magnitude > 1e-5f ? offset.normalized : Vector3.up;
                depth = radius + sphere.worldRadius - offset.magnitude;
                return depth > 0;
            }
            Vector3 half = ((BoxCollider)other).halfSize;
            Vector3 outside = offset - new Vector3(Math.Clamp(offset.x, -half.x, half.x), Math.Clamp(offset.y, -half.y, half.y), Math.Clamp(offset.z, -half.z, half.z));
            if (outside.magnitude > 1e-5f)
            {
                normal = outside.normalized;
                depth = radius - outside.magnitude;
                return depth > 0;
            }
            // The centre is inside the box: out through the nearest face.
            int axis = Enumerable.Range(0, 3).OrderBy(i => half[i] - Math.Abs(offset[i])).First();
            float sign = offset[axis] < 0 ? -1 : 1;
            normal = new Vector3(axis == 0 ? sign : 0, axis == 1 ? sign : 0, axis == 2 ? sign : 0);
            depth = radius + half[axis] - Math.Abs(offset[axis]);
            return true;
        }

        internal static void Step()
        {
            var start = new Dictionary<Rigidbody, Vector3>();
            foreach (Rigidbody body in Object.FindObjectsOfType<Rigidbody>())
            {
                start[body] = body.transform.position;
                body.transform.position += body.velocity * Time.fixedDeltaTime;
            }
            Collider[] colliders = Object.FindObjectsOfType<Collider>();
            Rigidbody[] bodies = colliders.Select(c => c.GetComponent<Rigidbody>()).ToArray();
            Vector3[] to = colliders.Select(c => c.transform.position).ToArray();
            Vector3[] from = colliders.Select((c, i) => bodies[i] != null && start.TryGetValue(bodies[i], out Vector3 p) ? p : to[i]).ToArray();
            float[] reach = colliders.Select(c => c is SphereCollider s ? s.worldRadius : ((BoxCollider)c).halfSize.magnitude).ToArray();
            var now = new HashSet<(Collider, Collider)>();
            // Sweep and prune: only pairs whose reaches overlap along x are tested.
            float[] low = colliders.Select((c, i) => Math.Min(from[i].x, to[i].x) - reach[i]).ToArray();
            float[] high = colliders.Select((c, i) => Math.Max(from[i].x, to[i].x) + reach[i]).ToArray();
            int[] order = Enumerable.Range(0, colliders.Length).OrderBy(i => low[i]).ToArray();
            for (int first = 0; first < order.Length; first++)
            {
                for (int second = first + 1; second < order.Length && low[order[second]] <= high[order[first]]; second++)
                {
                    // Keyed in the colliders' creation order, which stays the same from step to step.
                    (int i, int j) = (Math.Min(order[first], order[second]), Math.Max(order[first], order[second]));
                    // The sphere goes first; two boxes never collide here.
                    (int a, int b) = colliders[i] is SphereCollider ? (i, j) : (j, i);
                    if (colliders[a] is not SphereCollider sphere || (bodies[a] == null && bodies[b] == null) || colliders[a].gameObject == colliders[b].gameObject
                        || !colliders[a].gameObject.activeInHierarchy || !colliders[b].gameObject.activeInHierarchy
                        || (to[a] - to[b]).magnitude > reach[a] + reach[b] + (to[a] - from[a]).magnitude + (to[b] - from[b]).magnitude)
                    {
                        continue;
                    }
                    // Tested along the whole way both moved in this step, in pieces shorter than the sphere's radius.
                    float moved = Math.Max((to[a] - from[a]).magnitude, (to[b] - from[b]).magnitude);
                    int pieces = Math.Clamp((int)Math.Ceiling(2 * moved / reach[a]), 1, 100);
                    for (int k = 1; k <= pieces; k++)
                    {
                        Vector3 pa = from[a] + (to[a] - from[a]) * k / pieces, pb = from[b] + (to[b] - from[b]) * k / pieces;
                        if (Touches(pa, reach[a], colliders[b], pb, out Vector3 normal, out float depth))
                        {
                            Resolve(bodies[a], pa, bodies[b], pb, normal, depth);
                            to[a] = from[a] = colliders[a].transform.position;
                            to[b] = from[b] = colliders[b].transform.position;
                            now.Add((colliders[i], colliders[j]));
                            if (!touching.Contains((colliders[i], colliders[j])))
                            {
                                Report(colliders[a].gameObject, colliders[b].gameObject);
                                Report(colliders[b].gameObject, colliders[a].gameObject);
                            }
                            break;
                        }
                    }
                }
            }
            touching = now;
        }

        /// <summary>Places the bodies where they touched, pushes them apart and reflects their velocities along the normal.</summary>
        static void Resolve(Rigidbody a, Vector3 pa, Rigidbody b, Vector3 pb, Vector3 normal, float depth)
        {
            float share = a != null && b != null ? 0.5f : 1;
            float va = a != null ? Vector3.Dot(a.velocity, normal) : 0, vb = b != null ? Vector3.Dot(b.velocity, normal) : 0;
            if (a != null)
            {
                a.transform.position = pa + normal * depth * share;
            }
            if (b != null)
            {
                b.transform.position = pb - normal * depth * share;
            }
            if (va - vb < 0)
            {
                // Two bodies exchange their speeds along the normal; one meeting a fixed collider bounces back.
                if (a != null) a.velocity += ((b != null ? vb : -va) - va) * normal;
                if (b != null) b.velocity += ((a != null ? va : -vb) - vb) * normal;
            }
        }

        static void Report(GameObject to, GameObject other)
        {
            var collision = new Collision { gameObject = other };
            foreach (MonoBehaviour behaviour in to.components.OfType<MonoBehaviour>().ToList())
            {
                Engine.Send(behaviour, "OnCollisionEnter", collision);
            }
        }
    }
}
