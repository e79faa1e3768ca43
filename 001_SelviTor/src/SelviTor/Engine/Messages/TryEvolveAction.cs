/*
 * Message carrying the HeroId of the hero to try evolving.
 */
namespace SelviTor.Engine.Messages
{
    public class TryEvolveAction : OOBAction
    {
        public HeroId HeroId;
    }
}
