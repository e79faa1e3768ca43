/*
 * Presents one hero in battle by turning the battle engine's view of that hero into visuals:
 * Animator parameters, a special-ability token bar, a resistance icon and a rolling strength
 * number. RefreshAbilityInfo asks the engine about melee and token state and passes the result
 * through EnableAbilityEffect into Activate, the only place that changes currentActiveState. Init
 * must run before the reset methods do anything, because they check isInited; Init also spawns the
 * strength number that Activate's PreDeal and Deactive branches reset. Pointer events record this
 * hero as the client's current hero and open its special menu, and UseSpecialAbility picks targets
 * by spell type. MeleeAttackRoutine steps one projectile routine per monster by hand each frame,
 * then exhausts the hero.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using SelviTor.Engine;
using SelviTor.UI;
using SelviTor.Utility;
using PathologicalGames;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SelviTor.Client.Battle
{
    public class BattleHero : BattleActor
    {
        /// <summary>
        /// Hides the inherited Id with a typed BattleHeroId. Reads come from BattleHeroId, and
        /// writes are cast to string and passed to SetId, so both directions go through the base
        /// class's storage.
        /// </summary>
        public new BattleHeroId Id
        {
            get { return BattleHeroId; }
            set
            {
                SetId((string)value);
            }
        }

        GameObject iconPressedEffect;
        /// <summary>
        /// Looked up lazily by a recursive name search under this hero and cached in
        /// iconPressedEffect, so the search runs only until the first successful lookup.
        /// </summary>
        public GameObject IconPressedEffect
        {
            get
            {
                if (iconPressedEffect == null)
                {
                    iconPressedEffect = transform.FindRecursive("HeroIconPressedEffect").gameObject;
                }

                return iconPressedEffect;
            }
        }

        [HideInInspector]
        public GameObject ResistanceIcon;
        /// <summary>
        /// Set only by Init. ResetAbilityInfo and ResetAbilityEffects return early while it is
        /// false.
        /// </summary>
        bool isInited = false;

        /// <summary>
        /// When true, RefreshAbilityInfo ignores every call that does not pass force = true, which
        /// also covers the call made from Kill.
        /// </summary>
        public bool RequireForce;

        private Animator _animator;
        public ActiveState CurrentActiveState { get { return currentActiveState; } }
        public enum ActiveState { PreDeal, Inactive, Deactive, Active, SuperActive };

        [HideInInspector]
        public bool HasBeenActivated = false;

        public RollingNumber StrengthGatherNumber;
        /// <summary>
        /// Starts as Inactive, so a first Activate(Inactive) without force returns immediately and
        /// leaves the Animator as it was.
        /// </summary>
        private ActiveState currentActiveState = ActiveState.Inactive;

        private ProgressBar specialProgressBar;
        /// <summary>
        /// Starts at -1 so the first RefreshTokens call never matches an engine count of 0 or more
        /// and always draws the bar.
        /// </summary>
        private int tokenCount = -1;

        /// <summary>
        /// Spawns the rolling strength number, zeroes it, and only then marks the hero initialised.
        /// This replaces whatever StrengthGatherNumber held before.
        /// </summary>
        public void Init()
        {
            InstantiateStrengthGather();
            StrengthGatherNumber.Reset();
            isInited = true;
        }
        protected override void Awake()
        {
            base.Awake();
            // Caches the Animator early. The animator property below fetches it again if the cache
            // is still null.
            _animator = GetComponent<Animator>();
        }

        protected virtual void OnDestroy()
        {
            // The null check covers a hero whose strength number was never assigned. Otherwise the
            // instance created by Init is destroyed together with the hero.
            if (StrengthGatherNumber != null)
            {
                Destroy(StrengthGatherNumber.gameObject);
            }
        }

        
        /// <summary>
        /// Builds the display state from two engine queries. Melee availability selects Active or
        /// Inactive. SuperActive additionally needs enough tokens and no Frozen or Cursed status.
        /// For example, a hero with enough tokens but Frozen gets superCast = false, so only Active
        /// or Inactive is shown.
        /// </summary>
        public void RefreshAbilityInfo(bool force = false)
        {
            if (RequireForce && !force)
                return;

            bool canMeleeAttack = battleEngine.CanHeroMeleeAttack(Id);
            bool superCast = battleEngine.HasHeroEnoughTokens(Id) && battleEngine.GetActorStatus(Id).LacksAll(ActorStatus.Frozen | ActorStatus.Cursed);

            EnableAbilityEffect(canMeleeAttack, superCast);
        }

        /// <summary>
        /// Forwards to ResetAbilityEffects. The default exhaust = true moves the hero to Deactive.
        /// </summary>
        public void ResetAbilityInfo(bool exhaust = true)
        {
            if (!isInited)
                return;

            ResetAbilityEffects(exhaust);
        }
        /// <summary>
        /// With both flags true, Activate(Active) sets State 1 and layer-1 weight 1, and then
        /// Activate(SuperActive) turns SpecialAvailable on. The recorded state ends as SuperActive,
        /// so the next refresh with the same answers runs both steps again instead of being
        /// skipped.
        /// </summary>
        public void EnableAbilityEffect(bool canMeleeAttack, bool superCast = false)
        {
            ResetAbilityEffects(false);

            if (canMeleeAttack)
            {
                Activate(ActiveState.Active);
            }
            else
            {
                Activate(ActiveState.Inactive);
            }

            if (superCast)
            {
                Activate(ActiveState.SuperActive);
            }
        }

        /// <summary>
        /// Passing exhaust = false makes this a no-op apart from the isInited check. Only exhaust =
        /// true changes state, to Deactive.
        /// </summary>
        public void ResetAbilityEffects(bool exhaust = true)
        {
            if (!isInited)
                return;

            if (exhaust)
            {
                Activate(ActiveState.Deactive);
            }
        }

        private Animator animator
        {
            get
            {
                if (_animator == null)
                {
                    _animator = GetComponent<Animator>();
                }

                return _animator;
            }
        }

        /// <summary>
        /// Returns early when the requested state equals the recorded one, unless force is set.
        /// Layer 1 gets weight 1 only in Active; PreDeal, Inactive and Deactive set it to 0.
        /// </summary>
        public void Activate(ActiveState activeState, bool force = false)
        {
            if (currentActiveState == activeState && !force)
                return;

            // Every state except SuperActive clears the special-available flag, so the special
            // indicator never outlives a move to another state.
            if (activeState != ActiveState.SuperActive)
                animator.SetBool("SpecialAvailable", false);

            switch (activeState)
            {
                case ActiveState.PreDeal:
                    animator.SetInteger("RoundState", 0);
                    animator.SetInteger("State", 0);
                    HasBeenActivated = false;
                    StrengthGatherNumber.Reset();
                    animator.SetLayerWeight(1, 0);
                    break;
                case ActiveState.Inactive:
                    animator.SetInteger("RoundState", 1);
                    animator.SetInteger("State", 0);
                    animator.SetLayerWeight(1, 0);
                    break;
                case ActiveState.Active:
                    animator.SetInteger("RoundState", 1);
                    animator.SetInteger("State", 1);
                    animator.SetLayerWeight(1, 1);
                    break;
                // SuperActive touches only SpecialAvailable and leaves RoundState, State and the
                // layer weight from the preceding Activate call.
                case ActiveState.SuperActive:
                    animator.SetBool("SpecialAvailable", true);
                    break;
                // Deactive sets State to -1 but leaves RoundState as it was.
                case ActiveState.Deactive:
                    animator.SetInteger("State", -1);
                    StrengthGatherNumber.Reset();
                    animator.SetLayerWeight(1, 0);
                    break;
            }
            currentActiveState = activeState;
        }

        /// <summary>
        /// Sets State 2, clears SpecialAvailable and hides the special menu through
        /// DeactivateSpecial, then fires SpecialUse. currentActiveState is not changed here.
        /// </summary>
        public void ActivateSpecial()
        {
            animator.SetInteger("State", 2);

            DeactivateSpecial();

            animator.SetTrigger("SpecialUse");
        }

        public void DeactivateSpecial()
        {
            animator.SetBool("SpecialAvailable", false);
            battleClient.BattleBoard.HideSpecialAbilityMenu();
        }

        /// <summary>
        /// Runs as a coroutine on this component. WaitForSeconds uses scaled time, and the call is
        /// dropped if the hero is disabled or destroyed before the delay ends.
        /// </summary>
        public void DeactivateSpecial(float delay)
        {
            StartCoroutine(DeactivateSpecialWDelay(delay));
        }

        IEnumerator DeactivateSpecialWDelay(float delay)
        {
            yield return new WaitForSeconds(delay);

            DeactivateSpecial();
        }

        public override void OnPointerUp(PointerEventData eventData)
        {
            base.OnPointerUp(eventData);
            IconPressedEffect.SetActive(false);
        }

        /// <summary>
        /// Stores this hero as the client's CurrentHeroId on press. UseSpecialAbility later uses
        /// that value as the target of a DefensiveSingle spell.
        /// </summary>
        public override void OnPointerDown(PointerEventData eventData)
        {
            Board board = battleClient.BattleBoard;

            base.OnPointerDown(eventData);

            battleClient.CurrentHeroId = Id;
            IconPressedEffect.SetActive(true);
        }

        /// <summary>
        /// A click opens this hero's special-ability menu and then lets the client try to use a
        /// selected item on this hero.
        /// </summary>
        public override void OnPointerClick(PointerEventData eventData)
        {
            base.OnPointerClick(eventData);

            Board board = battleClient.BattleBoard;

            board.OpenSpecialAbilityMenu(Id);
            battleClient.TryUseItem(Id);
        }

        /// <summary>
        /// Chooses the target from the spell type. OffensiveSingle and TransferringSingle target
        /// the client's current monster, and DefensiveSingle targets the client's current hero.
        /// DefensiveArea, and any type not listed because of the default label, sends no target.
        /// </summary>
        public void UseSpecialAbility()
        {
            var gameEngine = clientHandler.GameEngine;
            SpellType spellType = battleEngine.GetSpellType(Id);

            switch (spellType)
            {
                case SpellType.OffensiveSingle:
                case SpellType.TransferringSingle:
                    gameEngine.UseSpecialAbility(Id, battleClient.CurrentMonsterId);
                    break;
                default:
                case SpellType.DefensiveArea:
                    gameEngine.UseSpecialAbility(Id);
                    break;
                case SpellType.DefensiveSingle:
                    gameEngine.UseSpecialAbility(Id, BattleMonsterId.Empty, battleClient.CurrentHeroId);
                    break;
            }
        }

        void UseMeleeAttack()
        {
            var gameEngine = clientHandler.GameEngine;
            gameEngine.UseMeleeAttack(Id, battleClient.CurrentMonsterId);
        }

        /// <summary>
        /// Keeps the hero in HeroesAttacking for the whole animation. Each per-monster routine is
        /// advanced with MoveNext instead of StartCoroutine, so all projectiles move in lockstep
        /// and each of their yields lasts exactly one frame of this routine.
        /// </summary>
        public IEnumerator MeleeAttackRoutine(IEnumerable<BattleMonsterId> monsterIds)
        {
            battleClient.HeroesAttacking.Add(Id);

            // Animate melee swing
            animator.SetTrigger("Melee");
            List<IEnumerator> effectRoutines = new List<IEnumerator>();

            // Instantiate Attack Effect to all Targeted Monsters
            foreach (BattleMonsterId monsterId in monsterIds)
            {
                // Creating the iterator runs none of its body. Its first step happens in the first
                // pass of the loop below, in the same frame as the Melee trigger.
                IEnumerator routine = MeleeAttackEffectRoutine(monsterId);
                effectRoutines.Add(routine);
            }

            // Wait until all attack effects finished playing
            while (effectRoutines.Count > 0)
            {
                // Finished routines are collected separately because removing from effectRoutines
                // while the foreach is enumerating it would throw.
                List<IEnumerator> finishedRoutines = new List<IEnumerator>();
                foreach (IEnumerator routine in effectRoutines)
                {
                    if (!routine.MoveNext())
                    {
                        finishedRoutines.Add(routine);
                    }
                }

                foreach (IEnumerator routine in finishedRoutines)
                {
                    effectRoutines.Remove(routine);
                }

                yield return null;
            }

            // With an empty monsterIds the wait loop never runs, so the hero is deactivated and
            // removed from HeroesAttacking during the first step.
            Activate(ActiveState.Deactive);
            battleClient.HeroesAttacking.Remove(Id);
        }

        /// <summary>
        /// Flies one pooled projectile from the hero to a monster and spawns a hit effect there. It
        /// ends at once if the client has no fake object for that monster.
        /// </summary>
        IEnumerator MeleeAttackEffectRoutine(BattleMonsterId monsterId)
        {
            Board battleBoard = battleClient.BattleBoard;

            // Get Monster
            var monsterObj = battleClient.GetFakeMonsterObject(monsterId);

            if (monsterObj == null)
                yield break;

            // Get AttackType
            AttackType attackType = battleEngine.GetHeroAttackType(Id);
                       
            // Instantiate Attack Projectile
            RectTransform attackEffect = PathologicalGames.PoolManager.Pools["Effects"].Spawn(Str.Format("{0}AttackEffect", attackType)).GetComponent<RectTransform>();
            // Parented without keeping world position, then moved in world space onto the hero's
            // RectTransform position.
            attackEffect.SetParent(battleBoard.EffectPanel.transform, false);
            attackEffect.position = GetComponent<RectTransform>().position;
            attackEffect.localScale = Vector3.one;

            // Tint projectile with hero elements
            ElementTinter[] tinters = attackEffect.GetComponentsInChildren<ElementTinter>();
            foreach (ElementTinter tinter in tinters)
            {
                tinter.Init(battleEngine.GetHeroElements(Id));
            }

            // Player with attackType sound
            MasterAudio.PlaySoundAndForget(Str.Format("Attack{0}", attackType));

            // Player with element sound
            MasterAudio.PlaySoundAndForget("AttackElement", 1f, 1f, 0.16f, Str.Format("Elemental{0}", battleEngine.GetHeroElements(Id)));

            // Scale projectile 
            RectTransform monster = monsterObj.GetComponent<RectTransform>();

            // The rect height is in local units, and CanvasScale converts it to world units so
            // that half of it reaches the monster's middle. For example, height 200 at scale 0.01
            // gives 2, which lifts the target by 1. After that, x is jittered by ±0.5 and y by 0
            // to +0.5.
            float height = monster.rect.height * clientHandler.CanvasScale;
            Vector3 monsterPosition = monster.position + new Vector3(0, height / 2);

            float mX = monsterPosition.x;
            float mY = monsterPosition.y;
            monsterPosition.x = UnityEngine.Random.Range(mX - 0.5f, mX + 0.5f);
            monsterPosition.y = UnityEngine.Random.Range(mY, mY + 0.5f);

            // Ranged and Spell effects are rotated so their up axis points from the target back
            // toward the effect, then mirrored on x when the resulting z angle is below 180
            // degrees.
            if (Str.Format("Attack{0}", attackType) == "AttackRanged" || Str.Format("Attack{0}", attackType) == "AttackSpell")
            {
                Quaternion newrotation = Quaternion.LookRotation(Vector3.forward, attackEffect.position - monsterPosition);
                Vector3 euler = newrotation.eulerAngles;
                attackEffect.rotation = newrotation;

                if (euler.z < 180f)
                {
                    attackEffect.localScale = new Vector3(-1f, 1f, 1f);
                }
                else
                {
                    attackEffect.localScale = new Vector3(1f, 1f, 1f);
                }
            }

            // Spell effects are stretched along y with distance, and x is reset to 1, replacing
            // the mirroring above. For example, a distance of 5 gives a y scale of 0.3 + 5/5 =
            // 1.3.
            if (Str.Format("Attack{0}", attackType) == "AttackSpell")
            {
                var dist = Vector3.Distance(monsterPosition, attackEffect.position);
                var mes = 0.3f + (dist / 5);
                attackEffect.localScale = new Vector3(1f, mes, 1f);
            }

            // Animate to target
            Vector3 start = attackEffect.position;
            float currentLerpTime = 0f;
            // The lerp parameter grows by deltaTime × 4, so the flight lasts about 0.25 seconds.
            // Lerp clamps values above 1, so the last frame lands exactly on the target. Spell
            // effects stay put and rely on their stretch instead.
            float Speed = 4.0f;

            while (currentLerpTime < 1)
            {
                currentLerpTime += Time.deltaTime * Speed;

                if (Str.Format("Attack{0}", attackType) != "AttackSpell")
                    attackEffect.position = Vector3.Lerp(start, monsterPosition, currentLerpTime);

                yield return null;
            }

            var parent = battleBoard.OpponentField.FindRecursiveBreadthFirst("Effects");

            // The engine's hit-effect id gets a "HitEffect" suffix only if it lacks one. For
            // example, "Fire" becomes "FireHitEffect", and "FireHitEffect" is kept as it is.
            var hitEffectId = battleEngine.GetHeroHitEffectId(BattleHeroId);
            if (!hitEffectId.Contains("HitEffect"))
                hitEffectId = Str.Format("{0}HitEffect", hitEffectId);
            clientHandler.EffectHandler.InstantiateEffect(battleClient.GetMonsterObject(monsterId), Effect.HitEffect, hitEffectId, true, parent);
            
            // Despawn projectile with delay
            Coroutines.Start(DespawnEffectWDelay(attackEffect, 1.0f));
        }

        /// <summary>
        /// Polls Time.time each frame until the delay has passed, then returns the effect to the
        /// "Effects" pool.
        /// </summary>
        IEnumerator DespawnEffectWDelay(RectTransform effect, float delay)
        {
            float startTime = Time.time;
            while (Time.time < startTime + delay)
            {
                yield return null;
            }

            PoolManager.Pools["Effects"].Despawn(effect);
        }

        private IEnumerator ActivateWDelay(ActiveState activeState, float delay)
        {
            yield return new WaitForSeconds(delay);
            Activate(activeState);
        }

        public void Damage()
        {
            Board board2 = battleClient.BattleBoard;
            animator.SetTrigger("TakeDamage");
            board2.RefreshHealth();
        }

        /// <summary>
        /// Refreshes ability info before the Die trigger. That refresh is skipped when RequireForce
        /// is set.
        /// </summary>
        public void Kill()
        {
            RefreshAbilityInfo();
            animator.SetTrigger("Die");
        }

        /// <summary>
        /// Destroys any previous icon first, so at most one is shown. An empty monster id gives
        /// Neutral and no icon. Defensive spell types return before any icon is created. Good
        /// effectiveness loads the up icon and Bad loads the down icon.
        /// </summary>
        public void RefreshEffectiveness(BattleMonsterId monsterId)
        {
            if (ResistanceIcon != null)
                Destroy(ResistanceIcon);

            AbilityEffectiveness effectiveness = AbilityEffectiveness.Neutral;

            if (!monsterId.IsEmpty())
                effectiveness = battleEngine.GetHeroAbilityEffectiveness(Id, monsterId);

            GameObject resistanceIconTemplate = null;

            if (battleEngine.GetSpellType(Id) == SpellType.DefensiveSingle || battleEngine.GetSpellType(Id) == SpellType.DefensiveArea)
                return;

            switch (effectiveness)
            {
                case AbilityEffectiveness.Neutral:
                    return;
                case AbilityEffectiveness.Good:
                    resistanceIconTemplate = clientHandler.GetAsset<GameObject>("ResistanceIconUp", "Abilities/");
                    break;
                case AbilityEffectiveness.Bad:
                    resistanceIconTemplate = clientHandler.GetAsset<GameObject>("ResistanceIconDown", "Abilities/");
                    break;
            }

            GameObject iconObj = Instantiate(resistanceIconTemplate) as GameObject;

            RectTransform iconRect = iconObj.GetComponent<RectTransform>();
            iconRect.name = "ResistanceIcon";
            iconRect.SetParent(transform);
            // Anchored to the parent's top-left corner, so the anchoredPosition below places the
            // icon 15 units right of and 10 units below that corner.
            iconRect.anchorMin = new Vector2(0, 1);
            iconRect.anchorMax = new Vector2(0, 1);
            iconRect.localPosition = Vector3.zero;   // Position is relative to the parent
            iconRect.anchoredPosition = new Vector2(15, -10);
            iconRect.localScale = Vector3.one;

            ResistanceIcon = iconObj;
        }

        /// <summary>
        /// Forwards every value the Roll routine yields, so the coroutine runner that drives
        /// GatherStrength honours Roll's own waits. The numbers are tinted with the hero's element
        /// colour.
        /// </summary>
        public IEnumerator GatherStrength(RollingNumberData rollingData)
        {
            Color color = ClientUtils.GetElementColor(battleEngine.GetHeroElements(Id));
            var routine = StrengthGatherNumber.Roll(rollingData, color);

            while (routine.MoveNext())
            {
                yield return routine.Current;
            }
        }

        private void InstantiateStrengthGather()
        {
            string path = "Effects/FeedbackEffects/FeedbackMessages/";
            GameObject strengthGatherTemplate = clientHandler.GetAsset<GameObject>("PowerGather", path);
            // The prefab copy is parented without keeping world position and at unit scale, so it
            // sits in this hero's local space.
            StrengthGatherNumber = (Instantiate(strengthGatherTemplate) as GameObject).GetComponent<RollingNumber>();
            StrengthGatherNumber.transform.SetParent(transform, false);
            StrengthGatherNumber.transform.localScale = Vector3.one;
        }

        /// <summary>
        /// Finds the bar lazily and, if it is active on that first lookup, snaps it to 0 of 5.
        /// Nothing else happens when the engine's token count equals the last drawn one. For
        /// example, 3 tokens with TokensNeeded 5 gives SetFillAmount(3, 5, false).
        /// </summary>
        public void RefreshTokens()
        {

            if(specialProgressBar == null)
            {
                specialProgressBar = transform.FindComponentInChildren<ProgressBar>("SpecialProgressBar");
                
                if(specialProgressBar.isActiveAndEnabled)
                {
                    specialProgressBar.SetInstant(0, 5);
                }
            }

            if(tokenCount == battleEngine.GetHeroTokenCount(Id))
            {
                return;
            }

            // An ability id of "None" hides the bar without storing tokenCount, so every later
            // call with that ability reaches this branch again.
            if((string)battleEngine.GetHeroAbilityId(Id) == "None")
            {
                specialProgressBar.gameObject.SetActive(false);
            }
            else
            {
                specialProgressBar.gameObject.SetActive(true);
                tokenCount = battleEngine.GetHeroTokenCount(Id);
                specialProgressBar.SetFillAmount(tokenCount, battleEngine.GetAbility(battleEngine.GetHeroAbilityId(Id)).TokensNeeded, false);
            }
        }

        /// <summary>
        /// Empties the bar, or hides it for ability "None", but leaves tokenCount unchanged. A
        /// later RefreshTokens therefore redraws only when the engine's count differs from the last
        /// value it drew.
        /// </summary>
        public void ResetTokens()
        {
            if(specialProgressBar == null)
            {
                specialProgressBar = transform.FindComponentInChildren<ProgressBar>("SpecialProgressBar");
                
                if(specialProgressBar.isActiveAndEnabled)
                {
                    specialProgressBar.SetInstant(0, 5);
                }
            }

            if((string)battleEngine.GetHeroAbilityId(Id) == "None")
            {
                specialProgressBar.gameObject.SetActive(false);
            }
            else
            {
                specialProgressBar.gameObject.SetActive(true);
                specialProgressBar.SetFillAmount(0, 1);
            }
        }
    }
}
