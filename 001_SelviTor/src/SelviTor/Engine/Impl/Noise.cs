/*
 * Derives repeatable pseudo-random values from string seed paths. Each SelvitorNoise holds a seed,
 * and its indexers build child seeds from it. Value hashes the seed with SHA-1 into a uint, and
 * each seed may be read only once per process. NoiseExts builds bounded integers, weighted
 * buckets, chance tests, shuffles and picks on top of Value, drawing extra values from indexed
 * children when it needs them. ToRng turns a generator into a sequential source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace SelviTor.Engine.Impl
{
	public static class NoiseExts
	{
		public static int Below(this INoiseVal n, int max)
		{
			if (max <= 0){
				throw new InvalidOperationException($"can't generate values below {max}");
			}
			// Rejection sampling: a raw value is rejected when rounding it up to the next multiple
			// of max wraps past uint range, and a fresh value is then taken from child n[i]. For
			// example, max=10 and raw 4294967295 give diff 5, and 4294967295+5 wraps to 4, so it
			// is rejected.
			var umax = (uint)max;
			var rawVal = n.Value;
			for(int i = 0; i < 1000; ++i) {
				var diff = rawVal % umax;
				if ( (rawVal + (umax - diff)) >= rawVal ) {
					return Convert.ToInt32(diff);
				}

				rawVal = n[i].Value;
			}
			throw new InvalidOperationException("rng value got rejected 1000 times in a row. pretty awesome, huh?");
		}
		public static int Between(this INoiseVal n, int min, int max)
		{
			if (min == max){
				return min;
			}
			// The result falls in [min, max), with max excluded: min=3, max=7 gives Below(4)+3, so
			// 3..6. If max is below min, the range is negative and Below throws.
			var range = max - min;
			return n.Below(range) + min;
		}
        public static int GetBucket(this INoiseVal n, int max, params int[] counts)
        {
            var val = n.Below(max);
            int count = 0;
            // Counts are cumulative widths. With max=10 and counts 2,3, values 0-1 give 0, 2-4
            // give 1, and 5-9 fall through to counts.Length, which is 2.
            for (int i = 0; i < counts.Length; ++i) {
                count += counts[i];
                if (val < count) {
                    return i;
                }
            }
            return counts.Length;
        }
		public static bool WithPercentage(this INoiseVal n, int k)
        {
            return n.WithChanceOf(k, 100);
        }
        public static bool WithChanceOf(this INoiseVal n, int k, int max)
        {
            return n.Below(max) < k;
        }

        public static IEnumerable<int> Permutation(this INoiseVal n, int count){
            return n.Permute(Enumerable.Range(0, count));
        }
        public static IEnumerable<T> Permute<T>(this INoiseVal n, IEnumerable<T> src){
            var asArray = src.ToArray();
            // Each swap position i draws from its own child n[i], so no seed is read twice.
            for(int i = 1; i < asArray.Length; ++i){
                var swapIdx = n[i].Below(i+1);
                var aux = asArray[i];
                asArray[i] = asArray[swapIdx];
                asArray[swapIdx] = aux;
            }
            return asArray;
        }
        public static T PickOne<T>(this INoiseVal n, IEnumerable<T> src){
            var asArray = src.ToArray();
            return asArray[n.Below(asArray.Length)];
        }

        public static IRandomState ToRng(this INoiseVal n){
            return new RandomState(n);
        }
        private class RandomState : IRandomState
        {
            INoiseGen noise;
            int index;
            public RandomState(INoiseGen n){
                this.noise = n;
            }
            public INoiseVal Next()
            {
                // Yields the children noise[0], noise[1] and so on, in the order of the calls.
                return noise[index++];
            }
        }
	}
	public class SelvitorNoise : INoiseGen, INoiseVal
	{
        public static HashAlgorithm hasher = SHA1.Create();

        /// <summary>
        /// Shared by every instance, so the same seed string, reached by any path, throws on its
        /// second Value read.
        /// </summary>
        private static HashSet<string> onetimelist = new HashSet<string>();
		public SelvitorNoise(string seed){
			this.seed = seed;
		}
		string seed;

		public INoiseVal this[string s]{
			get {
				return new SelvitorNoise($"{this.seed}.{s}");
			}
		}
		public INoiseVal this[int i]{
			get {
				return new SelvitorNoise($"{this.seed}[{i}]");
			}
		}
        public uint Value
        {
            get {
                var ret = new uint[1];
                var seed = this.seed;
                if (onetimelist.Contains(seed)){
                    throw new InvalidOperationException($"requerying random val for {seed}");
                }
                onetimelist.Add(seed);
                var res = hasher.ComputeHash(Encoding.UTF8.GetBytes(seed));
                // Takes the first four hash bytes in the machine's byte order.
                Buffer.BlockCopy(res, 0, ret, 0, sizeof(UInt32));
                return ret[0];
			}
		}
    }
}
