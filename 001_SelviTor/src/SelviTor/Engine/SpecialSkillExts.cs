/*
 * Maps single SpecialSkills values to behaviour: which ones allow a normal attack, and which
 * ActorStatus each one causes.
 */
namespace SelviTor.Engine {
	public static class SpecialSkillExts {
		/// <summary>
		/// Compares whole values, so a value combining several bits matches none of the three and
		/// gives false.
		/// </summary>
		public static bool CanDoNormalAttack(this SpecialSkills ss) {
			return ss == SpecialSkills.None || ss == SpecialSkills.DrainLife || ss == SpecialSkills.Curse;
		}

		public static ActorStatus CorrespondingActorStatus(this SpecialSkills ss) {
			switch(ss) {
				case SpecialSkills.None:
					return ActorStatus.None;
				case SpecialSkills.Stun:
					return ActorStatus.Stunned;
				case SpecialSkills.Enrage:
					return ActorStatus.Enraged;
				case SpecialSkills.Freeze:
					return ActorStatus.Frozen;
				case SpecialSkills.Curse:
					return ActorStatus.Cursed;
				// DrainLife and any unlisted or combined value fall through to None.
				default:
					return ActorStatus.None;
			}
		}
	}
}
