/*
 * Global tuning values held as plain public fields: status durations in turns, starting hero ids
 * and world, token and collection limits, combo and element multiplier arrays, party size, four
 * summon ids, and switches for hand and token rules. Nothing here is computed, and the class adds
 * only fields to its GlobalData base. The hero id lists are typed as IEnumerable, so callers can
 * enumerate them but not index them.
 */
using System.Collections.Generic;

namespace SelviTor.Engine.Config {
	public class Globals : GlobalData {
		public int FrozenTurns;
		public int PoisonedTurns;
		public int CursedTurns;
		public IEnumerable<HeroDataId> InitialHeroSelection;
		public IEnumerable<HeroDataId> InitialCollectedHeroes;
		public WorldDataId InitialWorldId;
		public IEnumerable<HeroDataId> DummyReinforcementHeroIds;
		public int BlackjackTokens;
		public int CollectedHeroLimit;
		public int CollectionLimitIncrease;
		public int SuperchargeMultiplier;
		public int[] ComboMultipliers;
		public int[] ElementMultipliers;
		public int ElementCardsForAreaAttack;
		public int ReshuffleLimit;
		public int PartySize;
		public SummonDataId SoftSummonId;
		public SummonDataId HardSummonId;
		public SummonDataId MaterialSummonId;
		public SummonDataId ReinforcementSummonId;
		/// <summary>
		/// When set, a hand over 21 is thrown away for a new one instead of ending the turn.
		/// </summary>
		public bool NewHandOnOverage;
		public bool CardsGiveTokens;
		public bool TurnsGiveTokens;
		public int MaxFusionSacrifices;
		public string[] RandomFriendNames;
		public int DrainLifeConversionMH;
		public int DrainLifeConversionHM;
		public string[] AchievementDailySlots;
		public string[] InvalidStrings;
		public EventDataId[] ActiveEvents;
	}
}
