// Stand-in for the Facebook SDK for Unity (Facebook.Unity.IFacebookCallbackHandler): the base of the game's IMobileFacebookCallbackHandler; none of its callbacks is called.
namespace Facebook.Unity
{
  public interface IFacebookCallbackHandler
  {
  }
}
