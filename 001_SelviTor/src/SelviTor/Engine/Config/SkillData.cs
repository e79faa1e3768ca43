/*
 * Config record for a skill: its text, icon, elements and four integer boosts.
 */
namespace SelviTor.Engine.Config {
	public class SkillData {
		public SkillDataId Id;
		public string Name;
		public string Description;
		public string IconId;
		public Elements Elements;
		public int AtkBoost;
		public int RecBoost;
		public int DefBoost;
		public int GemBoost;
	}
}
