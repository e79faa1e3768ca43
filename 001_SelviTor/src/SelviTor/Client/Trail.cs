using UnityEngine;

namespace SelviTor.Client
{
    /// <summary>
    /// The trail an effect leaves behind as it moves. colors runs from the head of the trail,
    /// colors[0], to its fading tail; ElementTinter tints the head.
    /// </summary>
    public class Trail : MonoBehaviour
    {
        public Color[] colors = { Color.white, new Color(1f, 1f, 1f, 0f) };
    }
}
