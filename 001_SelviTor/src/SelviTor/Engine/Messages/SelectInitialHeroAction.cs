
/*
 * Message type derived from OOBAction carrying a single HeroDataId value.
 */
namespace SelviTor.Engine.Messages
{
	public class SelectInitialHeroAction : OOBAction
	{
		public HeroDataId HeroDataId;
	}
}
