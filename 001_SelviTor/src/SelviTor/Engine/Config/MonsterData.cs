/*
 * Plain record describing one monster type: its stats, melee ability, initial and resisted status,
 * special skills, hit effect ids, turn delay, XP, elements, traits, portrait and capture hero ids,
 * capture chance, gold drop range, type and achievement ids.
 */
using System;
using UnityEngine;
using SelviTor.Utility;

namespace SelviTor.Engine.Config
{
	public class MonsterData
	{
		public MonsterDataId Id;
		public string Name;
		public int Stars;
		public int Level;
		public int Size;
		public int Health;
		public int SpecialProb;
		public int Strength;
		public int AreaStrength;
		public int Heal;
		public int DrainStrength;
		public int Defence;
		public int Regeneration;
		
		public AbilityDataId MeleeAbility;

		public ActorStatus InitialStatus;
		public ActorStatus StatusResistance;

		public SpecialSkills SpecialSkills;

		public string HitEffectId;	
		public string SkillHitEffectId;
		public string SkillSelfHitEffectId;
		
		public int TurnDelay;
		public int XPGain;
		
		public Elements Elements;
		public Traits Traits;
		
		public HeroDataId PortraitId;
		
		public HeroDataId CaptureId;

		public int ChanceToCapture;
		
		public int GoldDropMin;
		public int GoldDropMax;
		
		public MonsterType Type;
		
		/// <summary>
		/// No initializer is given, so this stays null unless configuration assigns it.
		/// </summary>
		public AchievementDataId[] AchievementIds;
	}
}
