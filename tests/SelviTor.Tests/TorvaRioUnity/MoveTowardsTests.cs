/*
 * Checks the RectTransform MoveTowards extensions. A Mover behaviour on a card under an 800×600
 * canvas makes one call per frame, starting 100 units right of the target. The step formulas are
 * traced at dt 0.1 and 1/60.
 */
using TorvaRio.Unity;
using UnityEngine;
using Xunit;

namespace SelviTor.Tests.TorvaRioUnity
{
  public class MoveTowardsTests
  {
    class Mover : MonoBehaviour
    {
      public bool anchored;

      void Update()
      {
        // The cast is needed because the extensions take a RectTransform.
        var rt = (RectTransform)transform;
        if (anchored)
          rt.MoveTowardsAnchored(new Vector2(0, 50), new Vector2(0, 0), 0.5f);
        else
          rt.MoveTowards(new Vector2(0, 0), new Vector3(0, 0, 90), 0.5f);
      }
    }

    static RectTransform MakeCard(bool anchored)
    {
      // Host.Reset clears the previous scene, so each test moves a fresh card.
      Host.Reset();
      var canvas = new GameObject("Canvas", typeof(RectTransform)).GetComponent<RectTransform>();
      canvas.sizeDelta = new Vector2(800, 600);
      var card = new GameObject("Card", typeof(RectTransform)).GetComponent<RectTransform>();
      card.SetParent(canvas, false);
      card.anchoredPosition = new Vector2(100, 0);
      card.gameObject.AddComponent<Mover>().anchored = anchored;
      return card;
    }

    [Fact]
    public void MoveTowardsEasesPositionShrinksScaleAndSnapsRotation()
    {
      var card = MakeCard(false);
      // At dt 0.1 the step is 100 × 10 × 0.1, the whole distance, and the scale is 1 - 5 × 0.1 =
      // 0.5; the rotation snaps to 90.
      Host.RunFrame(0.1f);
      // A step of the remaining distance * 10 * dt; scale - (3 + 2 * scale) * dt.
      Assert.Equal(0f, card.position.x, 3);
      Assert.Equal(0.5f, card.localScale.x, 3);
      Assert.Equal(90f, card.rotation.eulerAngles.z, 3);

      card = MakeCard(false);
      Host.RunFrame(1f / 60);
      // At dt 1/60 the card moves 100 × 10/60 and the scale loses 5/60.
      Assert.Equal(100f - 100f * 10 / 60, card.position.x, 3);
      Assert.Equal(1f - 5f / 60, card.localScale.x, 3);
      // After 120 more frames the position reaches 0 and the scale stays at 0.5 rather than
      // shrinking further.
      Host.RunFrames(120);
      Assert.Equal(0f, card.position.x, 2);
      Assert.Equal(0.5f, card.localScale.x, 3);
    }

    [Fact]
    public void MoveTowardsAnchoredMovesTheAnchoredPosition()
    {
      var card = MakeCard(true);
      Host.RunFrames(3);
      var first = card.anchoredPosition;
      Assert.True(first.x < 100 && first.x > 0 && first.y > 0 && first.y < 50);
      Host.RunFrames(120);
      // Unity's Vector2 equality allows a small tolerance, so the eased position counts as
      // arrived.
      Assert.True(card.anchoredPosition == new Vector2(0, 50));
    }

    [Fact]
    public void DestroyedOrMissingTransformIsIgnored()
    {
      var card = MakeCard(false);
      // Destroy takes effect only after the frame runs. The calls on the destroyed card and on
      // null must then return without throwing.
      Object.Destroy(card.gameObject);
      Host.RunFrame();
      card.MoveTowards(Vector2.zero, Vector3.zero);
      ((RectTransform)null).MoveTowardsAnchored(Vector2.zero, Vector2.zero);
      Assert.True(card == null);
    }
  }
}
