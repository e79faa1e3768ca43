/*
 * Delegate type for refreshing player stats, given the IPlayer.
 */
using SelviTor.Engine;

namespace SelviTor.Client.Observers
{
    public delegate void PlayerStatRefresh(IPlayer player);
}
