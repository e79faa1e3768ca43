/*
 * Base ScriptableObject that stores a serialized name, hidden from the default inspector and
 * exposed through ObjectName.
 */
using UnityEngine;

namespace SelviTor.Client {
	[System.Serializable]
	public class BaseScriptable : ScriptableObject {
		[SerializeField]
		[HideInInspector]
		private string objectName;
		
		protected virtual string defaultName {
			get { return "BaseScriptable"; }
		}
		
		[ExposeProperty]
		public string ObjectName {
			// An empty stored name is replaced by defaultName on first read, so subclasses
			// overriding defaultName get their own fallback.
			get {
				if (string.IsNullOrEmpty(objectName)) {
					objectName = defaultName;
				}
				
				return objectName;
			}
			set {
				string newObjectName = value;
				if (string.IsNullOrEmpty(newObjectName)) {
					newObjectName = defaultName;
				}
				
				objectName = value;
			}
		}
	}
}
