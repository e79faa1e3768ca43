/*
 * Concrete battle event types, mostly plain payloads. Fields tagged with BattlePropertyAttribute
 * or ActorPropertyAttribute are copied into the state tree by the inherited UpdateState, among
 * them RoomIndex, TurnIndex, Health, Shield, TokenCount, CanAct and TurnsUntilAttack; all other
 * fields only travel with the event. Several types override ResetActions, AutoPrequisiteHandling
 * or AllowRoutinePairSkip, and ComboCastEvent adds its own state writes.
 */
namespace SelviTor.Engine.Messages
{
	using SelviTor.Utility;
	using System.Collections.Generic;

	public class DeckShuffledEvent : BattleEvent
	{
	}

	public class HitCardEvent : BattleEvent
	{
		/// <summary>
		/// Cards dealt at once when a turn opens with an empty hand; a plain hit leaves it 0.
		/// </summary>
		public int DealCards;
	}

	public class StandEvent : BattleEvent
	{
	}

	public class CardDrawnEvent : BattleEvent
	{
		public Card Card;
		public IEnumerable<Card> Hand;
		public int HandIndex;
		public int BestValue;

		public override bool ResetActions
		{
			// True only when BestValue is over 21, so 22 gives true and 21 gives false, where
			// GameEvent's default is always true.
			get
			{ return this.BestValue > 21; }
		}
	}

	public class HandChangedEvent : BattleEvent
	{
		public IEnumerable<Card> Hand;
	}

	public class CardAutoDrawnEvent : BattleEvent
	{
		public Card Card;
	}

	/// <summary>
	/// MonsterId is inherited from BattleMonsterEvent, and no field here carries an actor
	/// attribute, so this event writes nothing to the state.
	/// </summary>
	public class MonsterDiedEvent : BattleMonsterEvent
	{
		public bool Captured;
		public DungeonRewards DungeonRewards;
		public RewardType RewardType;
	}

	public class DungeonRewardsChangeEvent : BattleEvent
	{
		public DungeonRewards DungeonRewards;
	}

	public class ContinueDungeonEvent : BattleEvent
	{
	}

	public class RoomFinishedEvent : BattleEvent
	{
		public bool Won;
		public bool Final;
		public bool GiveUp;
		public bool Restart;
		public DungeonRewards DungeonRewards;
		/// <summary>
		/// The state's RoomIndex key takes NextRoomIndex, not RoomIndex, so with RoomIndex 2 and
		/// NextRoomIndex 3 the state reads RoomIndex=3.
		/// </summary>
		[BattleProperty("RoomIndex")]
		public int NextRoomIndex;
		public DungeonId DungeonId;
		public int RoomIndex;
	}

	public class RoomInterruptedEvent : BattleEvent
	{
		public bool Won;
		public bool GiveUp;
		public bool Restart;
	}

	public class SuperchargeEvent : BattleEvent
	{
	}

	public class PreRoomEnteredEvent : BattleEvent
	{
		/// <summary>
		/// Both room-entry events write RoomIndex and TurnIndex into the state, while MaxRooms
		/// travels only with the event.
		/// </summary>
		[BattleProperty("RoomIndex")]
		public int RoomIndex;
		[BattleProperty("TurnIndex")]
		public int TurnIndex;
		public int MaxRooms;
	}

	public class RoomTransitionEvent : BattleEvent
	{
	}

	public class MonstersReadyEvent : BattleEvent
	{
	}

	public class RoomEnteredEvent : BattleEvent
	{
		[BattleProperty("RoomIndex")]
		public int RoomIndex;
		[BattleProperty("TurnIndex")]
		public int TurnIndex;
		public DungeonId DungeonId;
		public int MaxRooms;
		public TutorialSlideDataId TutorialSlideId = TutorialSlideDataId.Empty;
	}

	public class OverchargeEvent : BattleEvent
	{
		public IEnumerable<BattleHeroId> HeroIds;

		public IEnumerable<int> Damages;

		public AbilityDataId AbilityId;

		/// <summary>
		/// Turns off automatic prerequisite handling and permits routine-pair skipping, both the
		/// reverse of the defaults.
		/// </summary>
		public override bool AutoPrequisiteHandling
		{ get { return false; } }

		public override bool AllowRoutinePairSkip
		{ get { return true; } }
	}

	public class PreTurnEvent : BattleEvent
	{
		public IEnumerable<Card> InitialHand;
	}

	public class PlayerTurnEvent : BattleEvent
	{
		[BattleProperty("TurnIndex")]
		public int TurnIndex;
		public IEnumerable<Card> InitialHand;
	}

	public class BattleActionEvent : BattleEvent, IActionEvent
	{
		#region IActionEvent implementation

		/// <summary>
		/// Satisfies IActionEvent with a settable list of types.
		/// </summary>
		public System.Collections.Generic.IEnumerable<System.Type> Actions
		{ get; set; }

		#endregion
	}

	public class PlayerActionEvent : BattleActionEvent
	{
		public bool CanHit;
		public IEnumerable<BattleHeroId> CastHeros;
		public bool CanDeal;

