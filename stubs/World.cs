// A stand-in for Unity, not the engine: 2D colliders and point queries, trigger enters, the camera,
// sprites as named blank placeholders, and agents that walk in straight lines.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        internal virtual Vector2 center => transform.position;
        internal virtual bool Contains(Vector2 point) => false;
    }

    /// <summary>An axis-aligned box around the object's position.</summary>
    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1f, 1f);
        public Vector2 offset;
        internal override Vector2 center => new Vector2(transform.position.x + offset.x, transform.position.y + offset.y);
        /// <summary>
        /// The box ignores the object's rotation and scale, unlike Unity, where a BoxCollider2D
        /// turns and scales with its transform.
        /// </summary>
        internal override bool Contains(Vector2 point) =>
            Math.Abs(point.x - center.x) <= size.x / 2f && Math.Abs(point.y - center.y) <= size.y / 2f;
    }

    public class PolygonCollider2D : Collider2D
    {
        readonly List<Vector2[]> paths = new List<Vector2[]>();

        public int pathCount
        {
            get => paths.Count;
            set
            {
                while (paths.Count > value) paths.RemoveAt(paths.Count - 1);
                while (paths.Count < value) paths.Add(new Vector2[0]);
            }
        }

        public void SetPath(int index, List<Vector2> points) => paths[index] = points.ToArray();

        /// <summary>Even-odd test of the point against every path, relative to the object's position.</summary>
        internal override bool Contains(Vector2 point)
        {
            // Only the position is subtracted, so rotation is ignored here, unlike Unity's polygon
            // collider.
            float px = point.x - transform.position.x, py = point.y - transform.position.y;
            bool inside = false;
            foreach (var path in paths)
            {
                for (int i = 0, j = path.Length - 1; i < path.Length; j = i++)
                {
                    if ((path[i].y > py) != (path[j].y > py) &&
                        px < (path[j].x - path[i].x) * (py - path[i].y) / (path[j].y - path[i].y) + path[i].x)
                        inside = !inside;
                }
            }
            return inside;
        }
    }

    public class Rigidbody2D : Component
    {
        public bool simulated = true;
    }

    public static class Physics2D
    {
        internal static readonly HashSet<(Collider2D trigger, Collider2D other)> touching = new HashSet<(Collider2D, Collider2D)>();

        /// <summary>Enabled colliders of active objects that hold the point, in scene order.</summary>
        static IEnumerable<Collider2D> At(Vector2 point, int layerMask) => Engine.components.OfType<Collider2D>()
            .Where(c => c.isActiveAndEnabled && (layerMask & (1 << c.gameObject.layer)) != 0 && c.Contains(point));

        public static Collider2D OverlapPoint(Vector2 point, int layerMask = -1) => At(point, layerMask).FirstOrDefault();
        public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask = -1) => At(point, layerMask).ToArray();

        /// <summary>On the frame another collider's centre enters a trigger, both objects hear OnTriggerEnter2D.</summary>
        internal static void SendTriggerEnters()
        {
            // No Rigidbody2D is needed and simulated is never read here; Unity sends trigger
            // messages only when at least one collider of the pair has a Rigidbody2D.
            var colliders = Engine.components.OfType<Collider2D>().Where(c => c.isActiveAndEnabled).ToArray();
            foreach (var trigger in colliders.Where(c => c.isTrigger))
            {
                foreach (var other in colliders.Where(c => c.gameObject != trigger.gameObject))
                {
                    if (!trigger.Contains(other.center)) touching.Remove((trigger, other));
                    else if (touching.Add((trigger, other)))
                    {
                        Tell(trigger.gameObject, other);
                        Tell(other.gameObject, trigger);
                    }
                }
            }
        }

        static void Tell(GameObject go, Collider2D other)
        {
            foreach (var behaviour in go.GetComponents<MonoBehaviour>().Where(b => b.live)) Engine.Send(behaviour, "OnTriggerEnter2D", other);
        }
    }

    public class Camera : Behaviour
    {
        /// <summary>The first active camera.</summary>
        public static Camera main => Engine.components.OfType<Camera>().FirstOrDefault(c => c.isActiveAndEnabled);

        /// <summary>One world unit per screen unit, centred on the camera.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position) => transform.position + position;
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
        public bool enabled = true;
    }

    /// <summary>A named blank placeholder with a box physics shape.</summary>
    public class Sprite : Object
    {
        Vector2 size;

        internal static Sprite Placeholder(string name, float width = 1f, float height = 1f) =>
            new Sprite { name = name, size = new Vector2(width, height) };

        public int GetPhysicsShapeCount() => 1;

        public int GetPhysicsShape(int shapeIdx, List<Vector2> physicsShape)
        {
            float w = size.x / 2f, h = size.y / 2f;
            physicsShape.Clear();
            physicsShape.AddRange(new[] { new Vector2(-w, -h), new Vector2(w, -h), new Vector2(w, h), new Vector2(-w, h) });
            return physicsShape.Count;
        }
    }
}

namespace UnityEngine.AI
{
    /// <summary>Walks in a straight line to its destination, in scaled time.</summary>
    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f;
        public bool isStopped, updateRotation = true, updateUpAxis = true;
        /// <summary>
        /// Both values are fixed here; in Unity, pathPending can stay true for frames after
        /// SetDestination, and isOnNavMesh is false for an agent off the mesh.
        /// </summary>
        public bool pathPending => false;
        public bool isOnNavMesh => true;
        public Vector3 velocity { get; private set; }
        Vector3? destination;

        public float remainingDistance => destination is Vector3 d ? (d - transform.position).magnitude : 0f;
        public bool SetDestination(Vector3 target)
        {
            destination = target;
            return true;
        }
        public void ResetPath() => destination = null;

        internal void Move(float deltaTime)
        {
            velocity = Vector3.zero;
            if (destination is not Vector3 d || isStopped || !isActiveAndEnabled) return;
            Vector3 gap = d - transform.position;
            float distance = gap.magnitude;
            if (distance < 1e-4f) return;
            // Velocity jumps straight to full speed with no acceleration or turning, unlike
            // Unity's agent.
            velocity = gap * (speed / distance);
            transform.position = distance <= speed * deltaTime ? d : transform.position + velocity * deltaTime;
        }
    }
}

namespace Unity.AI.Navigation
{
    public class NavMeshSurface : UnityEngine.Behaviour
    {
        /// <summary>Agents here walk straight lines, so there is no mesh to rebuild: this does nothing.</summary>
        public void BuildNavMesh() { }
    }
}
