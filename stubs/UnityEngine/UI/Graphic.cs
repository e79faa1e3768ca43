// Stand-in for the Unity engine: UnityEngine.UI Graphic and MaskableGraphic, the drawn UI elements (nothing is drawn: they keep their colour and fade state).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
  public abstract class Graphic : UIBehaviour
  {
    // The alpha a CrossFadeAlpha ends at; Unity keeps it on the element's CanvasRenderer.
    private float m_FadeAlpha = 1f;

    public virtual Color color { get; set; } = Color.white;

    // Whether pointer raycasts can hit this element.
    public virtual bool raycastTarget { get; set; } = true;

    public RectTransform rectTransform
    {
      get { return transform as RectTransform; }
    }

    // Asks for the mesh to be rebuilt; there is no mesh here.
    public virtual void SetVerticesDirty()
    {
    }

    // Fades the rendered alpha to alpha over duration; with nothing drawn, it is reached at once.
    public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
    {
      m_FadeAlpha = alpha;
    }
  }

  public abstract class MaskableGraphic : Graphic
  {
  }
}
