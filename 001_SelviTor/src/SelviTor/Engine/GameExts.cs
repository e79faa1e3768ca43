/*
 * Extension methods on IGame that turn each player command into a Messages action object and pass
 * it to SendAction, so callers never build messages themselves. None of them reads game state,
 * checks its arguments or returns a result. Shorter overloads fill in defaults such as empty ids,
 * a slot or amount of -1, Save true or false flags, either by forwarding to a fuller overload or
 * by building the same message with those values. Members marked internal expose extra flags such
 * as ForceFail, IgnoreParty or RequireGold only to code inside this assembly.
 */
using System;
using System.Collections.Generic;

namespace SelviTor.Engine
{
	public static class GameExts
	{
		public static void Start(this IGame g)
        {
			g.SendAction(new Messages.StartAction());
		}
		public static void StartTutorial(this IGame g)
		{
			g.SendAction(new Messages.StartTutorialAction());
		}
		/// <summary>
		/// Only the dungeon id travels with the action.
		/// </summary>
		public static void EnterDungeon(this IGame g, DungeonId dungeonId)
		{
			g.SendAction(new Messages.EnterDungeonAction
			{
				DungeonId = dungeonId,
			});
		}
		public static void Reconnect(this IGame g) {
			g.SendAction(new Messages.ReconnectAction());
		}
		public static void EnterRoom(this IGame g) {
			g.SendAction(new Messages.EnterRoomAction());
		}
		/// <summary>
		/// exitScreen defaults to the main menu and is carried in the action as ExitScreen.
		/// </summary>
		public static void GiveUpDungeon(this IGame g, Client.ScreenType exitScreen = Client.ScreenType.MainMenu)
		{
			g.SendAction(new Messages.GiveUpDungeonAction
			{
				ExitScreen = exitScreen
			});
		}
		public static void RestartDungeon(this IGame g)
		{
			g.SendAction(new Messages.RestartDungeonAction());
		}
		/// <summary>
		/// Sends ContinueAction; ForfeitDungeon below sends ForfeitAction.
		/// </summary>
		public static void ContinueDungeon(this IGame g)
		{
			g.SendAction(new Messages.ContinueAction());
		}
		public static void ForfeitDungeon(this IGame g)
		{
			g.SendAction(new Messages.ForfeitAction());
		}
		/// <summary>
		/// Deal, HitCard and Stand send card-game turn actions; of the three, only Stand carries an
		/// id, a monster id.
		/// </summary>
		public static void Deal(this IGame g)
		{
			g.SendAction(new Messages.DealAction());
		}
		public static void HitCard(this IGame g)
		{
			g.SendAction(new Messages.HitAction());
		}
		public static void Stand(this IGame g, BattleMonsterId monsterId)
		{
			g.SendAction(new Messages.StandAction { MonsterId = monsterId });
		}
		/// <summary>
		/// Blackjack and WinRoom are internal, so only code in this assembly can send these
		/// actions.
		/// </summary>
		internal static void Blackjack(this IGame g)
		{
			g.SendAction(new Messages.BlackjackAction());
		}
		internal static void WinRoom(this IGame g)
		{
			g.SendAction(new Messages.WinRoomAction());
		}
		/// <summary>
		/// The shorter overloads pass BattleMonsterId.Empty and BattleHeroId.Empty for targets not
		/// given; UseSpecialAbility(hero) sends hero with both targets empty.
		/// </summary>
		public static void UseSpecialAbility(this IGame g, BattleHeroId heroId)
		{
			g.UseSpecialAbility(heroId, BattleMonsterId.Empty, BattleHeroId.Empty);
		}
		public static void UseSpecialAbility(this IGame g, BattleHeroId heroId, BattleMonsterId monsterId)
		{
			g.UseSpecialAbility(heroId, monsterId, BattleHeroId.Empty);
		}
		public static void UseSpecialAbility(this IGame g, BattleHeroId heroId, BattleMonsterId monsterId, BattleHeroId targetHeroId)
		{
			g.SendAction(new Messages.UseSpecialAbilityAction
			{
				HeroId = heroId,
				MonsterId = monsterId,
				TargetHeroId = targetHeroId
			});
		}
        /// <summary>
        /// Same three fields as UseSpecialAbility but a UseComboAbilityAction message, with no
        /// shorter overloads filling defaults.
        /// </summary>
        public static void UseComboAbility(this IGame g, BattleHeroId heroId, BattleMonsterId monsterId, BattleHeroId targetHeroId)
        {
            g.SendAction(new Messages.UseComboAbilityAction
            {
                HeroId = heroId,
                MonsterId = monsterId,
                TargetHeroId = targetHeroId
            });
        }
        public static void UseMeleeAttack(this IGame g, BattleHeroId heroId, BattleMonsterId monsterId)
		{
			g.SendAction(new Messages.MeleeAttackAction
			{
				HeroId = heroId,
				MonsterId = monsterId
			});
		}
		/// <summary>
		/// Uses the item on a chosen hero; the overload below sends BattleHeroId.Empty as the
		/// target instead.
		/// </summary>
		public static void UseItem(this IGame g, ItemDataId itemId, BattleHeroId targetHeroId)
		{
			g.SendAction(new Messages.UseItemAction
			{
				ItemId = itemId,
				TargetHeroId = targetHeroId
			});
		}
		public static void UseItem(this IGame g, ItemDataId itemId)
		{
			g.SendAction(new Messages.UseItemAction
			{
				ItemId = itemId,
				TargetHeroId = BattleHeroId.Empty
			});
		}
		public static void SkipTurn(this IGame g)
		{
			g.SendAction(new Messages.SkipTurnAction());
		}
		/// <summary>
		/// CreatePlayer and CheckPlayerName send the name exactly as given, with no trimming or
		/// null check here.
		/// </summary>
		public static void CreatePlayer(this IGame g, string name)
		{
			g.SendAction(new Messages.CreatePlayerAction
			{
				Name = name
			});
		}
		public static void CheckPlayerName(this IGame g, string name)
		{
			g.SendAction(new Messages.CheckPlayerNameAction
			{
				Name = name
			});
		}
		public static void SelectInitialHero(this IGame g, HeroDataId heroDataId)
		{
			g.SendAction(new Messages.SelectInitialHeroAction
			{
				HeroDataId = heroDataId
			});
		}
		/// <summary>
		/// The array reference is placed in the action as is; it is not copied here.
		/// </summary>
		public static void SellHeroes(this IGame g, HeroId[] heroIds)
        {
			g.SendAction(new Messages.SellHeroesAction
			{
				HeroIds = heroIds
			});
		}
		/// <summary>
		/// Carries no data.
		/// </summary>
		public static void CollectGemMine(this IGame g)
		{
			g.SendAction(new Messages.CollectGemMineAction());
		}

