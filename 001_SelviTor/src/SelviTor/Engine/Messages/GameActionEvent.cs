/*
 * Action-bearing event outside the battle hierarchy, with the same settable IActionEvent Actions
 * property as BattleActionEvent but on a plain GameEvent.
 */
using System.Collections.Generic;
using SelviTor.Utility;

namespace SelviTor.Engine.Messages {

	public class GameActionEvent : GameEvent, IActionEvent
	{
		#region IActionEvent implementation

		public IEnumerable<System.Type> Actions
		{ get; set; }

		#endregion
	}
}
