/*
 * Notification-carrying event whose hero and rune ids default to Empty; LoginFailedEvent adds no
 * members and differs from it only by type.
 */
using UnityEngine;
using System.Collections.Generic;

namespace SelviTor.Engine.Messages
{
	public class InfoEvent : GameEvent
	{
		public NotificationDataId NotificationId;
		public object[] DescriptionVariables;
		public Dictionary<string,string> AdditionalDescriptions;
		public string Title;
		public string Text;
		public UnityEngine.Events.UnityAction[] Calls;
		public HeroId HeroId = SelviTor.Engine.HeroId.Empty;
		public RuneId RuneId = SelviTor.Engine.RuneId.Empty;
	}
	
	public class LoginFailedEvent : InfoEvent
	{
		
	}
}
