/*
 * Models one owned hero: its level and experience, stat values scaled between configured minimum
 * and maximum, and rune slots that add flat, percentage and set bonuses on top of those stats. All
 * static data is read live from the shared config through HeroDataId, so changing that id (as
 * Evolve does) changes every derived value at once. The constructors chain into one core
 * constructor that claims an id in a static list shared by all heroes, sets the data id before
 * clamping the level, picks an alignment and registers the hero in the metagame. Equipping or
 * unequipping a rune replaces the slot array and clears the set-bonus cache.
 */
using SelviTor.Engine.Config;
using SelviTor.Utility;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelviTor.Engine.Impl {
	internal class Hero {
		#region Constructors
		public IRandomState random;

		/// <summary>
		/// Brand-new heroes start at level 1 and are flagged IsNew; the other constructors leave
		/// IsNew false.
		/// </summary>
		public Hero(SelviTorConfig c, HeroDataId heroDataId, Metagame m, INoiseVal noise)
			: this(c, heroDataId, m, 1, noise) {
			IsNew = true;
		}

		public Hero(SelviTorConfig c, HeroDataId heroDataId, Metagame m, int level, INoiseVal noise)
			: this(c, GetNextFreeId(), heroDataId, m, level, noise) {

		}

		public HeroAlignmentDataId AlignmentDataId = HeroAlignmentDataId.Empty;
		private Dictionary<RuneType, float> cachedRuneSetBonus = new Dictionary<RuneType, float>();

		/// <summary>
		/// The order matters: Init must set HeroDataId before GetMaxLevel reads HeroData, and
		/// AlignmentDataId must be set before any stat getter reads AlignmentData.
		/// </summary>
		public Hero(SelviTorConfig c, HeroId heroId, HeroDataId heroDataId, Metagame m, int level, INoiseVal noise) {
			this.conf = c;
			this.random = noise.ToRng();

			Id = heroId;
			// Recording the id makes GetNextFreeId skip it for later heroes, including ids that
			// come from save data.
			usedIds.Add(Id);

			Init(heroDataId);

			// A requested level above the cap is clamped, e.g. level 60 with a 40 cap gives 40; a
			// star count outside 1 to 5 gives a cap of 0.
			Level = Math.Min(level, GetMaxLevel());

			if (AlignmentDataId.IsEmpty()) {
				AlignmentDataId = random.Next().PickOne(conf.heroAlignmentDatas.Keys.Where(k => k != (HeroAlignmentDataId)"Id"));
			}

			m.heroes.Add(Id, this);
		}

		public Hero(SelviTorConfig c, HeroDataId heroDataId, HeroSaveData saveData, Metagame m, INoiseVal noise)
			: this(c, GetNextFreeId(), heroDataId, saveData, m, noise) {

		}

		/// <summary>
		/// Save levels below 1 are raised to 1; the randomly picked alignment from the chained
		/// constructor is replaced when the save stores one.
		/// </summary>
		public Hero(SelviTorConfig c, HeroId heroId, HeroDataId heroDataId, HeroSaveData saveData, Metagame m, INoiseVal noise)
			: this(c, heroId, heroDataId, m, Math.Max(saveData.Level, 1), noise) {
			Experience = saveData.Experience;
			if (!saveData.AlignmentId.IsEmpty()) {
				AlignmentDataId = saveData.AlignmentId;
			}
		}

		/// <summary>
		/// Static fields shared by every Hero: nextid only grows, and usedIds holds every id
		/// claimed in this process.
		/// </summary>
		private static int nextid = 1;
		private static List<HeroId> usedIds = new List<HeroId>();

		#endregion
		#region Dumping

		public override string ToString() {
			return Str.Format("[Hero: Id={0}, Name={1}]", Id, Name);
		}

		/// <summary>
		/// Turns a value into a StrTree by its declared type: strings, ints, floats and SelvitorIds
		/// via ToString, enums as their integer value, and Hero or HeroData by recursing through
		/// public fields and properties with a "name=" prefix. Arrays use an "index=" prefix, and
		/// any other type yields an empty tree.
		/// </summary>
		private static StrTree Dump(Type t, object o) {
			if(typeof(string).IsAssignableFrom(t)) {
				return StrTree.CreateRaw(o.ToString());
			} else if(typeof(int).IsAssignableFrom(t)) {
				return StrTree.CreateRaw(o.ToString());
			} else if(typeof(float).IsAssignableFrom(t)) {
				return StrTree.CreateRaw(o.ToString());
			} else if(t.IsEnum) {
				return StrTree.CreateRaw(((int)o).ToString());
			} else if(typeof(StrTree).IsAssignableFrom(t)) {
				return (StrTree)o;
			} else if(typeof(SelvitorId).IsAssignableFrom(t)) {
				return StrTree.CreateRaw(o.ToString());
			} else if(t == typeof(Hero) || t == typeof(HeroData)) {
				StrTree ret = StrTree.Empty;

				foreach(var f in t.GetFields()) {
					ret = ret.Union(Dump(f.FieldType, f.GetValue(o)).Select(v => f.Name + "=" + v));
				}

				foreach(var p in t.GetProperties()) {
					ret = ret.Union(Dump(p.PropertyType, p.GetValue(o, null)).Select(v => p.Name + "=" + v));
				}

				return ret;
			} else if(t.IsArray) {
				Array arr = (Array)o;
				Type elemType = t.GetElementType();

				StrTree ret = StrTree.Empty;
				for(int i = 0; i < arr.Length; i++) {
					ret = ret.Union(Dump(elemType, arr.GetValue(i)).Select(v => i + "=" + v));
				}

				return ret;
			} else {
				return StrTree.Empty;
			}
		}

		public StrTree Dump() {
			return Dump(typeof(Hero), this);
		}

		#endregion
		#region Core

		private void Init(HeroDataId heroDataId) {
			this.HeroDataId = heroDataId;
			// Five fixed rune slots, all null at first; slot numbers passed to the rune methods
			// must be 0 to 4.
			Runes = new Rune[5];
		}

		private static HeroId GetNextFreeId() {
			HeroId ret = HeroId.Empty;

			// Counts upward from nextid, so ids taken by loaded heroes, e.g. h3, are skipped and
			// the next one, h4, is returned.
			do {
				ret = (HeroId)Str.Format("h{0}", nextid++);
			} while (usedIds.Contains(ret));

			return ret;
		}

		#endregion

		private readonly SelviTorConfig conf;

		#region Properties

		public bool IsNew { get; set; }

		public HeroId Id { get; private set; }

		public HeroDataId HeroDataId { get; private set; }

		public HeroData HeroData { get { return conf.heroes[this.HeroDataId]; } }

		public int Level { get; private set; }

		public HeroLevelProgressionData GetHeroLevelProgressionData(int level) {
			return conf.heroLevelProgression[level];
		}

		public HeroLevelProgressionData CurrentHeroProgressionData { get { return GetHeroLevelProgressionData(Level); } }

		private Dictionary<int, HeroSellTrackData> HeroSellTrackData { get { return conf.heroSellTracks; } }
		private Dictionary<HeroCustomSellTrackDataId, HeroCustomSellTrackData> HeroCustomSellTrackData { get { return conf.heroCustomSellTracks; } }
		public int SellPrice
		{
			get
			{
				int sellPrice = 0;
				bool hasCustomSellTrack = !HeroData.CustomSellTrackId.IsEmpty();
				// Star counts 1 to 5 pick a column from the hero's custom sell track when it has
				// one, otherwise from the standard track row for the current level; any other star
				// count sells for 0.
				switch (HeroData.Stars)
				{
					case 1:
						sellPrice = hasCustomSellTrack ? conf.heroCustomSellTracks[HeroData.CustomSellTrackId].SellOneStar : HeroSellTrackData[Level].SellOneStar;
						break;
					case 2:
						sellPrice = hasCustomSellTrack ? conf.heroCustomSellTracks[HeroData.CustomSellTrackId].SellTwoStar : HeroSellTrackData[Level].SellTwoStar;
						break;
					case 3:
						sellPrice = hasCustomSellTrack ? conf.heroCustomSellTracks[HeroData.CustomSellTrackId].SellThreeStar : HeroSellTrackData[Level].SellThreeStar;
						break;
					case 4:
						sellPrice = hasCustomSellTrack ? conf.heroCustomSellTracks[HeroData.CustomSellTrackId].SellFourStar : HeroSellTrackData[Level].SellFourStar;
						break;
					case 5:
						sellPrice = hasCustomSellTrack ? conf.heroCustomSellTracks[HeroData.CustomSellTrackId].SellFiveStar : HeroSellTrackData[Level].SellFiveStar;
						break;
				}
				return sellPrice;
			}
		}

		public int Experience { get; private set; }

		public string Name { get { return HeroData.Name; } }

		public string Description { get { return HeroData.Description; } }

		public HeroRarity Rarity {
			get {
				// One and two stars share Common, and unlisted star counts fall back to Common as
				// well.
				switch (HeroData.Stars) {
					case 1:
					case 2:
						return HeroRarity.Common;
					case 3:
						return HeroRarity.Rare;
					case 4:
						return HeroRarity.Epic;
					case 5:
						return HeroRarity.Legendary;
				}
				return HeroRarity.Common;
			}
		}

		public HeroAlignmentData AlignmentData {
			get {
				return conf.heroAlignmentDatas[AlignmentDataId];
			}
		}

		public int Health {
			get {
				return CalculateTrueStat(RuneType.Health, BaseHealth);
			}
		}
		public int BaseHealth {
			get {
				// The level-scaled stat is multiplied by the alignment's percentage and truncated,
				// e.g. 145 at 110 percent gives 159.
				return (int)(CalculateCurrentStat(HeroData.HealthMin, HeroData.HealthMax) * (AlignmentData.Health / 100f));
			}
		}
		/// <summary>
		/// Unlike BaseHealth, these per-level helpers apply neither alignment nor runes.
		/// </summary>
		public int HealthAtLevel(int level) {
			return CalculateStat(HeroData.HealthMin, HeroData.HealthMax, level);
		}

		public int Attack {
			get { return CalculateTrueStat(RuneType.Attack, BaseAttack); }
		}
		public int BaseAttack {
			get {
				return (int)(CalculateCurrentStat(HeroData.AttackMin, HeroData.AttackMax) * (AlignmentData.Attack / 100f));
			}
		}
		public int AttackAtLevel(int level) {
			return CalculateStat(HeroData.AttackMin, HeroData.AttackMax, level);
		}

		public int Defence {
			get { return CalculateTrueStat(RuneType.Defence, BaseDefence); }
		}
		public int BaseDefence {
			get {
				return (int)(CalculateCurrentStat(HeroData.DefenceMin, HeroData.DefenceMax) * (AlignmentData.Defence / 100f));
			}
		}
		public int DefenceAtLevel(int level) {
			return CalculateStat(HeroData.DefenceMin, HeroData.DefenceMax, level);
		}

		public int Recovery {
			get { return CalculateTrueStat(RuneType.Recovery, BaseRecovery); }
		}
		public int BaseRecovery {
			get {
				return (int)(CalculateCurrentStat(HeroData.RecoveryMin, HeroData.RecoveryMax) * (AlignmentData.Recovery / 100f));
			}
		}
		public int RecoveryAtLevel(int level) {
			return CalculateStat(HeroData.RecoveryMin, HeroData.RecoveryMax, level);
		}
		public int ArmorPenetration {
			// With no base stat, only flat rune bonuses count, since the percentage bonuses
			// multiply a base of 0.
			get { return CalculateTrueStat(RuneType.ArmorPenetration); }
		}

		/// <summary>
		/// Adds the flat rune bonus plus secondary and set percentages of the base, each truncated,
		/// e.g. base 145, flat 20, secondary 10 percent gives 145 + 20 + 14 = 179.
		/// </summary>
		private int CalculateTrueStat(RuneType runeType, int baseStat = 0) {
			int runeBonus = (int)GetRuneBonus(runeType);
			int runeSecondaryBonus = (int)(baseStat * GetRuneSecondaryBonus(runeType));
			int runeSetBonus = (int)(baseStat * GetRuneSetBonus(runeType));
			return baseStat + runeBonus + runeSecondaryBonus + runeSetBonus;
		}
		private int CalculateCurrentStat(int min, int max) {
			return CalculateStat(min, max, this.Level);
		}

		private int CalculateStat(int min, int max, int level) {
			return CalculateStat(min, max, level, GetMaxLevel());
		}

		/// <summary>
		/// Interpolates linearly from min at level 1 to max at maxLevel, rounding up, e.g. min 100,
		/// max 200, level 5 of 10 gives 100 + ceil(100 × 4/9) = 145. The divisor is clamped to 1 so
		/// a cap of 1 returns min.
		/// </summary>
		private int CalculateStat(int min, int max, int level, int maxLevel) {
			float multiplier = (float)(level - 1) / Math.Max(maxLevel - 1, 1);
			int diff = max - min;

			int ret = min + (int)Math.Ceiling(diff * multiplier);
			return ret;
		}

		public IEnumerable<IRune> Runes { get; private set; }

		public float GetRuneBonus(RuneType runeType) {
			float bonus = 0;
			foreach (var rune in Runes) {
				if (rune == null) continue;
				if (rune.Type == runeType) {
					bonus += rune.GetBonus();
				}
			}
			return bonus;
		}

		public float GetRuneSecondaryBonus(RuneType runeType) {
			float bonus = 0;
			foreach (var rune in Runes) {
				if (rune == null) continue;
				foreach (var effect in rune.SecondaryEffects) {
					if (effect.Type == runeType) {
						bonus += effect.Bonus;
					}
				}
			}
			// Secondary bonuses are configured as percentages, so a total of 10 is returned as
			// 0.1.
			return bonus / 100;
		}

		public bool IsRuneSetActive(IRune rune)
		{
			// Counts the rune itself as well, because the scan over Runes includes it.
			if (RuneSetValidRuneCount(rune) >= rune.RuneSet.RunesRequired)
			{
				return true;
			}
			return false;
		}

		public int RuneSetValidRuneCount(IRune rune)
		{
			int valid = 0;
			foreach (var other in Runes)
			{
				if (other == null) continue;
				if (other.RuneSetId == rune.RuneSetId)
				{
					++valid;
				}
			}
			return valid;
		}

		public bool IsRuneSetActive(IRune rune, ref List<IRune> runeSetRunes)
		{
			// Starts at 1 for the rune itself and adds every same-set rune it meets to
			// runeSetRunes, so the caller can skip runes that were already counted.
			int valid = 1;
			runeSetRunes.Add(rune);
			foreach (var other in Runes)
			{
				if (other == null) continue;
				// don't test the rune against itself
				if (other == rune) continue;
				if (other.RuneSetId == rune.RuneSetId)
				{
					++valid;
					runeSetRunes.Add(other);
				}
			}
			if (valid >= rune.RuneSet.RunesRequired)
			{
				return true;
			}
			return false;
		}

		public bool IsRuneSetActive(RuneType runeSetType)
		{
			return GetRuneSetBonus(runeSetType) > 0f;
		}

		/// <summary>
		/// When the type has no cached value, scans runes whose set has the given type, skipping
		/// runes already counted in an earlier set, and adds the bonus of the first set that
		/// reaches its required count, then stops. At most one set bonus is counted per type, and
		/// the percentage is returned as a fraction.
		/// </summary>
		public float GetRuneSetBonus(RuneType runeSetType)
		{
			float bonus = 0;
			if (!cachedRuneSetBonus.TryGetValue(runeSetType, out bonus))
			{
				// keep the one rune count per rune set
				List<IRune> runes = new List<IRune>();
				foreach (var rune in Runes)
				{
					// skip if null or we don't need to use it in the check
					if (rune == null || runes.Contains(rune)) continue;

					var runeSet = rune.RuneSet;
					if (runeSet.Type != runeSetType)
					{
						continue;
					}
					if (IsRuneSetActive(rune, ref runes))
					{
						bonus += runeSet.Bonus;
						break;
					}
				}
			}
			return bonus / 100f;
		}

		public Elements Elements {
			get {
				var ret = HeroData.Elements;
				return ret;
			}
		}

		private AbilityData Ability {
			get {
				return conf.abilities[AbilityId];
			}
		}

		public AbilityDataId AbilityId {
			get {
				// The primary ability is always the first entry in HeroData.Abilities.
				return HeroData.Abilities[0];
			}
		}

		public int Cost { get { return HeroData.Cost; } }

		#endregion

		#region Levels

		public int GiveExp(int experience) {
			this.Experience += experience;
			return TryGainLevels();
		}

		public int TryGainLevels() {
			int gained = 0;
			while (TryGainLevel()) {
				gained++;
			}
			return gained;
		}

		/// <summary>
		/// Spends the current level's requirement and keeps the rest, e.g. 250 experience against
		/// 100 gives a level and 150 left; TryGainLevels repeats this until the cap or a shortfall.
		/// At the cap, experience keeps accumulating.
		/// </summary>
		public bool TryGainLevel() {
			if (IsMaxLevel()) {
				return false;
			}

			int expOverflow = Experience - CurrentHeroProgressionData.ExperienceRequired;

			if (expOverflow >= 0) {
				Level++;
				Experience = expOverflow;
				return true;
			} else {
				return false;
			}
		}

		public bool IsMaxLevel() {
			if (this.Level >= GetMaxLevel()) return true;
			return false;
		}

		#endregion

		#region Evolve

		/// <summary>
		/// Level and experience reset, and the level cap, stats and sell price are then read from
		/// the new form's data.
		/// </summary>
		internal void Evolve(HeroDataId newDataId) {
			this.HeroDataId = newDataId;
			this.Level = 1;
			this.Experience = 0;
		}

		public int GetMaxLevel() {
			// Evolve materials never level past 1.
			if (HeroData.IsEvolveMaterial) {
				return 1;
			}
			return GetMaxLevel(HeroData.Stars);
		}

		public int GetMaxLevel(int stars) {
			var globalData = conf.heroGlobals;
			int ret = 0;
			switch (stars) {
				case 1: ret = globalData.OneStarMaxLevel; break;
				case 2: ret = globalData.TwoStarMaxLevel; break;
				case 3: ret = globalData.ThreeStarMaxLevel; break;
				case 4: ret = globalData.FourStarMaxLevel; break;
				case 5: ret = globalData.FiveStarMaxLevel; break;
			}
			return ret;
		}

		public int GetFusionExp() {
			// Half the stored experience, rounded down, plus the star-specific amount from the
			// current level's progression row; e.g. 75 experience gives 37 plus that amount.
			var ret = this.Experience / 2;
			switch (HeroData.Stars) {
				case 1: ret += CurrentHeroProgressionData.GiveExpOneStar; break;
				case 2: ret += CurrentHeroProgressionData.GiveExpTwoStar; break;
				case 3: ret += CurrentHeroProgressionData.GiveExpThreeStar; break;
				case 4: ret += CurrentHeroProgressionData.GiveExpFourStar; break;
				case 5: ret += CurrentHeroProgressionData.GiveExpFiveStar; break;
			}
			return ret;
		}

		public bool TryGetNextFormData(out HeroDataId heroDataId) {
			// The out value is set even when false is returned, including when the next form is
			// not in the config.
			heroDataId = HeroData.NextForm;
			if (heroDataId.IsEmpty()) {
				return false;
			}
			return conf.heroes.ContainsKey(heroDataId);
		}

		public int EvolveCost {
			get {
				var evolveTrack = conf.evolveTracks[HeroData.EvolveCostTrack];
				// Costs are indexed by star count minus one; a track shorter than the star count
				// gives 0.
				if (evolveTrack.EvolveCosts.Length >= HeroData.Stars) return evolveTrack.EvolveCosts[HeroData.Stars - 1];
				return 0;
			}
		}

		#endregion

		#region Combos

		public AbilityDataId GetComboAbilityId() {
			if (HeroData.ComboAbilities.Length == 0) {
				return AbilityDataId.Empty;
			}
			var ret = HeroData.ComboAbilities[0];
			return ret;
		}


		/// <summary>
		/// Returns the first combo whose ability name matches, or Empty if none does.
		/// </summary>
		public AbilityDataId GetComboAbilityId(string comboName) {
			foreach (var id in HeroData.ComboAbilities) {
				var ab = conf.abilities[id];
				if (ab.Name == comboName) {
					return id;
				}
			}
			return AbilityDataId.Empty;
		}

		#endregion

		internal void EquipRune(IRune rune, int slot) {
			((Rune)rune).EquippedHero = this;
			// The slot array is copied and reassigned rather than changed in place, then the
			// set-bonus cache is cleared because set counts may have changed.
			var tmp = Runes.ToArray();
			tmp[slot] = rune;
			Runes = tmp;
			ResetRuneCaches();
		}

		internal void UnequipRune(int slot) {
			var tmp = Runes.ToArray();
			((Rune)tmp[slot]).EquippedHero = null;
			tmp[slot] = null;
			Runes = tmp;
			ResetRuneCaches();
		}

		internal void UnequipRune(RuneId runeId) {
			// Finds the index of the rune with this id by counting the slots scanned before a
			// match.
			int slot = 0;
			foreach (var rune in Runes) {
				if (rune != null && rune.Id == runeId) break;
				slot++;
			}
			UnequipRune(slot);
		}

		internal void ResetRuneCaches() {
			cachedRuneSetBonus.Clear();
		}

		internal IRune GetRuneInSlot(int slot) {
			return Runes.ToArray()[slot];
		}
	}
}