		public static void RemoveFriend(this IGame g, FriendId friendId)
        {
			g.SendAction(new Messages.RemoveFriendAction
			{
				FriendId = friendId
			});
        }
		

		/// <summary>
		/// This public overload always sets Save to true; the internal one below lets assembly code
		/// send a party with Save false. party is stored as the given IEnumerable and is not
		/// enumerated here.
		/// </summary>
		public static void SetParty(this IGame g, IEnumerable<HeroId> party, HeroId partyFriend)
		{
			g.SendAction(new Messages.SetPartyAction
			{
				Party = party,
				PartyFriend = partyFriend,
				Save = true
			});
		}
		internal static void SetParty(this IGame g, IEnumerable<HeroId> party, HeroId partyFriend, bool save)
		{
			g.SendAction(new Messages.SetPartyAction
			{
				Party = party,
				PartyFriend = partyFriend,
				Save = save
			});
		}
		public static void AddToParty(this IGame g, HeroId heroId)
        {
			g.SendAction(new Messages.AddToPartyAction
			{
				HeroId = heroId
			});
		}
		public static void RemoveFromParty(this IGame g, HeroId heroId)
		{
			g.SendAction(new Messages.RemoveFromPartyAction
			{
				HeroId = heroId
			});
		}
		/// <summary>
		/// Reinforcement actions carry both a friend id and a hero id.
		/// </summary>
		public static void AddReinforcement(this IGame g, FriendId friendId, HeroId heroId)
        {
			g.SendAction(new Messages.AddReinforcementAction
			{
				FriendId = friendId,
				HeroId = heroId
			});
		}
		public static void RemoveReinforcement(this IGame g, FriendId friendId, HeroId heroId)
		{
			g.SendAction(new Messages.RemoveReinforcementAction
			{
				FriendId = friendId,
				HeroId = heroId
			});
		}


