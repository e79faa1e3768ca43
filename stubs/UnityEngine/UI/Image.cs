// Stand-in for the Unity engine: UnityEngine.UI.Image (sprite, fill settings).
namespace UnityEngine.UI
{
  public class Image : MaskableGraphic
  {
    public enum Type
    {
      Simple,
      Sliced,
      Tiled,
      Filled
    }

    public enum FillMethod
    {
      Horizontal,
      Vertical,
      Radial90,
      Radial180,
      Radial360
    }

    public enum OriginHorizontal
    {
      Left,
      Right
    }

    private float m_FillAmount = 1f;

    public Sprite sprite { get; set; }

    public Type type { get; set; }

    public FillMethod fillMethod { get; set; } = FillMethod.Radial360;

    public int fillOrigin { get; set; }

    // The filled part, 0 to 1.
    public float fillAmount
    {
      get { return m_FillAmount; }
      // Clamps as Unity does, but unlike Unity never calls SetVerticesDirty on a change.
      set { m_FillAmount = Mathf.Clamp01(value); }
    }
  }
}
