/*
 * Extends a scroll list so a hero entry can be dragged out of it as a copy and dropped onto a drag
 * target. Pointer down records the hero element under the pointer and shows the drag panel. The
 * first drag event whose pointer lies outside the list's rectangle starts the drag: it builds a
 * small hero layout on the drag panel and freezes the scroll rect, and later drag events move that
 * copy with the pointer. Pointer up hands the copy to a DragTarget under the pointer, or else
 * despawns or destroys it, then re-enables scrolling and hides the panel.
 */
namespace SelviTor.UI
{
    #region usings

    using SelviTor.Client;
    using SelviTor.Engine;
    using SelviTor.Utility;

    using UnityEngine;
    using UnityEngine.EventSystems;
    #endregion

    public class DragableList : ScrollList, IDragHandler
    {
        #region fields
        /// <summary>
        /// When false, the drag handlers return early; for down, up and exit the base class
        /// handling still runs first.
        /// </summary>
        public bool CanDrag = true;

        /// <summary>
        /// Parent of the dragged copy; hidden in Start and on release, shown on every press.
        /// </summary>
        public RectTransform DragPanel;

        /// <summary>
        /// Set in BeginDrag and cleared on pointer up, so a hero drag begins at most once per
        /// press.
        /// </summary>
        private bool isDragging;

        /// <summary>
        /// Hero element under the pointer at press time, or null; BeginDrag falls back to
        /// NearestItem when it is null.
        /// </summary>
        private RectTransform potentialDragObject;

        /// <summary>
        /// The copy that follows the pointer; null when no item was found, or once PostDrag has
        /// handed it to a target or disposed of it.
        /// </summary>
        private RectTransform draggedObject;
        #endregion

        #region properties

        #region non-public properties

        private ClientHandler clientHandler
        {
            get
            {
                return ClientHandler.Instance;
            }
        }
        #endregion

        #endregion

        #region public methods
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!this.CanDrag)
            {
                return;
            }

            // A hero drag starts only once the pointer leaves the list's screen rectangle, so a
            // drag that stays inside the list does not pull out a copy.
            if (!this.isDragging && !this.Contains(eventData))
            {
                this.BeginDrag(eventData);
            }

            if (this.draggedObject != null)
            {
                // Projects the pointer into world space at depth 20 from the main camera and keeps
                // the copy's own z, so only x and y follow the pointer.
                Vector3 screenPos = Camera.main.ScreenToWorldPoint(
                    new Vector3(eventData.position.x, eventData.position.y, 20));

                this.draggedObject.position = new Vector3(screenPos.x, screenPos.y, this.draggedObject.position.z);
            }
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            base.OnPointerExit(eventData);

            if (!this.CanDrag)
            {
                return;
            }
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            base.OnPointerDown(eventData);

            if (!this.CanDrag)
            {
                return;
            }

            //check if we clicked a drag-able party object
            this.potentialDragObject = null;
            HeroElement heroElement;
            // When no hero is under the pointer the field stays null, and BeginDrag then uses
            // NearestItem instead.
            if (ClientUtils.TryGetElementAtPosition(eventData, out heroElement))
            {
                this.potentialDragObject = heroElement.GetComponent<RectTransform>();
            }

