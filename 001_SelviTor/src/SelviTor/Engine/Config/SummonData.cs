/*
 * Summon record listing pool ids, an int chance array and a separate FirstPool id.
 */
using SelviTor.Utility;
using UnityEngine;

namespace SelviTor.Engine.Config
{
	public class SummonData
	{
		public SummonDataId Id;
		public SummonPoolDataId[] Pools;
		public int[] PoolChances;
		public SummonPoolDataId FirstPool;
	}
}
