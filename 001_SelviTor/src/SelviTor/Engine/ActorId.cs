/*
 * Typed string identifiers. SelvitorId wraps one non-null string, and each subclass marks what
 * kind of thing the text names, so the compiler rejects a HeroId where a RuneId is expected unless
 * it is cast. Every constructor is protected, so instances come only from the explicit string
 * casts or the static Empty fields. Equality, hashing and ToString all work on the wrapped text
 * alone, so two ids built from the same string work as the same dictionary key even when they are
 * different objects. The implicit conversion back to string lets any id be used where text is
 * needed.
 */
using System;

namespace SelviTor.Engine {
    public class SelvitorId {
		/// <summary>
		/// The wrapped text. It is set once in the constructor and is never null, which Equals,
		/// GetHashCode and IsEmpty rely on.
		/// </summary>
		protected readonly string value;

		/// <summary>
		/// Rejects null so every id carries text. An empty string is allowed, and the Empty fields
		/// use it.
		/// </summary>
		protected SelvitorId(string s) {
			if (s == null) throw new ArgumentNullException("s", "null id not allowed");
            value = s;
		}

		/// <summary>
		/// Each subclass declares its own Empty with new. SelvitorId.Empty and, say, HeroId.Empty are
		/// different objects that compare equal by value.
		/// </summary>
		public static readonly SelvitorId Empty = new SelvitorId(string.Empty);

		/// <summary>
		/// Compares the stored text with obj.ToString(). So a plain string with the same text
		/// counts as equal, and so does an id of another subclass, such as RuneId "a" against
		/// HeroId "a". obj must not be null.
		/// </summary>
		public override bool Equals(object obj) { return value == obj.ToString(); }
        /// <summary>
        /// Hashes only the text, which matches Equals, so ids from separate casts of the same
        /// string land on the same dictionary key.
        /// </summary>
        public override int GetHashCode() { return value.GetHashCode(); }

		/// <summary>
		/// Typed overload that returns false for null instead of reaching obj.ToString(). The cast
		/// to object avoids the overloaded ==, which throws on null.
		/// </summary>
		public bool Equals(SelvitorId another) {
			if ((object)another == null) return false;
			return Equals((object)another);
		}

		/// <summary>
		/// True for any id whose text is empty, not only the Empty instance. An id cast from
		/// string.Empty also counts as empty.
		/// </summary>
		public bool IsEmpty() { return value.Length == 0; }
        /// <summary>
        /// Returns the raw text, which Equals(object) reads when another id is passed in.
        /// </summary>
        public override String ToString() { return value; }

		/// <summary>
		/// Each cast builds a new object, and a null string throws ArgumentNullException from the
		/// constructor.
		/// </summary>
		public static explicit operator SelvitorId(string s) { return new SelvitorId(s); }
		/// <summary>
		/// Implicit, so an id passes straight into string parameters. A null id becomes a null
		/// string instead of throwing.
		/// </summary>
		public static implicit operator string(SelvitorId i) { return (object)i == null ? null : i.value; }
		/// <summary>
		/// Both operands must be non-null or ArgumentNullException is thrown, so test an id for
		/// null with (object)id == null, as Equals(SelvitorId) does. Otherwise the text is compared
		/// through Equals.
		/// </summary>
		public static bool operator ==(SelvitorId a, SelvitorId b) {
			if ((object)a == null || (object)b == null) throw new ArgumentNullException("a", "dont use null ids");
			return (object)a == null ? (object)b == null : a.Equals(b);
		}
		/// <summary>
		/// Goes through ==, so it also throws on a null operand.
		/// </summary>
		public static bool operator !=(SelvitorId a, SelvitorId b) { return !(a == b); }
	}

	/// <summary>
	/// Common parent of BattleHeroId and BattleMonsterId, so a BattleActorId parameter accepts
	/// either one.
	/// </summary>
	public class BattleActorId : SelvitorId {
		protected BattleActorId(string s) : base(s) { }
		/// <summary>
		/// new hides the base Empty, so BattleActorId.Empty is typed as BattleActorId. Each
		/// subclass below repeats this pattern.
		/// </summary>
		public new static readonly BattleActorId Empty = new BattleActorId(string.Empty);
		/// <summary>
		/// Returns the subclass type. A string cast to SelvitorId instead would give a base id that
		/// cannot be passed to BattleActorId parameters.
		/// </summary>
		public static explicit operator BattleActorId(string s) { return new BattleActorId(s); }
	}

	/// <summary>
	/// Derives from BattleActorId, so its own cast and Empty hide the parent's versions in turn.
	/// </summary>
	public class BattleHeroId : BattleActorId {
		protected BattleHeroId(string s) : base(s) { }
		public new static readonly BattleHeroId Empty = new BattleHeroId(string.Empty);
		public static explicit operator BattleHeroId(string s) { return new BattleHeroId(s); }
	}

