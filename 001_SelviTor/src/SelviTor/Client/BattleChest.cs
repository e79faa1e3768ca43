/*
 * Reward chest shown in battle. Init stores the engine's RewardChest and copies its Id, and plays
 * the Shake trigger right away if the battle client already allows collecting rewards. A pointer
 * press calls OpenChest, which hands the chest to the battle client's TryCollectRewardChest unless
 * Collecting is set; FinishCollect clears that flag again. Collecting is only cleared in this
 * class, never set.
 */
using SelviTor.Utility;
using DarkTonic.MasterAudio;
using SelviTor.Client.Battle;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SelviTor.Client
{
    public class BattleChest : MonoBehaviour, IInteractableElement, IPointerDownHandler
    {
        private string id;
        
        private RectTransform _rectTransform;
        private Animator _animator;

        private Engine.RewardChest rewardChest;

        private RectTransform rectTransform
        {
            get
            {
                if(_rectTransform == null)
                {
                    _rectTransform = GetComponent<RectTransform>();
                }
                
                return _rectTransform;
            }
        }

        private ClientHandler clientHandler { get { return ClientHandler.Instance; } }
        /// <summary>
        /// Resolved lazily with GetComponentInChildren, so it finds the first Animator on this
        /// object or its children and caches it.
        /// </summary>
        public Animator animator
        {
            get
            {
                if(_animator == null)
                {
                    _animator = GetComponentInChildren<Animator>();
                }
                
                return _animator;
            }
        }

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

        public void Init(Engine.RewardChest rewardChest)
        {
            Client.Battle.BattleClient battle =  clientHandler.BattleClient;
            
            this.rewardChest = rewardChest;
            
            id = rewardChest.Id;

            // Shake is triggered only when collecting is already allowed at Init time; otherwise
            // this method does not trigger it.
            if(battle.CanCollectRewards)
            {
                Release();
            }
        }

        public Engine.RewardChest GetRewardChest { get { return rewardChest; } }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            OpenChest();
        }

        public void OpenChest()
        {
            // While Collecting is true, further presses are ignored, so the chest is not handed to
            // the battle client a second time.
            if(Collecting)
            {
                return;
            }

            Client.Battle.BattleClient battle =  clientHandler.BattleClient;
            battle.TryCollectRewardChest(this);
        }

        public void Release()
        {
            animator.SetTrigger("Shake");
        }

        public bool Collecting { get; set; }

        public void FinishCollect()
        {
            Collecting = false;
        }
    }
}
