/*
 * Config row pairing a source element and a target element with an AbilityEffectiveness value and
 * a Type string.
 */
using System;

namespace SelviTor.Engine.Config { 
	public class EffectivenessData {
		public string Type;
		public Elements SourceElement;
		public Elements TargetElement;
		public AbilityEffectiveness Effectiveness;
	}
}
