/*
 * Defines the game-state surface the rest of the game reads from: the player, collected heroes and
 * their stats, the party, monsters, runes, items, areas and dungeons, achievements and events.
 * Friend operations come in through the IMetagame_Friends base interface. Most members are lookups
 * keyed by typed ids such as HeroId, HeroDataId or MonsterDataId, so callers hold ids and ask this
 * interface for the data behind them. The void members are the calls that act rather than query:
 * InitializeNewPlayer, ChangePlayerName, SetHeroIsNew and the friend invite, accept and
 * honor-collection calls.
 */
using System.Collections.Generic;
using SelviTor.Engine.Config;
using SelviTor.UI;
using UnityEngine;

namespace SelviTor.Engine
{
    /// <summary>
    /// Inherits every member of IMetagame_Friends, so an implementation must supply both sets and a
    /// holder of IMetagame needs no separate friends reference.
    /// </summary>
    public interface IMetagame : IMetagame_Friends
    {
        IPlayer Player { get; }

        /// <summary>
        /// Initial choices are typed as HeroDataId, unlike CollectedHeroes, which yields HeroId;
        /// GetHeroDataId converts a HeroId to a HeroDataId.
        /// </summary>
        IEnumerable<HeroDataId> InitialHeroSelection { get; }
        IEnumerable<HeroId> CollectedHeroes { get; }
        IEnumerable<IRune> GetHeroRunes(HeroId heroId);
        AbilityData GetHeroAbility(HeroId heroId);
        HeroDataId GetHeroDataId(HeroId heroId);
        /// <summary>
        /// Overloaded on both id kinds, so a caller holding either a HeroId or a HeroDataId reaches
        /// the same HeroData type.
        /// </summary>
        HeroData GetHeroData(HeroId heroId);
        HeroData GetHeroData(HeroDataId heroDataId);
        int GetHeroLevel(HeroId heroId);
        int GetHeroStars(HeroId heroId);


        /// <summary>
        /// Takes the name at creation; ChangePlayerName is the separate call for renaming
        /// afterwards.
        /// </summary>
        void InitializeNewPlayer(string name);
        void ChangePlayerName(string name);

        TutorialSlideData GetTutorialSlideData(TutorialSlideDataId tutorialSlideDataId);

        /// <summary>
        /// Three separate int rank thresholds, one each for runes, events and the gem mine.
        /// </summary>
        int GetRunesUnlockRank();
        int GetEventsUnlockRank();
        int GetGemMineUnlockRank();

        /// <summary>
        /// Party and FullParty are both HeroId sequences, while PartyFriend is a single HeroId
        /// exposed apart from them.
        /// </summary>
        IEnumerable<HeroId> Party { get; }
        IEnumerable<HeroId> FullParty { get; }
        HeroId PartyFriend { get; }
        SkillDataId LeaderSkill { get; }

        /// <summary>
        /// Size and cost are exposed as plain values, apart from the two checks below: HeroCostFits
        /// for one hero and PartyHasRoom for the whole party.
        /// </summary>
        int PartySize { get; }
        int CurrentPartyCost { get; }

        bool HeroCostFits(HeroId heroId);
        bool PartyHasRoom();
        bool IsPartyMember(HeroId heroId);
        /// <summary>
        /// This variant takes an explicit level; GetCurrentHeroProgressionData takes none.
        /// </summary>
        HeroLevelProgressionData GetHeroLevelProgressionData(HeroId heroId, int level);
        HeroLevelProgressionData GetCurrentHeroProgressionData(HeroId heroId);
        int GetHeroExperience(HeroId heroId);
        string GetHeroName(HeroId heroId);
        string GetHeroDescription(HeroId heroId);
        HeroRarity GetHeroRarity(HeroId heroId);
        Traits GetHeroTraits(HeroId heroId);
        TraitData GetTraitData(Traits trait);
        HeroAlignmentDataId GetHeroAlignmentDataId(HeroId heroId);
        HeroAlignmentData GetHeroAlignmentData(HeroId heroId);
        /// <summary>
        /// Each stat comes in three forms: the current value, a base value, and the value at a
        /// given level. This lets a caller compare any level against the current value; defence
        /// adds a float percentage form.
        /// </summary>
        int GetHeroHealth(HeroId heroId);
        int GetHeroBaseHealth(HeroId heroId);
        int GetHeroHealthAtLevel(HeroId heroId, int level);
        int GetHeroAttack(HeroId heroId);
        int GetHeroBaseAttack(HeroId heroId);
        int GetHeroAttackAtLevel(HeroId heroId, int level);
        int GetHeroDefence(HeroId heroId);
        int GetHeroBaseDefence(HeroId heroId);
        int GetHeroDefenceAtLevel(HeroId heroId, int level);
        float GetHeroDefencePercentage(HeroId heroId);
        int GetHeroRecovery(HeroId heroId);
        int GetHeroBaseRecovery(HeroId heroId);
        int GetHeroRecoveryAtLevel(HeroId heroId, int level);

