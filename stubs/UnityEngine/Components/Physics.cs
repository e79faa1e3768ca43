// Stand-in for the Unity engine: the physics components (no physics is simulated).
namespace UnityEngine
{
  public class Collider : Component
  {
  }

  /// <summary>A body moved by the code: MovePosition and MoveRotation place its transform.</summary>
  public class Rigidbody : Component
  {
    public void MovePosition(Vector3 position)
    {
      transform.position = position;
    }

    public void MoveRotation(Quaternion rot)
    {
      transform.rotation = rot;
    }
  }

  public class Joint : Component
  {
    public Vector3 connectedAnchor;
  }
}
