namespace TorvaRio.UniMath
{
  /// <summary>
  /// Float 4x4 matrix; mRC is row R, column C.
  /// </summary>
  public struct Matrix4x4
  {
    public float m00, m01, m02, m03;
    public float m10, m11, m12, m13;
    public float m20, m21, m22, m23;
    public float m30, m31, m32, m33;
  }
}