		/// <summary>
		/// Permits routine-pair skipping, as OverchargeEvent does.
		/// </summary>
		public override bool AllowRoutinePairSkip
		{ get { return true; } }
	}

	public class OpponentTurnEvent : BattleEvent
	{
		/// <summary>
		/// The opponent and player turn events both write TurnIndex into the state.
		/// </summary>
		[BattleProperty("TurnIndex")]
		public int TurnIndex;
		public int MonstersAttacking;
		public IEnumerable<BattleMonsterId> MonsterIds;
	}

	public class PostOpponentTurnEvent : BattleEvent
	{
		public int MonstersAttacked;
		public IEnumerable<BattleMonsterId> MonsterIds;
		public int CombinedHealth;
	}

	public class MonsterPreTurnEvent : BattleMonsterEvent
	{
		public BattleMonsterId PreviousMonsterId;
	}

	public class MonsterPrepareAttackEvent : BattleMonsterEvent
	{
		public IEnumerable<BattleHeroId> HeroIds;
	}

	public class MonsterAttackEvent : BattleMonsterEvent
	{
		public IEnumerable<BattleHeroId> HeroIds;
		public int Damage;
		public IEnumerable<int> Damages;
		public AbilityDataId AbilityId;
		public int CombinedHealth;
		public int PreviousHealth;
		public IEnumerable<AbilityEffectiveness> Effectivenesses;
	}

	public class MonsterSpecialAbilityEvent : BattleMonsterEvent
	{
		public SpecialSkills SpecialAbility;
		public IEnumerable<BattleHeroId> TargetHeroIds;
		public IEnumerable<BattleMonsterId> TargetMonsterIds;
	}

	public class HeroDamagedEvent : BattleEvent
	{
		public IEnumerable<BattleHeroId> HeroIds;
		public IEnumerable<int> Damages;
		public AbilityDataId AbilityId;
		/// <summary>
		/// Defaults to Empty when no monster is set.
		/// </summary>
		public BattleMonsterId MonsterId = BattleMonsterId.Empty;
	}

	public class HeroHealedEvent : BattleHeroEvent
	{
		public int Heal;
		public bool RefreshCombinedHealth;

		/// <summary>
		/// Returns false against GameEvent's default of true; the strength, combo, status and token
		/// events below do the same.
		/// </summary>
		public override bool ResetActions
		{ get { return false; } }
	}

	public class HeroDiedEvent : BattleHeroEvent
	{
	}

	public class HeroActivatedEvent : BattleHeroEvent
	{
		/// <summary>
		/// The inherited actor pass writes this to Actors=&lt;hero&gt;=CanAct as "1" or "0";
		/// HeroDeactivatedEvent writes the same key.
		/// </summary>
		[ActorProperty("CanAct")]
		public bool Active;
	}

	public class HeroDeactivatedEvent : BattleHeroEvent
	{
		[ActorProperty("CanAct")]
		public bool Active;
	}

	public class HeroStrengthChangedEvent : BattleHeroEvent
	{
		public int NewStrength;
		public int StrengthGiven;
		public int HandBestValue;
		public int HandIndex;

		public override bool ResetActions
		{ get { return false; } }
	}

	/// <summary>
	/// These subtypes reuse HeroStrengthChangedEvent's fields and its false ResetActions, and add
	/// nothing except the element fields on the last one.
	/// </summary>
	public class HeroBaseStrengthGivenEvent : HeroStrengthChangedEvent
	{
	}

	public class HeroStrengthComboBonusGivenEvent : HeroStrengthChangedEvent
	{
	}

	public class HeroStrengthElementBonusGivenEvent : HeroStrengthChangedEvent
	{
		public Elements Elements;
		public int ElementCount;
	}

	public class HeroForceComboBonusEvent : BattleEvent
	{
		public int HandIndex;

		public override bool ResetActions
		{ get { return false; } }
	}

	public class HeroPreStrengthUpdateEvent : BattleEvent
	{
		public int HandIndex;

		public override bool ResetActions
		{ get { return false; } }
	}

	public class HeroPostStrengthUpdateEvent : BattleEvent
	{
		public int HandIndex;
		public int TotalPlainStrength;
		public int TotalStrength;

		public override bool ResetActions
		{ get { return false; } }
	}

	public class HeroShieldChangedEvent : BattleHeroEvent
	{
		/// <summary>
		/// Only Shield is written to the state; PrevShield travels only with the event.
		/// </summary>
		[ActorProperty("Shield")]
		public int Shield;
		public int PrevShield;
	}

	public class ComboEvent : BattleEvent
	{
		/// <summary>
		/// CardComboEvent and ElementComboEvent inherit this false value.
		/// </summary>
		public override bool ResetActions
		{ get { return false; } }
	}

	public class CardComboEvent : ComboEvent
	{
		public int HandIndex;
		public int ComboMultiplier;
	}

	public class ElementComboEvent : ComboEvent
	{
		public int HandIndex;
		public Elements Elements;
		public int ElementMultiplier;
		public int ElementCount;
	}

