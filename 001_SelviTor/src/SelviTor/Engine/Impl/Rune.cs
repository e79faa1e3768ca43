/*
 * Models one rune item whose stats all come from a shared config. One constructor rolls a new rune
 * from a noise-seeded random source: it picks a slot, then a rune data entry that fits that slot.
 * The other constructor rebuilds a rune from stored values. Both record the id in a static list
 * shared by every rune, and the id generator checks that list. Rarity, type and level pick the
 * config entries for upgrade costs, bonus values and secondary-effect caps, and an upgrade makes
 * the equipped hero reset its rune caches.
 */
using System.Collections.Generic;
using System.Linq;

using SelviTor.Engine.Config;
using SelviTor.Utility;

namespace SelviTor.Engine.Impl
{
    internal class Rune : ICollectableItem, IRune
    {
        #region Public Methods

        public override string ToString()
        {
            return Str.Format("[Rune: Id={0}, Name={1}, Type={2}, Bonus={3}]", Id, Name, Type, GetBonus());
        }

        #endregion

        #region Fields

        /// <summary>
        /// Random state built from the constructor's noise. The slot, the rune data choice, the
        /// secondary types and the secondary bonus rolls each take a value from it through Next.
        /// </summary>
        public IRandomState random;
        readonly SelviTorConfig conf;
        /// <summary>
        /// Backing field for EquippedHero. Set it only through that property, so that
        /// EquippedHeroId, which IsEquipped and Upgrade read, stays in step with it.
        /// </summary>
        Hero equippedHero;

        #endregion

        #region Constructors

        /// <summary>
        /// Rolls a new rune: a slot below 5, then one rune data key taken from every config entry
        /// whose type is among the rune set's types for that slot. The rune starts at level 1,
        /// unequipped and marked new, with a fresh id.
        /// </summary>
        internal Rune(SelviTorConfig c, RuneRarity rarity, RuneSetDataId runeSetId, INoiseVal noise)
        {
            conf = c;

            // This must be assigned before the loop, because RuneSet looks up the set by this id.
            RuneSetId = runeSetId;

            random = noise.ToRng();
            Slot = random.Next().Below(5);

            var possibleRunes = new List<RuneDataId>();

            foreach (var r in conf.runes) {
                if (RuneSet.GetSlotTypes(Slot).Any(t => t.Equals(r.Value.Type))) {
                    possibleRunes.Add(r.Key);
                }
            }

            RuneDataId = random.Next().PickOne<RuneDataId>(possibleRunes);

            // Load level data:
            RuneData = conf.runes[RuneDataId];

            // GetNextFreeId does not record what it returns; it only skips ids already in usedIds,
            // so the id is recorded here.
            Id = GetNextFreeId();
            usedIds.Add(Id);
            Level = 1;
            Rarity = rarity;
            EquippedHero = null;
            IsNew = true;
        }

        /// <summary>
        /// Rebuilds a stored rune from its saved id, data key, rarity, set, level, slot and hero.
        /// IsNew keeps its default of false and no secondary effects are rolled; AddSecondaryEffect
        /// adds them with given values. Registering the stored id keeps GetNextFreeId from handing
        /// it to a later new rune.
        /// </summary>
        internal Rune(SelviTorConfig c, RuneId runeId, RuneDataId runeDataId, RuneRarity rarity, RuneSetDataId runeSetId, int level, int slot, Hero equippedHero, INoiseVal noise)
        {
            conf = c;

            // Load level data:
            RuneDataId = runeDataId;
            RuneData = conf.runes[runeDataId];

            Id = runeId;
            usedIds.Add(Id);
            Level = level;
            Rarity = rarity;
            random = noise.ToRng();
            Slot = slot;
            RuneSetId = runeSetId;
            EquippedHero = equippedHero;
        }

        #endregion

        #region ICollectableItem

        /// <summary>
        /// Both are static, so the counter and the id list are shared by all runes.
        /// </summary>
        static int nextid = 1;
        static List<RuneId> usedIds = new List<RuneId>();

        /// <summary>
        /// Builds ids of the form r plus the counter and skips any id already used. Example: nextid
        /// is 1 and usedIds holds r1 and r2. Then r1 and r2 are tried and rejected, r3 is returned,
        /// and nextid is left at 4.
        /// </summary>
        static RuneId GetNextFreeId()
        {
            var newId = RuneId.Empty;

            do {
                newId = (RuneId)Str.Format("r{0}", nextid++);
            } while (usedIds.Contains(newId));

            return newId;
        }

