/*
 * Drives one popup from a NotificationData. Init records the base heights, fills in the text, hero
 * card and rune views, wires the buttons for the notification type, and shows the popup at once if
 * its screen is the current one. Show and Hide set Animator triggers. A Timed notification hides
 * itself after a duration worked out from the description's line count. After Hide, a coroutine
 * waits two seconds and then asks NotificationHandler to destroy the object, unless Show was
 * called again in the meantime. The pointer handlers tell a drag on the description or scrollbar
 * apart from a tap.
 */
using UnityEngine;
using System.Collections;
using SelviTor.Engine;
using System;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using SelviTor.UI;
using System.Collections.Generic;
using SelviTor.Utility;

namespace SelviTor.Client
{
    public class Notification : MonoBehaviour, IPointerUpHandler, IPointerDownHandler
    {
        /// <summary>
        /// This class writes back into Data: Refresh sets Duration, and MapCalls replaces a null
        /// Calls with an empty array.
        /// </summary>
        internal NotificationData Data;

        private ClientHandler clientHandler { get { return ClientHandler.Instance; } }

        /// <summary>
        /// Used as a default only. Awake overwrites it when a DescriptionPanel child is found.
        /// </summary>
        public float MaxSize = 200f;
        private float extraSize = 0f;
        /// <summary>
        /// A value of -1 means "not captured yet". Init stores the prefab heights once, so later
        /// resizes start from the original size.
        /// </summary>
        private float contentBaseHeight = -1f;
        private float descriptionBaseHeight = -1f;

        private RectTransform content;
        private RectTransform descriptionPanel;
        private RectTransform descriptionTransform;
        private bool isRunning = false;
        /// <summary>
        /// Seconds since Show. It only advances for Timed notifications.
        /// </summary>
        private float waitTime = 0f;
        /// <summary>
        /// Set on pointer down over the description or the scrollbar handle, so that the matching
        /// pointer up is treated as the end of a scroll rather than as a tap.
        /// </summary>
        private bool scrolling = false;

        public void Awake()
        {
            // A child named "Content" must exist, because Awake looks up the other parts
            // underneath it with a breadth-first search.
            content = transform.FindComponentInChildren<RectTransform>("Content");
            Transform temp = content.FindRecursiveBreadthFirst("Description");
            if (temp != null)
                descriptionTransform = temp.GetComponent<RectTransform>();

            temp = content.FindRecursiveBreadthFirst("DescriptionPanel");
            if (temp != null)
            {
                descriptionPanel = temp.GetComponent<RectTransform>();
                // Content height minus the visible panel height. For example, 400 - 150 gives a
                // MaxSize of 250.
                MaxSize = content.sizeDelta.y - descriptionPanel.rect.height;
            }

        }

        /// <summary>
        /// May run again on a reused instance. The base heights are captured only the first time,
        /// so every later refresh resets against the original size. It needs the Description child
        /// found in Awake.
        /// </summary>
        public void Init(NotificationData data)
        {
            if (contentBaseHeight <= 0)
            {
                contentBaseHeight = content.sizeDelta.y;
            }
            if (descriptionBaseHeight <= 0)
            {
                descriptionBaseHeight = descriptionTransform.sizeDelta.y;
            }
            Data = data;
            Refresh();
            MapCalls();

            // With ScreenType.None the popup shows anywhere. Otherwise it shows immediately only
            // when that screen is current, and stays hidden until something calls Show.
            if (Data.ScreenType == ScreenType.None
                || clientHandler.ScreenHandler.CurrentScreen == Data.ScreenType)
            {
                Show();
            }
        }

        private void Refresh()
        {
            Refresh(Data);
        }

