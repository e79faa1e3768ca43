/*
 * Message carrying a FriendId and a HeroId for adding a reinforcement.
 */
namespace SelviTor.Engine.Messages
{
    public class AddReinforcementAction : OOBAction
    {
        public FriendId FriendId;
        public HeroId HeroId;
    }
}
