// Stand-in for UnityEngine.Collider2D / BoxCollider2D / PolygonCollider2D: field types only, no physics.
namespace UnityEngine
{
    public class Collider2D : Behaviour { }

    public class BoxCollider2D : Collider2D { }

    public class PolygonCollider2D : Collider2D { }
}
