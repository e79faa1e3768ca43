/*
 * Holds one rune shard with a type and its own random state; ids come from a static counter shared
 * by all shards, giving "rs1", "rs2" and so on in creation order. GetRandomShardType picks any
 * enum value except None.
 */
using SelviTor.Utility;
using System;
using System.Linq;

namespace SelviTor.Engine.Impl {
    internal class RuneShard : IRuneShard {
        public  RuneShardId  Id   { get; private set; }
        public  RuneShardType Type { get; private set; }
        public  IRandomState  random;
        private static int nextid = 1;

        internal RuneShard( RuneShardType type, INoiseVal noise ) {
            Id = (RuneShardId) Str.Format("rs{0}", nextid++);
            Type = type;
            random = noise.ToRng();
        }

        internal RuneShardType GetRandomShardType() {
            var allowed = ( (RuneShardType[]) Enum.GetValues(typeof(RuneShardType)) ).Where( t => t != RuneShardType.None );
            var val = random.Next().PickOne( allowed );
            return val;
        }
    }
}
