/*
 * Delegate type for an energy timer refresh, given the affected IPlayer.
 */
using SelviTor.Engine;

namespace SelviTor.Client.Observers
{
    public delegate void EnergyTimerRefresh(IPlayer player);
}
