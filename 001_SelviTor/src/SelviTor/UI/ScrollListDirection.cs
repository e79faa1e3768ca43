/*
 * Scroll direction for a list: horizontal or vertical.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SelviTor.UI
{
    public enum ScrollListDirection
    {
        HORIZONTAL, VERTICAL
    }
}
