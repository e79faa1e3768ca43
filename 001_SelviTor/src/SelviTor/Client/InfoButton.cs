/*
 * A button that opens an info popup through the InfoClient singleton as soon as it is pressed,
 * using its InfoId, a pivot offset and optional description values; subclasses override
 * descriptionVariables to supply those values.
 */
using UnityEngine;
using UnityEngine.UI;
using SelviTor.UI;
using UnityEngine.EventSystems;
using SelviTor.Utility;
using SelviTor.Engine;

namespace SelviTor.Client
{
	public class InfoButton : Button
	{
		[HideInInspector, SerializeField]
		string infoId;
		[HideInInspector, SerializeField]
		Vector2 pivotOffset;
		public GameObject TargetObjectOverride;

		protected InfoClient InfoClient { get { return InfoClient.Instance; } }
		protected ClientHandler clientHandler { get { return InfoClient.clientHandler; } }
		protected SelviTor.Engine.IGame gameEngine { get { return InfoClient.gameEngine; } }

		[ExposeProperty]
		public string InfoId { get { return infoId; } set { infoId = value; } }

		/// <summary>
		/// A null or empty InfoId gives InfoDataId.Empty instead of being cast.
		/// </summary>
		public InfoDataId InfoDataId
		{
			get { return string.IsNullOrEmpty(InfoId) ? InfoDataId.Empty : (InfoDataId)InfoId; }
		}

		[ExposeProperty]
		public Vector2 PivotOffset { get { return pivotOffset; } set { pivotOffset = value; } }

        /// <summary>
        /// Null by default; whatever it returns is passed to InfoClient along with the popup
        /// request.
        /// </summary>
        protected virtual object[] descriptionVariables { get {
            return null; }
        }

		/// <summary>
		/// Opens on press rather than on click, once the base Button has handled the press.
		/// </summary>
		public override void OnPointerDown (PointerEventData eventData)
		{
			base.OnPointerDown (eventData);
			InstantiateInfo ();
		}

		public virtual void InstantiateInfo ()
		{
            // The popup targets TargetObjectOverride when that is set, and this button's own
            // object otherwise.
            InfoClient.InstantiateInfo(
				InfoDataId,
				TargetObjectOverride == null ? gameObject : TargetObjectOverride, pivotOffset, descriptionVariables);
		}
	}
}