        private void Refresh(NotificationData data)
        {
            // The title may be a plain Text or a TextProxy, and one of the two must be present on
            // the "Title" child.
            Transform title = content.FindRecursiveBreadthFirst("Title");
            Text titleText = title.GetComponent<Text>();
            if (titleText != null)
            {
                titleText.text = data.Title;
            }
            else
            {
                title.GetComponent<TextProxy>().Text = data.Title;
            }

            Text temp = descriptionTransform.GetComponent<Text>();
            temp.text = data.FormatedDescription;
            // Every newline form is a separator. "\r\n" comes first, so a Windows line break
            // counts as one split and not two.
            string[] lineTemp = data.FormatedDescription.Split(new[] { "\r\n", Environment.NewLine, "\n", "\r" }, StringSplitOptions.None);
            // Duration grows with the line count. For example, 3 lines give 1 + 1.5 × 3 = 5.5
            // seconds.
            Data.Duration = 1 + 1.5f * lineTemp.Length;
            // Resetting the height before adding extraSize keeps repeated refreshes from piling up
            // extra height.
            ResetSize();
            // Only lines after the first add height, and the amount scales with font size. For
            // example, fontSize 20, lineSpacing 1 and 3 lines give (2 + 1 + 20) × (20 / 20) × 2 =
            // 46.
            extraSize = (2 + temp.lineSpacing + temp.fontSize) * (temp.fontSize / 20f) * (lineTemp.Length - 1);
            descriptionTransform.sizeDelta += new Vector2(0, extraSize);

            if (descriptionPanel != null)
            {
                // The scrollbar is shown only when the grown description is taller than the panel
                // that displays it.
                EnableScrollbar(descriptionPanel.rect.height < descriptionTransform.sizeDelta.y);
            }
            if (data.NotificationType == NotificationType.GemConfirmation || data.NotificationType == NotificationType.GoldConfirmation)
            {
                Transform buttons = content.FindRecursiveBreadthFirst("Buttons");
                Button useCurrencyButton = buttons.FindComponentInChildren<Button>("UseCurrencyButton");
                // The label uses the explicit currency requirement when one is set, and the
                // implicit one otherwise.
                useCurrencyButton.transform.FindComponentInChildren<Text>("Text").text = Str.Format("Use {0}", data.HasExplicitCurrencyRequirement ? data.CurrencyRequirement : data.ImplicitCurrencyRequirement);
            }
            if (data.AdditionalDescriptions != null)
            {
                // Each key names a child anywhere under this notification, searched from transform
                // and not from content. That child's Text or TextProxy receives the value.
                foreach (KeyValuePair<string, string> kvp in data.AdditionalDescriptions)
                {
                    Transform temp2 = transform.FindRecursiveBreadthFirst(kvp.Key);
                    Text temp2Text = temp2.GetComponent<Text>();
                    if (temp2Text != null)
                    {
                        temp2Text.text = kvp.Value;
                    }
                    else
                    {
                        temp2.GetComponent<TextProxy>().Text = kvp.Value;
                    }
                }
            }
            if (!data.HeroId.IsEmpty())
            {
                Transform heroCardTransform = transform.FindRecursiveBreadthFirst("HeroCard").transform;

                // Old children are despawned first, so repeated refreshes leave a single hero card
                // in the slot.
                heroCardTransform.DespawnChildren();
                RectTransform temp2 = clientHandler.HeroHandler.InstantiateHeroLayoutSmall(data.HeroId, clientHandler.metagame.GetHeroDataId(data.HeroId), true);
                clientHandler.HeroHandler.RefreshLayout(temp2);
                temp2.SetParent(heroCardTransform);
                // Full-stretch anchors combined with a zero sizeDelta and position make the card
                // fill its parent exactly.
                temp2.anchorMin = Vector2.zero;
                temp2.anchorMax = Vector2.one;
                temp2.anchoredPosition = Vector2.zero;
                temp2.sizeDelta = Vector2.zero;
                temp2.localScale = Vector3.one;
                temp2.localPosition = Vector3.zero;
            }
            if (!data.RuneId.IsEmpty())
            {
                // The rune is looked up among the player's collected runes by RuneId.
                IRune rune = clientHandler.metagame.Player.GetCollectedRune(data.RuneId);
                RectTransform runeItem = clientHandler.MetaClient.InventoryClient.InstantiateRune(rune, false, true);
                Transform image = transform.FindRecursiveBreadthFirst("RuneImage");
                // Any previous rune view under RuneImage is destroyed before the new one is
                // parented there.
                foreach (Transform child in image)
                {
                    Destroy(child.gameObject);
                }
                // Passing false keeps the local layout values, and the lines that follow then
                // stretch the view to fill the image.
                runeItem.SetParent(image, false);
                runeItem.anchorMin = Vector2.zero;
                runeItem.anchorMax = Vector2.one;
                runeItem.anchoredPosition = Vector2.zero;
                runeItem.sizeDelta = Vector2.zero;
                runeItem.localScale = Vector3.one;
                runeItem.localPosition = Vector3.zero;
                // RuneShardIcon
                {
                    Transform shardIcon = transform.FindRecursiveBreadthFirst("ShardIcon");
                    // A rune whose DisenchantShardType is None falls back to the Rune shard icon.
                    // Any other type loads "<type>ShardIcon" from "Items/Runes/".
                    Sprite shardIconImage = clientHandler.GetAsset<Sprite>(Str.Format("{0}ShardIcon", rune.DisenchantShardType == RuneShardType.None ? RuneShardType.Rune : rune.DisenchantShardType), "Items/Runes/", false, false);
                    shardIcon.GetComponent<Image>().sprite = shardIconImage;
                }
                // RuneShardParticles
                {
                    Transform particles = transform.FindRecursiveBreadthFirst("Particles");
                    // Only the particle child named "<type>ShardParticles" stays active. Unlike
                    // the icon, None is not mapped to Rune here.
                    string type = Str.Format("{0}ShardParticles", rune.DisenchantShardType.ToString());
                    foreach (Transform child in particles)
                    {
                        child.gameObject.SetActive(child.name == type);
                    }
                }
            }
        }