	public class BattleMonsterId : BattleActorId {
		protected BattleMonsterId(string s) : base(s) { }
		public new static readonly BattleMonsterId Empty = new BattleMonsterId(string.Empty);
		public static explicit operator BattleMonsterId(string s) { return new BattleMonsterId(s); }
	}

	public class HeroId : SelvitorId {
		protected HeroId(string s) : base(s) { }
        public new static readonly HeroId Empty = new HeroId(string.Empty);
        public static explicit operator HeroId(string s) { return new HeroId(s); }
	}

	public class RuneId : SelvitorId {
		protected RuneId(string s) : base(s) { }
		public new static readonly RuneId Empty = new RuneId(string.Empty);
		public static explicit operator RuneId(string s) { return new RuneId(s); }
	}

    public class RuneShardId : SelvitorId {
		protected RuneShardId(string s) : base(s) { }
		public new static readonly RuneShardId Empty = new RuneShardId(string.Empty);
		public static explicit operator RuneShardId(string s) { return new RuneShardId(s); }
	}

	public class WorldDataId : SelvitorId {
		protected WorldDataId(string s) : base(s) { }
            public new static readonly WorldDataId Empty = new WorldDataId(string.Empty);
            public static explicit operator WorldDataId(string s) { return new WorldDataId(s); }
	}

    public class AreaDataId : SelvitorId {
		protected AreaDataId(string s) : base(s) { }
            public new static readonly AreaDataId Empty = new AreaDataId(string.Empty);
            public static explicit operator AreaDataId(string s) { return new AreaDataId(s); }
	}

    public class DungeonId : SelvitorId {
		protected DungeonId(string s) : base(s) { }
            public new static readonly DungeonId Empty = new DungeonId(string.Empty);
            public static explicit operator DungeonId(string s) { return new DungeonId(s); }
	}

	public class PlayerId : SelvitorId {
		protected PlayerId(string s) : base(s) { }
        public new static readonly PlayerId Empty = new PlayerId(string.Empty);
        public static explicit operator PlayerId(string s) { return new PlayerId(s); }
	}

	public class DeckDataId : SelvitorId {
		protected DeckDataId(string s) : base(s) { }
        public new static readonly DeckDataId Empty = new DeckDataId(string.Empty);
        public static explicit operator DeckDataId(string s) { return new DeckDataId(s); }
	}

	public class HeroDataId : SelvitorId {
		protected HeroDataId(string s) : base(s) { }
        public new static readonly HeroDataId Empty = new HeroDataId(string.Empty);
        public static explicit operator HeroDataId(string s) { return new HeroDataId(s); }
	}

	public class ItemDataId : SelvitorId {
		protected ItemDataId(string s) : base(s) { }
        public new static readonly ItemDataId Empty = new ItemDataId(string.Empty);
        public static explicit operator ItemDataId(string s) { return new ItemDataId(s); }
	}

	public class LootChanceDataId : SelvitorId {
		protected LootChanceDataId(string s) : base(s) { }
        public new static readonly LootChanceDataId Empty = new LootChanceDataId(string.Empty);
        public static explicit operator LootChanceDataId(string s) { return new LootChanceDataId(s); }
	}

	public class MonsterDataId : SelvitorId {
		protected MonsterDataId(string s) : base(s) { }
        public new static readonly MonsterDataId Empty = new MonsterDataId(string.Empty);
        public static explicit operator MonsterDataId(string s) { return new MonsterDataId(s); }
	}

	public class RoomDataId : SelvitorId {
		protected RoomDataId(string s) : base(s) { }
        public new static readonly RoomDataId Empty = new RoomDataId(string.Empty);
        public static explicit operator RoomDataId(string s) { return new RoomDataId(s); }
	}

	public class ShopDataId : SelvitorId {
		protected ShopDataId(string s) : base(s) { }
        public new static readonly ShopDataId Empty = new ShopDataId(string.Empty);
        public static explicit operator ShopDataId(string s) { return new ShopDataId(s); }
	}

	public class SkillDataId : SelvitorId {
		protected SkillDataId(string s) : base(s) { }
        public new static readonly SkillDataId Empty = new SkillDataId(string.Empty);
        public static explicit operator SkillDataId(string s) { return new SkillDataId(s); }
	}

	public class TraitDataId : SelvitorId {
		protected TraitDataId(string s) : base(s) { }
        public new static readonly TraitDataId Empty = new TraitDataId(string.Empty);
        public static explicit operator TraitDataId(string s) { return new TraitDataId(s); }
	}

	public class SummonDataId : SelvitorId {
		protected SummonDataId(string s) : base(s) { }
		public new static readonly SummonDataId Empty = new SummonDataId(string.Empty);
		public static explicit operator SummonDataId(string s) { return new SummonDataId(s); }
	}

