/*
 * Serializable notification record. The parameterless constructor leaves every field at its
 * initializer. The five-argument constructor sets title, description, position, type and calls,
 * and picks a duration from the type; fields it does not touch keep their initializers, e.g.
 * ScreenType stays None and both currency requirements stay 0.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using Utility = SelviTor.Utility;
using SelviTor.Client;

namespace SelviTor.Engine {

	[Serializable]
	public class NotificationData
	{
		public NotificationDataId Id;
		public string Title;
		public string Description;

		public string FormatedDescription = null;
		public Dictionary<string,string> AdditionalDescriptions;
		public int CurrencyRequirement = 0;
		public int ImplicitCurrencyRequirement = 0;
		public bool HasExplicitCurrencyRequirement = false;
		public HeroId HeroId = SelviTor.Engine.HeroId.Empty;
		public RuneId RuneId = SelviTor.Engine.RuneId.Empty;
		public NotificationPosition NotificationPosition;
		public NotificationType NotificationType;
		public NotificationHideSetting NotificationHide;
		public bool HasCustomPrefab = false;
		public ScreenType ScreenType = ScreenType.None;
		public ScreenType YesScreen = ScreenType.None;
		public ScreenType NoScreen = ScreenType.None;
		/// <summary>
		/// Stays 0 after the parameterless constructor; the other constructor sets 5.0f or -1f.
		/// </summary>
		public float Duration;
		
		public UnityEngine.Events.UnityAction[] Calls;
		
		public NotificationData()
		{
		}
		
		public NotificationData(string title, string description,
			NotificationPosition position, NotificationType type, UnityEngine.Events.UnityAction[] calls)
		{
			this.Title = title;
			this.Description = description;
			this.NotificationPosition = position;
			this.NotificationType = type;
			
			// Only Alert gets 5.0f; every other NotificationType gets -1f.
			if (type == NotificationType.Alert) {
				this.Duration = 5.0f;
			} else {
				this.Duration = -1f;
			}
			// The caller's array reference is stored as given, without a null check.
			this.Calls = calls;
		}
	}
}
