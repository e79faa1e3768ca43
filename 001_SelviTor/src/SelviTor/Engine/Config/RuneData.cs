/*
 * Plain record of one rune kind: its text, type, elements and a bonus range given by MinBonus and
 * MaxBonus.
 */
namespace SelviTor.Engine.Config
{
	public class RuneData {
		public string Name;
		public string Description;
		public RuneType Type;
		public float MinBonus;
		public float MaxBonus;
		public Elements Elements;
	}
}
