/*
 * Config records for heroes. HeroData holds stat ranges, skills, abilities, cost, stars and evolve
 * data. HeroLevelProgressionData gives, for each level, the experience required and the experience
 * granted for each star count.
 */
namespace SelviTor.Engine.Config {
	public class HeroData {
		public HeroDataId Id;
		public string Name;
		public string Description;
		public int HealthMin;
		public int HealthMax;
		public int AttackMin;
		public int AttackMax;
		public int DefenceMin;
		public int DefenceMax;
		public int RecoveryMin;
		public int RecoveryMax;
		public SkillDataId LeaderSkill;
		public Traits Traits;
		public AttackType AttackType;
		public Elements Elements;
		public string HitEffectId;
		public AbilityDataId[] Abilities;
		public AbilityDataId[] ComboAbilities;
		public int Cost;
		public int Stars;
		public HeroDataId NextForm;

		public HeroDataId[] EvolveMaterialIds;
		public int[] EvolveMaterialCounts;
		public EvolveCostTrackDataId EvolveCostTrack;
		public bool IsEvolveMaterial;
		/// <summary>
		/// Defaults to Empty instead of null, so it can be tested with IsEmpty or == without a null
		/// check, since == throws on null.
		/// </summary>
		public HeroCustomSellTrackDataId CustomSellTrackId = HeroCustomSellTrackDataId.Empty;
		/// <summary>
		/// The ability whose attack effect shows this hero; Empty when none does.
		/// </summary>
		public AbilityDataId AttackVFXId = AbilityDataId.Empty;
	}
	
	public class HeroLevelProgressionData{
		public int Level;
		public int ExperienceRequired;
		public int GiveExpOneStar;
		public int GiveExpTwoStar;
		public int GiveExpThreeStar;
		public int GiveExpFourStar;
		public int GiveExpFiveStar;
	}

}
