// Stand-in for the Facebook SDK for Unity (Facebook.Unity.AccessToken): the signed-in user's token, named by the game's result interfaces; nobody signs in here, so none is ever made.
namespace Facebook.Unity
{
  public class AccessToken
  {
  }
}
