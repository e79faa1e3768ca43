using System.Collections.Generic;
using SelviTor.Engine.Config;
using SelviTor.Utility;

namespace SelviTor.Engine
{
    /// <summary>
    /// GetValue reads one value by name; Values exposes the whole state as a StrTree.
    /// </summary>
    public interface IBattleState
    {
        string GetValue(string name);
        StrTree Values { get; }
    }

    /// <summary>
    /// Read-only battle queries; monsters and heroes are addressed by battle ids, not config data
    /// ids.
    /// </summary>
    public interface IBattle : IBattleState
    {
        // Get ids of this battle
        RoomDataId RoomId { get; }

        // Get list of monsters in the battle
        IEnumerable<BattleMonsterId> AllMonsters { get; }

        // Get list of heroes in the battle
        IEnumerable<BattleHeroId> Heroes { get; }

        // Get only monsters which are alive
        IEnumerable<BattleMonsterId> LiveMonsters { get; }

        // Get config data about a dungeon
        DungeonData GetDungeon(DungeonId dungeonId);

        // Get the standard game room
        RoomData GetRoom(RoomDataId roomDataId);

        // Get the config data of a hero
        HeroData GetHeroData(HeroDataId heroDataId);

        // Get the ability of a hero or monster
        AbilityData GetAbility(AbilityDataId abilityDataId);

        // Get monster data
        MonsterType GetMonsterType(BattleMonsterId monsterId);

        int GetMonsterStrength(BattleMonsterId monsterId);

        int GetMonsterDefence(BattleMonsterId monsterId);

        int GetMonsterMaxHealth(BattleMonsterId monsterId);

        int GetMonsterAreaStrength(BattleMonsterId monsterId);

        AbilityDataId GetMonsterMeleeAbilityId(BattleMonsterId monsterId);

        string GetMonsterHitEffectId(BattleMonsterId monsterId);

        /// <summary>
        /// Elements is a flags type, so one monster can report several elements.
        /// </summary>
        Elements GetMonsterElements(BattleMonsterId monsterId);

        HeroDataId GetMonsterCaptureId(BattleMonsterId monsterId);

        string GetMonsterName(BattleMonsterId monsterId);

        SpecialSkills GetMonsterSpecialSkills(BattleMonsterId monsterId);

        string GetMonsterSkillHitEffectId(BattleMonsterId monsterId);

        string GetMonsterSkillSelfHitEffectId(BattleMonsterId monsterId);

        /// <summary>
        /// ActorStatus is a flags type, so one result can carry several resistances.
        /// </summary>
        ActorStatus GetMonsterStatusResistance(BattleMonsterId monsterId);

        Traits GetMonsterTraits(BattleMonsterId monsterId);

        // Hero queries
        AbilityDataId GetHeroAbilityId(BattleHeroId heroId);

        AbilityDataId GetHeroComboAbilityId(BattleHeroId heroId);

        string GetHeroAbilityEffectId(BattleHeroId heroId);

        string GetHeroAbilityHitEffectId(BattleHeroId heroId);

        bool HasHeroEnoughTokens(BattleHeroId heroId);

        /// <summary>
        /// The combo is named by a string rather than an id.
        /// </summary>
        bool CanHeroUseCombo(BattleHeroId heroId, string comboName);

        bool CanHeroMeleeAttack(BattleHeroId heroId);

        int GetHeroMeleeAttackStrength(BattleHeroId heroId);

        SpellType GetSpellType(BattleHeroId hid);

        // Game-play ui queries
        int CombinedHealth { get; }

        int CombinedMaxHealth { get; }

        int Mana { get; }

        IEnumerable<int> CardsUsingAlt { get; }

        /// <summary>
        /// Takes both a hero and a monster, so the result depends on the pairing.
        /// </summary>
        AbilityEffectiveness GetHeroAbilityEffectiveness(BattleHeroId hid, BattleMonsterId mid);
        BattleMonsterId AutoTargetMonsterId { get; }
        int ActiveHeroesCount { get; }

        string DumpState();
    }
}