        /// <summary>
        /// Queried per hero and RuneType; the primary bonus is an int and the secondary bonus a
        /// float.
        /// </summary>
        int GetHeroRuneBonus(HeroId heroId, RuneType runeType);
        float GetHeroRuneSecondaryBonus(HeroId heroId, RuneType runeType);
        bool IsHeroRuneBonusActive(HeroId heroId, RuneType runeType);
        /// <summary>
        /// Three overloads: by rune alone, by hero and rune, or by hero and set type.
        /// </summary>
        bool IsHeroRuneSetActive(IRune rune);
        bool IsHeroRuneSetActive(HeroId heroId, IRune rune);
        bool IsHeroRuneSetActive(HeroId heroId, RuneType runeSetType);
        int HeroRuneSetValidRuneCount(HeroId heroId, IRune rune);
        float GetHeroRuneSetBonus(HeroId heroId, RuneType runeSetType);
        /// <summary>
        /// Overloaded like GetHeroData, for either a HeroId or a HeroDataId.
        /// </summary>
        Elements GetHeroElements(HeroId heroId);
        Elements GetHeroElements(HeroDataId heroDataId);
        int GetHeroCost(HeroId heroId);
        int GetHeroMaxLevel(HeroId heroId);
        int GetHeroMaxLevel(HeroId heroId, int star);
        bool IsHeroMaxLevel(HeroId heroId);
        int GetHeroFusionExp(HeroId heroId);
        int GetHeroEvolveCost(HeroId heroId);
        int GetHeroSellPrice(HeroId heroId);
        /// <summary>
        /// With comboName a specific combo is requested; the overload without it takes the hero
        /// alone.
        /// </summary>
        AbilityData GetHeroComboAbility(HeroId heroId, string comboName);
        AbilityData GetHeroComboAbility(HeroId heroId);
        SkillData GetLeaderSkill(HeroId heroId);
        /// <summary>
        /// Follows the Try pattern, so read heroDataId only after a true return.
        /// </summary>
        bool TryGetHeroNextFormData(HeroId heroId, out HeroDataId heroDataId);
        /// <summary>
        /// HeroIsNew and SetHeroIsNew read and write one bool per hero.
        /// </summary>
        bool HeroIsNew(HeroId heroId);
        void SetHeroIsNew(HeroId heroId, bool isNew);

        /// <summary>
        /// Monster queries take a MonsterDataId; portrait and capture ids come back as HeroDataId,
        /// so they feed straight into the HeroDataId overloads above.
        /// </summary>
        string GetMonsterName(MonsterDataId monsterDataId);
        int GetMonsterLevel(MonsterDataId monsterDataId);
        int GetMonsterStars(MonsterDataId monsterDataId);
        Elements GetMonsterElements(MonsterDataId monsterDataId);
        HeroDataId GetMonsterPortraitId(MonsterDataId monsterDataId);
        HeroDataId GetMonsterCaptureId(MonsterDataId monsterDataId);
        int GetMonsterCaptureChance(MonsterDataId monsterDataId);
        MonsterType GetMonsterType(MonsterDataId monsterDataId);
        Traits GetMonsterTraits(MonsterDataId monsterDataId);

        RuneSetData GetRuneSetData(RuneSetDataId runeSetId);
        int GetSummonCost(SummonType summonType);

        /// <summary>
        /// Total health is a single property, while attack totals are asked for per Elements value.
        /// </summary>
        int TotalHealth { get; }
        int GetTotalAttack(Elements element);
        string GetInitialHeroSelectionDescription(int index);

        /// <summary>Returns total quantity of that item owned, looking in all heroes for equipped items too.</summary>
        int GetItemCount(ItemDataId itemDataId);
        int GetEquippedItemCount(ItemDataId itemDataId);

        IEnumerable<ItemDataId> ItemIds { get; }
        IEnumerable<ItemDataId> ItemIdsUnique { get; }
        IEnumerable<ItemDataId> EquippedItemIds { get; }