            // The panel is shown on every press, even when no hero was hit, and hidden again on
            // release.
            this.DragPanel.gameObject.SetActive(true);
        }

        public override void OnPointerUp(PointerEventData eventData)
        {
            base.OnPointerUp(eventData);

            if (!this.CanDrag)
            {
                return;
            }

            // PostDrag runs only when a drag actually began; a plain click just hides the panel.
            if (this.isDragging)
            {
                this.PostDrag(eventData);
                this.isDragging = false;
            }

            this.DragPanel.gameObject.SetActive(false);
        }
        #endregion

        #region methods
        #region event handling methods
        protected override void Start()
        {
            base.Start();
            this.DragPanel.gameObject.SetActive(false);
        }

        /// <inheritdoc/>
        protected override void Update()
        {
            base.Update();
        }
        #endregion

        #region non-public methods

        private bool Contains(PointerEventData eventData)
        {
            Vector2 mousePos = eventData.position;
            // Tests the pointer against the list's on-screen rectangle using the main camera, the
            // same camera OnDrag uses to place the copy.
            return RectTransformUtility.RectangleContainsScreenPoint(this.rectTransform, mousePos, Camera.main);
        }

        private bool Contains(Vector2 position)
        {
            return this.rectTransform.rect.Contains(position);
        }

        /// <summary>
        /// Builds the dragged copy: a fresh small hero layout for the same hero id, initialised
        /// with the Collection function. Its party leader, member and cost markers are hidden, and
        /// it is reparented under DragPanel with unit scale and a local z of 0.
        /// </summary>
        private void BeginDrag(PointerEventData eventData)
        {
            this.isDragging = true;

            if (this.potentialDragObject == null)
            {
                this.potentialDragObject = this.NearestItem;
            }

            if (this.potentialDragObject != null)
            {
                HeroHandler heroHandler = this.clientHandler.HeroHandler;
                IGame game = this.clientHandler.GameEngine;
                IMetagame metagame = game.Metagame;

                var existingHero = this.potentialDragObject.GetComponent<HeroElement>();
                HeroId heroId = existingHero.HeroId;
                HeroDataId heroDataId = metagame.GetHeroDataId(heroId);
                RectTransform newHeroObj = heroHandler.InstantiateHeroLayoutSmall(heroId, heroDataId, true);
                newHeroObj.GetComponent<HeroElement>().InitElement(
                    (string)(SelvitorId)heroId, HeroElementFunctions.Collection);
                heroHandler.RefreshLayout(newHeroObj);

                newHeroObj.FindRecursiveBreadthFirst("PartyLeader").gameObject.SetActive(false);
                newHeroObj.FindRecursiveBreadthFirst("PartyMember").gameObject.SetActive(false);
                newHeroObj.FindRecursiveBreadthFirst("PartyCost").gameObject.SetActive(false);

                newHeroObj.SetParent(this.DragPanel);
                newHeroObj.localScale = Vector3.one;
                newHeroObj.localPosition = new Vector3(
                    newHeroObj.localPosition.x, newHeroObj.localPosition.y, 0);

                this.draggedObject = newHeroObj;
            }

            // Scrolling is stopped and disabled for the whole drag, and the list centres on the
            // source item, or snaps when there is none; PostDrag turns the scroll rect back on.
            this.canSnap = true;
            this.scrollRect.StopMovement();
            this.scrollRect.enabled = false;
            if (this.potentialDragObject != null)
            {
                this.CenterToItem(this.potentialDragObject);
            }
            else
            {
                this.Snap();
            }

            this.pointerDown = false;
        }

        /// <summary>
        /// Scrolling resumes before the null check, so it comes back even when no copy was built.
        /// </summary>
        private void PostDrag(PointerEventData eventData)
        {
            this.scrollRect.enabled = true;
            if (this.draggedObject == null)
            {
                return;
            }

            //check if we release on a drag target when we stop dragging
            DragTarget target;
            if (ClientUtils.TryGetObjectAtPosition(eventData, out target))
            {
                // The target takes the copy, so the field is only cleared, not destroyed;
                // potentialDragObject is reset on the next press.
                target.AddItem(this.draggedObject);
                this.draggedObject = null;
                return;
            }

            //if there were no targets, destroy the dragged object
            PooledInstance pool = this.draggedObject.GetComponent<PooledInstance>();
            // Pooled copies go back to their pool; others are destroyed outright.
            if (pool != null)
            {
                pool.Despawn();
            }
            else
            {
                Destroy(this.draggedObject.gameObject);
            }

            this.draggedObject = null;
            this.potentialDragObject = null;
        }
        #endregion
        #endregion
    }
}
