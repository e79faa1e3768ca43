/*
 * Marker event with no fields of its own, told apart from other events only by its type.
 */
using SelviTor.Utility;

namespace SelviTor.Engine.Messages
{
	public class GameStateChangeEvent : GameEvent
	{
	}
}
