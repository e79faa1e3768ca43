/*
 * Inventory messages for equipping and unequipping items by id, amount and slot. Rune messages
 * share a RuneId through RuneAction for upgrading, equipping to a hero, unequipping and
 * disenchanting, and most come in a Try form and a plain form.
 */
namespace SelviTor.Engine.Messages {
	public class InventoryAction : OOBAction {
	}

	public class EquipItemAction : InventoryAction {
		public ItemDataId ItemId;
		public int Amount;
		public int Slot;
	}

	public class UnequipItemAction : InventoryAction {
		public ItemDataId ItemId;
		public int Amount;
		public int Slot;
	}

	public class RuneAction : InventoryAction {
		public RuneId RuneId;
	}

	public class UpgradeRuneAction : RuneAction {
	}

	public class TryEquipRuneAction : RuneAction {
		public HeroId HeroId;
	}

	public class EquipRuneAction : RuneAction {
		public HeroId HeroId;
	}

	public class TryUnequipRuneAction : RuneAction {
		public HeroId HeroId;
		/// <summary>
		/// Both unequip messages default RequireGold to true, so a caller must set it to false to
		/// drop that requirement.
		/// </summary>
		public bool RequireGold = true;
	}

	public class UnequipRuneAction : RuneAction {
		public HeroId HeroId;
		public bool Replace;
		public bool RequireGold = true;
	}

	public class TryDisenchantRuneAction : RuneAction {
	}

	public class DisenchantRuneAction : RuneAction {
	}
}
