/*
 * Per-level record of player energy, party cost, friend count, required experience and energy
 * gained on level-up.
 */
namespace SelviTor.Engine.Config
{
	public class PlayerLevelProgressionData
	{
		public int Level;
		public int MaxEnergy;
		public int MaxPartyCost;
		public int MaxFriendCount;
		public int ExperienceRequired;
		public int LevelUpEnergyGain;
	}
}
