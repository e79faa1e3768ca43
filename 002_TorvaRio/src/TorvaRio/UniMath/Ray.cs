namespace TorvaRio.UniMath
{
  /// <summary>
  /// The direction is kept as given, not normalized: AllafenMath's raycasts scale by its length.
  /// </summary>
  public struct Ray
  {
    public Vector3 origin, direction;

    public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction; }
  }

  public struct RaycastHit
  {
    public Vector3 point;
    public Vector3 normal;
    public float distance;
  }
}
