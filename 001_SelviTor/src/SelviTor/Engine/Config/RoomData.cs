/*
 * Config record for a room: its level range, monster pools, drops, an optional deck override and
 * tutorial slide ids.
 */
using System;

namespace SelviTor.Engine.Config {
	public class RoomData {
		public RoomDataId Id;
		public string Name;
		public int MinLevel;
		public int MaxLevel;
		public MonsterDataId[] MonsterPool;
		public MonsterDataId[] DefinedMonsters;
		public RoomType Type;
		public ItemDataId[] ItemDrops;
		public RuneDataId[] RuneDrops;
		public DeckDataId[] OverrideDeck;
		/// <summary>
		/// Starts at 3.
		/// </summary>
		public int MaxEnemies = 3;
		/// <summary>
		/// All four slide ids start as Empty rather than null, so == and IsEmpty work on them.
		/// </summary>
		public TutorialSlideDataId TutorialSlideId = TutorialSlideDataId.Empty;
		public TutorialSlideDataId WinSlideId = TutorialSlideDataId.Empty;
		public TutorialSlideDataId DeathSlideId = TutorialSlideDataId.Empty;
		public TutorialSlideDataId PostDrawSlideId = TutorialSlideDataId.Empty;
	}
}