        public bool IsNew { get; set; }

        public RuneId Id { get; private set; }

        public RuneDataId RuneDataId { get; private set; }

        public RuneData RuneData { get; private set; }

        public string Name { get { return RuneData.Name; } }

        public int Level { get; private set; }

        public int MaxLevel { get { return 10; } }

        public RuneType Type { get { return RuneData.Type; } }

        public RuneRarity Rarity { get; private set; }

        public int Slot { get; private set; }

        public bool IsEquipped()
        {
            return !EquippedHeroId.IsEmpty();
        }

        public HeroId EquippedHeroId { get; private set; }

        internal Hero EquippedHero
        {
            get {
                return equippedHero;
            }
            set {
                EquippedHeroId = value != null ? value.Id : HeroId.Empty;
                equippedHero = value;
            }
        }

        public IEnumerable<ISecondaryRuneEffect> SecondaryEffects { get { return secondaryEffects; } }

        #endregion

        #region Infos
        public RuneSetDataId RuneSetId { get; private set; }

        public RuneSetData RuneSet {
            get { return conf.runeSets[RuneSetId]; }
        }

        #endregion

        #region Rarity Stuff   

        internal RuneGlobalData RuneGlobals {
            get {
                return conf.runeGlobals[Rarity];
            }
        }

        internal RuneProgressData RuneProgressData {
            get {
                return conf.runeProgressDatas[Type];
            }
        }

        /// <summary>
        /// This table and the other per-level tables below are read at index Level - 1: a level 1
        /// rune reads entry 0, and a level 10 rune reads entry 9.
        /// </summary>
        public float UpgradeSuccessRate {
            get { return RuneGlobals.UpgradeSuccessRates[Level - 1]; }
        }

        public RuneShardType UpgradeShardType {
            get { return RuneGlobals.UpgradeShardTypes[Level - 1]; }
        }

        public int UpgradeShardRequirement {
            get { return RuneGlobals.UpgradeShardRequirements[Level - 1]; }
        }

        public int UpgradeGoldRequirement {
            get { return RuneGlobals.UpgradeGoldRequirements[Level - 1]; }
        }

        public int RemoveCost {
            get { return RuneGlobals.RemoveCost; }
        }

        public float SecondaryBonusChance {
            get { return RuneGlobals.SecondaryBonusChances[Level - 1]; }
        }

        public RuneShardType DisenchantShardType {
            get { return RuneGlobals.DisenchantShardType; }
        }

        public int MinDisenchantShardGain {
            get { return RuneGlobals.MinDisenchantShardGain; }
        }

        public int MaxDisenchantShardGain {
            get { return RuneGlobals.MaxDisenchantShardGain; }
        }

        public int DisenchantGoldGain {
            get { return RuneGlobals.DisenchantGoldGain; }
        }

        public float GetBonus()
        {
            return GetBonus(Level);
        }

        /// <summary>
        /// The main bonus comes from the progress table for the rune's type, read at its rarity and
        /// the given level. This lets a caller ask about a level other than the current one.
        /// </summary>
        public float GetBonus(int level)
        {
            var mainBonus = RuneProgressData.GetProgressData(Rarity, level);

            return mainBonus;
        }

        public bool CanUpgrade()
        {
            return Level < MaxLevel;
        }

        /// <summary>
        /// Raises the level without checking CanUpgrade. An equipped hero resets its rune caches
        /// because the bonus depends on Level.
        /// </summary>
        internal void Upgrade()
        {
            Level += 1;
            if (!EquippedHeroId.IsEmpty()) {
                EquippedHero.ResetRuneCaches();
            }
        }

        #endregion

        #region Secondary Rune Rolls
		
		List<ISecondaryRuneEffect> secondaryEffects = new List<ISecondaryRuneEffect>();

        /// <summary>
        /// Unique runes never gain secondary effects. Other rarities may gain one while their
        /// effect count is below the cap for the current level.
        /// </summary>
        public bool CanGetSecondaryEffect()
        {
            if (Rarity == RuneRarity.Unique) {
                return false;
            }

            return SecondaryEffects.Count() < RuneGlobals.MaxSecondaryBonusCounts[Level - 1];
        }
        