	public class SummonPoolDataId : SelvitorId {
		protected SummonPoolDataId(string s) : base(s) { }
		public new static readonly SummonPoolDataId Empty = new SummonPoolDataId(string.Empty);
		public static explicit operator SummonPoolDataId(string s) { return new SummonPoolDataId(s); }
	}

	public class AbilityDataId : SelvitorId {
		protected AbilityDataId(string s) : base(s) { }
        public new static readonly AbilityDataId Empty = new AbilityDataId(string.Empty);
        public static explicit operator AbilityDataId(string s) { return new AbilityDataId(s); }
	}

	public class EvolveCostTrackDataId : SelvitorId {
		protected EvolveCostTrackDataId(string s) : base(s) { }
        public new static readonly EvolveCostTrackDataId Empty = new EvolveCostTrackDataId(string.Empty);
        public static explicit operator EvolveCostTrackDataId(string s) { return new EvolveCostTrackDataId(s); }
	}

	public class HeroCustomSellTrackDataId : SelvitorId {
		protected HeroCustomSellTrackDataId(string s) : base(s) { }
		public new static readonly HeroCustomSellTrackDataId Empty = new HeroCustomSellTrackDataId(string.Empty);
        public static explicit operator HeroCustomSellTrackDataId(string s) { return new HeroCustomSellTrackDataId(s); }
	}

	public class NotificationDataId : SelvitorId {
		protected NotificationDataId(string s) : base(s) { }
        public new static readonly NotificationDataId Empty = new NotificationDataId(string.Empty);
        /// <summary>
        /// A predefined id whose text is SellingPartyMember. It equals any NotificationDataId cast
        /// from that same string.
        /// </summary>
        public static readonly NotificationDataId SellingPartyMember = new NotificationDataId("SellingPartyMember");
        public static explicit operator NotificationDataId(string s) { return new NotificationDataId(s); }
	}

	public class RuneDataId : SelvitorId {
		protected RuneDataId(string s) : base(s) { }
        public new static readonly RuneDataId Empty = new RuneDataId(string.Empty);
        public static explicit operator RuneDataId(string s) { return new RuneDataId(s); }
	}

	public class RuneGlobalDataId : SelvitorId {
		protected RuneGlobalDataId(string s) : base(s) { }
        public new static readonly RuneGlobalDataId Empty = new RuneGlobalDataId(string.Empty);
        public static explicit operator RuneGlobalDataId(string s) { return new RuneGlobalDataId(s); }
	}	
	public class RuneSetDataId : SelvitorId {
		protected RuneSetDataId(string s) : base(s) { }
        public new static readonly RuneSetDataId Empty = new RuneSetDataId(string.Empty);
        public static explicit operator RuneSetDataId(string s) { return new RuneSetDataId(s); }
	}	
    /// <summary>
    /// Derives from PlayerId, so a FriendId fits wherever a PlayerId is taken. Equality still
    /// compares only text, so it equals a PlayerId with the same text.
    /// </summary>
    public class FriendId : PlayerId {
		protected FriendId(string s) : base(s) { }
        public new static readonly FriendId Empty = new FriendId(string.Empty);
        public static explicit operator FriendId(string s) { return new FriendId(s); }
	}	

     public class HeroAlignmentDataId : SelvitorId {
        protected HeroAlignmentDataId(string s) : base(s) { }
        public new static readonly HeroAlignmentDataId Empty = new HeroAlignmentDataId(string.Empty);
        public static explicit operator HeroAlignmentDataId(string s) { return new HeroAlignmentDataId(s); }
    }

    public class TutorialSlideDataId : SelvitorId {
		protected TutorialSlideDataId(string s) : base(s) { }
		public new static readonly TutorialSlideDataId Empty = new TutorialSlideDataId(string.Empty);
		public static explicit operator TutorialSlideDataId(string s) { return new TutorialSlideDataId(s); }
	}

	public class AchievementDataId : SelvitorId {
		protected AchievementDataId(string s) : base(s) { }
		public new static readonly AchievementDataId Empty = new AchievementDataId(string.Empty);
		public static explicit operator AchievementDataId(string s) { return new AchievementDataId(s); }
	}

	public class EventDataId : SelvitorId {
		protected EventDataId(string s) : base(s) { }
		public new static readonly EventDataId Empty = new EventDataId(string.Empty);
		public static explicit operator EventDataId(string s) { return new EventDataId(s); }
	}

	public class InfoDataId : SelvitorId {
		protected InfoDataId(string s) : base(s) { }
		public new static readonly InfoDataId Empty = new InfoDataId(string.Empty);
		public static explicit operator InfoDataId(string s) { return new InfoDataId(s); }
	}

	public class TipDataId : SelvitorId {
		protected TipDataId(string s) : base(s) { }
		public new static readonly TipDataId Empty = new TipDataId(string.Empty);
		public static explicit operator TipDataId(string s) { return new TipDataId(s); }
	}
}