		/// <summary>
		/// Sends slot -1 when no slot is given.
		/// </summary>
		public static void EquipItem(this IGame g, ItemDataId itemId, int amount)
        {
			EquipItem(g, itemId, amount, -1);
        }
		public static void EquipItem(this IGame g, ItemDataId itemId, int amount, int slot)
		{
			g.SendAction(new Messages.EquipItemAction
			{
				ItemId = itemId,
				Amount = amount,
				Slot = slot
			});
		}
		/// <summary>
		/// Differs from UnequipItem only by sending Amount -1.
		/// </summary>
		public static void UnequipItemAll(this IGame g, ItemDataId itemId)
        {
			g.SendAction(new Messages.UnequipItemAction
			{
				ItemId = itemId,
				Amount = -1
			});
        }
		public static void UnequipItem(this IGame g, ItemDataId itemId, int amount)
		{
			g.SendAction(new Messages.UnequipItemAction
			{
				ItemId = itemId,
				Amount = amount
			});
		}


		/// <summary>
		/// The short overloads send IsTargetHero false; the internal overloads add IgnoreParty and
		/// ForceFail, and flags they do not set keep the message's own defaults.
		/// </summary>
		public static void TryAddToFusion(this IGame g, HeroId heroId)
        {
			TryAddToFusion(g, heroId, false);
        }
		public static void TryAddToFusion(this IGame g, HeroId heroId, bool isTargetHero)
		{
			g.SendAction(new Messages.TryAddToFusionAction
			{
				HeroId = heroId,
				IsTargetHero = isTargetHero
			});
		}
		internal static void TryAddToFusion(this IGame g, HeroId heroId, bool isTargetHero, bool ignoreParty)
		{
			g.SendAction(new Messages.TryAddToFusionAction
			{
				HeroId = heroId,
				IsTargetHero = isTargetHero,
				IgnoreParty = ignoreParty
			});
		}
		internal static void TryAddToFusion(this IGame g, bool forceFail, HeroId heroId, bool isTargetHero, bool ignoreParty)
		{
			g.SendAction(new Messages.TryAddToFusionAction
			{
				HeroId = heroId,
				IsTargetHero = isTargetHero,
				IgnoreParty = ignoreParty,
				ForceFail = forceFail
			});
		}
		/// <summary>
		/// Sends isTargetHero false.
		/// </summary>
		public static void RemoveFromFusion(this IGame g, HeroId heroId)
        {
			RemoveFromFusion(g, heroId, false);
        }
		public static void RemoveFromFusion(this IGame g, HeroId heroId, bool isTargetHero)
		{
			g.SendAction(new Messages.RemoveFromFusionAction
			{
				HeroId = heroId,
				IsTargetHero = isTargetHero
			});
		}
		/// <summary>
		/// ClearFusion and TryFusion send no ids.
		/// </summary>
		public static void ClearFusion(this IGame g)
		{
			g.SendAction(new Messages.ClearFusionAction());
		}
		public static void TryFusion(this IGame g)
        {
			g.SendAction(new Messages.TryFusionAction());
		}

