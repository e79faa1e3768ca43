/*
 * Plain record of float loot chances per outcome category and per rune rarity, with a ToString
 * that prints them all on one line.
 */
using SelviTor.Utility;

namespace SelviTor.Engine.Config
{
	public class LootChanceData
	{
		public LootChanceDataId Id;
		public float Nothing;
		public float Rune;
		public float Item;
		public float Money;
		public float Chest;
		public float CommonRuneChance;
		public float RareRuneChance;
		public float EpicRuneChance;
		public float LegendaryRuneChance;
		public float UniqueRuneChance;
		
		public override string ToString ()
		{
			// The five rune chances are first joined into one comma string, e.g.
			// 0.5,0.3,0.15,0.04,0.01, so the outer format needs only six placeholders.
			string chances = Str.Format ("{0},{1},{2},{3},{4}", CommonRuneChance,RareRuneChance,EpicRuneChance,LegendaryRuneChance,UniqueRuneChance);
			return Str.Format ("[LootChanceData: Nothing = {0}, Rune = {1}, Item = {2}, Money = {3}, Chest = {4}, RuneChances = {5}]",
				Nothing, Rune, Item, Money, Chest, chances);
		}
	}
}
