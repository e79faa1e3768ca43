/*
 * Base type of the event classes shown here, with reflection-driven helpers. ToString lists every
 * public field and expands collections. UpdateState copies fields tagged with
 * BattlePropertyAttribute into a StrTree state through SetValue, which converts values to raw
 * strings. Subclasses override the three virtual flags and may extend UpdateState.
 */
namespace SelviTor.Engine.Messages
{
	using SelviTor.Utility;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Reflection;

	/// <summary>
	/// Type that cannot be constructed from outside, for use as a marker type argument; Instance is
	/// its single value, which step routines may yield in place of null.
	/// </summary>
	public sealed class Null
	{
		public static readonly Null Instance = new Null();

		private Null()
		{
		}
	}

	public class GameEvent
	{
		public string EventId;

		public string SyncId;

		/// <summary>
		/// Both lists start as empty arrays rather than null.
		/// </summary>
		public IEnumerable<System.Type> PrerequisiteEvents = new System.Type[0];
		public IEnumerable<string> PrerequisiteEventIds = new string[0];

		public override string ToString()
		{
			var type = this.GetType();

			var res = type.Name;

			// GetFields returns public fields, inherited ones included, so EventId, SyncId and the
			// prerequisite lists appear in every subclass's output.
			foreach (var field in type.GetFields())
			{
				var v = field.GetValue(this);
				var iEnum = v as IEnumerable;
				// A string is an IEnumerable of char, so strings are excluded to print whole.
				// Other collections become [a, b] after Substring(2) drops the leading ", ", and
				// an empty one becomes [].
				if (iEnum != null && !(v is string))
				{
					var s = string.Empty;
					foreach (var item in iEnum)
					{
						s += Str.Format(", {0}", item);
					}
					v = Str.Format("[{0}]", s.Length >= 2 ? s.Substring(2) : string.Empty);
				}
				res += Str.Format(", {0}={1}", field.Name, v);
			}

			return res;
		}

		public virtual bool Yield
		{ get { return true; } }

		public virtual bool ResetActions
		{ get { return true; } }

		public virtual bool AutoPrequisiteHandling
		{ get { return true; } }

		protected static void RemoveKey(ref SelviTor.Utility.StrTree rawState, string key)
		{
			// The key gets a trailing '=', so "RoomIndex" targets "RoomIndex=", and the returned
			// tree replaces the caller's through ref.
			rawState = rawState.RemoveRaw(Str.Format("{0}=", key));
		}

		protected static void SetValue(ref SelviTor.Utility.StrTree rawState, string key, object value)
		{
			// A StrTree value is put in as a subtree as it is, with no string conversion.
			if (value is SelviTor.Utility.StrTree)
			{
				rawState = rawState.ReplaceRaw(Str.Format("{0}=", key), (SelviTor.Utility.StrTree)value);
			}
			else
			{
				// Enums are stored as their int value, which this unboxing allows only for
				// int-backed enums. Bools become "1" or "0" and anything else goes through
				// ToString, so a null value throws; e.g. true gives "1" and 3 gives "3".
				var valueString = value is System.Enum ? ((int)value).ToString() :
					value is bool ? (bool)value ? "1" : "0" : value.ToString();
				rawState = rawState.ReplaceRaw(Str.Format("{0}=", key), SelviTor.Utility.StrTree.CreateRaw(valueString));
			}
		}

		public virtual SelviTor.Utility.StrTree UpdateState(SelviTor.Utility.StrTree state)
		{
			var type = this.GetType();

			foreach (var f in type.GetFields())
			{
				// Only fields with BattlePropertyAttribute are written, and they go under the
				// attribute's name rather than the field's.
				if (f.IsDefined(typeof(BattlePropertyAttribute), true))
				{
					var attr = (BattlePropertyAttribute)f.GetCustomAttributes(typeof(BattlePropertyAttribute), true)[0];
					GameEvent.SetValue(ref state, attr.PropertyName, f.GetValue(this));
				}
			}

			return state;
		}
	}
}
