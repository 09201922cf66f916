// Stand-in for the Unity engine's 2D physics components (UnityEngine): colliders and rigidbody, which hold their settings (no simulation).
namespace UnityEngine
{
    public enum RigidbodyType2D
    {
        Dynamic,
        Kinematic,
        Static
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }

        public Vector2 offset { get; set; }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
    }

    public class Rigidbody2D : Component
    {
        public RigidbodyType2D bodyType { get; set; }

        public float gravityScale { get; set; } = 1f;
    }
}
