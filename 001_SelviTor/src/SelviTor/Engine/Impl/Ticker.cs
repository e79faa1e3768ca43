using System;

namespace SelviTor.Engine.Impl
{
    /// <summary>
    /// Counts whole intervals of rate seconds on the wall clock since the last tick. Taking the
    /// ticks moves the last tick forward by exactly that many intervals, so a partial interval
    /// carries over to the next one.
    /// </summary>
    internal class Ticker
    {
        long secondsAtLastTick;
        readonly int rate;

        internal Ticker(long secondsAtLastTick, int rate)
        {
            this.secondsAtLastTick = secondsAtLastTick;
            this.rate = rate;
        }

        static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        internal static long GetSecondsSinceEpoch()
        {
            return (long)(DateTime.UtcNow - epoch).TotalSeconds;
        }

        internal long GetSecondsAtLastTick { get { return secondsAtLastTick; } }

        /// <summary>
        /// Can lie in the past when ticks are due but not yet taken.
        /// </summary>
        internal long NextTickTime { get { return secondsAtLastTick + rate; } }

        internal int ElapsedTicks
        {
            get { return (int)Math.Max(0, (GetSecondsSinceEpoch() - secondsAtLastTick) / rate); }
        }

        /// <summary>
        /// Returns the elapsed ticks and counts them as passed.
        /// </summary>
        internal int PassTicks()
        {
            var ticks = ElapsedTicks;
            secondsAtLastTick += (long)ticks * rate;
            return ticks;
        }

        /// <summary>
        /// Starts a full interval from now and drops any ticks that were due.
        /// </summary>
        internal void Reset()
        {
            secondsAtLastTick = GetSecondsSinceEpoch();
        }

        /// <summary>
        /// Moves the last tick back, as if seconds more had passed since it.
        /// </summary>
        internal void Skip(long seconds)
        {
            secondsAtLastTick -= seconds;
        }
    }
}
