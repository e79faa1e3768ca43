/*
 * Overlay bit flags, each a separate power of two, combined with bitwise OR.
 */
using System;

namespace SelviTor.Client
{
    [Flags]
    public enum OverlayTypes
    {
        /// <summary>
        /// None is the 128 bit, not 0.
        /// </summary>
        None = 128,
        PlayerInfo = 1,
        MainNavigation = 2,
        PlayerWallet = 4,
        HeroCollectionTitle = 8,
        HeroInfoTitle = 16,
        Options = 32,
        HeroSellTitle = 64,
        Loading = 256,
        Victory = 512
    }
}
