/*
 * Models one monster in a battle. Its fixed stats come from the configured MonsterData, while
 * everything that changes during the fight (health, turns until attack, statuses, active
 * abilities) lives in the event queue's live battle state. Every change is made by posting an
 * event, and BattleEventQueue applies each posted event to LiveState at once, so a read right
 * after a Post already sees the new value and the order of Posts decides the values later events
 * carry. PostInit must run after construction to announce the monster with its health and attack
 * countdown. ReceiveBlow and ApplyActiveAbilities call CheckDeath after dealing damage, and
 * PlayTurn runs the monster's turn.
 */
using SelviTor.Engine.Config;
using SelviTor.Engine.Messages;
using SelviTor.Utility;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelviTor.Engine.Impl.Battle
{
    /// <summary>
    /// This class handles everything that needs to do with monster
    /// attributes and actions. Ideally, nothing about this class should
    /// be visible outside Impl.Battle.
    /// </summary>
    internal class BattleMonster : BattleActorBase
    {
        /// <summary>
        /// Set the first time CheckDeath sees the monster dead, so achievements, rewards and the
        /// died event happen once even though CheckDeath runs after every damage event.
        /// </summary>
        bool hasDied = false;

        /// <summary>
        /// This overload never calls PostInit, so the caller must call it before the monster takes
        /// part in the battle; the other overload calls it when postInit is true.
        /// </summary>
        internal BattleMonster(
            BattleEventQueue eq, SelviTorConfig c, BattleEngine d,
            MonsterDataId bm, INoiseVal noise)
            : base(eq, c, d, GenId(), noise, false)
        {
            MonsterDataId = bm;
        }

        internal BattleMonster(
            BattleEventQueue eq, SelviTorConfig c, BattleEngine d,
            MonsterDataId bm, INoiseVal noise, bool postInit) :
            base(eq, c, d, GenId(), noise, false)
        {
            MonsterDataId = bm;
            if (postInit)
                PostInit();
        }

        /// <summary>
        /// Counter shared by all monsters for the life of the process, so ids run "bm1", "bm2" and
        /// so on in creation order and keep rising across battles rather than restarting.
        /// </summary>
        private static int nextid = 1;
        private static BattleMonsterId GenId()
        {
            return (BattleMonsterId)Str.Format("bm{0}", nextid++);
        }

        internal override void PostInit()
        {
            base.PostInit();
            // The entered event waits for MonstersReadyEvent and starts the attack countdown at a
            // random value drawn from this monster's noise and bounded by TurnDelay.
            Events.Post(new MonsterEnteredEvent()
            {
                MonsterId = Id,
                Health = MonsterData.Health,
                TurnsUntilAttack = random.Next().Between(1, MonsterData.TurnDelay + 1),
                PrerequisiteEvents = new[] { typeof(MonstersReadyEvent) }
            });
            // Initial statuses get int.MaxValue as their expiration, which no turn index can
            // exceed, so they last the whole battle unless cleared.
            SetStatus(MonsterData.InitialStatus, int.MaxValue);
        }

        public BattleMonsterId Id { get { return (BattleMonsterId)base.Id; } }
        public bool IsAlive
        {
            get
            {
                // Alive means health above zero in the live state; the damage events posted in
                // this class clamp health at 0.
                return Events.LiveState.GetMonsterHealth(Id) > 0;
            }
        }

        public MonsterDataId MonsterDataId { get; private set; }
        /// <summary>
        /// Looked up from config on every access, keyed by MonsterDataId.
        /// </summary>
        MonsterData MonsterData { get { return conf.monsters[MonsterDataId]; } }

        public int Regeneration
        {
            get { return MonsterData.Regeneration; }
        }

        public int MaxHealth { get { return MonsterData.Health; } }

        public SpecialSkills SpecialSkills
        {
            get { return MonsterData.SpecialSkills; }
        }

        public string SkillHitEffectId
        {
            get { return MonsterData.SkillHitEffectId; }
        }

        public int TurnDelay
        {
            get { return MonsterData.TurnDelay; }
        }

        public int AreaStrength
        {
            get { return MonsterData.AreaStrength; }
        }

        public AbilityDataId MeleeAbilityDataId
        {
            get { return MonsterData.MeleeAbility; }
        }

        public string HitEffectId
        {
            get { return MonsterData.HitEffectId; }
        }

        public int Defence
        {
            get
            {
                // Defence is the configured value plus the DefMod of each currently active
                // ability; Recovery below is only the sum of the RecMod values, with no base
                // value.
                return MonsterData.Defence +
                    Events.LiveState.GetActiveAbilities(Id)
                        .Sum(aId => conf.abilities[aId].DefMod);
            }
        }

        public int Recovery
        {
            get
            {
                return Events.LiveState.GetActiveAbilities(Id)
                    .Sum(aId => conf.abilities[aId].RecMod);
            }
        }

        public int Strength
        {
            get
            {
                // Both boosts are percentages rounded with CeilDivide, and the ability bonus is
                // applied to the already enraged value, so they compound. Example: base 10 when
                // enraged becomes 10 + 500/100 = 15, and with active abilities summing to AtkMod
                // 20 it becomes 15 + 300/100 = 18.
                int dmg = MonsterData.Strength;

                if (Events.LiveState.GetActorStatus(Id).HasAny(ActorStatus.Enraged))
                    dmg += (dmg * 50).CeilDivide(100);

                int sum_atkmod = 0;

                foreach (AbilityDataId abilityId in Events.LiveState.GetActiveAbilities(Id))
                    sum_atkmod += conf.abilities[abilityId].AtkMod;

                dmg += (dmg * sum_atkmod).CeilDivide(100);

                return dmg;
            }
        }

        public ActorStatus StatusResistance
        {
            get
            {
                return MonsterData.StatusResistance;
            }
        }

        internal protected void UpdateStatus(
            ActorStatus oldStatus, ActorStatus newStatus,
            string statusChangeEventId = "")
        {
            // Posts only when the status actually changed, with Added and Removed as the set
            // differences. Example: old Frozen|Cursed and new Cursed gives Added none and Removed
            // Frozen.
            if (newStatus != oldStatus)
                Events.Post
                    (new MonsterStatusChangeEvent()
                    {
                        MonsterId = Id,
                        Status = newStatus,
                        Added = newStatus & ~oldStatus,
                        Removed = oldStatus & ~newStatus,
                        EventId = statusChangeEventId,
                    });
        }

        internal void ActivateAbility(AbilityData spell)
        {
            // The ability's end turn is stored as a string under
            // Actors=<id>=ActiveAbilities=<ability id>, and GetActiveAbilities treats the ability
            // as active while the current turn is lower. Example: cast on turn 4 with
            // StateDuration 2 stores 6, so it is active on turns 4 and 5.
            Events.Post(new BattleStateSetValueEvent()
            {
                Key = Str.Format
                    ("Actors={0}=ActiveAbilities={1}",
                        Id, spell.Id),
                Value = (Events.LiveState.GetTurnIndex() +
                    spell.StateDuration).ToString()
            });

            // A positive Delay pushes the next attack back by adding to the countdown as it stands
            // in the live state at the time of the cast.
            if (spell.Delay > 0)
            {
                Events.Post
                    (new MonsterTurnsChangedEvent()
                    {
                        MonsterId = Id,
                        TurnsUntilAttack = Events.LiveState
                            .GetMonsterTurnsUntilAttack(Id) + spell.Delay
                    });
            }

            // The ability's status flags get the same end turn as the ability, so they expire
            // together with it.
            SetStatus(spell.StateAdd,
                Events.LiveState.GetTurnIndex() + spell.StateDuration);
        }

        /// <summary>
        /// Writes one expiration turn per flag in stat, under
        /// Actors=&lt;id&gt;=Status=&lt;flag&gt;. Passing 0 clears a flag, since GetActorStatus
        /// only counts expirations greater than the current turn, while int.MaxValue keeps it for
        /// the rest of the battle.
        /// </summary>
        internal protected void SetStatus(ActorStatus stat, int expireTurn)
        {
            ActorStatus currStat = Events.LiveState.GetActorStatus(Id);
            foreach (ActorStatus st in stat.Enumerate())
                Events.Post
                    (new BattleStateSetValueEvent()
                    {
                        Key = Str.Format("Actors={0}=Status={1}", Id, st),
                        Value = expireTurn.ToString(),
                    });
        }

        internal int ReceiveBlow(
            int strength, int armorPenetration,
            AbilityEffectiveness effectiveness, Elements element,
            string attackEventId = "", bool wasSkillAttack = false)
        {
            // Damage is first scaled by effectiveness, then reduced by the current Defence,
            // including active ability modifiers, and by the attacker's armor penetration; dmg is
            // the pre-defence figure reported as Damage, and trueDmg is what is taken from health.
            int dmg = EngineUtils.GetDamage(strength, effectiveness);
            int trueDmg = EngineUtils.ApplyDefence(dmg, Defence,
                armorPenetration);

            // An Immune or Shielded monster takes nothing: no damage event is posted and 0 is
            // returned.
            if (Events.LiveState.GetActorStatus(Id)
                .LacksAll(ActorStatus.Immune | ActorStatus.Shielded))
            {
                // The damage event waits for any super or combo cast and for the attack's own
                // event, and carries the id "<monster id>.Damaged" that MonsterDiedEvent uses as
                // its prerequisite.
                Events.Post
                    (new MonsterDamagedEvent()
                    {
                        MonsterId = Id,
                        Damage = dmg,
                        TrueDamage = trueDmg,

                        NewHealth = Math.Max
                            (Events.LiveState.GetMonsterHealth(Id) - trueDmg, 0),
                        Effectiveness = effectiveness,

                        Elements = element,

                        PrerequisiteEvents = new[]
                        {
                            typeof(SuperCastEvent),
                            typeof(ComboCastEvent)
                        },
                        PrerequisiteEventIds = new[] { attackEventId },

                        EventId = Str.Format("{0}.Damaged", Id),
                        WasSkillAttack = wasSkillAttack,
                    });
            }
            else
                trueDmg = 0;

            // A blow that empties the health bar kills the monster right after its damage event.
            CheckDeath();

            // Any shield is used up by this blow, whether or not it blocked the damage, because
            // its expiration is set to 0.
            SetStatus(ActorStatus.Shielded, 0);

            // A monster with the Enrage skill that survives the hit becomes enraged for the rest
            // of the battle and has its countdown set to 1, so it attacks on its next turn; from
            // then on Strength adds 50% and PlayTurn keeps resetting the countdown to 1.
            if (IsAlive && SpecialSkills.HasFlag(SpecialSkills.Enrage))
            {
                SetStatus(ActorStatus.Enraged, int.MaxValue);
                Events.Post(new MonsterEnragedEvent
                {
                    MonsterId = Id,
                    TurnsUntilAttack = 1,
                });
            }

            // The room refresh runs after the status writes above so it works from their values.
            battleEngine.room.UpdateActorStatuses();

            return trueDmg;
        }

        internal void CheckDeath()
        {
            if (!IsAlive && !hasDied)
            {
                // Death handling runs in this order: achievements, hero capture, rewards, clearing
                // every status flag by setting its expiration to 0, a room status refresh, and
                // finally the died event, which waits for this monster's damage event so it
                // follows the fatal hit.
                hasDied = true;

                bool captureHero = false;

                foreach (AchievementDataId aId in MonsterData.AchievementIds)
                    metagame.AchievementEngine
                        .IncreaseAchievementProgression(aId, 1);

                captureHero = battleEngine.TryCaptureHero(MonsterData);

                DungeonRewards rewards;
                RewardType rewardType = battleEngine.AddReward(MonsterData,
                    out rewards);

                ActorStatus status = Events.LiveState.GetActorStatus(Id);

                foreach (ActorStatus s in status.GetFlags())
                    SetStatus(s, 0);

                battleEngine.room.UpdateActorStatuses();

                Events.Post(new MonsterDiedEvent()
                {
                    MonsterId = Id,
                    Captured = captureHero,
                    DungeonRewards = rewards,
                    RewardType = rewardType,
                    PrerequisiteEventIds = new[] { Str.Format("{0}.Damaged", Id) }
                });
            }
        }

        public bool WillAttack
        {
            get
            {
                // The check is <= 1 rather than <= 0 because PlayTurn decrements the countdown
                // before deciding whether to attack, so a value of 1 now means an attack on the
                // coming turn unless the monster is Frozen or Stunned.
                return Events.LiveState.GetMonsterTurnsUntilAttack(Id) <= 1 &&
                    Events.LiveState.GetActorStatus(Id)
                        .LacksAll(ActorStatus.Frozen | ActorStatus.Stunned);
            }
        }

        public void ApplyActiveAbilities()
        {
            // Each active ability with positive StateDamage deals that amount directly, bypassing
            // Defence, effectiveness and the Immune and Shielded check. Death is checked after
            // each one, so the first lethal tick triggers the death handling.
            foreach (AbilityDataId abilityDataId in Events.LiveState.GetActiveAbilities(Id))
            {
                int stateDamage = conf.abilities[abilityDataId].StateDamage;
                if (stateDamage > 0)
                {
                    Events.Post(new MonsterDamagedEvent
                    {
                        MonsterId = Id,
                        Damage = stateDamage,
                        TrueDamage = stateDamage,
                        NewHealth = Math.Max(
                            Events.LiveState.GetMonsterHealth(Id) - stateDamage,
                            0),
                        Effectiveness = AbilityEffectiveness.Neutral,
                        Elements = Elements.None,
                        PrerequisiteEventIds = new string[] { },

                        EventId = Str.Format(
                            "{0}.Damaged", Id),
                    });
                    CheckDeath();
                }
            }
        }

        public void PlayTurn(INoiseVal noise, BattleMonsterId previousMonsterId)
        {
            // Every random choice in this turn comes from an rng built from the given noise, and
            // the draws are taken in a fixed order, so the same noise gives the same turn.
            IRandomState localRandom = noise.ToRng();
            string preTurnEventId = Str.Format("{0}.PreTurnEvent", Id);
            string previousPreTurnEventId = Str.Format("{0}.PreTurnEvent", previousMonsterId);

            // The pre-turn event waits for the opponent's turn and records the previous monster.
            // Its id is the prerequisite for the EndGroupEvent that closes this turn's group.
            Events.Post(new MonsterPreTurnEvent
            {
                MonsterId = Id,
                PreviousMonsterId = previousMonsterId,
                EventId = preTurnEventId,
                PrerequisiteEvents = new[] { typeof(OpponentTurnEvent) }
            });

            // The events between this StartGroupEvent and the EndGroupEvent at the end make up
            // this monster's turn.
            Events.Post(new StartGroupEvent());
            // Regeneration applies only when the monster is injured and cannot exceed MaxHealth.
            // Example: health 18 of 20 with Regeneration 5 posts Amount 5 but NewHealth 20.
            if (Regeneration > 0 &&
                Events.LiveState.GetMonsterHealth(Id) < MaxHealth)
            {
                Events.Post(new MonsterHealedEvent
                {
                    MonsterId = Id,
                    Amount = Regeneration,
                    NewHealth = Math.Min(
                         Events.LiveState.GetMonsterHealth(Id) +
                             Regeneration, MaxHealth),
                });
            }

            // The countdown drops by one per turn but never below 0. The check below reads the
            // value just posted, because the post has already updated the live state.
            Events.Post(
                new MonsterTurnsChangedEvent()
                {
                    MonsterId = Id,
                    TurnsUntilAttack = Math.Max(
                        Events.LiveState.GetMonsterTurnsUntilAttack(Id) - 1, 0),
                });

            // A Frozen or Stunned monster still counts down but skips the attack, and its
            // countdown is not reset, so it stays at 0 and attacks on the first turn the status is
            // gone.
            if (Events.LiveState.GetMonsterTurnsUntilAttack(Id) <= 0 &&
                Events.LiveState.GetActorStatus(Id)
                .LacksAll(ActorStatus.Frozen | ActorStatus.Stunned))
            {
                SpecialSkills usedSpecialSkills = SpecialSkills.None;
                IEnumerable<BattleHero> stunnedHeroes = new BattleHero[0];
                IEnumerable<BattleMonster> healedMonsters = new BattleMonster[0];

                // With probability SpecialProb, one of the monster's special skill flags is picked
                // at random. Target-based skills fall back to None when no target exists, so later
                // code can treat None as no special this turn.
                if (SpecialSkills != SpecialSkills.None &&
                    localRandom.Next().WithPercentage(MonsterData.SpecialProb))
                {
                    usedSpecialSkills = localRandom.Next().PickOne
                        (SpecialSkills.Enumerate());

                    switch (usedSpecialSkills)
                    {
                        case SpecialSkills.Stun:
                        case SpecialSkills.Freeze:
                        case SpecialSkills.Curse:
                            // Stun, Freeze and Curse pick one random hero; their effect is applied
                            // only after the attacks below.
                            stunnedHeroes = localRandom.Next().Permute
                              (battleEngine.HeroObjects).Take(1);
                            if (stunnedHeroes.Count() == 0)
                                usedSpecialSkills = SpecialSkills.None;
                            break;

                        case SpecialSkills.Heal:
                            // Heal picks one living monster below its max health, which may be
                            // this monster itself.
                            healedMonsters = localRandom.Next().Permute
                                (battleEngine.room.monsters.Values
                                    .Where(m => m.IsAlive &&
                                    Events.LiveState.GetMonsterHealth(m.Id)
                                        < m.MaxHealth))
                                .Take(1);
                            if (healedMonsters.Count() == 0)
                                usedSpecialSkills = SpecialSkills.None;
                            break;
                    }
                }

                // The single-target melee attack runs whenever Strength is positive and a hero
                // exists, whatever special skill was rolled. HurtHero is called first so the
                // events below carry the damage actually dealt.
                if (Strength > 0 && battleEngine.Heroes.Count() > 0)
                {
                    BattleHero targetHero = localRandom.Next()
                        .PickOne(battleEngine.HeroObjects);
                    AbilityEffectiveness effectiveness =
                        battleEngine.GetMonsterAbilityEffectiveness(Id,
                        targetHero.Id);
                    int dmg = EngineUtils.GetDamage(
                        Strength,
                        effectiveness);
                    int combinedTrueDmg = battleEngine.HurtHero(
                        targetHero.Id,
                        dmg,
                        isMonster: true
                    );

                    Events.Post(new MonsterPrepareAttackEvent()
                    {
                        MonsterId = Id,
                        HeroIds = new[] { targetHero.Id },
                    });

                    Events.Post(new HeroDamagedEvent()
                    {
                        HeroIds = new[] { targetHero.Id },
                        MonsterId = Id,
                        Damages = new[] { combinedTrueDmg },
                        AbilityId = MonsterData.MeleeAbility,
                    });

                    Events.Post(new MonsterAttackEvent()
                    {
                        HeroIds = new[] { targetHero.Id },
                        MonsterId = Id,
                        Damages = new[] { combinedTrueDmg },
                        AbilityId = MonsterData.MeleeAbility,
                        CombinedHealth = battleEngine.CombinedHealth,
                        Effectivenesses = new[] { effectiveness },
                    });
                }

                // The area attack runs only if AreaStrength is positive and the rolled special
                // allows a normal attack, as CanDoNormalAttack decides, and it can follow the
                // melee attack in the same turn.
                if (AreaStrength > 0 && usedSpecialSkills.CanDoNormalAttack())
                {
                    BattleHeroId[] targetHeroes = battleEngine.Heroes.ToArray();
                    int cnt = targetHeroes.Length;

                    var damages = new Dictionary<BattleHeroId, int>();
                    var effectivenesses =
                        new Dictionary<BattleHeroId, AbilityEffectiveness>();

                    int sumTrueDmg = 0;
                    foreach (BattleHeroId heroId in targetHeroes)
                    {
                        AbilityEffectiveness ef =
                            battleEngine.GetMonsterAbilityEffectiveness(Id,
                            heroId);

                        // The strength is split evenly among the heroes with integer division
                        // before effectiveness is applied, and DrainLife uses DrainStrength
                        // instead. Example: AreaStrength 10 over 3 heroes gives each hero a base
                        // of 3, and 1 point is lost to rounding.
                        int dmg = EngineUtils.GetDamage(
                            (int)((usedSpecialSkills ==
                                SpecialSkills.DrainLife) ?
                                        MonsterData.DrainStrength :
                                        AreaStrength) / cnt,
                            ef);
                        int combinedTrueDmg = battleEngine.HurtHero(
                            heroId,
                            dmg,
                            isMonster: true
                        );

                        sumTrueDmg += combinedTrueDmg;
                        damages.Add(heroId, combinedTrueDmg);
                        effectivenesses.Add(heroId, ef);
                    }

                    Events.Post(new MonsterPrepareAttackEvent()
                    {
                        MonsterId = Id,
                        HeroIds = targetHeroes,
                    });

                    Events.Post(new HeroDamagedEvent()
                    {
                        HeroIds = targetHeroes,
                        MonsterId = Id,
                        Damages = damages.Values,
                        AbilityId = MonsterData.MeleeAbility,
                    });

                    Events.Post(new MonsterAttackEvent()
                    {
                        HeroIds = targetHeroes,
                        MonsterId = Id,
                        Damages = damages.Values,
                        AbilityId = MonsterData.MeleeAbility,
                        CombinedHealth = battleEngine.CombinedHealth,
                        Effectivenesses = effectivenesses.Values,
                    });

                    // DrainLife heals the monster by DrainLifeConversionHM percent of the total
                    // true damage, rounded with CeilDivide and capped at MaxHealth, and the heal
                    // waits for the attack event. Example: 30 total damage at 50 heals 15.
                    if (usedSpecialSkills == SpecialSkills.DrainLife)
                    {
                        int healedAmt = (sumTrueDmg *
                            conf.globals.DrainLifeConversionHM).CeilDivide(100);

                        Events.Post(new MonsterHealedEvent
                        {
                            MonsterId = Id,
                            Amount = healedAmt,
                            NewHealth = Math.Min(
                                 Events.LiveState.GetMonsterHealth(Id) + healedAmt,
                                 MaxHealth),
                            PrerequisiteEvents = new[]
                                { typeof(MonsterAttackEvent) },
                        });
                    }
                }

                // After attacking, the countdown restarts at TurnDelay, or at 1 while the monster
                // is Enraged, so an enraged monster attacks every turn.
                Events.Post
                (new MonsterTurnsChangedEvent()
                {
                    MonsterId = Id,
                    TurnsUntilAttack =
                        (Events.LiveState.GetActorStatus(Id)
                            .HasAny(ActorStatus.Enraged)) ?
                                1 : TurnDelay
                });

                // Only a special that survived target selection is announced, with the chosen hero
                // or monster ids, and it is announced before its effect is applied.
                if (usedSpecialSkills != SpecialSkills.None)
                {
                    var hIds = new List<BattleHeroId>();
                    foreach (BattleHero bh in stunnedHeroes)
                    {
                        hIds.Add(bh.Id);
                    }

                    var mIds = new List<BattleMonsterId>();
                    foreach (BattleMonster bm in healedMonsters)
                    {
                        mIds.Add(bm.Id);
                    }

                    Events.Post(
                        new MonsterSpecialAbilityEvent()
                        {
                            MonsterId = Id,
                            SpecialAbility = usedSpecialSkills,
                            TargetHeroIds = hIds,
                            TargetMonsterIds = mIds,
                        });
                }

                switch (usedSpecialSkills)
                {
                    // Stun expires at the next turn index, so it is active only during the current
                    // turn; Freeze and Curse last a configured number of turns.
                    case SpecialSkills.Stun:
                        foreach (BattleHero bh in stunnedHeroes)
                        {
                            bh.SetStatus(
                                ActorStatus.Stunned,
                                Events.LiveState.GetTurnIndex() + 1);
                        }
                        break;

                    case SpecialSkills.Freeze:
                        foreach (BattleHero bh in stunnedHeroes)
                        {
                            bh.SetStatus(
                                ActorStatus.Frozen,
                                Events.LiveState.GetTurnIndex() +
                                conf.globals.FrozenTurns);
                        }
                        break;

                    case SpecialSkills.Curse:
                        foreach (BattleHero bh in stunnedHeroes)
                        {
                            bh.SetStatus(
                                ActorStatus.Cursed,
                                Events.LiveState.GetTurnIndex() +
                                conf.globals.CursedTurns);
                        }
                        break;

                    case SpecialSkills.Heal:
                        foreach (BattleMonster bm in healedMonsters)
                        {
                            int amt = MonsterData.Heal;
                            // The healed monster's cap comes from the engine's GetMonsterMaxHealth
                            // for that monster rather than this monster's MaxHealth, and the heal
                            // waits for the special ability event.
                            Events.Post(
                                new MonsterHealedEvent()
                                {
                                    MonsterId = bm.Id,
                                    Amount = amt,
                                    NewHealth = Math.Min(Events.LiveState.GetMonsterHealth(bm.Id)
                                        + amt, battleEngine.GetMonsterMaxHealth(bm.Id)),
                                    PrerequisiteEvents = new[] { typeof(MonsterSpecialAbilityEvent) }
                                });
                        }
                        break;
                }
            }

            // Statuses are refreshed after all of this turn's writes, and the closing group event
            // waits for this turn's pre-turn event.
            battleEngine.room.UpdateActorStatuses();

            Events.Post(new EndGroupEvent()
            {
                PrerequisiteEventIds = new[] { preTurnEventId }
            });
        }
    }
}
