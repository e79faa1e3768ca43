using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using SelviTor.Engine;
using SelviTor.UI;
using SelviTor.Utility;

namespace SelviTor.Client
{
	/// <summary>
	/// Drives the Events screen: it builds or restores the screen's object cache, fills the event
	/// list from the metagame's active events and swaps to a dungeon panel when an event is
	/// clicked.
	/// </summary>
	public class EventClient : ClientBase
	{
		/// <summary>
		/// Stays null until Init assigns it; screenHandler checks for that and falls back to
		/// ClientHandler.Instance.
		/// </summary>
		MetaClient metaClient;

		public EventClient() : base() {}

		//Properties
		ClientHandler clientHandler { get { return this.metaClient.ClientHandler; } }
		/// <summary>
		/// The fallback is needed because clientHandler dereferences metaClient and cannot be used
		/// before Init assigns it.
		/// </summary>
		ScreenHandler screenHandler {  get { return this.metaClient != null ? this.clientHandler.ScreenHandler : ClientHandler.Instance.ScreenHandler; } }
		IGame gameEngine { get { return this.clientHandler.GameEngine; } }
		IMetagame metagame { get { return this.gameEngine.Metagame; } }

		//Core
		public IEnumerator Init(MetaClient metaClient)
		{
			// metaClient is assigned only after base.Init finishes, so anything that runs during
			// base.Init reaches the screen handler through the ClientHandler.Instance fallback,
			// while PostInit uses metaClient's handler.
			yield return Coroutines.Start(base.Init());
			this.metaClient = metaClient;
			yield return Coroutines.Start(PostInit());
		}

		protected override IEnumerator PostInit()
		{
			yield return Coroutines.Start(base.PostInit());
			// The routine registered here yields break at once, so the Events screen gets an empty
			// initialization step.
			this.screenHandler.AddInitializationRoutine(ScreenType.Events, EventsInitializationRoutine());
			yield return null;
		}

		protected override IEnumerator RefreshObjectCache()
		{
			yield return Coroutines.Start(base.RefreshObjectCache());

			// If the screen has no ObjectCacheInstance, or the game is playing and the stored
			// cache is empty, the hierarchy is walked again; otherwise the serialized cache is
			// loaded. Outside play mode an empty stored cache is deserialized rather than rebuilt.
			UIScreen screen = screenHandler.GetScreen(ScreenType.Events);
			ObjectCacheInstance oCI = screen.GetComponent<ObjectCacheInstance>();

			//Refresh Object Cache
			if(oCI == null || (Application.isPlaying && oCI.IsCacheEmpty))
			{ 
				yield return Coroutines.Start(this.RefreshEventsObjectCache());
			}
			else
			{
				DeserializeCache(oCI.SerializedCache);
			}

			//Add Screen Enable Callback
			screen.AddEnableCallback(new Action[] 
			{ 
				() => 
				{ 
					this.HideDungeonPanel(); 
					this.RefreshEventList(); 
				} 
			}, false);

			//Close Button
			Button button = this.ObjectCache.GetCachedObject("CloseButton").GetComponent<Button>();
			// The close button returns to the main menu; it is registered with 200, while the
			// hero-selection back button below uses 100.
			this.clientHandler.SetBackListener(button, 200, () => { this.clientHandler.ScreenHandler.GoToScreen(ScreenType.MainMenu, 0.1f); });
		}

		protected override void AddButtonListeners()
		{
		}
			
		IEnumerator EventsInitializationRoutine()
		{
			yield break;
		}

		public IEnumerator RefreshEventsObjectCache()
		{
			UIScreen screen = this.screenHandler.GetScreen(ScreenType.Events);

			Transform screenTransform = screen.transform;
			// Passing true includes inactive children, so objects under the hidden DungeonPanel
			// are still found and cached.
			Transform[] transforms = screenTransform.GetComponentsInChildren<Transform>(true);

			foreach (Transform transform in transforms) 
			{
				cache.TryAddToCache(transform, "Content");
				cache.TryAddToCache(transform, "CloseButton");
				cache.TryAddToCache(transform, "EventPanel");
				// The second argument is a prefix for the cache key, which is why later lookups
				// use names such as "EventPanel.EventList".
				cache.TryAddToCache(transform, "EventList", "EventPanel.");
				cache.TryAddToCache(transform, "DungeonPanel");
				cache.TryAddToCache(transform, "DungeonList", "DungeonPanel.");
				cache.TryAddToCache(transform, "EventInfo", "DungeonPanel.");
			

				//Sleep!
				if(Application.isPlaying)
					yield return Coroutines.WaitIfLowFrameRate();
			}
		}

		//Properties
		public bool EventsAvailable {  get { return this.metagame.GetEventsUnlockRank() <= this.metagame.Player.Level && this.metagame.EventsAvailable; } }

