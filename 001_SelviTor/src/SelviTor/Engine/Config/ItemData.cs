/*
 * Holds one item's configuration as plain public fields: its id, display text, elements, type,
 * status to set and reset, stat boost, heal and token amounts.
 */
namespace SelviTor.Engine.Config
{
	public class ItemData
	{
		public ItemDataId Id;
		public string Name;
		public string Description;
		public Elements Elements;
		public int MaxEquipStack;
		public ItemType Type;
		public ActorStatus SetStatus;
		public ActorStatus ResetStatus;
		public string BoostStat;
		public int BoostAmount;
		public int BoostDuration;
		public int HealAmount;
		public int TokenAmount;
	}
}
