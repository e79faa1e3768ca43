using System;
using System.Collections.Generic;
using System.Linq;
using SelviTor.Engine.Config;
using SelviTor.Engine.Messages;

namespace SelviTor.Engine.Impl.Battle {
	
	partial class BattleHero {
		
		/// <summary>
		/// Resolves one special ability or combo. A single cast spends the caster's tokens with a
		/// SuperCastEvent; a combo has already done so with its ComboCastEvent. The spell then lands
		/// as AbilityData says: damage and monster states on the target monsters, a heal, states,
		/// stat changes and a shield on the allies, element swaps on the hand and a new hand. Allies
		/// are the target heroes, or the casters themselves for a Support spell.
		/// </summary>
		public IEnumerator<Null> UseSpecialAbility(Hand hand, AbilityData spell, IEnumerable<BattleHeroId> casters, IEnumerable<BattleMonster> targetMonsters, IEnumerable<BattleHero> targetHeroes, INoiseVal noise, bool single) {
			BattleHero[] allies = (spell.Type == SpellType.Support ? casters.Distinct().Select(c => battleEngine.heroes[c]) : targetHeroes).ToArray();
			BattleMonster[] monsters = targetMonsters.ToArray();
			
			if(single) {
				Events.Post(new SuperCastEvent(){
					HeroId = Id,
					NewTokenCount = 0,
					AbilityId = spell.Id,
				},silent:false);
				yield return null;
			}
			
			// Stats change when the spell leaves a lasting attack modifier on the allies, so the
			// client gathers their strength again.
			Events.Post(new SpellCastEvent(){
				CasterIds = casters.ToArray(),
				HeroIds = allies.Select(h => h.Id).ToArray(),
				MonsterIds = monsters.Select(m => m.Id).ToArray(),
				AbilityId = spell.Id,
				RefreshStats = spell.StateDuration > 0 && spell.AtkMod != 0,
				PrerequisiteEvents = new Type[]{typeof(SuperCastEvent), typeof(ComboCastEvent)},
			},silent:false);
			yield return null;
			
			if(monsters.Length > 0) {
				var et = InflictAbilityDamage(hand, spell, monsters, noise);
				while(et.MoveNext())
					yield return null;
				
				foreach(var m in monsters.Where(m => m.IsAlive))
					m.SetStatus(spell.StateRemove, 0);
			}
			
			if(spell.Heal > 0 && allies.Length > 0) {
				AbilityHeal(hand, allies);
				yield return null;
			}
			
			foreach(var ally in allies) {
				// Removed states also end the active abilities that grant them, as items do.
				foreach(var aId in Events.LiveState.GetActiveAbilities(ally.Id)) {
					if(conf.abilities[aId].StateAdd.HasAny(spell.StateRemove))
						ally.DeactivateAbility(aId);
				}
				ally.SetStatus(spell.StateRemove, 0, silent:false);
				
				// A lasting spell keeps its modifiers and barrier on the ally for StateDuration
				// turns. An offensive spell's states are meant for the monsters.
				if(spell.StateDuration > 0)
					ally.ActivateAbility(spell.Id);
				if(!spell.Type.IsOffensive())
					ally.SetStatus(spell.StateAdd, Events.LiveState.GetTurnIndex() + spell.StateDuration, silent:false);
				
				if(spell.Shield > 0) {
					int prevShield = Events.LiveState.GetActorShield(ally.Id);
					Events.Post(new HeroShieldChangedEvent(){
						HeroId = ally.Id,
						Shield = prevShield + spell.Shield,
						PrevShield = prevShield,
						PrerequisiteEvents = new Type[]{typeof(SuperCastEvent), typeof(ComboCastEvent)},
					},silent:false);
				}
			}
			yield return null;
			
			if(spell.ElementSwaps != null && ElementSwap(spell, ref hand))
				yield return null;
			
			if(spell.NewHand) {
				var nh = battleEngine.room.playerturn.DealNewHand();
				while(nh.MoveNext())
					yield return null;
			}
			
			battleEngine.room.UpdateActorStatuses();
			yield return null;
		}
	}
}
