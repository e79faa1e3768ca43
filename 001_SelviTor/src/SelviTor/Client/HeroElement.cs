/*
 * Sets up a hero or monster tile for battle, collection, party, friend, fusion or preview screens.
 * A single string id is read through typed proxies for hero, monster data, battle hero and battle
 * monster. InitElement stores the id and function. RefreshLayout then passes the function to an
 * Init method that switches named children on or off, resets the portrait colour and ends with
 * SetState. SetState shows the child named after the state under the "States" and
 * "BackgroundStates" containers that Awake collects. The battle engine is reached through
 * ClientHandler.Instance on every access.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using SelviTor.Engine;
using SelviTor.Client.Battle;
using System;
using SelviTor.Utility;

namespace SelviTor.Client
{
	public class HeroElement : MonoBehaviour, IInteractableElement
	{
		#region Data
		private string id;
		#endregion
		#region Public Variables
		public HeroElementFunctions ElementFunction;
		public ElementStates ElementState;
		#endregion

		#region Data Proxies
		/// <summary>
		/// All the proxies read and write the same id, and which one makes sense depends on
		/// ElementFunction.
		/// </summary>
		public HeroId HeroId { get { return (HeroId)id; } set { id = value; } }
		public MonsterDataId MonsterId { get { return (MonsterDataId)id; } set { id = value; } }
		public BattleHeroId BattleHeroId { get { return (BattleHeroId)id; } set { id = value; } }
		public BattleMonsterId BattleMonsterId { get { return (BattleMonsterId)id; } set { id = value; } }
		public void SetId(string value) { id = value; }
		public string Id { get { return id; } }
		protected ClientHandler clientHandler { get { return ClientHandler.Instance; } }
		protected BattleClient battleClient { get { return clientHandler.BattleClient; } }
		protected IBattle battleEngine { get { return battleClient.BattleEngine; } }
		#endregion

		protected virtual void Awake()
		{
			Transform content;
			List<Transform> parents = new List<Transform>();
			// Without a Content child the list stays empty, and SetState then changes no child.
			if (transform.TryFindRecursive("Content", out content))
			{
				parents.Add(content.FindChild("States"));
				parents.Add(content.FindChild("BackgroundStates"));
			}
			stateParents = parents.ToArray();
		}

		#region Init
		public void InitElement(string id, HeroElementFunctions function)
		{
			HeroHandler hero = clientHandler.HeroHandler;
			this.id = id;
			ElementFunction = function;
			RefreshLayout();

			// Battle tiles map the battle hero to its base hero before refreshing. MonsterPreview
			// skips the hero refresh. Every other function, including Party and the other
			// collections, treats the id as a HeroId.
			switch (function)
			{
			case HeroElementFunctions.Battle:
				HeroId heroId = battleClient.BattleEngine.GetBaseHeroId(BattleHeroId);
				hero.RefreshLayoutElement(GetComponent<RectTransform>(), heroId);
				break;

			default:
			case HeroElementFunctions.Collection:
				heroId = HeroId;
				hero.RefreshLayoutElement(GetComponent<RectTransform>(), heroId);
				break;

			case HeroElementFunctions.MonsterPreview:
				break;
			}
		}

		public void RefreshLayout()
		{
			InitLayout(ElementFunction);
		}

		public void InitLayout(HeroElementFunctions function)
		{
			switch (function)
			{
			case HeroElementFunctions.Battle:
				InitBattle();
				break;

			case HeroElementFunctions.PartyCollection:
				InitPartyCollection();
				break;

			case HeroElementFunctions.Party:
				InitParty();
				break;

			case HeroElementFunctions.FriendCollection:
				InitFriendCollection();
				break;

			// Fusion, FusionCollection, Collection and any function not listed share the plain
			// collection layout.
			default:
			case HeroElementFunctions.FusionCollection:
			case HeroElementFunctions.Fusion:
			case HeroElementFunctions.Collection:
				InitCollection();
				break;

			case HeroElementFunctions.ComboPreview:
				InitComboPreview();
				break;

			case HeroElementFunctions.MonsterPreview:
				InitMonsterPreview();
				break;
			}
		}

		private void InitBattle()
		{
			HeroHandler hero = clientHandler.HeroHandler;
			IBattle battleEngine = battleClient.BattleEngine;
			Transform specialBar = transform.FindRecursive("SpecialProgressBar");
			// Requires a SpecialProgressBar with a Bar child, which is refreshed for the base hero
			// of this battle hero.
			RectTransform special = specialBar.FindChild("Bar").GetComponent<RectTransform>();
			HeroId heroId = battleEngine.GetBaseHeroId(BattleHeroId);
			hero.RefreshElement(special, heroId);
			specialBar.gameObject.SetActive(true);

			SetActiveChild("OverlayEffects", false);
			SetActiveChild("SpecialLoadedBackgroundEffect", false);
			SetActiveChild("ManaEffect", false);

			Animator animator = GetComponent<Animator>();
			if (animator != null)
			{
				animator.enabled = true;
			}

			SetState(ElementStates.Normal);
		}

		private void InitCollection()
		{
			SetActiveChild("Stars", true);
			SetActiveChild("Level", true);
			SetActiveChild("SpecialProgressBar", false);
			SetActiveChild("OverlayEffects", false);
			SetActiveChild("SpecialLoadedBackgroundEffect", false);
			SetActiveChild("ManaEffect", false);
			Animator animator = GetComponent<Animator>();
			if (animator != null)
			{
				// The State parameter is set to -1 before the animator is disabled. Content's y
				// position is then reset to 0 so the tile sits at its rest height.
				animator.SetInteger("State", -1);
				animator.enabled = false;
				Transform content;
				if (transform.TryFindRecursive("Content", out content))
				{
					Vector2 pos = (content as RectTransform).anchoredPosition;
					pos.y = 0f;
					(content as RectTransform).anchoredPosition = pos;
				}
			}
			SetActiveChild("PartyMember", false);
			SetActiveChild("PartyCost", false);
			SetActiveChild("Element", true);
			SetActiveChild("NoMana", false);
			ResetColor();

			SetState(ElementStates.Normal);
		}

		private void InitPartyCollection()
		{
			HeroHandler hero = clientHandler.HeroHandler;
			// Party, party-collection and friend tiles start from the collection layout. They
			// differ only in PartyCost, which is shown for party collection alone.
			InitCollection();
			hero.RefreshLayout(GetComponent<RectTransform>());
			SetActiveChild("PartyMember", false);
			SetActiveChild("PartyCost", true);
			SetActiveChild("NoMana", false);
			ResetColor();

			SetState(ElementStates.Normal);
		}

		private void InitParty()
		{
			HeroHandler hero = clientHandler.HeroHandler;
			InitCollection();
			hero.RefreshLayout(GetComponent<RectTransform>());
			SetActiveChild("PartyMember", false);
			SetActiveChild("PartyCost", false);
			SetActiveChild("NoMana", false);
			ResetColor();

			SetState(ElementStates.Normal);
		}

		private void InitFriendCollection()
		{
			HeroHandler hero = clientHandler.HeroHandler;
			InitCollection();
			hero.RefreshLayout(GetComponent<RectTransform>());
			SetActiveChild("PartyMember", false);
			SetActiveChild("PartyCost", false);
			SetActiveChild("NoMana", false);
			ResetColor();

			SetState(ElementStates.Normal);
		}

		private void InitComboPreview()
		{
			HeroHandler hero = clientHandler.HeroHandler;
			InitCollection();
			// Combo previews read the id as hero data rather than an owned hero, and they hide
			// Stars and Level.
			hero.RefreshLayoutElement(GetComponent<RectTransform>(), (HeroDataId)id);
			SetActiveChild("Stars", false);
			SetActiveChild("Level", false);
			SetActiveChild("NoMana", false);
			ResetColor();

			SetState(ElementStates.Normal);
		}

		private void InitMonsterPreview()
		{
			// Monster previews keep Stars but hide Level and the party markers.
			InitCollection();
			SetActiveChild("Level", false);
			SetActiveChild("PartyMember", false);
			SetActiveChild("PartyCost", false);
			SetActiveChild("NoMana", false);
			ResetColor();

			SetState(ElementStates.Normal);
		}

		private void ResetColor()
		{
			Transform content;
			// Every Image under HeroPortrait is set back to white.
			if (transform.TryFindRecursive("HeroPortrait", out content))
			{
				var images = content.GetComponentsInChildren<Image>();
				foreach (Image image in images) image.color = Color.white;
			}
		}

		/// <summary>
		/// Lookups by name are cached. Each name must exist under this element, because a null
		/// result would be cached and SetActive on it then fails.
		/// </summary>
		Dictionary<string, Transform> childCache = new Dictionary<string, Transform>();
		public void SetActiveChild(string name, bool value)
		{
			Transform child;
			if (!childCache.TryGetValue(name, out child))
			{
				child = transform.FindRecursiveBreadthFirst(name);
				childCache.Add(name, child);
			}
			child.gameObject.SetActive(value);
		}
		#endregion

		#region State Handling
		/// <summary>
		/// Caches each state's name string after its first ToString.
		/// </summary>
		Dictionary<ElementStates, string> elementStateStrings = new Dictionary<ElementStates, string>();
		Transform[] stateParents;

		public void SetState(ElementStates state)
		{
			// If stateParents is still null, it is built here, and this call returns without
			// changing any child or ElementState.
			if (stateParents == null)
			{
				Transform content;
				List<Transform> parents = new List<Transform>();
				if (transform.TryFindRecursive("Content", out content))
				{
					parents.Add(content.FindChild("States"));
					parents.Add(content.FindChild("BackgroundStates"));
				}
				stateParents = parents.ToArray();
				return;
			}

			string stateString;
			if (!elementStateStrings.TryGetValue(state, out stateString))
			{
				stateString = state.ToString();
				elementStateStrings.Add(state, stateString);
			}

			// In each container only the child named exactly like the state stays active. For
			// example, Normal leaves just the "Normal" child on, and a state with no matching
			// child hides them all.
			foreach (Transform parent in stateParents)
			{
				foreach (Transform child in parent)
				{
					if (child.name != stateString)
					{
						child.gameObject.SetActive(false);
					}
					else
					{
						child.gameObject.SetActive(true);
					}
				}
			}

			ElementState = state;
		}
		#endregion

		#region Trigger Animation
		public void TriggerAnimationInChild(string childName, string trigger)
		{
			// The named child must exist, but its Animator is optional.
			var child = transform.FindRecursiveBreadthFirst(childName).GetComponent<Animator>();
			if (child != null)
			{
				child.SetTrigger(trigger);
			}
		}
		#endregion
	}
}
