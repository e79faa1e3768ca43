/*
 * Timed animator state behaviour that switches the client's screen to the chosen ScreenType with
 * zero delay.
 */
using UnityEngine;
using SelviTor.UI;

namespace SelviTor.Client 
{
	public class GoToScreen : TimedBehaviour 
	{
		public ScreenType Screen;
		
		private ClientHandler clientHandler { get { return ClientHandler.Instance; } }
		
		protected override void Trigger (Animator animator)
		{
			// The handler is looked up before the base trigger marks this behaviour as fired.
			ScreenHandler screenHandler = clientHandler.ScreenHandler;
			base.Trigger(animator);
			screenHandler.GoToScreen(Screen, 0f);
		}
	}
}
