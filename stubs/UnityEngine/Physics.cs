// Stand-in of Unity's physics, not the engine: nothing collides, and a ray or point hits nothing but a
// circle collider (Unity's default radius, 0.5, scaled) that holds the 2D ray's origin.
namespace UnityEngine
{
    public struct Ray
    {
        public Vector3 origin { get; set; }
        public Vector3 direction { get; set; }

        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction; }
    }

    public class Collider : Component
    {
    }

    public class BoxCollider : Collider
    {
    }

    public class Collider2D : Behaviour
    {
    }

    public class CircleCollider2D : Collider2D
    {
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }

        public void AddForce(Vector3 force) { }
    }

    public struct RaycastHit2D
    {
        internal Collider2D hit;

        public Collider2D collider { get { return hit; } }
        public Transform transform { get { return hit == null ? null : hit.transform; } }

        public static implicit operator bool(RaycastHit2D hit) { return hit.hit != null; }
    }

    public static class Physics2D
    {
        /// <summary>
        /// This overload finds no hit in this stub, unlike Unity, which casts an unbounded ray
        /// against the 2D colliders.
        /// </summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction) { return new RaycastHit2D(); }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance)
        {
            foreach (var go in Engine.LiveObjects())
            {
                foreach (var c in go.components)
                {
                    var circle = c as CircleCollider2D;
                    if (circle == null || !circle.enabled || !go.activeInHierarchy) continue;
                    if (Vector3.Distance(origin, (Vector2)go.transform.position) <= 0.5f * Mathf.Abs(go.transform.lossyScale.x)) return new RaycastHit2D { hit = circle };
                }
            }
            return new RaycastHit2D();
        }

        /// <summary>
        /// Always null in this stub, unlike Unity, which returns a collider that overlaps the
        /// point.
        /// </summary>
        public static Collider2D OverlapPoint(Vector2 point) { return null; }
    }

    public struct LayerMask
    {
        static readonly string[] builtIn = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };

        public static int NameToLayer(string layerName) { return System.Array.IndexOf(builtIn, layerName); }
    }
}
