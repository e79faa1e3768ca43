/*
 * Each frame, in edit mode too, moves this RectTransform to the point of Link picked by Anchor,
 * where (0.5, 0.5) is the centre of Link's rect and (0, 0) its lower-left corner. The result is
 * corrected for Link's pivot and then multiplied by Link's local scale. The object's own scale is
 * set to the inverse of Link's parent scale.
 */
namespace SelviTor.UI
{
    using UnityEngine;

    [ExecuteInEditMode]
    [RequireComponent(typeof(RectTransform))]
    public class LinkPosition : MonoBehaviour
    {
        public bool Preview;

        public RectTransform Link;

        public Vector2 Anchor = new Vector2(0.5f, 0.5f);

        private RectTransform rectTransform;

        private void Awake()
        {
            this.rectTransform = this.GetComponent<RectTransform>();
        }

        private void Update()
        {
             Vector3 parentScale = this.Link.parent.localScale;

            // Anchor offset plus pivot correction: with pivot 0.5 and Anchor.x 0 on a 200-wide
            // rect, x is Link's local x minus 100.
            Vector2 position = new Vector2(
                this.Link.localPosition.x + ((this.Anchor.x - 0.5f) * (this.Link.rect.width))
                + (this.Link.rect.width * (0.5f - this.Link.pivot.x)),
                this.Link.localPosition.y + ((this.Anchor.y - 0.5f) * (this.Link.rect.height))
                + (this.Link.rect.height * (0.5f - this.Link.pivot.y)));

            this.rectTransform.localPosition = new Vector3(
                position.x * this.Link.localScale.x, 
                position.y * this.Link.localScale.y,
                this.rectTransform.localPosition.z);

            // A parent at scale 2 gives this object a scale of 0.5.
            this.rectTransform.localScale = new Vector3(1 / parentScale.x, 1 / parentScale.y, 1 / parentScale.z);
        }
    }
}
