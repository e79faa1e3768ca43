using System.Collections.Generic;

namespace SelviTor.Engine
{
    /// <summary>
    /// Count and limit are plain ints, so callers can compare them without enumerating
    /// CollectedHeroes.
    /// </summary>
    public interface IHeroCollection
    {
        IEnumerable<HeroId> CollectedHeroes { get; }

        int CollectedHeroCount { get; }

        int CollectionLimit { get; }

        /// <summary>
        /// Works the limit out again from the saved limit increases.
        /// </summary>
        void RecalculateCapacity();
    }
}