        internal class SecondaryRuneEffect : ISecondaryRuneEffect
        {
            internal SecondaryRuneEffect(RuneType type, float bonus)
            {
                Type = type;
                Bonus = bonus;
            }

            public RuneType Type { get; private set; }

            public float Bonus { get; private set; }

            internal void IncreaseBonus(float amount)
            {
                Bonus += amount;
            }
        }

        internal bool TryGiveSecondaryEffect()
        {
            if (!CanGetSecondaryEffect()) {
                return false;
            }

            return TryAddSecondaryEffect();
        }

        /// <summary>
        /// Candidates are the five listed types, minus the rune's own type and any type it already
        /// has. Example: an Attack rune that holds Defence can roll CriticalRate, Recovery or
        /// ArmorPenetration. With no candidates left it returns false. Otherwise it picks one type
        /// and rolls its starting bonus from that type's secondary data at the rune's rarity.
        /// </summary>
        bool TryAddSecondaryEffect()
        {
            var possibleTypes = from RuneType v in System.Enum.GetValues(typeof(RuneType))
                where v != RuneType.Unknown && v != Type && !secondaryEffects.Exists(s => s.Type == v) && (
                v == RuneType.Attack || v == RuneType.CriticalRate || v == RuneType.Defence || v == RuneType.Recovery || v == RuneType.ArmorPenetration
                                )
                                select v;
            if (possibleTypes.Count() > 0) {
                var type = random.Next().PickOne(possibleTypes);

                AddSecondaryEffect(type, conf.runeSecondaryProgressDatas[type].GetRandomSecondaryBonus(Rarity, random.Next()));

                return true;
            }

            return false;
        }

        /// <summary>
        /// Adds the effect without the cap, type or duplicate checks that TryAddSecondaryEffect
        /// applies.
        /// </summary>
        internal void AddSecondaryEffect(RuneType type, float bonus)
        {
            var effect = new SecondaryRuneEffect(type, bonus);
            secondaryEffects.Add(effect);
        }

        /// <summary>
        /// Rolls an increase for every effect from its type's data, and only positive rolls are
        /// applied. Example: three effects that roll 0, 1.5 and 0 give indices [1] and return true.
        /// </summary>
        internal bool TryIncreaseSecondaryBonuses(out int[] increasedIndices)
        {
            var increased = new List<int>();

            for (var i = 0; i < secondaryEffects.Count; i++) {
                var s = secondaryEffects[i] as SecondaryRuneEffect;

                var increaseAmount = conf.runeSecondaryProgressDatas[s.Type].GetRandomSecondaryBonusIncrease(Rarity, random.Next());

                if (increaseAmount > 0f) {
                    s.IncreaseBonus(increaseAmount);
                    increased.Add(i);
                }
            }

            increasedIndices = increased.ToArray();

            return increasedIndices.Length > 0;
        }

        #endregion

        #region Random Rarity Generation
        
        /// <summary>
        /// Rolls a bucket index from five weights out of 100, in Common-to-Unique order. The int
        /// casts drop any fraction of each chance, and an index outside 0 to 4 falls back to
        /// Common.
        /// </summary>
        internal static RuneRarity GetRandomRarity(LootChanceData lootChances, INoiseVal noise)
        {
            int rarity = noise.GetBucket(100, new int[] {
                (int)lootChances.CommonRuneChance, 
                (int)lootChances.RareRuneChance, 
                (int)lootChances.EpicRuneChance, 
                (int)lootChances.LegendaryRuneChance, 
                (int)lootChances.UniqueRuneChance
            });
            switch (rarity) {
                case 0:
                    return RuneRarity.Common;
                case 1:
                    return RuneRarity.Rare;
                case 2:
                    return RuneRarity.Epic;                
                case 3:
                    return RuneRarity.Legendary;                              
                case 4:
                    return RuneRarity.Unique;
                default:
                    return RuneRarity.Common;
            }
        }

        internal static RuneRarity GetRandomRarity(INoiseVal noise)
        {
            int rarity = noise.GetBucket(100, new int[] {
                20,
                20,
                20,
                20,
                20
            });
            switch (rarity) {
                case 0:
                    return RuneRarity.Common;
                case 1:
                    return RuneRarity.Rare;
                case 2:
                    return RuneRarity.Epic;                
                case 3:
                    return RuneRarity.Legendary;                              
                case 4:
                    return RuneRarity.Unique;
                default:
                    return RuneRarity.Common;
            }
        }

        #endregion

    }
}
