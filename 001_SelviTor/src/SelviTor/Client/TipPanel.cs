/*
 * Shows a random tip from the game engine each time the panel is enabled and whenever
 * NextTipButton is clicked. Without a ClientHandler instance or a game engine, the panel's
 * CanvasGroup is switched off instead.
 */
using SelviTor.Engine;
using SelviTor.Utility;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace SelviTor.Client
{
    public class TipPanel : MonoBehaviour
    {
        public Text Text;
        public Button NextTipButton;
        protected ClientHandler clientHandler { get { return ClientHandler.Instance; } }
        protected Engine.IGame gameEngine { get { return clientHandler.GameEngine; } }

        public void Awake()
        {
            NextTipButton.onClick.AddListener(RandomizeTip);
        }

        public void OnEnable()
        {
            RandomizeTip();
        }

        public void RandomizeTip()
        {
            // HasInstance is checked first, so the check stops before gameEngine reads
            // ClientHandler.Instance when no handler exists.
            if(!ClientHandler.HasInstance || gameEngine == null)
            {
                GetComponent<CanvasGroup>().Enable(false);
                return;
            }

            GetComponent<CanvasGroup>().Enable(true);

            Engine.TipData tipData = gameEngine.GetRandomTip();
            Text.text = tipData.Description;
        }
    }
}
