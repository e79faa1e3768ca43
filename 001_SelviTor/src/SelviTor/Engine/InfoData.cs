/*
 * Serializable info record: an id, plain and formatted descriptions, extra descriptions by key, a
 * position and a custom-prefab flag.
 */
using System;
using System.Collections.Generic;

namespace SelviTor.Engine {
	[Serializable]
	public class InfoData {
		public InfoDataId Id;
		public string Description;
		public string FormatedDescription;
		public Dictionary<string, string> AdditionalDescriptions;
		public InfoPosition InfoPosition;
		public bool HasCustomPrefab;
		public InfoData() {
		}

		/// <summary>
		/// Sets only the description and position. The id, the dictionary and the other fields stay
		/// null or false.
		/// </summary>
		public InfoData(string description, InfoPosition position) {
			this.Description = description;
			this.InfoPosition = position;
		}
	}
}
