/*
 * Fusion messages: adding or removing a hero as the target or not, clearing the selection, and
 * trying the fusion with heroes to consume.
 */
namespace SelviTor.Engine.Messages {
	public class FusionAction : OOBAction {
	}

	public class TryAddToFusionAction : FusionAction {
		public HeroId HeroId;
		public bool IsTargetHero;
		public bool IgnoreParty;
		public bool ForceFail;
	}

	public class RemoveFromFusionAction : FusionAction {
		public HeroId HeroId;
		public bool IsTargetHero;
	}

	public class ClearFusionAction : FusionAction {
		/// <summary>
		/// Defaults to true, so clearing also drops the target hero unless this is set to false.
		/// </summary>
		public bool RemoveTargetHero = true;
	}

	public class TryFusionAction : FusionAction {
		public HeroId HeroId;
		public BattleHeroId[] ConsumeHeroIds;
	}
}
