/*
 * Immutable card with a main and an alternative value and label, plus its elements. StrongValue
 * picks the larger of the two values.
 */
using SelviTor.Utility;

namespace SelviTor.Engine {
	public class Card {
		public readonly int Value;
		public readonly int AltValue;
		public readonly Elements Elements;
		public readonly string Label;
		public readonly string AltLabel;
		
		public Card(int value, int altValue, Elements elements, string label, string altLabel) {
			Value = value;
			AltValue = altValue;
			Elements = elements;
			Label = label;
			// A null or empty altLabel falls back to label, so AltLabel differs from Label only
			// when its own non-empty text is given.
			AltLabel = string.IsNullOrEmpty(altLabel) ? label : altLabel;
		}
		
		/// <summary>
		/// The higher of Value and AltValue, for example 11 for a card worth 1 or 11.
		/// </summary>
		public int StrongValue {
			get { return Value > AltValue ? Value : AltValue; }
		}
		
		public override string ToString() {
			return Str.Format("[Card - Value: {0}, AltValue: {1}, Elements: {2}, Label: {3}]", Value, AltValue, Elements, Label);
		}
	}
}
