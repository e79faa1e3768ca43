/*
 * Shows a count of 1 when a summon is available. For soft summons that means a free summon or
 * honor above the soft cost; for hard summons, a free rare summon or gems above the hard cost.
 * Soft and Hard choose which kinds are checked. RefreshSelf also sets a separate "Free" animator
 * flag.
 */
using UnityEngine;
using SelviTor.Engine;

namespace SelviTor.Client
{
    public class SummonAvailableMarker : CollectableMarker
    {
        public bool Soft = true;
        public bool Hard = true;

        public override int Count
        {
            get 
            {
                int count = 0;
                if (metagame == null)
                    return count;
                // The comparison is strictly greater than, so currency equal to the cost does not
                // count. For example, honor 100 against a cost of 100 gives 0.
                if ((Soft && (metagame.Player.FreeSummons > 0 || metagame.Player.Honor > metagame.GetSummonCost(SummonType.Soft)))
                    || (Hard && (metagame.Player.FreeRareSummons > 0 || metagame.Player.Gems > metagame.GetSummonCost(SummonType.Hard))))
                {
                    count = 1;
                }
                return count;
            }
        }

        public override void RefreshSelf()
        {
 	        base.RefreshSelf();
            if (Animator != null && Animator.isActiveAndEnabled)
            {
                // "Free" is true only when an enabled kind has a free summon, regardless of how
                // much currency the player holds.
                Animator.SetBool("Free", (Soft && metagame.Player.FreeSummons > 0) || (Hard && metagame.Player.FreeRareSummons > 0));
            }
        }
    }
}
