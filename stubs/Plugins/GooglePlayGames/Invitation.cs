// Stand-in for Google Play Games for Unity (GooglePlayGames.BasicApi.Multiplayer.Invitation): a multiplayer invitation, named by the game's InvitationReceivedDelegate; none ever arrives here.
namespace GooglePlayGames.BasicApi.Multiplayer
{
  public class Invitation
  {
  }
}
