/*
 * Places sibling RectTransforms side by side, centred as a group in their shared parent, by
 * setting each one's horizontal position from its left edge.
 */
using UnityEngine;

namespace TorvaRio.Unity.UI
{
    public static class LayoutUtils
    {
        public static void CenterElementsHoriz(float spacing, params RectTransform[] elements)
        {
            // The first element supplies the parent, so the array must not be empty, and an
            // element with a different parent throws.
            RectTransform parentTransform = (RectTransform)elements[0].transform.parent;
            for (int i = 1; i < elements.Length; i++)
            {
                if ((RectTransform)elements[i].parent != parentTransform)
                {
                    throw new System.Exception("elements don't have same parent");
                }
            }
            float totalWidth = 0f;
            foreach (RectTransform element in elements)
            {
                totalWidth += element.rect.width;
            }
            totalWidth += spacing * (elements.Length - 1);

            // Example: a parent 400 wide and two elements 100 wide with spacing 20 give a total of
            // 220 and left edges at 90 and 210.
            float offset = parentTransform.rect.width * 0.5f - totalWidth * 0.5f;
            foreach (RectTransform element in elements)
            {
                SetLeftBorderPosition(element, offset);
                offset += element.rect.width + spacing;
            }
        }

        public static void SetLeftBorderPosition(RectTransform element, float X)
        {
            // Converts the left edge into the pivot position: pivot 0.5, width 100 and X 90 give
            // 140.
            float newPos = X + element.pivot.x * element.rect.width;
            element.anchoredPosition = new Vector2(newPos, element.anchoredPosition.y);
        }
    }
}
