/*
 * Battle inventory item button. A click asks the current battle client to show the use menu for
 * this item, and Select and Deselect play animator triggers. Id holds a raw string, and ItemDataId
 * casts it on every read.
 */
using SelviTor.Engine;
using SelviTor.UI;
using SelviTor.Utility;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using PathologicalGames;

namespace SelviTor.Client
{
    public class BattleItem : MonoBehaviour, IInteractableElement, IPointerDownHandler, IPointerClickHandler
    {
        private string id;
        private Animator _animator;

        private RectTransform rectTransform { get { return GetComponent<RectTransform>(); } }
        public ItemDataId ItemDataId { get { return (ItemDataId)id; } }
        public string Id
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
            }
        }

        private Animator animator
        {
            get
            {
                if (_animator == null)
                {
                    _animator = GetComponent<Animator>();
                }

                return _animator;
            }
        }

        private ClientHandler clientHandler { get { return ClientHandler.Instance; } }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            Client.Battle.BattleClient battle = clientHandler.BattleClient;

            // Clicks are ignored when there is no battle client, such as outside a battle.
            if (battle == null)
                return;

            battle.ShowItemUseMenu(ItemDataId);
        }


        /// <summary>
        /// Tracks the visual state so each trigger fires only on a real change. Calling Select
        /// twice fires "Select" once, and Deselect does nothing unless the item is selected.
        /// </summary>
        bool selected = false;
        public void Select()
        {
            if (selected)
                return;

            animator.SetTrigger("Select");
            selected = true;
        }

        public void Deselect()
        {
            if (!selected)
                return;

            animator.SetTrigger("Deselect");
            selected = false;
        }
    }
}
