/*
 * Config record for an event: its text, illustration, button layout and the dungeon ids it lists.
 */
namespace SelviTor.Engine.Config {
	public class EventData {
		public EventDataId Id;
		public string Name;
		public string Description;
		public DungeonId[] DungeonIds;
		public string IllustrationId;
		public EventButtonLayout Layout;
	}
}