        private void ResetSize()
        {
            descriptionTransform.sizeDelta = new Vector2(descriptionTransform.sizeDelta.x, descriptionBaseHeight);
            extraSize = 0;
        }

        private void EnableScrollbar(bool enable)
        {
            descriptionPanel.GetComponent<ScrollRect>().verticalScrollbar.gameObject.SetActive(enable);
        }

        /// <summary>
        /// Pending Cancel and Hide triggers are cleared so a quick hide followed by show does not
        /// play a stale exit. Setting isRunning restarts the Timed countdown and also stops a
        /// pending WaitAndDestroy from destroying the object.
        /// </summary>
        public void Show()
        {
            Animator animator = GetComponent<Animator>();
            animator.ResetTrigger("Cancel");
            animator.ResetTrigger("Hide");
            animator.SetTrigger("Show");
            waitTime = 0f;
            isRunning = true;
        }

        private void Update()
        {
            // Hide clears isRunning, so it fires once when waitTime first reaches Duration.
            if (Data.NotificationType == NotificationType.Timed && isRunning)
            {
                if (waitTime >= Data.Duration)
                {
                    Hide();
                }
                // The counter is increased after the check, so the hide happens on the first frame
                // that starts at or past the duration.
                waitTime += Time.deltaTime;
            }
        }

        /// <summary>
        /// cancel selects the "Cancel" trigger instead of "Hide". The cancel and no buttons pass
        /// true.
        /// </summary>
        public void Hide(bool cancel = false)
        {
            Animator animator = GetComponent<Animator>();
            animator.ResetTrigger("Show");
            animator.SetTrigger(cancel ? "Cancel" : "Hide");
            isRunning = false;
            StartCoroutine(WaitAndDestroy());
        }

        /// <summary>
        /// The handler is captured before the two-second wait. The object is destroyed only if
        /// isRunning is still false at the end, meaning no Show happened in between.
        /// </summary>
        System.Collections.IEnumerator WaitAndDestroy()
        {
            NotificationHandler notificationHandler = clientHandler.NotificationHandler;
            yield return new WaitForSeconds(2f);
            if (!isRunning)
            {
                notificationHandler.DestroyNotification(this);
            }
        }

        #region EventHandlers

        /// <summary>
        /// A pointer up that ends a scroll only clears the flag. RequireConfirmation runs all Calls
        /// and then hides, and Timed hides early on a tap. Other types leave clicks to their
        /// buttons.
        /// </summary>
        public void OnPointerUp(PointerEventData eventData)
        {
            if (scrolling)
            {
                scrolling = false;
                return;
            }
            switch (Data.NotificationType)
            {
                case NotificationType.RequireConfirmation:
                    InvokeCalls();
                    Hide();
                    break;
                case NotificationType.Timed:
                    Hide();
                    break;
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.pointerCurrentRaycast.gameObject != null)
            {
                // These are the names of the description text and of the scrollbar's handle
                // object.
                string name = eventData.pointerCurrentRaycast.gameObject.name;
                if (name == "Description"
                    || name == "Handle") //scrollbar.handlerect
                {
                    scrolling = true;
                }
            }
        }
        #endregion

        #region NotificationHandling

