namespace SelviTor.Engine {

    // engine internal events

    // events return if they succeeded of failed, with reason for failure

    internal class InternalEvent
    {

        /// <summary>
        /// Engine-internal outcome record; Reason is only set when Success is false.
        /// </summary>
        internal bool Success;
        internal string Reason;
    }

    // Add Hero to Party

    class HeroToPartyIEvent : InternalEvent
    {
        internal string HeroId;
        internal int Index;

        /// <summary>
        /// Ids are plain strings here, unlike the typed ids in public messages.
        /// </summary>
        internal HeroToPartyIEvent(string heroId, int index, bool success, string reason)
        {
            HeroId = heroId;
            Index = index;

            Success = success;
            Reason = reason;
        }
    }

    // General Fusion Types

    class FusionIEvent : InternalEvent
    {
    }

    class DoFusionIEvent : FusionIEvent
    {
        internal string HeroId;
	    internal string[] ConsumeHeroIds;

        /// <summary>
        /// ConsumeHeroIds is stored as given, so changes to the caller's array show through.
        /// </summary>
        internal DoFusionIEvent(string heroId, string[] consumeHeroIds, bool success, string reason)
        {
	        HeroId = heroId;
	        ConsumeHeroIds = consumeHeroIds;

            Success = success;
            Reason = reason;
        }
    }
    

	// Add Hero to Fusion

	class AddToFusionIEvent : FusionIEvent
	{
		internal string HeroId;

		internal AddToFusionIEvent(string heroId, bool success, string reason)
		{
			HeroId = heroId;

			Success = success;
			Reason = reason;
		}
	}
	
	// Evolution (Use material heroes to evolve a card)

	class EvolveIEvent : InternalEvent
	{
		internal string HeroId;

		internal EvolveIEvent(string heroId, bool success, string reason)
		{
			HeroId = heroId;

			Success = success;
			Reason = reason;
		}
	}
}
