/*
 * Models one hero in a battle and derives its attack, heal and defence numbers from the current
 * hand and its state. Changes to tokens, statuses, shields, active abilities and activation are
 * posted as events to the shared queue, and reads come back through Events.LiveState, so the class
 * keeps little state of its own. Strength is built in layers: GetTrueStrength scales base attack
 * by the hand value, leader and reinforcement skill boosts apply when elements overlap, then
 * active-ability mods and combo or element multipliers follow. ApplyItem, InflictAbilityDamage,
 * UseComboAbility and MeleeAttack are coroutines that yield between steps, so the caller advances
 * them one step at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SelviTor.Engine.Config;
using SelviTor.Engine.Messages;
using SelviTor.Utility;
using UnityEngine;

namespace SelviTor.Engine.Impl.Battle {
	
	partial class BattleHero : BattleActorBase {
		
		/// <summary>
		/// PostInit runs at once here, so the entered event is posted during construction.
		/// </summary>
		internal BattleHero(BattleEventQueue eq,
							SelviTorConfig c,
		                    BattleEngine d,
		                    Hero bh,
		                    SkillDataId leaderSkill,
		                    SkillDataId reinforcementSkill,
							INoiseVal noise) : base(eq, c, d, GenId(bh.Id), noise, false) {
			this.BaseHero = bh;
			this.LeaderSkill = leaderSkill;
			this.ReinforcementSkill = reinforcementSkill;
			this.PostInit();
		}
		
		/// <summary>
		/// Passing postInit false defers PostInit to the caller; PostInit ignores repeat calls, so
		/// calling it later is harmless.
		/// </summary>
		internal BattleHero(BattleEventQueue eq,
							SelviTorConfig c,
		                    BattleEngine d,
		                    Hero bh,
		                    SkillDataId leaderSkill,
		                    SkillDataId reinforcementSkill,
							INoiseVal noise,
		                    bool postInit) : base(eq, c, d, GenId(bh.Id), noise, false) {
			this.BaseHero = bh;
			this.LeaderSkill = leaderSkill;
			this.ReinforcementSkill = reinforcementSkill;
			if(postInit)
				this.PostInit();
		}
		
		public BattleHeroId Id {
			get {
				return (BattleHeroId)base.Id;
			}
		}
		
		
		/// <summary>
		/// Prefixes the base hero id string with "bh"; for example, a base id "h7" becomes "bhh7".
		/// </summary>
		private static BattleHeroId GenId(HeroId baseid) {
			return (BattleHeroId)("bh"+(string)(SelvitorId)baseid);
		}
		
		/// <summary>
		/// Set at the end of PostInit so the entered event is posted only once per hero.
		/// </summary>
		bool postInited = false;
		
		internal override void PostInit() {
			if(postInited)
				return;
			
			base.PostInit();
			
			
			// A hero enters with no tokens and no shield, and cannot act until activated.
			Events.Post(new BattleHeroEnteredEvent(){
				HeroId = Id,
			    TokenCount = 0,
				Shield = 0,
				CanAct = false,
			});
			
			postInited = true;
		}

		internal Hero BaseHero {get;private set;}

		internal SkillDataId LeaderSkill {get; private set;}
		
		internal SkillDataId ReinforcementSkill {get;private set;}
		
		internal AbilityData Ability {
			get { return conf.abilities[AbilityId]; }
		}
		
		internal AbilityData ComboAbility {
			get { return conf.abilities[ComboAbilityId]; }
		}
				
		internal AbilityDataId AbilityId {
			get { return BaseHero.AbilityId; }
		}
		
		internal AbilityDataId ComboAbilityId {
			get { return BaseHero.GetComboAbilityId(); }
		}
		
		/// <summary>
		/// Adds the DefMod of each active ability to the base defence; with no active abilities the
		/// sum is 0.
		/// </summary>
		public int Defence {
			get { return
					Events.LiveState.GetHeroBaseDefence(Id)
					+ Events.LiveState.GetActiveAbilities(Id).Sum(aId => conf.abilities[aId].DefMod); }
		}
		
		public int Recovery {
			get { return
					Events.LiveState.GetHeroBaseRecovery(Id)
					+ Events.LiveState.GetActiveAbilities(Id).Sum(aId => conf.abilities[aId].RecMod); }
		}
		
		/// <summary>
		/// Always false when the hero's ability id is "None", whatever its token count.
		/// </summary>
		public bool HasEnoughTokens  {
			get { return (string)(SelvitorId)Ability.Id != "None" && Events.LiveState.GetHeroTokenCount(Id) >= Ability.TokensNeeded; }
		}
		
		/// <summary>
		/// Stores the expiry turn as the current turn index plus StateDuration; at turn 4 with a
		/// duration of 3, the stored value is "7".
		/// </summary>
		internal void ActivateAbility(AbilityDataId spellId) {
			AbilityData spell = conf.abilities[spellId];
			
			Events.Post(new BattleStateSetValueEvent(){
				Key = Str.Format("Actors={0}=ActiveAbilities={1}", Id, spellId),
				Value = (Events.LiveState.GetTurnIndex() + spell.StateDuration).ToString(),
            },silent:false);
		}
		
		internal void DeactivateAbility(AbilityDataId spellId) {
			Events.Post(new BattleStateRemoveKeyEvent(){
				Key = Str.Format("Actors={0}=ActiveAbilities={1}", Id, spellId),
            },silent:false);
		}
				
		internal void Activate() {
			Events.Post(new HeroActivatedEvent{
				HeroId = Id,
				Active = true,
			},silent:false);
		}
		
		/// <summary>
		/// Cursed heroes gain nothing. The count is capped at TokensNeeded: holding 2, needing 3
		/// and adding 5 gives a new count of 3 with AddedTokens 1.
		/// </summary>
		internal void AddToken(int cnt = 1) {
			if(Events.LiveState.GetActorStatus(Id).HasAny(ActorStatus.Cursed))
				return;
			
			int oldTokenCount = Events.LiveState.GetHeroTokenCount(Id);
			int newTokenCount = Math.Min(oldTokenCount + cnt, Ability.TokensNeeded);
			
			Events.Post(new TokensAddedEvent{
				HeroId = Id,
				AddedTokens = newTokenCount - oldTokenCount,
				NewTokenCount = newTokenCount,
			},silent:false);
		}
		
		internal void BeforeTurn() {
			Events.Post(new HeroDeactivatedEvent{
				HeroId = Id,
				Active = false,
			},silent:false);
		}
		
		internal void AfterTurn() {
			
		}
		
		/// <summary>
		/// True when the item would change something: it sets a status the hero lacks, clears one
		/// it has, adds tokens the hero still needs, or heals while the party's combined health is
		/// below its maximum.
		/// </summary>
		internal bool CanApplyItem(ItemData item) {
			return Events.LiveState.GetActorStatus(Id).LacksAny(item.SetStatus)
				|| Events.LiveState.GetActorStatus(Id).HasAny(item.ResetStatus)
				|| (item.TokenAmount > 0 && !HasEnoughTokens)
				|| (item.HealAmount > 0 && battleEngine.CombinedHealth < battleEngine.CombinedMaxHealth);
		}
		
		/// <summary>
		/// Returns the damage left after the shield. With shield 5 and damage 8, it absorbs 5,
		/// posts a new shield of 0 and returns 3. No event is posted when the shield is 0.
		/// </summary>
		internal int ApplyShield(int damage) {
			int prevShield = Events.LiveState.GetActorShield(Id);
			int absorbedShield = Math.Min(prevShield, damage);
			if(absorbedShield > 0) {
				damage -= absorbedShield;
				Events.Post(new HeroShieldChangedEvent(){
					HeroId = Id,
					Shield = prevShield - absorbedShield,
					PrevShield = prevShield,
					PrerequisiteEvents = new Type[]{typeof(HeroDamagedEvent),typeof(MonsterAttackEvent)},
				},silent:false);
			}
			return damage;
		}
		
		internal IEnumerator<Null> ApplyItem(ItemData item) {
			// Any active ability whose added status the item clears is deactivated before the
			// status itself is reset.
			foreach(var aId in Events.LiveState.GetActiveAbilities(Id)) {
				if(conf.abilities[aId].StateAdd.HasAny(item.ResetStatus)) {
					DeactivateAbility(aId);
				}
			}
			
			// Cleared statuses are written with expiry 0 and set statuses with int.MaxValue; a
			// yield after each lets the caller advance between steps.
			SetStatus(item.ResetStatus, 0, silent:false);
			yield return null;
			
			SetStatus(item.SetStatus, int.MaxValue, silent:false);
			yield return null;
			
			battleEngine.HealHero(Id, item.HealAmount, true, false);
			
			AddToken(item.TokenAmount);
			
			// Statuses are recalculated after the heal and the tokens, so the room sees the item's
			// combined effect.
			battleEngine.room.UpdateActorStatuses();
			
			yield return null;
		}
		
		/// <summary>
		/// Posts only when the status actually changes. Old Frozen|Stunned and new Stunned gives
		/// Added none and Removed Frozen.
		/// </summary>
		protected internal void UpdateStatus(ActorStatus oldStatus, ActorStatus newStatus, string statusChangeEventId = "",bool silent = false) {
			if(newStatus != oldStatus) {
				Events.Post(new HeroStatusChangeEvent(){
					HeroId = Id,
					Status = newStatus,
					Added = newStatus & ~oldStatus,
					Removed = oldStatus & ~newStatus,
					EventId = statusChangeEventId,
					PrerequisiteEvents = new Type[] {
						typeof(SuperCastEvent), typeof(ComboCastEvent), typeof(MonsterSpecialAbilityEvent),
					},
				},silent:silent);
			}
		}

		/// <summary>
		/// Writes one state key per flag in stat, each holding expireTurn as text.
		/// </summary>
		protected internal void SetStatus(ActorStatus stat, int expireTurn, bool silent = false) {
			ActorStatus prevStatus = Events.LiveState.GetActorStatus(Id);
			foreach(ActorStatus s in stat.Enumerate()) {
				Events.Post(new BattleStateSetValueEvent() {
					Key = Str.Format("Actors={0}=Status={1}", Id, s),
					Value = expireTurn.ToString(),
				},silent:silent);
			}
		}

		/// <summary>
		/// Wraps the heals in start and end group events. Every target that is not cursed gets the
		/// same strength, taken from this hero's own Ability.
		/// </summary>
		void AbilityHeal(Hand hand, IEnumerable<BattleHero> targetHeroes) {
			Events.Post(new StartGroupEvent(), silent:false);
			
			int strength = GetSpecialAbilityHeal(hand);
			
			int cnt = 0;
			foreach(var th in targetHeroes) {
				if(Events.LiveState.GetActorStatus(th.Id).LacksAny(ActorStatus.Cursed)) {
					int heal = strength;
					// isLast compares the position among healed heroes with the count of all
					// targets, cursed ones included.
					bool isLast = cnt == targetHeroes.Count() - 1;
					battleEngine.HealHero(th.Id, heal, isLast, false, fromAbility: true);
					cnt++;
				}
			}
			
			Events.Post(new EndGroupEvent(){
				PrerequisiteEvents = new Type[] {typeof(SuperCastEvent), typeof(ComboCastEvent)},
			}, silent:false);
		}
		
		/// <summary>
		/// Runs the shared ability path with this hero as the only caster, passing true where
		/// UseComboAbility passes false.
		/// </summary>
		public IEnumerator<Null> UseSingleSpecialAbility(Hand hand, AbilityData spell, IEnumerable<BattleMonster> targetMonsters, IEnumerable<BattleHero> targetHeroes, INoiseVal noise) {
			var et = UseSpecialAbility(hand, spell, new BattleHeroId[]{Id}, targetMonsters, targetHeroes, noise, true);
			while(et.MoveNext())
				yield return null;
		}
		
		/// <summary>
		/// Handles each monster in turn: deals the blow, yields, then rolls noise keyed by the
		/// monster id against StateProb to decide whether the ability's status lands.
		/// </summary>
		IEnumerator<Null> InflictAbilityDamage(Hand hand, AbilityData spell, IEnumerable<BattleMonster> targetMonsters, INoiseVal noise) {
			int strength = GetSpecialAbilityDamage(hand, spell);
			
			int damages = 0;
			foreach(var targetMonster in targetMonsters) {
			
			AbilityEffectiveness effectiveness =
				battleEngine.GetHeroAbilityEffectiveness(Id, targetMonster.Id);
			
			damages += targetMonster.ReceiveBlow(strength, Events.LiveState.GetHeroArmorPenetration(Id), effectiveness, Events.LiveState.GetHeroElements(Id), string.Empty, true);
			
			// Yield after each monster damaged
			yield return null;
			
			// activates the status effect
			if(((INoiseGen)noise)[(string)(SelvitorId)targetMonster.Id].WithPercentage(spell.StateProb)) {
				// The status lands only if the monster's data resists none of the StateAdd flags
				// and no active ability on it shares the spell's BlockClass; otherwise a resisted
				// event is posted.
				if(conf.monsters[battleEngine.GetMonsterDataId(targetMonster.Id)].StatusResistance.LacksAll(spell.StateAdd) && !Events.LiveState.GetActiveAbilities(targetMonster.Id).Any(aId => conf.abilities[aId].BlockClass == spell.BlockClass)) {
					targetMonster.ActivateAbility(spell);
				} else {
					Events.Post(new MonsterResistedEvent() {
						MonsterId = targetMonster.Id,
						ResistedStatus = spell.StateAdd,
						PrerequisiteEvents = new Type[]{typeof(SuperCastEvent),typeof(ComboCastEvent)},
					},silent:false);
				}
				
			}
			
			}
			// Recalculate all monster statuses
			battleEngine.room.UpdateActorStatuses();

			// Drain heals the caster by a rounded-up percentage of total damage; 45 damage at a
			// rate of 30 heals ceil(1350 / 100) = 14.
			if(spell.Type == SpellType.TransferringSingle && damages > 0) {
				battleEngine.HealHero(Id, EngineUtils.CeilDivide(damages * conf.globals.DrainLifeConversionMH, 100), true, false, fromAbility: true);
				yield return null;
			}
		}
		
		/// <summary>
		/// Reads ElementSwaps as (old, new) pairs. None→X recolours only the last card, X→None
		/// recolours only the first card to X, and any other pair recolours every card of the old
		/// element. The first two cases need a non-empty hand. Returns true if there was at least
		/// one pair.
		/// </summary>
		bool ElementSwap(AbilityData spell, ref Hand hand) {
			bool changed = false;
			
			for(int i = 0;i < spell.ElementSwaps.Length;i+= 2) {
				Elements oldElement = spell.ElementSwaps[i];
				Elements newElement = spell.ElementSwaps[i+1];
				
				if(oldElement == Elements.None && newElement != Elements.None) {
					Card lastCard = hand.cards[hand.cards.Count-1];
					hand.cards[hand.cards.Count-1] = new Card(lastCard.Value, lastCard.AltValue, newElement, lastCard.Label, lastCard.AltLabel);
				} else if(newElement == Elements.None && oldElement != Elements.None) {
					Card firstCard = hand.cards[0];
					hand.cards[0] = new Card(firstCard.Value, firstCard.AltValue, oldElement, firstCard.Label, firstCard.AltLabel);
				} else {
					for(int j = 0;j < hand.cards.Count;j++) {
						Card c = hand.cards[j];
						if(c.Elements == oldElement) {
							hand.cards[j] = new Card(c.Value, c.AltValue, newElement, c.Label, c.AltLabel);
						}
					}
				}
				
				// A hand-changed event is posted for each pair, even when no card matched.
				Events.Post(new HandChangedEvent(){
					Hand = hand.Cards,
					PrerequisiteEvents = new Type[]{typeof(SuperCastEvent), typeof(ComboCastEvent)},
				},silent:false);
				
				changed = true;
			}
			
			return changed;
		}
		
		/// <summary>
		/// Throws when this hero lacks tokens. The caster list starts with this hero, and each
		/// other hero whose data id appears in a combo list is added once per list it matches.
		/// </summary>
		internal IEnumerator UseComboAbility(Hand hand, AbilityData spell, IEnumerable<BattleMonster> targetMonsters, IEnumerable<BattleHero> targetHeroes, INoiseVal noise) {
			
			if(!HasEnoughTokens)
				throw new Exception("not enough tokens for combocast");
			
			List<BattleHeroId> casterIds = new List<BattleHeroId>();
			casterIds.Add(Id);
			
			foreach(HeroDataId cHeroDataId in spell.ComboHeroes) {
				foreach(BattleHeroId cHeroId in battleEngine.Heroes) {
					if (cHeroId == Id)
						continue;
					if (battleEngine.GetHeroDataId(cHeroId) != cHeroDataId)
						continue;
					casterIds.Add(cHeroId);
				}
			}
			
			foreach(HeroDataId cHeroDataId in spell.ComboHeroes2) {
				foreach(BattleHeroId cHeroId in battleEngine.Heroes) {
					if (cHeroId == Id)
						continue;
					if (battleEngine.GetHeroDataId(cHeroId) != cHeroDataId)
						continue;
					casterIds.Add(cHeroId);
				}
			}
			
			foreach(HeroDataId cHeroDataId in spell.ComboHeroes3) {
				foreach(BattleHeroId cHeroId in battleEngine.Heroes) {
					if (cHeroId == Id)
						continue;
					if (battleEngine.GetHeroDataId(cHeroId) != cHeroDataId)
						continue;
					casterIds.Add(cHeroId);
				}
			}
			
			foreach(HeroDataId cHeroDataId in spell.ComboHeroes4) {
				foreach(BattleHeroId cHeroId in battleEngine.Heroes) {
					if (cHeroId == Id)
						continue;
					if (battleEngine.GetHeroDataId(cHeroId) != cHeroDataId)
						continue;
					casterIds.Add(cHeroId);
				}
			}
			
			// Posts the combo cast with a new token count of 0, then yields before the ability's
			// effects run.
			Events.Post(new ComboCastEvent(){
				CasterIds = casterIds.ToArray(),
				AbilityId = spell.Id,
				NewTokenCount = 0,
			},silent:false);
			
			yield return null;
			
			IEnumerator<Null> et = UseSpecialAbility(hand, spell, casterIds, targetMonsters, targetHeroes, noise, false);
			while(et.MoveNext())
				yield return null;
			yield break;
		}

		public void Deactivate() {
			Events.Post(new DeactivateEvent(){
				HeroId = Id,
			},silent:false);
		}
		
		/// <summary>
		/// Strength is taken from the hand before any event is posted, so later state changes in
		/// this attack do not alter it.
		/// </summary>
		public IEnumerator<Null> MeleeAttack(Hand hand, AbilityData spell, BattleMonster atargetMonster) {
			int strength = GetMeleeAttackStrength(hand);
			
			Events.Post(new UseMeleeEvent{
				HeroId = Id,
			},silent:false);
			yield return null;
			
			// Picks an area attack when the number of cards sharing the hero's elements reaches
			// ElementCardsForAreaAttack. With a threshold of 3, two matching cards hit only the
			// chosen target.
			IEnumerable<BattleMonsterId> monsterIds = (hand.Cards.Count(c => Events.LiveState.GetHeroElements(Id).HasAny(c.Elements)) < conf.globals.ElementCardsForAreaAttack) ? new BattleMonsterId[]{atargetMonster.Id} : battleEngine.LiveMonsters;
			
			int count = monsterIds.Count();
			// Posts one MeleeAttackEvent per target with EventId "{Id}.MeleeAttack.{i}".
			for(int i = 0;i<count;i++) {
			
			string maeId = Str.Format("{0}.MeleeAttack.{1}",Id,i);
			Events.Post(new MeleeAttackEvent(){
				HeroId = Id,
				MonsterIds = monsterIds,
				EventId = maeId,
			},silent:false);
			
			}
			yield return null;
			
			int counter = 0;
			foreach(BattleMonsterId monsterId in monsterIds) {
			
			// Rebuilds the same EventId from the counter, so the blow for each target pairs with
			// the event posted for it above.
			string maeId = Str.Format("{0}.MeleeAttack.{1}",Id,counter);
			BattleMonster targetMonster = battleEngine.room.monsters[monsterId];
				
			AbilityEffectiveness eff = battleEngine.GetHeroAbilityEffectiveness(Id, targetMonster.Id);
			targetMonster.ReceiveBlow(strength, Events.LiveState.GetHeroArmorPenetration(Id), eff, Events.LiveState.GetHeroElements(Id), maeId, false);
			
			counter++;
			
			}
			
			Events.Post(new HeroDeactivatedEvent{
				HeroId = Id,
				Active = false,
			},silent:false);
		}
		
		/// <summary>
		/// A special ability needs a hand that is not over 21, enough tokens, and no Frozen,
		/// Stunned or Cursed status.
		/// </summary>
		public bool CanUseSpecialAbility(Hand hand) {
			return hand != null && Events.LiveState.GetActorStatus(Id).LacksAll(ActorStatus.Frozen|ActorStatus.Stunned|ActorStatus.Cursed) && hand.BestValue <= 21 && HasEnoughTokens;
		}
		
		/// <summary>
		/// A melee attack needs the hero able to act, with no Frozen or Stunned status and a hand
		/// that is not over 21; unlike special abilities, Cursed does not block it.
		/// </summary>
		public bool CanMeleeAttack(Hand hand) {
			return hand != null && Events.LiveState.GetActorStatus(Id).LacksAll(ActorStatus.Frozen|ActorStatus.Stunned) && Events.LiveState.GetHeroCanAct(Id) && !(hand.BestValue > 21);
		}
		
		public int GetSpecialAbilityDamage(Hand hand, AbilityData spell)
		{
			return GetSpecialAbilityStrength(hand, spell.Damage);
		}
		
		public int GetSpecialAbilityHeal(Hand hand)
		{
			return GetSpecialAbilityHeal(hand, Ability);
		}
		
		public int GetSpecialAbilityHeal(Hand hand, AbilityData spell) {
			return GetSpecialAbilityStrength(hand, spell.Heal);
		}
		
		/// <summary>
		/// The two skill boosts compound, then the combo multiplier applies. Base 100 with a leader
		/// boost of 20 gives 120, a reinforcement boost of 10 gives 132, and a multiplier of 150
		/// gives 198. ComboMultipliers is indexed by card count, so it must cover the largest hand.
		/// </summary>
		int GetSpecialAbilityStrength(Hand hand, int strength)
		{
			if ((Events.LiveState.GetHeroElements(Id) & (conf.skills[LeaderSkill].Elements)) != 0)
				strength += EngineUtils.CeilDivide(strength * conf.skills[LeaderSkill].AtkBoost, 100);
			if ((Events.LiveState.GetHeroElements(Id) & (conf.skills[ReinforcementSkill].Elements)) != 0)
				strength += EngineUtils.CeilDivide(strength * conf.skills[ReinforcementSkill].AtkBoost, 100);
			
			strength = EngineUtils.CeilDivide(strength * conf.globals.ComboMultipliers[hand.Cards.Count()], 100);
			
			return strength;
		}
		
		/// <summary>
		/// After the skill boosts, the AtkMod values of active abilities are summed and applied as
		/// one rounded-up percentage; it returns 0 when melee is not possible.
		/// </summary>
		internal int GetPlainMeleeAttackStrength(Hand hand) {
			if(!CanMeleeAttack(hand))
				return 0;
			
			int strength = GetTrueStrength(hand);

			if ((Events.LiveState.GetHeroElements(Id) & (conf.skills[LeaderSkill].Elements)) != 0)
				strength += EngineUtils.CeilDivide(strength * conf.skills[LeaderSkill].AtkBoost, 100);
			if ((Events.LiveState.GetHeroElements(Id) & (conf.skills[ReinforcementSkill].Elements)) != 0)
				strength += EngineUtils.CeilDivide(strength * conf.skills[ReinforcementSkill].AtkBoost, 100);
			
			int partner_mod = 0;
			foreach(AbilityDataId aId in Events.LiveState.GetActiveAbilities(Id)) {
				partner_mod += conf.abilities[aId].AtkMod;
			}
			
			strength += EngineUtils.CeilDivide(strength * partner_mod, 100);
			
			return strength;
		}
		
		/// <summary>
		/// Each bonus is computed from the plain strength, so they add rather than compound. Plain
		/// 100, combo 150 and element 120 give 100 + 50 + 20 = 170.
		/// </summary>
		public int GetMeleeAttackStrength(Hand hand) {
			if(!CanMeleeAttack(hand))
				return 0;
			
			return GetPlainMeleeAttackStrength(hand) + GetMeleeComboBonus(hand) + GetMeleeElementBonus(hand);
		}
		
		public int GetMeleeComboMultiplier(Hand hand) {
			if(!CanMeleeAttack(hand))
				return 100;
			
			return conf.globals.ComboMultipliers[hand.Cards.Count()];
		}
		
		public int GetMeleeComboBonus(Hand hand) {
			if(!CanMeleeAttack(hand))
				return 0;
			
			int plain = GetPlainMeleeAttackStrength(hand);
			return EngineUtils.CeilDivide(plain * GetMeleeComboMultiplier(hand), 100) - plain;
		}
		
		public int GetMeleeElementMultiplier(Hand hand) {
			if(!CanMeleeAttack(hand))
				return 100;
			
			return conf.globals.ElementMultipliers[hand.Cards.Count(c => Events.LiveState.GetHeroElements(Id).HasAny(c.Elements))];
		}
		
		public int GetMeleeElementBonus(Hand hand) {
			if(!CanMeleeAttack(hand))
				return 0;
			
			int plain = GetPlainMeleeAttackStrength(hand);
			return EngineUtils.CeilDivide(plain * GetMeleeElementMultiplier(hand), 100) - plain;
		}
		
		/// <summary>
		/// A best value of 21 multiplies base attack by SuperchargeMultiplier. Otherwise it scales
		/// linearly from 1x at 2 to 2x at 20; base 10 with value 11 gives 15. Math.Round rounds
		/// halves to the nearest even number.
		/// </summary>
		internal int GetTrueStrength(Hand hand) {
			int strength = Events.LiveState.GetHeroBaseAttack(Id);
			
			if(hand.BestValue == 21) {
				strength *= conf.globals.SuperchargeMultiplier;
			} else {
				int range = 18;
				float mult = 1f + (hand.BestValue - 2) / (float)range;
				
				strength = (int)Math.Round(strength * mult);
			}
			
			return strength;
		}
				
		/// <summary>
		/// Heals by max health times the summed recovery values over 1000, rounded up; max 200 with
		/// a sum of 50 heals 10. Statuses are cleared silently first unless the caller passes
		/// false.
		/// </summary>
		internal void BeforeRoom(bool resetStatuses = true) {
			if(resetStatuses) {
				SetStatus(ActorStatus.All,0, silent:true);
			}
			
			battleEngine.HealHero(Id, EngineUtils.CeilDivide(Events.LiveState.GetHeroMaxHealth(Id) * (Recovery + conf.skills[LeaderSkill].RecBoost + conf.skills[ReinforcementSkill].RecBoost), 1000), true, false);
		}
		
		public IEnumerable<string> AvailableCombos(Hand hand) {
			List<string> ret = new List<string>();
			
			foreach(var comboAbilityId in Events.LiveState.GetHeroComboAbilities(Id)) {
				var comboAbility = conf.abilities[comboAbilityId];
				
				if(CanUseCombo(hand, comboAbility))
					ret.Add(comboAbility.Name);
			}
			
			return ret;
		}
		
		public bool CanUseCombo(Hand hand, string comboName) {
			// An unknown combo name gives an empty id, so the result is false.
			AbilityDataId id = BaseHero.GetComboAbilityId(comboName);
			if(id.IsEmpty())
				return false;
			
			return CanUseCombo(hand, conf.abilities[id]);
		}
		
		/// <summary>
		/// The combo requires this hero to be able to use a special ability, and then every
		/// non-empty hero list to be satisfied.
		/// </summary>
		public bool CanUseCombo(Hand hand, AbilityData comboAbility) {
			if(!CanUseSpecialAbility(hand))
				return false;
			
			List<HeroDataId[]> comboHeroLists = new List<HeroDataId[]>();
			
			comboHeroLists.Add(comboAbility.ComboHeroes);
			comboHeroLists.Add(comboAbility.ComboHeroes2);
			comboHeroLists.Add(comboAbility.ComboHeroes3);
			comboHeroLists.Add(comboAbility.ComboHeroes4);
			
			return CanUseCombo(hand, comboHeroLists);
		}
		
		private bool CanUseCombo(Hand hand, List<HeroDataId[]> comboHeroLists) {
			foreach(var comboHeroList in comboHeroLists) {
				if(comboHeroList.Length == 0)
					continue;
					
				if(!(CanUseCombo(hand, comboHeroList)))
					return false;
			}
			
			return true;
		}
		
		/// <summary>
		/// A list is satisfied when at least one of its heroes is in the party and some party hero
		/// with a matching data id could use a special ability with this same hand. This hero
		/// itself can satisfy a list.
		/// </summary>
		private bool CanUseCombo(Hand hand, HeroDataId[] comboHeroes) {
			int myHeroCount = 0;
			foreach(var cHeroDataId in comboHeroes) {
				if(battleEngine.BaseHeroIds.Contains(cHeroDataId)) {
					myHeroCount++;
				}
			}
			
			if(myHeroCount == 0)
				return false;
				
			foreach(HeroDataId cHeroDataId in comboHeroes) {
				foreach(BattleHero bh in battleEngine.HeroObjects) {
					if(Events.LiveState.GetHeroDataId(bh.Id) != cHeroDataId)
						continue;
					
					if(!bh.CanUseSpecialAbility(hand))
						continue;
						
					return true;
				}
			}
			
			return false;
		}
		
	}
}
