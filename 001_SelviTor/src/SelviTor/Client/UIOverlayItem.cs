/*
 * Shows or hides an overlay element to match the current screen. Init links the element to its
 * UIOverlay and caches its CanvasGroup. Check then enables the group unless the ScreenHandler's
 * current screen type is listed in DisableScreenTypes. ScreenType.None never hides the element,
 * and Check does nothing before Init.
 */
using System.Collections.Generic;
using SelviTor.UI;
using SelviTor.Utility;
using UnityEngine;

namespace SelviTor.Client {

    [RequireComponent(typeof(CanvasGroup))]
    public class UIOverlayItem : MonoBehaviour {

        public List<ScreenType> DisableScreenTypes;

        private UIOverlay overlay;
        public CanvasGroup CanvasGroup { get; private set; }

        public void Init(UIOverlay overlay) {
            this.overlay = overlay;
            this.CanvasGroup = GetComponent<CanvasGroup>();

            Check();
        }

        public void Check() {
            if (overlay == null) return;

            ScreenType currentScreenType = overlay.ClientHandler.ScreenHandler.CurrentScreen;

            if ((currentScreenType != ScreenType.None) && DisableScreenTypes.Contains(currentScreenType)) {
                CanvasGroup.Enable(false);
            }
            else {
                CanvasGroup.Enable(true);
            }
        }
    }
}
