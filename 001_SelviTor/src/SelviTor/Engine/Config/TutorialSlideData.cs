/*
 * Configuration for one tutorial slide: its text, prefabs, highlight and speech-bubble anchors,
 * dialogue character and expression, and how and on which screens it activates.
 */
using SelviTor.Client;

namespace SelviTor.Engine.Config
{	
	public class TutorialSlideData
	{
		public TutorialSlideDataId Id;
		public string Name;
		public string Description;
		public string PrefabId;
		/// <summary>
		/// Both links default to Empty when configuration leaves them unset.
		/// </summary>
		public TutorialSlideDataId NextSlideId = TutorialSlideDataId.Empty;
		public TutorialSlideDataId PrequisiteId = TutorialSlideDataId.Empty;
		/// <summary>
		/// Starts as an empty array rather than null, so code can loop over it without a null
		/// check.
		/// </summary>
		public HighlightAreaAnchor[] HighlightAreas = new HighlightAreaAnchor[0];
		public string SpeechBubblePrefab;
		public SpeechBubbleAnchor SpeechBubbleAnchor;
		public string DialoguePrefab;
		public DialogueCharacter DialogueCharacter;
		public DialogueCharacterExpression Expression;
		
		public TutorialSlideActivationType ActivationType;
		public string ActivationId;
		
		public bool AllowAction;
		public bool CustomTrigger;
		
		/// <summary>
		/// Both screens default to ScreenType.None.
		/// </summary>
		public ScreenType HighlightScreen = ScreenType.None;
		public ScreenType ActivationScreen = ScreenType.None;
		
	}
}
