/*
 * Message carrying a FriendId and a HeroId for removing a reinforcement.
 */
namespace SelviTor.Engine.Messages
{
    public class RemoveReinforcementAction : OOBAction
    {
        public FriendId FriendId;
        public HeroId HeroId;
    }
}