        int EvolveMaterialsOwned(HeroId heroId, HeroDataId materialId);

        /// <summary>
        /// Current-area and current-dungeon lookups are overloaded: with no argument, or narrowed
        /// to a world or area id.
        /// </summary>
        IArea GetArea(AreaDataId areaId);
        AreaDataId GetCurrentAreaId();
        AreaDataId GetCurrentAreaId(WorldDataId worldId);
        IDungeon GetDungeon(DungeonId dungeonId);
        DungeonData CurrentDungeonData { get; }
        DungeonId GetCurrentDungeonId();
        DungeonId GetCurrentDungeonId(AreaDataId areaId);

        /// <summary>
        /// A property despite its Get prefix, as is GetAchievementSlots; GetAchievementInSlot takes
        /// an int slot.
        /// </summary>
        IEnumerable<AchievementDataId> GetAllAchievements { get; }
        /// <summary>
        /// poolId may be omitted by callers.
        /// </summary>
        IEnumerable<AchievementDataId> GetAchievementsInProgress(AchievementType type, string poolId = "");
        string[] GetAchievementSlots { get; }
        AchievementDataId GetAchievementInSlot(int slot);

        string GetAchievementName(AchievementDataId achievementDataId);
        string GetAchievementDescription(AchievementDataId achievementDataId);

        int GetAchievementGoal(AchievementDataId achievementDataId);
        int GetAchievementMinRank(AchievementDataId achievementDataId);

        AchievementType GetAchievementType(AchievementDataId achievementDataId);
        bool GetAchievementInDungeon(AchievementDataId achievementDataId);
        DungeonId[] GetAchievementDungeonIds(AchievementDataId achievementDataId);

        /// <summary>
        /// Each reward query returns an int amount, except GetAchievementHeroReward, which returns
        /// a HeroDataId.
        /// </summary>
        int GetAchievementGoldReward(AchievementDataId achievementDataId);
        int GetAchievementGemReward(AchievementDataId achievementDataId);
        int GetAchievementExperienceReward(AchievementDataId achievementDataId);
        int GetAchievementHonorReward(AchievementDataId achievementDataId);

        int GetAchievementSummonReward(AchievementDataId achievementDataId);
        int GetAchievementRareSummonReward(AchievementDataId achievementDataId);
        HeroDataId GetAchievementHeroReward(AchievementDataId achievementDataId);

        AchievementStage GetAchievementStage(AchievementDataId achievementDataId);
        int GetAchievementProgression(AchievementDataId achievementDataId);
        
        /// <summary>
        /// EventsAvailable is a bool, while active events come as an EventDataId sequence used to
        /// key the queries below.
        /// </summary>
        bool EventsAvailable { get; }
        IEnumerable<EventDataId> GetActiveEvents { get; }
        string GetEventName(EventDataId eventDataId);
        string GetEventDescription(EventDataId eventDataId);
        DungeonId[] GetEventDungeonIds(EventDataId eventDataId);
        string GetEventIllustrationId(EventDataId eventDataId);
        EventButtonLayout GetEventLayout(EventDataId eventDataId);
    }

    /// <summary>
    /// Friend members keyed by FriendId; code that needs only friends can depend on this smaller
    /// interface.
    /// </summary>
    public interface IMetagame_Friends
    {
        IEnumerable<FriendId> FriendIds { get; }
        /// <summary>
        /// Exposed as a sequence separate from FriendIds.
        /// </summary>
        IEnumerable<FriendId> ReinforcementFriendIds { get; }

        int GetMaxFriends();
        int GetFriendCount();
        FriendStatus GetFriendStatus(FriendId friendId);
        string GetFriendName(FriendId friendId);
        int GetFriendRank(FriendId friendId);
        int GetFriendCollectableHonorPoints(FriendId friendId);
        HeroId GetFriendLeaderHeroId(FriendId friendId);
        bool GetFriendAvailability(FriendId friendId);
        /// <summary>
        /// Cool-down and last-active times are ints in seconds.
        /// </summary>
        int GetFriendCoolDownSeconds(FriendId friendId);
        int GetLastActiveSeconds(FriendId friendId);

        bool CanInviteFriends();
        void InviteFriend(FriendId friendId);
        void AcceptFriend(FriendId friendId);
        void CollectHonorPoints(FriendId friendId);
        /// <summary>
        /// Takes no id, unlike the per-friend CollectHonorPoints.
        /// </summary>
        void CollectAllHonorPoints();
    }
}
