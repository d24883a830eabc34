// Stand-in for the Unity engine, written for this project: axis-aligned box colliders, rigidbodies
// under gravity, trigger messages and raycasts.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool isTrigger;
    }

    /// <summary>
    /// An axis-aligned box at position + center, size times localScale; rotation is ignored.
    /// </summary>
    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal Vector3 Corner(float side)
        {
            Vector3 scale = transform.localScale;
            return transform.position + center + new Vector3(size.x * scale.x, size.y * scale.y, size.z * scale.z) * side;
        }
    }

    public enum ForceMode
    {
        Impulse = 1
    }

    /// <summary>
    /// Moved by gravity and its velocity each physics step unless kinematic; its mass is 1.
    /// </summary>
    public class Rigidbody : Component
    {
        public Vector3 linearVelocity;
        public bool isKinematic;

        /// <summary>
        /// The mode is ignored and the force is added straight to velocity, which matches Unity
        /// only for ForceMode.Impulse on a mass of 1.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode) => linearVelocity += force;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        private static HashSet<(BoxCollider, BoxCollider)> touching = new HashSet<(BoxCollider, BoxCollider)>();

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) =>
            Raycast(new Ray(origin, direction), out _, maxDistance, layerMask);

        /// <summary>
        /// The nearest box within maxDistance on layerMask, skipping boxes that hold the origin.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default;
            foreach (BoxCollider box in Boxes().Where(box => (layerMask & (1 << box.gameObject.layer)) != 0))
            {
                Vector3 min = box.Corner(-0.5f), max = box.Corner(0.5f);
                float enter = 0, exit = maxDistance;
                int entry = -1;
                for (int i = 0; i < 3; i++)
                {
                    float a = (min[i] - ray.origin[i]) / ray.direction[i], b = (max[i] - ray.origin[i]) / ray.direction[i];
                    if (float.IsNaN(a) || float.IsNaN(b))
                    {
                        exit = -1;
                    }
                    else if (Math.Min(a, b) > enter)
                    {
                        enter = Math.Min(a, b);
                        entry = i;
                    }
                    exit = Math.Min(exit, Math.Max(a, b));
                }
                if (entry >= 0 && enter <= exit && (hitInfo.collider == null || enter < (hitInfo.point - ray.origin).magnitude))
                {
                    hitInfo.point = ray.origin + ray.direction * enter;
                    hitInfo.normal = Vector3.zero;
                    hitInfo.normal[entry] = ray.direction[entry] > 0 ? -1 : 1;
                    hitInfo.collider = box;
                }
            }
            return hitInfo.collider != null;
        }

        private static IEnumerable<BoxCollider> Boxes() =>
            GameObject.scene.Where(o => !o.destroyed && o.activeInHierarchy).SelectMany(o => o.components.OfType<BoxCollider>());

        private static float[] Overlap(BoxCollider a, BoxCollider b) =>
            Enumerable.Range(0, 3).Select(i => Math.Min(a.Corner(0.5f)[i], b.Corner(0.5f)[i]) - Math.Max(a.Corner(-0.5f)[i], b.Corner(-0.5f)[i])).ToArray();

        /// <summary>
        /// One physics step: rigidbodies move and are pushed out of solid boxes, then triggers are told.
        /// </summary>
        internal static void Step(float deltaTime)
        {
            List<BoxCollider> boxes = Boxes().ToList();
            // Only bodies on objects with a BoxCollider are moved here, unlike Unity, where a
            // Rigidbody with no collider still falls.
            foreach (Rigidbody body in boxes.Select(box => box.GetComponent<Rigidbody>()).Distinct().Where(body => body != null && !body.isKinematic))
            {
                body.linearVelocity += new Vector3(0, -9.81f, 0) * deltaTime;
                body.transform.position += body.linearVelocity * deltaTime;
                foreach (BoxCollider own in boxes.Where(box => box.gameObject == body.gameObject && !box.isTrigger))
                {
                    foreach (BoxCollider other in boxes.Where(box => box.gameObject != body.gameObject && !box.isTrigger))
                    {
                        float[] depth = Overlap(own, other);
                        if (depth.Min() <= 0)
                        {
                            continue;
                        }
                        int axis = Array.IndexOf(depth, depth.Min());
                        float side = own.Corner(0)[axis] < other.Corner(0)[axis] ? -1 : 1;
                        Vector3 position = body.transform.position, velocity = body.linearVelocity;
                        position[axis] += side * depth[axis];
                        velocity[axis] = velocity[axis] * side < 0 ? 0 : velocity[axis];
                        body.transform.position = position;
                        body.linearVelocity = velocity;
                    }
                }
            }

            HashSet<(BoxCollider, BoxCollider)> now = new HashSet<(BoxCollider, BoxCollider)>();
            for (int i = 0; i < boxes.Count; i++)
            {
                for (int j = i + 1; j < boxes.Count; j++)
                {
                    BoxCollider a = boxes[i], b = boxes[j];
                    if (a.gameObject != b.gameObject && (a.isTrigger || b.isTrigger) && Overlap(a, b).Min() > 0
                        && (a.GetComponent<Rigidbody>() != null || b.GetComponent<Rigidbody>() != null))
                    {
                        now.Add((a, b));
                        Tell(a, b, touching.Contains((a, b)) ? "OnTriggerStay" : "OnTriggerEnter");
                    }
                }
            }
            foreach ((BoxCollider a, BoxCollider b) in touching.Where(pair => !now.Contains(pair) && boxes.Contains(pair.Item1) && boxes.Contains(pair.Item2)))
            {
                Tell(a, b, "OnTriggerExit");
            }
            touching = now;
        }

        private static void Tell(BoxCollider a, BoxCollider b, string message)
        {
            a.gameObject.components.OfType<MonoBehaviour>().ToList().ForEach(behaviour => Host.Send(behaviour, message, b));
            b.gameObject.components.OfType<MonoBehaviour>().ToList().ForEach(behaviour => Host.Send(behaviour, message, a));
        }
    }
}