		//Core Event Client Methods
		public void RefreshEventList() { Coroutines.Start(RefreshEventListRoutine()); }
		public IEnumerator RefreshEventListRoutine()
		{
			ScrollList eventList = this.ObjectCache.GetCachedObject("EventPanel.EventList").GetComponent<ScrollList>();
			CanvasGroup loading = eventList.transform.FindRecursiveBreadthFirst("LoadingContent").GetComponent<CanvasGroup>();
			// The loading graphic is shown and the list hidden, and one frame is yielded so the
			// swap is rendered before the slower rebuild starts.
			loading.Enable(true); //activate loading graphic while modifying list
			CanvasGroup content = eventList.transform.FindRecursiveBreadthFirst("ListContent").GetComponent<CanvasGroup>();
			content.Enable(false);
			yield return null;

			//Reset scrollList to only have ScrollList nodes
			eventList.Reset();

			IEnumerable<EventDataId> eventIds = this.metagame.GetActiveEvents;
			foreach (EventDataId eventId in eventIds)
			{
				RectTransform eventLayout = InstantiateEvent(eventId);

				eventList.AddItem(eventLayout);
				yield return Coroutines.WaitIfLowFrameRate();
			}
			// Vector2.one puts the scroll at the top, matching the dungeon list below.
			eventList.ResetScrollPosition(Vector2.one);
			content.Enable(true);
			loading.Enable(false);
		}
		public RectTransform InstantiateEvent(EventDataId eventId)
		{
			// The prefab is fetched and instantiated once per event. Under "Layouts", only the
			// child whose name matches the event's layout number stays active; for example, layout
			// 2 activates "Layout2" and hides the rest.
			GameObject eventListItem = this.clientHandler.GetAsset<GameObject>("EventListItem", "Menu/Events/");
			RectTransform layout = GameObject.Instantiate(eventListItem).GetComponent<RectTransform>();

			Transform layouts = layout.FindRecursiveBreadthFirst("Layouts");
			string eventLayoutName = Str.Format("Layout{0}", metagame.GetEventLayout(eventId));
			Transform eventLayout = null;
			for(int i = 0; i < layouts.childCount; i++)
			{
				Transform child = layouts.GetChild(i);
				if(child.name == eventLayoutName)
				{
					child.gameObject.SetActive(true);
					// The prefab needs a child for every layout number the metagame returns,
					// because eventLayout is dereferenced for Title and Description without a
					// check.
					eventLayout = child;
				}
				else
					child.gameObject.SetActive(false);
			}

			//Grab text components
			Text title = eventLayout.FindRecursiveBreadthFirst("Title").GetComponent<Text>();
			Text description = eventLayout.FindRecursiveBreadthFirst("Description").GetComponent<Text>();

			title.text = metagame.GetEventName(eventId);
			description.text = metagame.GetEventDescription(eventId);

			// The sprite's asset name is the event's illustration id formatted as a string.
			Sprite illustration = this.clientHandler.GetAsset<Sprite>(Str.Format("{0}", this.metagame.GetEventIllustrationId(eventId)), "Menu/Events/EventButtonIllustrations/");
			Image eventLayoutIllustration = layout.FindRecursiveBreadthFirst("Illustration").GetComponent<Image>();
			eventLayoutIllustration.sprite = illustration;

			//Add button listeners
			Button button = layout.GetComponent<Button>();
			// The lambda captures this call's eventId, so each list item opens the dungeon panel
			// for its own event.
			button.onClick.AddListener(() => { ShowDungeonPanel(eventId); });

			return layout;
		}
		/// <summary>
		/// Hides the event panel, fills the EventInfo header using the same layout-selection rule
		/// as InstantiateEvent, and then rebuilds the dungeon list from the event's dungeon ids.
		/// </summary>
		public void ShowDungeonPanel(EventDataId eventDataId)
		{
			//Show Dungeon List
			this.ObjectCache.GetCachedObject("EventPanel").SetActive(false);
			this.ObjectCache.GetCachedObject("DungeonPanel").SetActive(true);

			//Set Event Info
			Transform eventInfo = this.ObjectCache.GetCachedObject("DungeonPanel.EventInfo").transform;
			Transform layouts = eventInfo.FindRecursiveBreadthFirst("Layouts");

			string eventLayoutName = Str.Format("Layout{0}", metagame.GetEventLayout(eventDataId));
			Transform eventLayout = null;
			for(int i = 0; i < layouts.childCount; i++)
			{
				Transform child = layouts.GetChild(i);
				if(child.name == eventLayoutName)
				{
					child.gameObject.SetActive(true);
					eventLayout = child;
				}
				else
					child.gameObject.SetActive(false);
			}

			Text title = eventLayout.FindRecursiveBreadthFirst("Title").GetComponent<Text>();
			Text description = eventLayout.FindRecursiveBreadthFirst("Description").GetComponent<Text>();

			title.text = metagame.GetEventName(eventDataId);
			description.text = metagame.GetEventDescription(eventDataId);


			Sprite illustration = this.clientHandler.GetAsset<Sprite>(Str.Format("{0}", this.metagame.GetEventIllustrationId(eventDataId)), "Menu/Events/EventButtonIllustrations/");
			Image eventInfoIllustration = eventInfo.FindRecursiveBreadthFirst("Illustration").GetComponent<Image>();
			eventInfoIllustration.sprite = illustration;

			//Show Dungeons
			SelviTor.Engine.DungeonId[] eventDungeonIds = this.metagame.GetEventDungeonIds(eventDataId);
			this.RefreshDungeonList(eventDungeonIds);
		}
		/// <summary>
		/// Restores the event panel; the screen's enable callback calls it so a previously opened
		/// dungeon panel does not persist.
		/// </summary>
		public void HideDungeonPanel()
		{
			this.ObjectCache.GetCachedObject("EventPanel").SetActive(true);
			this.ObjectCache.GetCachedObject("DungeonPanel").SetActive(false);
		}
		public void RefreshDungeonList(SelviTor.Engine.DungeonId[] dungeonIds) { Coroutines.Start(RefreshDungeonListRoutine(dungeonIds)); }
		IEnumerator RefreshDungeonListRoutine(SelviTor.Engine.DungeonId[] dungeonIds)
		{
			// Follows the same loading and content swap as RefreshEventListRoutine.
			ScrollList dungeonList = this.ObjectCache.GetCachedObject("DungeonPanel.DungeonList").GetComponent<ScrollList>();
			CanvasGroup loading = dungeonList.transform.FindRecursiveBreadthFirst("LoadingContent").GetComponent<CanvasGroup>();
			loading.Enable(true); //activate loading graphic while modifying list
			CanvasGroup content = dungeonList.transform.FindRecursiveBreadthFirst("ListContent").GetComponent<CanvasGroup>();
			content.Enable(false);
			yield return null;

			//Reset scrollList to only have ScrollList nodes
			dungeonList.Reset();

			//add layouts (as buttons) to scroll list
			foreach(SelviTor.Engine.DungeonId dungeonId in dungeonIds)
			{
				SelviTor.Engine.IDungeon dungeon = this.metagame.GetDungeon(dungeonId);
				// Layouts come from DungeonClient at Normal difficulty. The RankUnlock label under
				// "Locked" is then forced active and given this screen's computed rank.
				RectTransform dungeonLayout = this.metaClient.DungeonClient.InstantiateDungeonLayout(dungeon, SelviTor.Engine.DungeonDifficulty.Normal);

				TextProxy rankUnlock = dungeonLayout.FindRecursiveBreadthFirst("Locked").FindRecursiveBreadthFirst("RankUnlock").GetComponent<TextProxy>();
				rankUnlock.gameObject.SetActive(true);
				rankUnlock.Text = Str.Format("Rank {0}", this.GetDungeonUnlockRank(dungeon));

				//Add button listener
				this.AddDungeonButtonListeners(dungeonLayout, dungeon);

				dungeonList.AddItem(dungeonLayout);
				yield return Coroutines.WaitIfLowFrameRate();
			}

			//Set scroll position to top
			dungeonList.ResetScrollPosition(Vector2.one);
			content.Enable(true);
			loading.Enable(false);
		}
		int GetDungeonUnlockRank(SelviTor.Engine.IDungeon dungeon)
		{
			// Returns the first player level from 1 to 150 whose MaxEnergy covers the dungeon's
			// energy cost. For example, with a cost of 12, a level 1 maximum of 10 and a level 2
			// maximum of 12, it returns 2. If no level qualifies it returns -1, which the label
			// shows as "Rank -1".
			for(int i = 1; i <= 150; i++)
			{	
				int unlockEnergy = this.metagame.Player.GetPlayerLevelProgressionData(i).MaxEnergy;
				if(dungeon.DungeonData.EnergyCost <= unlockEnergy)
					return i;
			}

			return -1;
		}
		void AddDungeonButtonListeners(RectTransform dungeonLayout, SelviTor.Engine.IDungeon dungeon)
		{
			//Add button listener
			Button button = dungeonLayout.GetComponent<Button>();
			// Clearing existing listeners first leaves exactly one click handler on the layout's
			// button.
			button.onClick.RemoveAllListeners();
			button.onClick.AddListener(() => 
			{
				// Locked dungeons do not navigate, but selectedDungeonId is still set for them
				// below.
				if(dungeon.DungeonState != DungeonState.Locked)
				{
					// The hero-selection back button is rewired on every click so that it returns
					// straight to the Events screen instead of its earlier target.
					Button backButton = this.metaClient.ObjectCache.GetCachedObject("HeroSelection.BackButton").GetComponentInChildren<Button>(true);
					backButton.onClick.RemoveAllListeners();
					this.clientHandler.SetBackListener(backButton, 100, () => { screenHandler.GoToScreen(ScreenType.Events, 0.0f); });

					screenHandler.GoToScreen(ScreenType.BattlePreparation, 0.1f);
				}

				//Link launch dungeon button to selected dungeon
				this.metaClient.DungeonClient.selectedDungeonId = dungeon.DungeonData.Id;
			});
		}
	}
}