        /// <summary>
        /// Rebuilds the button listeners for the notification type. Each button is cleared first,
        /// so a reused object does not stack old listeners. Calls[0] is the confirm action and
        /// Calls[1] the cancel action.
        /// </summary>
        private void MapCalls()
        {
            if (Data.Calls == null)
            {
                // An empty array lets the Length checks below stand in for null checks.
                Data.Calls = new UnityEngine.Events.UnityAction[]{ };
            }
            switch (Data.NotificationType)
            {
                case NotificationType.GemConfirmation:
                case NotificationType.GoldConfirmation:
                    Button actionButton = transform.FindComponentInChildren<Button>("UseCurrencyButton");
                    actionButton.onClick.RemoveAllListeners();
                    if (Data.NotificationHide == NotificationHideSetting.Confirm || Data.NotificationHide == NotificationHideSetting.Both)
                    {
                        // The Hide listener is added before Calls[0], so on click the popup starts
                        // hiding before the confirm action runs, because UnityEvent listeners run
                        // in the order they were added.
                        actionButton.onClick.AddListener(() => Hide());
                    }
                    Button cancelButton = transform.FindComponentInChildren<Button>("CancelButton");
                    cancelButton.onClick.RemoveAllListeners();
                    if (Data.NotificationHide == NotificationHideSetting.Cancel || Data.NotificationHide == NotificationHideSetting.Both)
                    {
                        // The cancel button goes through SetBackListener, which combines
                        // Hide(true) with Calls[1] or a no-op. When the hide setting is Confirm or
                        // None, this branch is skipped and Calls[1] is never attached.
                        UnityEngine.Events.UnityAction call = Data.Calls.Length > 1 ? Data.Calls[1] : () => { };
                        clientHandler.SetBackListener(cancelButton, 200, () => { Hide(true); call(); });
                    }
                    if (Data.Calls.Length > 0)
                    {
                        actionButton.onClick.AddListener(Data.Calls[0]);
                    }
                    break;
                case NotificationType.YesNo:
                case NotificationType.EnergyConfirmation:
                    Button yesButton = transform.FindComponentInChildren<Button>("YesButton");
                    yesButton.onClick.RemoveAllListeners();
                    if (Data.NotificationHide == NotificationHideSetting.Confirm || Data.NotificationHide == NotificationHideSetting.Both)
                    {
                        yesButton.onClick.AddListener(() => Hide());
                    }
                    Button noButton = transform.FindComponentInChildren<Button>("NoButton");
                    noButton.onClick.RemoveAllListeners();
                    if (Data.NotificationHide == NotificationHideSetting.Cancel || Data.NotificationHide == NotificationHideSetting.Both)
                    {
                        noButton.onClick.AddListener(() => Hide(true));
                    }
                    if (Data.Calls.Length > 0)
                    {
                        yesButton.onClick.AddListener(Data.Calls[0]);
                    }
                    if (Data.Calls.Length > 1)
                    {
                        noButton.onClick.AddListener(Data.Calls[1]);
                    }
                    // Screen navigation is added after the hide and call listeners, so it runs
                    // last on click.
                    if (Data.YesScreen != ScreenType.None)
                    {
                        yesButton.onClick.AddListener(() => clientHandler.ScreenHandler.GoToScreen(Data.YesScreen, 0f));
                    }
                    if (Data.NoScreen != ScreenType.None)
                    {
                        noButton.onClick.AddListener(() => clientHandler.ScreenHandler.GoToScreen(Data.NoScreen, 0f));
                    }
                    break;
                case NotificationType.Ok:
                    Button okButtonOk = transform.FindComponentInChildren<Button>("OkButton");
                    okButtonOk.onClick.RemoveAllListeners();
                    // Any hide setting other than None hides the popup on OK.
                    if (Data.NotificationHide != NotificationHideSetting.None)
                    {
                        okButtonOk.onClick.AddListener(() => Hide());
                    }
                    if (Data.Calls.Length > 0)
                    {
                        okButtonOk.onClick.AddListener(Data.Calls[0]);
                    }
                    break;
                case NotificationType.Toggle:
                    // OK always hides the popup. It then runs Calls[0] if the toggle is on or
                    // Calls[1] if it is off, reading the toggle's state at click time.
                    Toggle toggle = transform.FindRecursiveBreadthFirst("Toggle").GetComponent<Toggle>();
                    Button okButton = transform.FindComponentInChildren<Button>("OkButton");
                    okButton.onClick.RemoveAllListeners();
                    okButton.onClick.AddListener(() => Hide());
                    if (Data.Calls.Length > 0)
                    {
                        okButton.onClick.AddListener(() =>
                        {
                            if (toggle.isOn)
                            {
                                Data.Calls[0]();
                            }
                        });
                    }
                    if (Data.Calls.Length > 1)
                    {
                        okButton.onClick.AddListener(() =>
                        {
                            if (!toggle.isOn)
                            {
                                Data.Calls[1]();
                            }
                        });
                    }
                    break;
            }
        }

        /// <summary>
        /// Runs every call in order. In this class it is reached only from a RequireConfirmation
        /// tap.
        /// </summary>
        private void InvokeCalls()
        {
            if (Data.Calls == null)
                return;

            foreach (UnityEngine.Events.UnityAction a in Data.Calls)
            {
                a();
            }
        }

        #endregion
    }
}