		public static void TryEvolve(this IGame g, HeroId heroId)
        {
			g.SendAction(new Messages.TryEvolveAction
			{
				HeroId = heroId
			});
		}


		public static void BuyGemPack(this IGame g, ShopDataId packId) {
			g.SendAction(new Messages.BuyGemPackAction {
				PackId = packId
			});
		}

		/// <summary>
		/// Both callback arrays default to null and are passed along inside the action; this method
		/// never invokes them.
		/// </summary>
		public static void BuyFullEnergy(this IGame g, Action[] callbacks = null, Action[] cancelCallbacks = null) {
			g.SendAction(new Messages.BuyFullEnergyAction {
				Callbacks = callbacks,
				CancelCallbacks = cancelCallbacks
			});
		}

		/// <summary>
		/// The action carries no data.
		/// </summary>
		public static void IncreaseHeroLimit(this IGame g)
        {
			g.SendAction(new Messages.IncreaseHeroLimitAction());
		}

		/// <summary>
		/// The summon type is the only field sent.
		/// </summary>
		public static void SummonHero(this IGame g, SummonType summonType)
		{
			g.SendAction(new Messages.SummonAction
			{
				SummonType = summonType
			});
		}

		/// <summary>
		/// Each rune operation has a Try form and a direct form, which send different message types
		/// with the same rune and hero ids.
		/// </summary>
		public static void TryEquipRune(this IGame g, RuneId runeId, HeroId heroId)
		{
			g.SendAction(new Messages.TryEquipRuneAction
			{
				RuneId = runeId,
				HeroId = heroId
			});
		}
		public static void EquipRune(this IGame g, RuneId runeId, HeroId heroId)
		{
			g.SendAction(new Messages.EquipRuneAction
			{
				RuneId = runeId,
				HeroId = heroId
			});
		}
		public static void TryUnequipRune(this IGame g, RuneId runeId, HeroId heroId)
		{
			g.SendAction(new Messages.TryUnequipRuneAction
			{
				RuneId = runeId,
				HeroId = heroId
			});
		}
		public static void UnequipRune(this IGame g, RuneId runeId, HeroId heroId)
		{
			g.SendAction(new Messages.UnequipRuneAction
			{
				RuneId = runeId,
				HeroId = heroId
			});
		}

		/// <summary>
		/// Internal overload that also sets RequireGold and Replace; replace defaults to false.
		/// </summary>
		internal static void UnequipRune(this IGame g, RuneId runeId, HeroId heroId, bool requireGold, bool replace = false)
        {

			g.SendAction(new Messages.UnequipRuneAction
			{
				RuneId = runeId,
				HeroId = heroId,
				RequireGold = requireGold,
				Replace = replace
			});
		}



		public static void UpgradeRune(this IGame g, RuneId runeId)
        {
			g.SendAction(new Messages.UpgradeRuneAction
			{
				RuneId = runeId
			});
		}

		public static void TryDisenchantRune(this IGame g, RuneId runeId)
        {

			g.SendAction(new Messages.TryDisenchantRuneAction
			{
				RuneId = runeId
			});
		}

		public static void DisenchantRune(this IGame g, RuneId runeId)
		{
			g.SendAction(new Messages.DisenchantRuneAction
			{
				RuneId = runeId
			});
		}


		/// <summary>
		/// Only the achievement id is sent; RefreshDailies below carries no data.
		/// </summary>
		public static void CollectAchievement(this IGame g, AchievementDataId achievementDataId)
        {
			g.SendAction(new Messages.CollectAchievementAction
			{
				AchievementDataId = achievementDataId
			});
		}
		public static void RefreshDailies(this IGame g)
		{
			g.SendAction(new Messages.RefreshDailiesAction());
		}

	}
}
