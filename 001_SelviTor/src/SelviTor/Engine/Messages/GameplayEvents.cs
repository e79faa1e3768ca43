/*
 * Plain data classes with public fields that describe gameplay changes. Outcomes that can fail
 * derive from ResultEvent, which adds a success flag, a reason text and a reason id. The
 * achievement messages at the end are the ones AchievementEngine posts or yields.
 */
using System;
using System.Collections.Generic;
using SelviTor.Client;
using SelviTor.Utility;

namespace SelviTor.Engine.Messages
{
	public class ResultEvent : GameStateChangeEvent
	{
		public bool Success;
		public string Reason;
		public string ReasonId;
	}


	public class NetworkEvent : GameEvent
	{
	}

	public class ConnectionFailedEvent : NetworkEvent
	{
	}


	public class RetryConnectionEvent : ConnectionFailedEvent, IActionEvent
	{
	    public IEnumerable<Type> Actions
	    {
	        get;
	        set;
	    }
	}

	public class GameStartedEvent : GameStateChangeEvent
	{
		public bool NewPlayer;
		public PlayerId PlayerId;
        public TutorialStage TutorialStage;
    }

	public class GameFinishedEvent : GameStateChangeEvent
	{
	}

	public class DungeonEnteredEvent : BattleEvent
	{
		public DungeonId DungeonId;

		public IBattle Battle;

		/// <summary>
		/// The attribute tags this tree with the name Actors, not the field name Heroes.
		/// </summary>
		[BattleProperty("Actors")]
		public StrTree Heroes;
	}

	public class DungeonFinishedEvent : GameEvent
	{
	    public DungeonId DungeonId;

	    public bool Won;
	    public bool GiveUp;
	    public bool Restart;

        public bool IsTutorial;

	    public TutorialStage TutorialStage;

		/// <summary>
		/// Both slide ids start Empty and the exit screen starts as the main menu, so a sender sets
		/// only what differs.
		/// </summary>
		public TutorialSlideDataId WinSlideId = TutorialSlideDataId.Empty;
		public TutorialSlideDataId DeathSlideId = TutorialSlideDataId.Empty;

		public DungeonRewards DungeonRewards;

		public ScreenType ExitScreen = ScreenType.MainMenu;
		public bool WaitForFriendInvite;
	}


	public class AreaUnlockedEvent : GameEvent
	{
		public AreaDataId AreaId;
	}


	public class DungeonUnlockedEvent : GameEvent
    {
        public DungeonId DungeonId;
    }

	public class CreatePlayerEvent : ResultEvent
	{
	}

	public class CheckPlayerNameEvent : GameStateChangeEvent
	{
		public string Name;
		public bool IsValid;
		public bool IsEmpty;
	}

	public class SelectInitialHeroEvent : ResultEvent
	{
		public HeroId HeroId;
	}

	public class PlayerEnergyChangedEvent : GameEvent
	{
		public int NewEnergy;
		public int EnergyGiven;
	}

	public class SellHeroesEvent : ResultEvent
	{
		public HeroId[] SoldHeroIds;
		public int GainedGold;
	}

    public class GemMineChangedEvent : GameEvent
    {
        public int Gems;
        public int GemsGiven;
    }

    public class GemMineCollectedEvent : GameEvent
    {
        public int CollectedGems;
    }

    public class SetPartyEvent : ResultEvent
	{
		public HeroId[] Party;
	}

	public class AddToPartyEvent : ResultEvent
	{
		public HeroId HeroId;
		public int Index;
	}

	public class RemoveFromPartyEvent : ResultEvent
	{
		public HeroId HeroId;
		public int Index;
	}


	public class AddToFusionEvent : ResultEvent
	{
	    public HeroId HeroId;
        public bool IsTargetHero;
        public bool MaxSacrifices;
    }

	public class RemoveFromFusionEvent : ResultEvent
	{
		public HeroId HeroId;

		public bool IsTargetHero;

		public bool MaxSacrifices;
        public bool Replace;
    }


    public class HeroFusionEvent : ResultEvent
	{
	    public HeroId HeroId;

	    public HeroId[] ConsumeHeroIds;

	    public int InitialExperience;

	    public int ExperienceGained;

	    public float SuccessMultiplier;

	    public int LevelsGained;
	}


	public class HeroEvolveEvent : ResultEvent
	{
	    public HeroId HeroId;

	    public Config.HeroData PreviousFormData;

	    public HeroId[] MaterialHeroIds;
	}


	public class BuyGemPackEvent : ResultEvent
	{
		public int Gems;
	}

	
	public class BuyFullEnergyEvent : ResultEvent
	{
		
	}

	public class IncreaseHeroLimitEvent : ResultEvent
	{
    }


    public class SummonEvent : ResultEvent
	{
		public HeroId HeroId;
	}


	public class EquipItemEvent : ResultEvent
	{
		public int Slot;
		public ItemDataId ItemId;
		public int Amount;
	}

	public class UnequipItemEvent : ResultEvent
	{
		public int Slot;
		public ItemDataId ItemId;
		public int Amount;
	}

	public class RuneEvent : ResultEvent
	{
	    public RuneId RuneId;
	}

	public class EquipRuneEvent : RuneEvent
	{
	    public int Slot;
		public HeroId HeroId;
        public bool RuneSetActivated;
    }
	
	public class UnequipRuneEvent : RuneEvent
	{
	    public int Slot;
		public HeroId HeroId;
        public bool Replace;
    }

	public class UpgradeRuneEvent : RuneEvent
	{
		public bool GotNewSecondaryBonus;
		public int[] IncreasedSecondaryIndices;
    }

    public class DisenchantRuneEvent : RuneEvent
	{
    }

	public class HonorCollectedEvent : GameEvent
	{
	}

	public class FriendListUpdatedEvent : GameEvent
	{
	}

	public class FriendInviteSentEvent : GameEvent
	{
		public bool Dummy;
	}

	public class FriendRemovedEvent : GameEvent
	{
		public FriendId FriendId;
	}

	public class AchievementEvent : GameEvent
	{

	}

	/// <summary>
	/// Shared base for the progression and collection messages, each of which names one
	/// achievement.
	/// </summary>
	public class SingleAchievementEvent : AchievementEvent
	{
		public AchievementDataId AchievementDataId;
	}

	public class AchievementProgressionEvent : SingleAchievementEvent
	{
		/// <summary>
		/// True only on the increase that moved the achievement to Completed, and in the Guardian
		/// special case.
		/// </summary>
		public bool Completed;
	}

	public class AchievementCollectedEvent : SingleAchievementEvent
	{
		/// <summary>
		/// Stays Empty unless CollectAchievement found a chained successor.
		/// </summary>
		public AchievementDataId NewAchievementDataId = AchievementDataId.Empty;
	}

	public class DailiesRefreshedEvent : AchievementEvent
	{
		/// <summary>
		/// RefreshDailies sets this when any saved slot was empty, even if no new daily was found.
		/// </summary>
		public bool NewDailies;
	}


}
