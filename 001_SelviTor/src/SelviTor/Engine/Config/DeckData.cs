/*
 * Config row carrying the fields a Card is built from, plus an id and a Count.
 */
namespace SelviTor.Engine.Config {
	public class DeckData {
		public DeckDataId Id;
		public int Value;
		public int AltValue;
		public Elements Elements;
		public string Label;
		public string AltLabel;
		public int Count;
	}
}
