/*
 * Runs the hero summon flow across two UI screens: the HeroSummon screen, where the player sees
 * the cost and triggers a summon, and the SummonResult screen, which reveals the hero. Init awaits
 * the base setup, stores the MetaClient and then awaits PostInit, which hooks enable and disable
 * callbacks on both screens. RefreshObjectCache fills the named-object cache for each screen and
 * spawns the card-back prefab. TrySummon clears the button listeners and asks the engine to
 * summon. PrepareSummonResults and ShowSummonResults then play and show the result, and
 * ExitSummonResults opens hero info and restores the listeners. The fields summonType,
 * summonResultId, summonCard, resultsRunning and skipResults carry state between these calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SelviTor.Engine;
using SelviTor.UI;
using SelviTor.Utility;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SelviTor.Client
{
	public class SummonClient : ClientBase, IPointerDownHandler
	{
        #region Properties

        MetaClient metaClient;

        /// <summary>
        /// Dereferences metaClient without a null check, so this property and gameEngine and
        /// metagame, which are built on it, work only after Init has assigned metaClient.
        /// </summary>
        ClientHandler clientHandler
        {
            get
            {
                return metaClient.ClientHandler;
            }
        }

        /// <summary>The reference to the screen handler.</summary>
        ScreenHandler screenHandler
        {
            get
            {
                if (metaClient != null)
                {
                    return clientHandler.ScreenHandler;
                }
                else
                {
                    return ClientHandler.Instance.ScreenHandler;
                }
            }
        }

        IGame gameEngine
        {
            get
            {
                return clientHandler.GameEngine;
            }
        }

        IMetagame metagame
        {
            get
            {
                return gameEngine.Metagame;
            }
        }

        #endregion

        #region Refresh

        /// <summary>
        /// Order matters: base.Init runs while metaClient is null, so screenHandler uses the
        /// singleton there, and PostInit runs only after metaClient is set.
        /// </summary>
        public IEnumerator Init(MetaClient metaClient)
        {
            yield return Coroutines.Start(base.Init());

            this.metaClient = metaClient;

            yield return Coroutines.Start(PostInit());
        }

        protected override IEnumerator PostInit()
        {
            yield return Coroutines.Start(base.PostInit());

			UIScreen screen = screenHandler.GetScreen(ScreenType.SummonResult);
			// Attaches an EventProxy to the result screen with this client as its target;
			// OnPointerDown handles the SummonResult case, which is where skipping results is
			// started.
			EventProxy backSys = screen.gameObject.AddComponent<EventProxy>();
			backSys.TargetComponent = this;

            screen = screenHandler.GetScreen(ScreenType.HeroSummon);
            // Whenever the HeroSummon screen is disabled, ExitSummonScreen runs.
            screen.AddDisableCallback(new Action[] { () =>
            {
				ExitSummonScreen();
			} });
            screen = screenHandler.GetScreen(ScreenType.SummonResult);
            // Every time the result screen is enabled, for example by GoToScreenInstant in
            // ShowSummonResults, TriggerSummon starts its animation.
            screen.AddEnableCallback(new Action[] { () =>
            {
				Coroutines.Start(TriggerSummon());
            } });

			yield return null;
		}

        protected override IEnumerator RefreshObjectCache()
        {
            yield return Coroutines.Start (base.RefreshObjectCache ());

			// Summon
            UIScreen screen = screenHandler.GetScreen(ScreenType.HeroSummon);
			// An absent cache, or in play mode an empty one, is rebuilt by walking the screen;
			// otherwise the serialized cache is loaded.
			ObjectCacheInstance oCI = screen.GetComponent<ObjectCacheInstance>();
			// An absent cache, or in play mode an empty one, is rebuilt by walking the screen's
			// children; otherwise the cache serialized on the screen is loaded.
			if (oCI == null || (Application.isPlaying && oCI.IsCacheEmpty))
			{
				yield return Coroutines.Start(RefreshSummonCache());
			}
			else
			{
				DeserializeCache(oCI.SerializedCache);
			}
			
			// Runs after the summon cache is filled, because the card is parented under the cached
			// "Summon.Card" object.
			InstantiateSummonCard();

			// Summon Result
			screen = screenHandler.GetScreen(ScreenType.SummonResult);
			oCI = screen.GetComponent<ObjectCacheInstance>();
			if (oCI == null || (Application.isPlaying && oCI.IsCacheEmpty))
			{
				yield return Coroutines.Start(RefreshSummonResultCache());
			}
			else
			{
				DeserializeCache(oCI.SerializedCache);
			}
			// Hides the card whenever the result screen is disabled; PlaySummon makes it visible
			// again for the next summon.
			screen.AddDisableCallback(new Action[] { () => 
			{
				if (summonCard != null)
				{
					summonCard.gameObject.SetActive(false);
				}
			} });
		}

		/// <summary>
		/// Visits every descendant of the summon screen, inactive ones included, and offers each to
		/// the cache under the listed names with the "Summon." prefix. A child named
		/// "SummonButton", for example, is looked up later as "Summon.SummonButton".
		/// </summary>
		public IEnumerator RefreshSummonCache()
		{
            UIScreen screen = screenHandler.GetScreen(ScreenType.HeroSummon);
			Transform screenTransform = screen.transform;
			Transform[] transforms = screenTransform.GetComponentsInChildren<Transform>(true);
			foreach (Transform transform in transforms)
			{
				cache.TryAddToCache(transform, "Content", "Summon.");
				cache.TryAddToCache(transform, "SummonUI", "Summon.");

                cache.TryAddToCache(transform, "Device", "Summon.");
                cache.TryAddToCache(transform, "BottomPanel", "Summon.");
                cache.TryAddToCache(transform, "SummonButton", "Summon.");
                cache.TryAddToCache(transform, "BackButton", "Summon.");
                cache.TryAddToCache(transform, "Card", "Summon.");

				cache.TryAddToCache(transform, "Cost", "Summon.");
				cache.TryAddToCache(transform, "HardIcon", "Summon.");
				cache.TryAddToCache(transform, "SoftIcon", "Summon.");
				cache.TryAddToCache(transform, "HardAmount", "Summon.");
				cache.TryAddToCache(transform, "SoftAmount", "Summon.");

				if (Application.isPlaying)
				{
					// In play mode the walk may pause per transform when the frame rate is low,
					// spreading a large hierarchy over several frames.
					yield return Coroutines.WaitIfLowFrameRate();
				}
			}
		}

		/// <summary>
		/// Same walk for the result screen, with keys prefixed "Summon.Result.", so OKButton
		/// becomes "Summon.Result.OKButton".
		/// </summary>
		public IEnumerator RefreshSummonResultCache()
		{
			UIScreen screen = screenHandler.GetScreen(ScreenType.SummonResult);
			Transform screenTransform = screen.transform;
			Transform[] transforms = screenTransform.GetComponentsInChildren<Transform>(true);
			foreach (Transform transform in transforms)
			{
				cache.TryAddToCache(transform, "Content", "Summon.Result.");
				cache.TryAddToCache(transform, "Background", "Summon.Result.");

				cache.TryAddToCache(transform, "HeroPortrait", "Summon.Result.");
				cache.TryAddToCache(transform, "CharacterText", "Summon.Result.");

				cache.TryAddToCache(transform, "RarityEffects", "Summon.Result.");

				cache.TryAddToCache(transform, "OKButton", "Summon.Result.");

				if (Application.isPlaying)
				{
					yield return Coroutines.WaitIfLowFrameRate();
				}
			}
		}

        protected override void AddButtonListeners()
        {
            Button btn;

            // Summon
            btn = objectCache.GetCachedObject("Summon.SummonButton").GetComponent<Button>();
            btn.onClick.AddListener(() => 
            {
                TrySummon();
            });
			btn = objectCache.GetCachedObject("Summon.BackButton").transform.FindRecursiveBreadthFirst("Button").GetComponent<Button>();
			// The back button is registered with priority 100. It leaves through ExitSummonScreen
			// and then goes to the Summon screen.
			clientHandler.SetBackListener(btn, 100, () => 
			{
				ExitSummonScreen();
				screenHandler.GoToScreen(ScreenType.Summon);
			});

			// Summon Result
            btn = objectCache.GetCachedObject("Summon.Result.OKButton").GetComponent<Button>();
			btn.onClick.AddListener(() => 
			{
				ExitSummonResults();
			});
        }

        protected override void AddEventListeners()
        {
            EventButton btn;

            // Summon
            btn = objectCache.GetCachedObject("Summon.SummonButton").GetComponent<EventButton>();
            btn.onPointerDown += HandleSummonButtonDown;
            btn.onPointerUp += HandleSummonButtonUp;
        }

        void HandleSummonButtonDown(PointerEventData eventData)
        {
            Animator anim = objectCache.GetCachedObject("Summon.Device").GetComponent<Animator>();
            anim.SetTrigger("Down");
        }

        void HandleSummonButtonUp(PointerEventData eventData)
        {
            Animator anim = objectCache.GetCachedObject("Summon.Device").GetComponent<Animator>();
            anim.SetTrigger("Cancel");
        }

		RectTransform summonCard;
		public virtual void OnPointerDown(PointerEventData eventData)
		{
            // On the result screen a tap skips only while resultsRunning is set. On HeroSummon, a
            // tap flips the card only when the pointer is over a hero element and the card exists.
            if (screenHandler.CurrentScreen == ScreenType.SummonResult)
            {
                if (resultsRunning)
                {
                    SkipResults();
                }
			}
            else if (screenHandler.CurrentScreen == ScreenType.HeroSummon &&
                summonCard != null)
            {
				HeroElement element;
				if (ClientUtils.TryGetElementAtPosition(eventData, out element))
                {
                    Animator anim = summonCard.FindChild("Content").GetComponent<Animator>();
                    anim.SetTrigger("Flip");
				}
			}
		}

		IEnumerator TriggerSummon()
		{
			Animator anim = objectCache.GetCachedObject("Summon.Result.Content").GetComponent<Animator>();
			// Yields once per frame until the animator is initialized, so the "Summon" trigger is
			// set on a ready animator.
			while (!anim.isInitialized)
			{
				yield return null;
			}
			anim.SetTrigger("Summon");
		}

        #endregion

        #region UI

        HeroId summonResultId = HeroId.Empty;

        SummonType summonType;

        public void OpenSummonScreen()
        {
            OpenSummonScreen(summonType);
        }

        public void OpenSummonScreen(SummonType summonType)
        {
            metaClient.TutorialClient.NextSlideOnAction(string.Empty);
            RefreshSummonInfo(summonType);
            screenHandler.GoToScreen (ScreenType.HeroSummon);
        }

        public void ExitSummonScreen()
        {
            ResetSummonInfo();
        }

        public void RefreshSummonInfo(SummonType summonType)
        {
            // The field keeps the requested type, Material included. Only the local parameter is
            // mapped, so Material is priced and displayed as Soft: its cost is GetSummonCost(Soft)
            // and it uses the SoftIcon and SoftAmount objects.
            this.summonType = summonType;
            if (summonType == SummonType.Material)
            { summonType = SummonType.Soft;  }
            Transform cachedContent = objectCache.GetCachedObject("Summon.SummonUI").transform;
            cachedContent.gameObject.SetActive(true);

            objectCache.GetCachedObject("Summon.BottomPanel").SetActive(true);

            // Set cost
            Transform amount = objectCache.GetCachedObject("Summon.Cost").transform;
            int cost = metagame.GetSummonCost(summonType);
            // The summon is free for Soft with FreeSummons above 0, or for Hard with
            // FreeRareSummons above 0; && binds tighter than ||, so each type checks only its own
            // counter. Otherwise the cost is shown as a number, e.g. 250 becomes "250".
            bool freeSummon = ((summonType == SummonType.Soft && metagame.Player.FreeSummons > 0) ||
				summonType == SummonType.Hard && 
				metagame.Player.FreeRareSummons > 0);
			amount.GetComponent<TextProxy>().Text = freeSummon ?
				"Free" :
				"{0}".Format(cost);

            // Set Costicon
            foreach (Transform child in amount)
            {
                child.gameObject.SetActive(false);
            }
            objectCache.GetCachedObject("Summon.{0}Icon".Format(summonType)).SetActive(true);
			objectCache.GetCachedObject("Summon.{0}Amount".Format(summonType)).SetActive(true);
        }

        void ResetSummonInfo()
        {
        }

		public void TrySummon()
        {
            Button btn;

            btn = objectCache.GetCachedObject("Summon.SummonButton").GetComponent<Button>();
			// Clearing the runtime onClick listeners leaves the summon and back buttons inert
			// while the summon is pending; ExitSummonResults adds the same handlers back.
			btn.onClick.RemoveAllListeners();
			btn = objectCache.GetCachedObject("Summon.BackButton").transform.FindRecursiveBreadthFirst("Button").GetComponent<Button>();
			btn.onClick.RemoveAllListeners();

            gameEngine.SummonHero(summonType);
        }

        public void PrepareSummonResults(HeroId heroId)
        {
            // The stored id is what ShowSummonResults, PlayRarityEffect and ExitSummonResults use
            // later.
            summonResultId = heroId;
            Coroutines.Start(PlaySummon(heroId));
        }

		public IEnumerator PlaySummon(HeroId heroId)
		{
            // summonCard must already exist from InstantiateSummonCard. The rarity name becomes
            // the card animator trigger, e.g. Epic sets "Epic", before the screen content gets
            // "Activate" and the device gets "Click".
            summonCard.gameObject.SetActive(true);
            HeroRarity rarity = metagame.GetHeroRarity(heroId);

            Animator cardAnim = summonCard.GetComponentInChildren<Animator>();

            cardAnim.SetTrigger("{0}".Format(rarity));
            objectCache.GetCachedObject("Summon.Content").GetComponent<Animator>().SetTrigger("Activate");
            objectCache.GetCachedObject("Summon.Device").GetComponent<Animator>().SetTrigger("Click");
			screenHandler.DisableOverlays();
			yield return null;
		}

        void InstantiateSummonCard()
        {
            GameObject cachedObject = objectCache.GetCachedObject("Summon.Card");
            GameObject cardBackAsset = clientHandler.GetAsset<GameObject>("HeroCardBackPrefab", "Deck");
            // Spawns a card-back prefab from the "Deck" assets, parents it under Summon.Card and
            // resets its position, size delta and scale, so it takes its placement from that
            // parent.
            summonCard = UnityEngine.Object.Instantiate(cardBackAsset).GetComponent<RectTransform>();
            summonCard.SetParent(cachedObject.transform);
            summonCard.localPosition = Vector3.zero;
            summonCard.anchoredPosition = Vector2.zero;
            summonCard.sizeDelta = Vector2.zero;
            summonCard.localScale = Vector3.one;

            EventButton btn;
            // Each of the four rarity buttons on the card gets the same handler, which sets the
            // "Flip" trigger on the card's Content animator.
            btn = summonCard.FindRecursiveBreadthFirst("Common").GetComponent<EventButton>();
            btn.onClick.AddListener(() =>
            {
                Animator anim = summonCard.FindChild("Content").GetComponent<Animator>();
                anim.SetTrigger("Flip");
            });
            btn = summonCard.FindRecursiveBreadthFirst("Rare").GetComponent<EventButton>();
            btn.onClick.AddListener(() =>
            {
                Animator anim = summonCard.FindChild("Content").GetComponent<Animator>();
                anim.SetTrigger("Flip");
            });
            btn = summonCard.FindRecursiveBreadthFirst("Epic").GetComponent<EventButton>();
            btn.onClick.AddListener(() =>
            {
                Animator anim = summonCard.FindChild("Content").GetComponent<Animator>();
                anim.SetTrigger("Flip");
            });
            btn = summonCard.FindRecursiveBreadthFirst("Legendary").GetComponent<EventButton>();
            btn.onClick.AddListener(() =>
            {
                Animator anim = summonCard.FindChild("Content").GetComponent<Animator>();
                anim.SetTrigger("Flip");
            });
        }

        public void FlipCard()
        {
            // Sets "Summon" on the summon screen's Content animator, not on the card's own
            // animator.
            objectCache.GetCachedObject("Summon.Content").GetComponent<Animator>().SetTrigger("Summon");
        }

        public void ShowSummonResults()
        {
            // The instant switch enables the result screen, which starts TriggerSummon through the
            // callback from PostInit. The screen is then filled and the results coroutine started
            // with this component's StartCoroutine.
            screenHandler.GoToScreenInstant(ScreenType.SummonResult);
            InitSummonResultScreen(summonResultId);
            StartCoroutine(PlaySummonResults(summonResultId));
        }

        void InitSummonResultScreen(HeroId heroId)
        {
            // The background fades to a target named by the string form of the hero's elements;
            // the portrait is built at medium size under HeroPortrait.
            objectCache.GetCachedObject("Summon.Result.Background").GetComponent<Fader>().FadeTo("{0}".Format(metagame.GetHeroElements(heroId)));
            Transform cachedContent = objectCache.GetCachedObject("Summon.Result.HeroPortrait").transform;
            ClientUtils.InstantiatePortrait(heroId, metagame.GetHeroData(heroId).Id, cachedContent, PortraitSize.Medium, "Default");

            Transform rarity = objectCache.GetCachedObject("Summon.Result.RarityEffects").transform;
            // All rarity effects start hidden; PlayRarityEffect later activates the parent and
            // picks one by rarity trigger.
            foreach (Transform child in rarity)
            {
                child.gameObject.SetActive(false);
            }
        }

        public void ExitSummonResults()
        {
            // Hero info opens only when a result is pending. The id is then cleared, so a second
            // call just tidies the portrait and listeners.
            if (!summonResultId.IsEmpty())
            {
                metaClient.OpenHeroInfo(summonResultId);
                screenHandler.AddEnableRoutine(ScreenType.HeroInfo, ExitSummonResultsRoutine());
                summonResultId = HeroId.Empty;
            }

            Transform cachedContent = objectCache.GetCachedObject("Summon.Result.HeroPortrait").transform;
            cachedContent.DespawnChildren();

            Button btn;
			btn = this.ObjectCache.GetCachedObject("Summon.SummonButton").GetComponent<Button>();
			// Restores the handlers that TrySummon removed. The back handler is added directly to
			// onClick here rather than through SetBackListener.
			btn.onClick.AddListener(() => 
			{
				TrySummon();
			});
			btn = this.ObjectCache.GetCachedObject("Summon.BackButton").transform.FindRecursiveBreadthFirst("Button").GetComponent<Button>();
			btn.onClick.AddListener(() => 
			{
				ExitSummonScreen();
				screenHandler.GoToScreen(ScreenType.Summon);
			});
        }

        IEnumerator ExitSummonResultsRoutine()
        {
			// heroHandler is captured for the close-button lambdas, which run after this routine
			// has ended.
			HeroHandler heroHandler = this.clientHandler.HeroHandler;
            UIScreen screen = screenHandler.GetScreen(ScreenType.HeroInfo);
            metaClient.ObjectCache.GetCachedObject("HeroInfo.HeroList").
                GetComponent<ScrollRect>().enabled = false;
            metaClient.ObjectCache.GetCachedObject("HeroInfo.RuneButton").SetActive(false);
            Button closeBtn = metaClient.ObjectCache.GetCachedObject("HeroInfo.CloseButton").transform
                .FindRecursiveBreadthFirst("Button").GetComponent<Button>();
			closeBtn.onClick.RemoveAllListeners();
			// While hero info is shown after a summon, scrolling and the rune button are disabled.
			// Close, at priority 200, refreshes the collection and returns to the summon screen
			// with the last summonType.
			this.clientHandler.SetBackListener(closeBtn, 200, () =>
			{
				heroHandler.RefreshCollectionInfo();
				this.OpenSummonScreen();
			});

            // When hero info is disabled, this callback re-enables scrolling and the rune button
            // and rebinds close to return to HeroCollection.
            screen.AddDisableCallback(new Action[] { () =>
            {
                metaClient.ObjectCache.GetCachedObject("HeroInfo.RuneButton").SetActive(true);
                metaClient.ObjectCache.GetCachedObject("HeroInfo.HeroList").
                    GetComponent<ScrollRect>().enabled = true;
                Button close = metaClient.ObjectCache.GetCachedObject("HeroInfo.CloseButton").transform
                    .FindRecursiveBreadthFirst("Button").GetComponent<Button>();
                close.onClick.RemoveAllListeners();
				this.clientHandler.SetBackListener(close, 200, () =>
				{
					heroHandler.RefreshCollectionInfo();
					screenHandler.GoToScreen(ScreenType.HeroCollection);
				});
            } }, true);

            yield return null;
        }

        bool resultsRunning;
        bool skipResults;

        public void SkipResults()
        {
            // Sets the flag that WaitOrSkip polls and sends "Skip" to the result animator.
            skipResults = true;
            objectCache.GetCachedObject("Summon.Result.Content").GetComponent<Animator>().SetTrigger("Skip");
        }

        IEnumerator PlaySummonResults(HeroId heroId)
        {
            // resultsRunning gates skipping in OnPointerDown; the description text is set before
            // the animator work starts.
            resultsRunning = true;
            GameObject characterText = objectCache.GetCachedObject("Summon.Result.CharacterText");
            characterText.GetComponent<Text>().text = metagame.GetHeroDescription(heroId);

            // Wait for animation init
            GameObject content = objectCache.GetCachedObject("Summon.Result.Content");
            Animator anim = content.GetComponent<Animator>();
            while (!anim.isInitialized)
            {
                yield return null;
            }
            // Clears any "Skip" trigger from an earlier showing and rebinds the animator to its
            // initial state before skipResults is reset.
            anim.ResetTrigger("Skip");
            anim.Rebind();
            skipResults = false;
            yield return null;
        }

        /// <summary>Plays effect based on rarity.</summary>
        public void PlayRarityEffect()
        {
            // After ExitSummonResults clears the id, no effect plays.
            if (summonResultId.IsEmpty())
            {
                return;
            }

            GameObject effectsObj = objectCache.GetCachedObject("Summon.Result.RarityEffects");
            effectsObj.SetActive(true);
            Animator effectAnim = effectsObj.GetComponent<Animator>();
            HeroRarity rarity = metagame.GetHeroRarity(summonResultId);
            effectAnim.SetTrigger("{0}".Format(rarity));
        }

        IEnumerator WaitOrSkip(float time)
        {
            float startTime = Time.time;
            // Waits until the given seconds of Time.time pass, checking skipResults after each
            // frame. With time 2 at start 10, it loops until Time.time reaches 12, or ends one
            // frame after a skip.
            while (Time.time < startTime + time)
            {
                yield return null;
                if (skipResults)
                {
                    break;
                }
            }
        }

        #endregion
    }
}
