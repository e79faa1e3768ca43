/*
 * Serializable pairing of a tip id with its description text.
 */
using UnityEngine;
using System;
using SelviTor.Utility;

namespace SelviTor.Engine {
	[Serializable]
	public class TipData
	{
		public TipDataId Id;
		public string Description;
	}
}
