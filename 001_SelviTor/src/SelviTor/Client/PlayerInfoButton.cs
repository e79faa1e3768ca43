/*
 * An info button whose description values are the player's experience, the experience required by
 * the current progression data, and the player id, in that order.
 */
using UnityEngine;
using SelviTor.UI;

namespace SelviTor.Client
{
	public class PlayerInfoButton : InfoButton
	{
		protected override object[] descriptionVariables { get {
			object[] loc = {
				gameEngine.Metagame.Player.Experience,
				gameEngine.Metagame.Player.CurrentPlayerProgressionData.ExperienceRequired,
				gameEngine.Metagame.Player.Id
			};
			return loc;
		} }
	}
}
