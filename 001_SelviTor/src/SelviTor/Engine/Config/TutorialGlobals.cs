/*
 * Global tutorial settings: three hero-selection texts, tutorial dungeon and deck ids, a reward
 * amount, and the unlock ranks for runes, events and gem mine.
 */
namespace SelviTor.Engine.Config
{
	public class TutorialGlobals : GlobalData
	{
		public string HeroSelectionDescription1;
		public string HeroSelectionDescription2;
		public string HeroSelectionDescription3;
		
		public DungeonId[] TutorialDungeonIds;
		public int TutorialReward;
		
		public DeckDataId[] TutorialDeck;
		
		public int RunesUnlockRank;
		public int EventsUnlockRank;
		public int GemMineUnlockRank;
	}
}
