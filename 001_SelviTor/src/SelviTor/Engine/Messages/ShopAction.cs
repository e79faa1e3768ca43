/*
 * Shop messages: buying a gem pack by ShopDataId, buying full energy with Callbacks and
 * CancelCallbacks delegate arrays, and increasing the hero limit.
 */
using System;

namespace SelviTor.Engine.Messages
{
    public class ShopAction : OOBAction
    {
    }

    public class BuyGemPackAction : ShopAction
    {
        public ShopDataId PackId;
    }

    public class BuyFullEnergyAction : ShopAction
    {
        public System.Action[] Callbacks;
        public System.Action[] CancelCallbacks;
    }

    public class IncreaseHeroLimitAction: ShopAction
    {
    }
}
