/*
 * Describes a rune set: how many runes it needs, its bonus, the rune types allowed in each of five
 * slots, and a display colour built from raw channel values.
 */
using UnityEngine;

namespace SelviTor.Engine.Config
{
	public class RuneSetData
	{
		public string Name;
		public string Description;
		public RuneType Type;
		public int RunesRequired;
		public float Bonus;
		public RuneType[] RuneSlot1;
		public RuneType[] RuneSlot2;
		public RuneType[] RuneSlot3;
		public RuneType[] RuneSlot4;
		public RuneType[] RuneSlot5;
		
		public float[] ColorValues;
		
		public Color Color
		{
			get {
				// A null or short ColorValues array falls back to white.
				if (this.ColorValues == null || this.ColorValues.Length < 3) {
					return Color.white;
				}
				// Values are read as 0–255 channels and cast to byte, which drops the fraction,
				// and alpha is fixed at 255; e.g. {255, 128.7, 0} gives (255, 128, 0, 255).
				return (new Color32((byte)this.ColorValues[0], (byte)this.ColorValues[1], (byte)this.ColorValues[2], 255));
			}
		}
		
		public RuneType[] GetSlotTypes(int slot) {
			switch (slot) {
				// Slots are 0-based, and default shares case 0, so -1 or 7 also return RuneSlot1.
				default:
				case 0:
					return RuneSlot1;
				case 1:
					return RuneSlot2;
				case 2:
					return RuneSlot3;
				case 3:
					return RuneSlot4;
				case 4:
					return RuneSlot5;
			}
		}
	}
}
