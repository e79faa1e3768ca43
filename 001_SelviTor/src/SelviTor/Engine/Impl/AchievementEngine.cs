/*
 * Tracks achievement progress for the player. Each achievement's stage and progression are kept in
 * saved data under keys built from its id, and its definition is read from the config.
 * LoadProgression must run first: it rebuilds the in-memory in-progress list, starts eligible
 * persistent achievements and fills the daily slots, one per configured pool id. Gameplay calls
 * IncreaseAchievementProgression, which moves an in-progress achievement to Completed once it
 * reaches its goal. CollectAchievement then pays the rewards, starts any chained successor and
 * recycles the daily slot. Progress messages go to the battle engine's queue while one is set,
 * otherwise to this engine's own queue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using SelviTor.Client;
using SelviTor.Engine.Config;
using SelviTor.Engine.Impl.Battle;
using SelviTor.Engine.Messages;
using SelviTor.Utility;
using Debug = UnityEngine.Debug;

namespace SelviTor.Engine.Impl
{
	internal class AchievementEngine
	{
		Metagame metagame;
		/// <summary>
		/// While this is set, Post routes events to the battle engine's queue instead of Events.
		/// </summary>
		internal BattleEngine battleEngine = null;

		readonly SelviTorConfig conf;

		/// <summary>
		/// Created once from the noise value; each daily draw and each hero reward takes its next
		/// value.
		/// </summary>
		IRandomState random;

        protected readonly EventQueue Events;

		/// <summary>
		/// Parallel to conf.globals.AchievementDailySlots: slot i holds the daily drawn from pool
		/// id i, or Empty. The array is created only in LoadProgression, so every slot method needs
		/// that call to have run first.
		/// </summary>
		AchievementDataId[] achievementDailySlots;

        
        /// <summary>
        /// In-memory view of started achievements; the saved stage is the lasting record. Add does
        /// not check for an existing entry, and LoadProgression replaces the list object.
        /// </summary>
        List<AchievementDataId> allAchievementsInProgress = new List<AchievementDataId>();


		public AchievementEngine(EventQueue eq, SelviTorConfig c, Metagame m, INoiseVal noise)
		{
            Events = eq;

            conf = c;
			metagame = m;
			random = noise.ToRng();          
		}

		private Player player { get { return metagame.Player; } }



        // External methods
        internal IEnumerator ProcessAction(AchievementAction action)
        {

            // Each handler is yielded as one nested enumerator, not unrolled, so the consumer has
            // to run it. The two checks are independent ifs.
            if (action is CollectAchievementAction)
                yield return CollectAchievement((CollectAchievementAction)action);

            if (action is RefreshDailiesAction)
                yield return RefreshDailies();

        }


        public IEnumerable<AchievementDataId> GetAllAchievements
        {
            get { return conf.achievements.Keys; }
        }


        internal AchievementData GetAchievementData(AchievementDataId achievementDataId)
		{
			return conf.achievements[achievementDataId];
		}

		public IEnumerable<AchievementDataId> GetAchievementsInProgress(AchievementType type, string poolId = "")
		{
			// An empty poolId matches every pool. The query is lazy and bound to the list instance
			// current at call time, so after LoadProgression swaps the list, an earlier result
			// still reads the old one.
			return allAchievementsInProgress.Where(a => GetAchievementData(a).Type == type && (poolId == string.Empty || GetAchievementData(a).PoolId == poolId));
		}

        public string[] GetAchievementSlots
	    {
		    get
		    {
			    return conf.globals.AchievementDailySlots;
		    }
	    }


	    public AchievementDataId GetAchievementInDailySlot(int slot)
		{	
			// Reads the in-memory slot; slot must be a valid index into the array LoadProgression
			// built.
			AchievementDataId achievement = achievementDailySlots[slot];

			if (!achievement.IsEmpty())
			{
				AchievementData data = GetAchievementData(achievement);
				// A saved id whose config type is not Daily is cleared from memory and storage.
				// The slot then stays Empty until RefreshDailies draws again.
				if (data.Type != AchievementType.Daily)
				{
					SelviTorGame.LogWarning("Saved daily {0} type was not valid! Reseting daily.", achievement);
					achievementDailySlots[slot] = AchievementDataId.Empty;
					SaveAchievementData($"DailySlot{slot}", (string)AchievementDataId.Empty);
					return AchievementDataId.Empty;
				}
			}

			


			return achievement;
		}



		public void Post(GameEvent e)
		{
            if (battleEngine != null) {
                battleEngine.Events.Post(e);
            } else {
                Events.Post(e);
            }
        }



		public void LoadProgression()
		{
			// Recomputed from scratch on each call; achievements started earlier are found again
			// through their saved stage.
			allAchievementsInProgress = new List<AchievementDataId>();

			var achievementDailySlotsVar = conf.globals.AchievementDailySlots;
			// One Empty slot per configured pool id; a null pool array gives zero slots.
			achievementDailySlots = Enumerable.Repeat(AchievementDataId.Empty, achievementDailySlotsVar != null ? achievementDailySlotsVar.Length : 0).ToArray();

			// Go through player progression

			foreach (var achievement in conf.achievements)
			{
				AchievementDataId achievementDataId = achievement.Key;
				AchievementData achievementData = GetAchievementData(achievementDataId);

				AchievementStage achievementStage = GetAchievementStage(achievementDataId);

				// Completed counts too, so an achievement that was finished but not collected is
				// kept.
				bool isAchievementInProgress = achievementStage == AchievementStage.InProgress || achievementStage == AchievementStage.Completed;

				//////////////////////////////////
				// Already in progress
				if (isAchievementInProgress)
				{

					// should it still be in progress?
					if (PrequisitesInProgress(achievementData))
					{
						// no? 
						SetAchievementStage(achievementDataId, AchievementStage.None); // tempoary fix for lobby check of prerequisites
					}
					else
					{
						// All prerequisites are Collected, so it stays active. Progression is
						// compared with the current goal: for example, a saved 7 against a goal of
						// 5 marks it Completed.
						allAchievementsInProgress.Add(achievementDataId);

						int progression = GetAchievementProgression(achievementDataId);

						// Check that completion requirement was not changed 
						if (progression >= achievementData.Goal)
						{
							// Window closed before collecting completed achievement
							SetAchievementStage(achievementDataId, AchievementStage.Completed);
						}
					}
				}
				else if (achievementData.Type == AchievementType.Persistent && achievementData.MinRank <= metagame.Player.Level)
				{

					// Rank window: MinRank must be at most the level, and a MaxRank of 0 or less
					// means no upper limit. For example, MinRank 3 with MaxRank 0 admits any level
					// from 3 up.
					if (achievementData.MaxRank <= 0 || achievementData.MaxRank >= metagame.Player.Level)
					{
						if (GetAchievementStage(achievement.Key) == AchievementStage.None)
						{
							// A true result from PrequisitesInProgress means some prerequisite is
							// not yet Collected, which blocks starting.
							if (!PrequisitesInProgress(achievementData))
							{
								SetAchievementStage(achievementDataId, AchievementStage.InProgress);
								allAchievementsInProgress.Add(achievement.Key);
							}
						}
					}
				}

			} // end foreach

			// Load saved dailies
		        for (int i = 0; i < achievementDailySlots.Length; i++)
			{
		            // Slots are read back from storage, not from the array just reset, so saved
		            // dailies survive a reload.
		            string dailyDataIdString = LoadAchievementString($"DailySlot{i}", string.Empty);

		            AchievementDataId dailyDataId = dailyDataIdString != string.Empty ? (AchievementDataId)dailyDataIdString : AchievementDataId.Empty;

		            if (!dailyDataId.IsEmpty())
				{
					AchievementData dailyData = GetAchievementData(dailyDataId);
					// An invalid saved daily is wiped but no replacement is drawn here, so the
					// slot stays Empty.
					if (dailyData.Type != AchievementType.Daily)
					{
						SelviTorGame.LogWarning("Saved daily {0} type was not valid! Reseting daily slot.", dailyDataId);
						SaveAchievementData($"DailySlot{i}", (string)AchievementDataId.Empty);
					}
					else
					{
						achievementDailySlots[i] = dailyDataId;
						SaveAchievementData($"DailySlot{i}", (string)dailyDataId);
						SelviTorGame.Log("Existing Daily: {0}", dailyDataId);
					}
				}
				// New daily
				else
				{
					AchievementDataId newDaily;
					// If the pool has no eligible daily, the return value is ignored and Empty is
					// stored for the slot.
					TryGetNewAchievement(AchievementType.Daily, conf.globals.AchievementDailySlots[i], out newDaily);
					achievementDailySlots[i] = newDaily;
					SaveAchievementData($"DailySlot{i}", (string)newDaily);
					SelviTorGame.Log("New daily: {0}", newDaily);
				}
			}
		}

        public void LoadDailies()
        {

        }


    public void ResetProgression()
		{
			// Wipes every achievement's saved progression and stage, then every saved slot, so
			// LoadProgression restarts from nothing. Eligible persistent achievements start again
			// and each pool draws a fresh daily. The slot count comes from a prior
			// LoadProgression.
			foreach (var achievement in conf.achievements)
			{
				SetAchievementProgression(achievement.Key, 0);

				SetAchievementStage(achievement.Key, AchievementStage.None);
			}

			for (int i = 0; i < achievementDailySlots.Length; i++)
			{
				SaveAchievementData($"DailySlot{i}", (string)AchievementDataId.Empty);
			}


			LoadProgression();
        }

        /// <summary>
        /// Only slots whose saved id is empty are refilled; occupied slots keep their daily.
        /// </summary>
        internal IEnumerator<GameEvent> RefreshDailies()
        {
            var newDailies = false;

            // Load saved dailies
            for (var i = 0; i < achievementDailySlots.Length; i++)
            {
                string idString = LoadAchievementString($"DailySlot{i}", string.Empty);

                AchievementDataId achievementId = idString != string.Empty ? (AchievementDataId)idString : AchievementDataId.Empty;

                if (achievementId.IsEmpty())
                {                   
                    TryGetNewAchievement(AchievementType.Daily, conf.globals.AchievementDailySlots[i], out AchievementDataId newDaily);
                    achievementDailySlots[i] = newDaily;
                    SaveAchievementData($"DailySlot{i}", (string)newDaily);
                    SelviTorGame.Log("New daily: {0}", newDaily);

                    // Set whenever a saved slot was empty, even if the draw found nothing and the
                    // slot stays Empty.
                    newDailies = true;
                }
            }

            // Exactly one event is yielded per run.
            yield return new DailiesRefreshedEvent
            {
                NewDailies = newDailies
            };
        }


		/// <summary>
		/// A candidate must match the type and pool, fit the rank window, have stage None and have
		/// every prerequisite Collected. Stage None leaves out active, completed and collected
		/// ones. One candidate is picked at random, marked InProgress and added to the in-progress
		/// list. With no candidate, the method returns false and leaves the id Empty.
		/// </summary>
		bool TryGetNewAchievement(AchievementType achievementType, string poolId, out AchievementDataId achievementDataId)
		{
			achievementDataId = AchievementDataId.Empty;

			List<AchievementDataId> achievements = new List<AchievementDataId>();

			foreach (var achievement in conf.achievements)
			{
				var achievementData = achievement.Value;

				if (achievementData == null) continue;
				if (achievementData.Type != achievementType) continue;
				if (achievementData.MinRank > metagame.Player.Level) continue;

				if ((achievementData.MaxRank <= 0 || achievementData.MaxRank >= metagame.Player.Level))
				{
					if (GetAchievementStage(achievement.Key) == AchievementStage.None &&
					    achievementData.PoolId == poolId &&
					    PrequisitesInProgress(achievementData) == false)
					{
						achievements.Add(achievement.Key);
					}
				}
			}

			if (achievements.Count == 0)
			{
				return false;
			}

			achievementDataId = random.Next().PickOne(achievements);
			SetAchievementStage(achievementDataId, AchievementStage.InProgress);
			allAchievementsInProgress.Add(achievementDataId);

			return true;
		}


        public void IncreaseAchievementProgression(AchievementDataId achievementDataId)
		{
			IncreaseAchievementProgression(achievementDataId, 1);
		}


        public void IncreaseAchievementProgression(AchievementDataId achievementDataId, int increase)
		{
			// Zero or negative increases are ignored.
			if (increase <= 0)
				return;

			var achievementStage = GetAchievementStage(achievementDataId);
			// None, Completed and Collected achievements are left untouched, so a completed one
			// keeps its progress until it is collected.
			if (achievementStage == AchievementStage.None || achievementStage == AchievementStage.Collected || achievementStage == AchievementStage.Completed)
				return;

			int progression = GetAchievementProgression(achievementDataId);
			
			progression += increase;
			
			// Storage clamps to the goal, but the unclamped local sum is what gets compared. With
			// goal 10, progression 8 and increase 3, the stored value is 10 and the achievement
			// completes.
			SetAchievementProgression(achievementDataId, progression);

			bool completed = false;
			if (progression >= GetAchievementData(achievementDataId).Goal && achievementStage == AchievementStage.InProgress)
			{
				SetAchievementStage(achievementDataId, AchievementStage.Completed);
				completed = true;
			}

			// Posted on every accepted increase; Completed is true only on the call that crossed
			// the goal.
			Post(new AchievementProgressionEvent() { AchievementDataId = achievementDataId, Completed = completed });
		}


		public void SetAchievementProgression(AchievementDataId achievementDataId, int progression)
		{
			// Clamped to the achievement's goal, so 14 with goal 10 stores 10; negative values
			// pass through unchanged.
			SaveAchievementData(achievementDataId, "Progression", Math.Min(progression, GetAchievementData(achievementDataId).Goal));
		}


		public int GetAchievementProgression(AchievementDataId achievementDataId)
		{
			// Returns 0 for an achievement with no saved progression.
			int progression = LoadAchievementInt(achievementDataId, "Progression", 0);
			return progression;
		}


        public IEnumerator CollectAchievement(CollectAchievementAction action)
        {
            var achievementDataId = action.AchievementDataId;
            var achievementData = GetAchievementData(achievementDataId);


            AchievementDataId nextAchievement;

            // A chained successor is started here without checking its own prerequisites or rank
            // limits.
            if (!achievementData.NextAchievementId.IsEmpty())
            {
                // Update next achievement
                nextAchievement = achievementData.NextAchievementId;
                SetAchievementStage(nextAchievement, AchievementStage.InProgress);

                // Cumulative chains carry the current progression over, clamped to the successor's
                // goal. This read must happen before the current achievement is reset below.
                if (achievementData.Cumulative)
                    SetAchievementProgression(nextAchievement, GetAchievementProgression(achievementDataId));
                else
                    SetAchievementProgression(nextAchievement, 0);

                // Guardian ids get their progression set from the player level right away.
                HandleSpecialCases(nextAchievement);

                allAchievementsInProgress.Add(nextAchievement);
            }
			else
			{
				nextAchievement = AchievementDataId.Empty;
			}


            // OneTime achievements stay Collected for good; the others return to None and can be
            // drawn or started again.
            SetAchievementStage(achievementDataId, achievementData.OneTime ? AchievementStage.Collected : AchievementStage.None);
			SetAchievementProgression(achievementDataId, 0);



            allAchievementsInProgress.Remove(achievementDataId);

            // Is daily?
            if (achievementData.Type == AchievementType.Daily)
            {
                // Recycle daily or refresh slot
                int dailySlot = achievementDailySlots.IndexOf(achievementDataId);

                // A daily found in a slot hands that slot to its successor, or to Empty when there
                // is none.
                if (dailySlot >= 0 && dailySlot < achievementDailySlots.Length)
                {
					achievementDailySlots[dailySlot] = nextAchievement;
					SaveAchievementData($"DailySlot{dailySlot}", (string)nextAchievement);

                }
                else
                {
                    // Any index outside the array lands here, and every Empty slot receives the
                    // successor id (Empty when there is none).
                    dailySlot = 0;

                    foreach (var slot in achievementDailySlots)
                    {
                        if (slot.IsEmpty())
                        {
							achievementDailySlots[dailySlot] = nextAchievement;
							SaveAchievementData($"DailySlot{dailySlot}", (string)nextAchievement);
                        }

                        dailySlot++;
                    }
                }
            }

            /////////////////////////////////

            GiveAchievementRewards(achievementData);

            // NewAchievementDataId names the started successor, or stays Empty when there is no
            // chain.
            yield return new AchievementCollectedEvent() { AchievementDataId = achievementDataId, NewAchievementDataId = nextAchievement };
        }


        private void HandleSpecialCases(AchievementDataId achievementDataId)
        {
            // Check if set up as special case
            bool isCasted = false;
            // Only the exact ids Guardian01 to Guardian04 qualify, since i runs from 1 through 4.
            for (int i = 1; i < 5; i++)
            {
                if ((string)achievementDataId == $"Guardian0{i}")
                {
                    isCasted = true;
                    break;
                }
            }

            if (!isCasted)
                return;

            // Handling special cases
            // Guardians
            if (achievementDataId.ToString().Contains("Guardian"))
            {
                // Progression mirrors the player level, clamped to the goal. Guardian02 at level
                // 12 with goal 10 stores 10, completes and posts a completion event. Unlike
                // IncreaseAchievementProgression, the stage is not checked first.
                SetAchievementProgression(achievementDataId, player.Level);
                if (player.Level >= GetAchievementData(achievementDataId).Goal)
                {
                    SetAchievementStage(achievementDataId, AchievementStage.Completed);
                    Post(new AchievementProgressionEvent { AchievementDataId = achievementDataId, Completed = true });
                }

            }
        }

        /// <summary>
        /// Give rewards to player
        /// </summary>
        private void GiveAchievementRewards(AchievementDataId achievementDataId)
		{
			// give achievement rewards
			GiveAchievementRewards(GetAchievementData(achievementDataId));
		}
		private void GiveAchievementRewards(AchievementData achievementData)
		{
			// give achievement rewards


			player.GiveGems(achievementData.GemReward);
			player.GiveGold(achievementData.GoldReward);
			player.GiveHonor(achievementData.HonorReward);

			// GiveExperience returns how many levels were gained; the client is told only when
			// that count is nonzero.
			int levelsGained = player.GiveExperience(achievementData.ExperienceReward);

			if (levelsGained != 0)
			{
				ClientHandler.Instance.TriggerLevelUp(player, levelsGained);
			}


           if (!achievementData.HeroReward.IsEmpty())
            {
                // The hero is built from the config id with its own random value, then added to
                // the player's collection with source Quest.
                Hero h = new Hero(conf, achievementData.HeroReward, metagame, random.Next());
                player.CollectHero(h.Id, HeroSource.Quest);
            }

            player.GiveFreeSummon(achievementData.SummonReward);
            player.GiveFreeRareSummon(achievementData.RareSummonReward);
        }



		public AchievementStage GetAchievementStage(AchievementDataId achievementDataId)
		{
			// Stored as an int under Achievements.{id}.Stage; when nothing is saved, the default 0
			// is cast to the stage enum.
			int result = LoadAchievementInt(achievementDataId, "Stage", 0);
			var stage = (AchievementStage)result;
			return stage;
		}

		public  void SetAchievementStage(AchievementDataId achievementDataId, AchievementStage stage)
		{
			SaveAchievementData(achievementDataId, "Stage", (int)stage);
		}


		/// <summary>
		/// Returns true when any listed prerequisite has a stage other than Collected, so callers
		/// treat true as blocked. An empty prerequisite list gives false.
		/// </summary>
		public bool PrequisitesInProgress(AchievementData achievementData)
		{
			if (achievementData.PrequisiteIds.Length > 0)
			{
				foreach (var achievement in achievementData.PrequisiteIds)
				{
					var stage = GetAchievementStage(achievement);

					if (stage != AchievementStage.Collected)
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Per-achievement keys take the form Achievements.{id}.{key}, such as Achievements.X.Stage
		/// for an id X. The overloads without an id store slot entries such as
		/// Achievements.DailySlot0.
		/// </summary>
		private void SaveAchievementData<T>(AchievementDataId achievementId, string key, T data) where T : IConvertible, IComparable
		{
			EngineUtils.SaveData($"Achievements.{achievementId}.{key}", data);
		}
		private void SaveAchievementData<T>(string key, T data) where T : IConvertible, IComparable
		{
			EngineUtils.SaveData($"Achievements.{key}", data);
		}
        private string LoadAchievementString(AchievementDataId achievementId, string key, string defaultValue) => EngineUtils.LoadString($"Achievements.{achievementId}.{key}", defaultValue);
        private string LoadAchievementString(string key, string defaultValue) => EngineUtils.LoadString($"Achievements.{key}", defaultValue);
        private int LoadAchievementInt(AchievementDataId achievementId, string key, int defaultValue) => EngineUtils.LoadInt($"Achievements.{achievementId}.{key}", defaultValue);
		private int LoadAchievementInt(string key, int defaultValue) => EngineUtils.LoadInt($"Achievements.{key}", defaultValue);

    }
}
