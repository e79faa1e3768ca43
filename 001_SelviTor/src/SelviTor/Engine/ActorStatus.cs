/*
 * Actor status bit flags in which each status owns one bit, from 0x1 to 0x100000, so an actor can
 * hold several statuses at once.
 */
using System;

namespace SelviTor.Engine
{
    [Flags]
    public enum ActorStatus
    {
        None = 0x0,
        Enraged = 0x1,
        Immune = 0x2,
        Shielded = 0x4,
        Stealth = 0x8,
        Frozen = 0x10,
        Stunned = 0x20,
        Poisoned = 0x40,
        Cursed = 0x80,
        Defending = 0x100,
        Delayed = 0x200,
        Corrupted = 0x400,
        Burning = 0x800,
        Dazed = 0x1000,
        Taunting = 0x2000,
        Protected = 0x4000,
        AtkBoosted = 0x8000,
        DefBoosted = 0x10000,
        RecBoosted = 0x20000,
        AtkDecreased = 0x40000,
        DefDecreased = 0x80000,
        RecDecreased = 0x100000,
        /// <summary>
        /// 0x1FFFFF sets all 21 status bits, so for example All &amp; ~Frozen gives every status
        /// except Frozen.
        /// </summary>
        All = 0x1FFFFF
    }
}
