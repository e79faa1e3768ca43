/*
 * Drives one monster's view in battle. It reads health, type, turn count, strength and status from
 * the battle engine to refresh the health bar, and mirrors the status icons onto a second "fake"
 * monster object held by the battle client. Clicking a living monster makes it the client's
 * current target. Die stores the capture and reward data and starts the death animation,
 * TriggerDeath then places those rewards, and FinishDeath clears DeathPending, so the three must
 * run in that order. Init must run before any animation method, because it caches the Animator and
 * the "Effects" mount they use.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using SelviTor.Engine;
using SelviTor.UI;
using SelviTor.Utility;
using DarkTonic.MasterAudio;

namespace SelviTor.Client.Battle
{
	public class BattleMonster : BattleActor, IDeathTrigger
	{
		// Components
		private Animator animator;
		private Transform effectsParent;
		
		// State
		public List<GameObject> activeEffects;
		/// <summary>
		/// True from Die until FinishDeath.
		/// </summary>
		public bool DeathPending = false;
		/// <summary>
		/// Die saves captured, rewards and rewardType here so that TriggerDeath can use them later.
		/// </summary>
		private bool captured;
		private DungeonRewards rewards;
		private RewardType rewardType;

		#region Data Proxies
		public BattleMonsterId Id { get { return BattleMonsterId; } set { SetId(value); } }
		#endregion
		#region Init
		public void Init()
		{
			animator = GetComponent<Animator>();
			effectsParent = transform.FindRecursive("Effects");
		}
		#endregion
		#region Events
		public override void OnPointerDown(PointerEventData eventData)
		{
			// A monster with health 0 or less can't be picked as the target.
			int health = battleEngine.GetMonsterHealth(Id);
			if (health > 0)
			{
				battleClient.CurrentMonsterId = Id;
			}
		}
		#endregion
		#region Data Handling
		public void RefreshMonster()
		{
			RefreshMonster(battleEngine.GetMonsterHealth(Id));
		}

		public void RefreshMonster(int health)
		{
			MonsterType type = battleEngine.GetMonsterType(Id);
			// Bosses use the BossHealthBar child, and every other type uses HealthBar.
			ProgressBar healthbar = transform.FindComponentInChildren<ProgressBar>(type == MonsterType.Normal ? "HealthBar" : "BossHealthBar");
			healthbar.SetFillAmount(health, battleEngine.GetMonsterMaxHealth(Id), true);
			Text turnsText = healthbar.transform.FindComponentInChildren<Text>("TurnsUntilAttack");
			
			turnsText.text = "in {0}".Format(battleEngine.GetMonsterTurnsUntilAttack(Id));
			
			// At 1 turn or fewer before attacking, the text's animator switches to its Critical
			// look.
			if (battleEngine.GetMonsterTurnsUntilAttack(Id) <= 1)
				turnsText.GetComponent<Animator>().SetBool("Critical", true);
			else
				turnsText.GetComponent<Animator>().SetBool("Critical", false);

			Text strengthText = transform.FindComponentInChildren<Text>("DamageAmount");
			int strength = battleEngine.GetMonsterStrength(Id);
			int areaStrength = battleEngine.GetMonsterAreaStrength(Id);
			// Shows single-target strength if it is positive, otherwise area strength. If both are
			// 0 or less, the text keeps its previous value.
			if (strength > 0) strengthText.text = "{0}".Format(strength);
			else if (areaStrength > 0) strengthText.text = "{0}".Format(areaStrength);
		}

		public void RefreshMonsterStatusIcons()
		{
			MonsterType type = battleEngine.GetMonsterType(Id);
			Transform healthbar = transform.FindRecursiveBreadthFirst(type == MonsterType.Normal ? "HealthBar" : "BossHealthBar");
			Transform statusIcons = healthbar.FindRecursiveBreadthFirst("StatusIcons");
			// Both the real and the fake icon rows are emptied first, so each call rebuilds them
			// from the engine's current statuses.
			statusIcons.DespawnChildren();

			GameObject fakeBattleSetup = battleClient.GetFakeMonsterObject(Id);
			Transform fakeHealthbar = fakeBattleSetup.transform.FindRecursiveBreadthFirst(type == MonsterType.Normal ? "HealthBar" : "BossHealthBar");
			Transform fakeStatusIcons = fakeHealthbar.FindRecursiveBreadthFirst("StatusIcons");
			fakeStatusIcons.DespawnChildren();

			// Enumerate yields the status flags one at a time, and None is skipped.
			IEnumerable<ActorStatus> statusEnum = battleClient.BattleEngine.GetMonsterStatus(Id).Enumerate();
			foreach (ActorStatus status in statusEnum)
			{
				if (status == ActorStatus.None)
					continue;

				Transform icon = ClientUtils.InstantiateStatusIcon(status, false);
				icon.SetParent(statusIcons);
				icon.localScale = Vector3.one;
				icon.localPosition = Vector3.zero;

				Transform iconRepeat = ClientUtils.InstantiateStatusIcon(status, false);
				iconRepeat.SetParent(fakeStatusIcons);
				iconRepeat.localScale = Vector3.one;
				iconRepeat.localPosition = Vector3.zero;

				// The real icon's info button is pointed at its copy on the fake object.
				icon.GetComponent<InfoButton>().TargetObjectOverride = iconRepeat.gameObject;
			}
		}
		#endregion
		#region Animation
		public void Damage()
		{
			animator.SetTrigger("TakeDamage");
		}

		public void Die(bool captured, DungeonRewards rewards, RewardType rewardType)
		{
			DeathPending = true;
			this.captured = captured;
			this.rewards = rewards;
			this.rewardType = rewardType;
			MasterAudio.FireCustomEvent("MonsterDeath", transform.position);

			animator.SetTrigger("Die");
			
			GameObject burstPrefab = clientHandler.GetAsset<GameObject>("MonsterDisappearPuff", "Effects/");
			Transform burstObj = GameObject.Instantiate(burstPrefab).transform;
			// The puff is parented to the board's effect panel, not to the monster. It is placed
			// at the Effects mount in world space and takes the mount's layer on itself and on all
			// of its children.
			burstObj.SetParent(battleClient.BattleBoard.EffectPanel, false);
			burstObj.position = effectsParent.position;
			burstObj.localScale = Vector3.one;
			burstObj.gameObject.layer = effectsParent.gameObject.layer;
			Transform[] objects = burstObj.GetComponentsInChildren<Transform>();
			foreach (Transform go in objects) go.gameObject.layer = effectsParent.gameObject.layer;
			Animator burstAnimator = burstObj.GetComponent<Animator>();

			burstAnimator.ResetTrigger("Die");
			burstAnimator.SetTrigger("Die");
		}

		public void TriggerDeath()
		{
			// Show Item
			GameObject go = battleClient.GetFakeMonsterObject(Id);

			// Capture and drops are separate checks, so a captured monster that also has rewards
			// adds both.
			if (captured)
			{
				// add reward for capture
				battleClient.AddRewardToField(Id, go);
			}

			if (rewards != null)
			{
				// add reward for dropping
				battleClient.AddRewardToField(gameObject, go, rewards, rewardType);
			}
		}

		public void FinishDeath()
		{
			DeathPending = false;
		}

		public bool IsAttacking { get; set; }
		public void ChargeAttack()
		{
			// The spawned instance, or null, is not kept.
			InstantiateChargeEffect();
		}

		private GameObject InstantiateChargeEffect()
		{
			EffectHandler effectHandler = clientHandler.EffectHandler;
			AbilityDataId abilityId = battleEngine.GetMonsterMeleeAbilityId(Id);
			string effectId;
			// Generic Melee and Spell ids are expanded with the monster's elements. For example,
			// elements formatting as X with Melee give "XMeleeChargeEffect". Any other ability id
			// names its effect directly.
			if ((string)abilityId == "Melee" || (string)abilityId == "Spell")
				effectId = "{0}{1}ChargeEffect".Format(
				battleEngine.GetMonsterElements(Id),
				abilityId);
			else effectId = abilityId;

			// If the effect pool can't be set up, nothing is spawned and null is returned.
			if (!effectHandler.InitializeEffectPool(Effect.AbilityCharge, effectId)) return null;

			GameObject instance = PathologicalGames.PoolManager.Pools[effectId].Spawn(effectId).gameObject;
			RectTransform effect = instance.GetComponent<RectTransform>();
			Transform skeleton = transform.FindRecursive("Skeleton");
			Transform mount = skeleton;
			// The effect sits on an AttackMount under Skeleton if there is one, otherwise on
			// Skeleton itself.
			Transform attackMount = skeleton.FindRecursiveBreadthFirst("AttackMount");
			if (attackMount != null)
				mount = attackMount;

			effect.SetParent(mount, false);
			effect.position = mount.position;

			// Cancels the skeleton's x scale. A skeleton scaled 2 gives the effect a local scale
			// of 0.5 on all axes.
			float scaleFactor = 1f / skeleton.localScale.x;
			effect.localScale = new Vector3(scaleFactor, scaleFactor, scaleFactor);
			effect.gameObject.layer = mount.gameObject.layer;
			Transform[] objects = effect.GetComponentsInChildren<Transform>();
			foreach (Transform go in objects) go.gameObject.layer = effect.gameObject.layer;

			// Records the pool id on the spawned instance.
			PooledInstance pool = instance.GetOrAddComponent<PooledInstance>();
			pool.Init(effectId);

			return instance;
		}

		public void PrepareAttack()
		{
			EffectHandler effectHandler = clientHandler.EffectHandler;
			// Spawns a Slash hit effect on the Effects mount.
			effectHandler.InstantiateEffect(effectsParent.gameObject, Effect.HitEffect, "Slash", true);
		}

		public void Attack()
		{
			// Attack only clears IsAttacking.
			IsAttacking = false;
		}
		#endregion
	}
}
