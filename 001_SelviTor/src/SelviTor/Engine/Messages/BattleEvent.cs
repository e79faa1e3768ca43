/*
 * Declares the two attributes that map event fields onto state keys, plus the battle event
 * hierarchy. BattleActorEvent writes ActorPropertyAttribute fields under a per-actor key, with the
 * actor id supplied by the hero or monster subclass, and then runs GameEvent's
 * BattlePropertyAttribute pass. The grouping and notification events carry data only.
 */
namespace SelviTor.Engine.Messages
{
	using SelviTor.Utility;
	using System;
	using System.Collections.Generic;
	using System.Reflection;

	public sealed class BattlePropertyAttribute : Attribute
	{
		public string PropertyName;

		public BattlePropertyAttribute(string pn)
		{
			this.PropertyName = pn;
		}
	}

	public sealed class ActorPropertyAttribute : Attribute
	{
		public string PropertyName;

		public ActorPropertyAttribute(string pn)
		{
			this.PropertyName = pn;
		}
	}

	public class BattleEvent : GameEvent
	{
		/// <summary>
		/// Defaults to an empty string rather than null.
		/// </summary>
		public string RoutinePairId = string.Empty;

		public virtual bool AllowRoutinePairSkip
		{ get { return false; } }
	}

	public abstract class BattleActorEvent : BattleEvent
	{
		protected abstract BattleActorId GetActorId();

		public override SelviTor.Utility.StrTree UpdateState(SelviTor.Utility.StrTree state)
		{
			var type = this.GetType();

			foreach (var f in type.GetFields())
			{
				if (f.IsDefined(typeof(ActorPropertyAttribute), true))
				{
					var attr = (ActorPropertyAttribute)f.GetCustomAttributes(typeof(ActorPropertyAttribute), true)[0];
					// Keys take the form Actors=<id>=<property>; e.g. a HeroShieldChangedEvent
					// with Shield 10 writes "10" under Actors=<hero id>=Shield.
					BattleEvent.SetValue(ref state, Str.Format("Actors={0}={1}", this.GetActorId(), attr.PropertyName), f.GetValue(this));
				}
			}

			// Actor keys are written before the battle-level keys from the base pass.
			return base.UpdateState(state);
		}
	}

	public abstract class BattleHeroEvent : BattleActorEvent
	{
		public BattleHeroId HeroId;

		protected override BattleActorId GetActorId()
		{
			// The hero and monster subclasses differ only in which id field feeds the actor key.
			return this.HeroId;
		}
	}

	public abstract class BattleMonsterEvent : BattleActorEvent
	{
		public BattleMonsterId MonsterId;

		protected override BattleActorId GetActorId()
		{
			return this.MonsterId;
		}
	}

	public class BattleInfoEvent : BattleEvent
	{
		/// <summary>
		/// Carries the same notification payload as InfoEvent, but within the battle event
		/// hierarchy.
		/// </summary>
		public NotificationDataId NotificationId;
		public object[] DescriptionVariables;
		public Dictionary<string,string> AdditionalDescriptions;
		public string Title;
		public string Text;
		public UnityEngine.Events.UnityAction[] Calls;
	}

	public class BattleSlideEvent : BattleEvent
	{
		public TutorialSlideDataId SlideId;

		public Action[] EnableCalls;
		public Action[] DisableCalls;
		public bool ForceCalls;
	}

	internal class StartGroupEvent : BattleEvent
	{
	}

	public class GroupEvent : BattleEvent
	{
		/// <summary>
		/// Holds the member events; the start and end marker types around it are internal and have
		/// no fields.
		/// </summary>
		public System.Collections.Generic.IEnumerable<BattleEvent> GroupedEvents;
	}

	internal class EndGroupEvent : BattleEvent
	{
	}
}
