/*
 * Treats ActorStatus and Traits as bit sets. It tests them against a mask and can list each set
 * bit as its own single-flag value. With an empty mask, HasAll is true and both HasAny and
 * LacksAny are false.
 */
using System.Collections.Generic;

namespace SelviTor.Engine
{
    public static class StatusExts
    {
        public static bool HasAny(this ActorStatus a, ActorStatus b)
        {
            return (a & b) != 0;
        }

        public static bool HasAll(this ActorStatus a, ActorStatus b)
        {
            return (a & b) == b;
        }

        /// <summary>
        /// Determines if the status set lacks any of the indicated statuses.
        /// </summary>
        /// <param name="a"> the status set, </param>
        /// <param name="b"> the set to compare to. </param>
        public static bool LacksAny(this ActorStatus a, ActorStatus b)
        {
            return (a & b) != b;
        }

        public static bool LacksAll(this ActorStatus a, ActorStatus b)
        {
            return (a & b) == 0;
        }

        /// <summary>
        /// Yields flags from the lowest bit upward. The value x &amp; -x isolates the lowest set
        /// bit, which is then cleared. Example: 0b1100 yields 0b0100 and leaves 0b1000, which is
        /// yielded next.
        /// </summary>
        public static IEnumerable<ActorStatus> Enumerate(this ActorStatus lst)
        {
            while (lst != 0)
            {
                // Get the first bit.
                ActorStatus firstBit = (ActorStatus)((int)lst & -(int)lst);

                yield return firstBit;

                lst &= ~firstBit;
            }
        }
    }

    public static class TraitExts
    {
        public static bool HasAny(this Traits a, Traits b)
        {
            return (a & b) != 0;
        }

        public static bool HasAll(this Traits a, Traits b)
        {
            return (a & b) == b;
        }

        public static bool LacksAny(this Traits a, Traits b)
        {
            return (a & b) != b;
        }

        public static bool LacksAll(this Traits a, Traits b)
        {
            return (a & b) == 0;
        }

        public static IEnumerable<Traits> Enumerate(this Traits lst)
        {
            while (lst != 0) {
                Traits firstBit = (Traits)((int)lst & -(int)lst);
                yield return firstBit;
                lst &= ~firstBit;
            }
        }
    }

}