	public class UseMeleeEvent : BattleHeroEvent
	{
	}

	public class SpellCastEvent : BattleEvent
	{
		public BattleHeroId[] CasterIds;
		public BattleHeroId[] HeroIds;
		public BattleMonsterId[] MonsterIds;
		public AbilityDataId AbilityId;
		public bool RefreshStats;
	}

	public class SuperCastEvent : BattleHeroEvent
	{
		[ActorProperty("TokenCount")]
		public int NewTokenCount;
		public AbilityDataId AbilityId;
	}

	public class MeleeAttackEvent : BattleHeroEvent
	{
		public IEnumerable<BattleMonsterId> MonsterIds;
	}

	public class DeactivateEvent : BattleHeroEvent
	{
	}

	public class ComboCastEvent : BattleEvent
	{
		[ActorProperty("TokenCount")]
		public int NewTokenCount;
		public BattleHeroId[] CasterIds;
		public BattleHeroId[] HeroIds;
		public BattleMonsterId[] MonsterIds;
		public AbilityDataId AbilityId;

		public override SelviTor.Utility.StrTree UpdateState(SelviTor.Utility.StrTree state)
		{
			// This class derives from BattleEvent, not BattleActorEvent, so it writes the caster
			// token counts itself: each id in CasterIds gets the string "0" under
			// Actors=<id>=TokenCount, e.g. casters a and b give two keys set to "0". CasterIds
			// must not be null or the loop throws, and the base pass runs afterwards.
			foreach (var id in this.CasterIds)
			{
				GameEvent.SetValue(ref state, SelviTor.Utility.Str.Format("Actors={0}=TokenCount", id), "0");
			}

			return base.UpdateState(state);
		}
	}

	public class CastEndEvent : BattleEvent
	{
		public bool EndTurn;
	}

	public class DefendEvent : BattleHeroEvent
	{
		public bool EndTurn;
	}

	public class HeroStatusChangeEvent : BattleHeroEvent
	{
		public ActorStatus Status;
		public ActorStatus Added;
		public ActorStatus Removed;

		/// <summary>
		/// Status changes do not reset actions, for heroes or for monsters.
		/// </summary>
		public override bool ResetActions
		{ get { return false; } }
	}

	public class MonsterStatusChangeEvent : BattleMonsterEvent
	{
		public ActorStatus Status;
		public ActorStatus Added;
		public ActorStatus Removed;

		public override bool ResetActions
		{ get { return false; } }
	}

	public class MonsterDamagedEvent : BattleMonsterEvent
	{
		public int Damage;
		public int TrueDamage;
		/// <summary>
		/// NewHealth goes to the monster's Health key, while Damage, TrueDamage and the rest stay
		/// on the event.
		/// </summary>
		[ActorProperty("Health")]
		public int NewHealth;
		public AbilityEffectiveness Effectiveness;
		public Elements Elements;
		public bool WasSkillAttack;
	}

	public class MonsterHealedEvent : BattleMonsterEvent
	{
		[ActorProperty("Health")]
		public int NewHealth;
		public int Amount;
	}

	public class MonsterResistedEvent : BattleEvent
	{
		/// <summary>
		/// A plain field outside the actor-key mechanism, so this event writes nothing to the
		/// state.
		/// </summary>
		public BattleMonsterId MonsterId;
		public ActorStatus ResistedStatus;
	}

	public class ItemUsedEvent : BattleEvent
	{
		public ItemDataId ItemId;
		public IEnumerable<BattleHeroId> TargetHeroIds;
	}

	public class TokensAddedEvent : BattleHeroEvent
	{
		public int AddedTokens;
		/// <summary>
		/// NewTokenCount overwrites the state's TokenCount; AddedTokens is only carried with the
		/// event.
		/// </summary>
		[ActorProperty("TokenCount")]
		public int NewTokenCount;

		public override bool ResetActions
		{ get { return false; } }
	}

	public class MonsterTurnsChangedEvent : BattleMonsterEvent
	{
		/// <summary>
		/// Both the turn-change and the enrage events write TurnsUntilAttack.
		/// </summary>
		[ActorProperty("TurnsUntilAttack")]
		public int TurnsUntilAttack;
	}

	public class MonsterEnragedEvent : BattleMonsterEvent
	{
		[ActorProperty("TurnsUntilAttack")]
		public int TurnsUntilAttack;
	}

	public class MonsterEnteredEvent : BattleMonsterEvent
	{
		/// <summary>
		/// Entry events seed the actor's state keys: Health and TurnsUntilAttack for monsters, and
		/// TokenCount, CanAct and Shield for heroes.
		/// </summary>
		[ActorProperty("Health")]
		public int Health;
		[ActorProperty("TurnsUntilAttack")]
		public int TurnsUntilAttack;
	}

	public class BattleHeroEnteredEvent : BattleHeroEvent
	{
		[ActorProperty("TokenCount")]
		public int TokenCount;
		[ActorProperty("CanAct")]
		public bool CanAct;
		[ActorProperty("Shield")]
		public int Shield;
	}
}
