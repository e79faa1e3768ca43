/*
 * Describes the player's profile and resources, and the rune types the player owns. IPlayer
 * exposes identity, level and experience, currencies and timers, item and rune collections, and
 * the hero collection. It has separate save calls for player, inventory and runes. IRune adds
 * level, slot and equip state plus the costs and yields of upgrading, removing and disenchanting.
 * IRuneShard and ISecondaryRuneEffect are small id, type and bonus records.
 */
using System;
using System.Collections.Generic;
using SelviTor.Engine.Config;
using GooglePlayGames;

namespace SelviTor.Engine
{
    public interface IPlayer
    {
        PlayerId Id { get; }
        string Name { get; }
        int Level { get; }
        PlayerLevelProgressionData GetPlayerLevelProgressionData(int level);
        PlayerLevelProgressionData CurrentPlayerProgressionData { get; }
        int Experience { get; }
        int TotalExperience { get; }
        int Energy { get; }
        int Gold { get; }
        int Honor { get; }
        int Gems { get; }
        int FreeSummons { get; }
        int FreeRareSummons { get; }
        int GemMineCount { get; }
        int GemMineMax { get; }
        IEnumerable<ItemDataId> Items { get; }
        IEnumerable<ItemDataId> EquippedItems { get; }
        IEnumerable<IRune> Runes { get; }
        IEnumerable<IRuneShard> RuneShards { get; }

        /// <summary>
        /// Initialize has overloads with and without a name, and persistence is split into three
        /// calls, one each for player data, inventory and runes.
        /// </summary>
        void Initialize();
        void Initialize(string name);
        void SavePlayer();
        void SaveInventory();
        void SaveRunes();
        void ChangeName(string name);
        void ClaimRewards(DungeonRewards dungeonRewards);
        /// <summary>
        /// Timers are whole seconds as ints.
        /// </summary>
        int SecondsToNextEnergyGain { get; }
        int SecondsToNextGemMineGain { get; }
        int SecondsToEnergyFull { get; }
        int SecondsToGemsFull { get; }

        IHeroCollection HeroCollection { get; }

        IRune GetCollectedRune(RuneId runeId);
        int GetRuneShardCount(RuneShardType type);
        bool TryGetInstanceSaveIntDataTodoIsThisReallySomethingForTheClient(string n, out int v);
    }

    public interface IRune : ICollectableItem
    {
        RuneId Id { get; }
        RuneDataId RuneDataId { get; }
        RuneData RuneData { get; }

        string Name { get; }
        int Level { get; }
        int MaxLevel { get; }
        RuneType Type { get; }
        RuneRarity Rarity { get; }
        /// <summary>
        /// The overload taking a level lets the bonus at another level be read alongside the
        /// current one.
        /// </summary>
        float GetBonus();
        float GetBonus(int level);
        int Slot { get; }
        bool IsEquipped();
        HeroId EquippedHeroId { get; }
        IEnumerable<ISecondaryRuneEffect> SecondaryEffects { get; }
        RuneSetDataId RuneSetId { get; }
        RuneSetData RuneSet { get; }

        float UpgradeSuccessRate { get;  }
        RuneShardType UpgradeShardType { get; }
        int UpgradeShardRequirement { get; }
        int UpgradeGoldRequirement { get; }
        int RemoveCost { get; }
        float SecondaryBonusChance { get; }
        RuneShardType DisenchantShardType { get; }
        /// <summary>
        /// Shard gain is a min and max range, while gold gain is a single value.
        /// </summary>
        int MinDisenchantShardGain { get; }
        int MaxDisenchantShardGain { get; }
        int DisenchantGoldGain { get; }

        /// <summary>
        /// Both checks return bools, kept apart from the requirement values above.
        /// </summary>
        bool CanUpgrade();
        bool CanGetSecondaryEffect();
    }

    public interface IRuneShard
    {
        RuneShardId Id { get; }
        RuneShardType Type { get; }
    }

    public interface ISecondaryRuneEffect
    {
        RuneType Type { get; }
        float Bonus { get; }
    }
}
