// Stand-in for the Unity engine: UnityEngine.Vector2 and Vector3 (float vectors).
namespace UnityEngine
{
  public struct Vector2
  {
    public float x, y;

    public Vector2(float x, float y) { this.x = x; this.y = y; }
  }

  public struct Vector3
  {
    public float x, y, z;

    public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
  }
}
