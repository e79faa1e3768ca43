/*
 * Adds up, over all friends, one for each friend with collectable honor points above zero and one
 * for each friend whose status is Inviting.
 */
using UnityEngine;
using SelviTor.Engine;

namespace SelviTor.Client
{
    public class FriendTotalMarker: CollectableMarker
    {
        public override int Count
        {
            get
            {
                if (metagame == null)
                    return 0;

                int count = 0;
                // A single friend can add two. For example, a friend holding 5 collectable points
                // who is also Inviting contributes 2.
                foreach (FriendId fId in metagame.FriendIds)
                {
                    if (metagame.GetFriendCollectableHonorPoints(fId) > 0)
                        count++;

                    if (metagame.GetFriendStatus(fId) == FriendStatus.Inviting)
                        count++;
                }
                return count;
            }
        }
    }
}
