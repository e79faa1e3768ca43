// Stand-in for Google Play Games for Unity (GooglePlayGames.Native.PInvoke.PlatformConfiguration): the native client's platform settings, named by the game's IClientImpl; none is made here.
namespace GooglePlayGames.Native.PInvoke
{
  public class PlatformConfiguration
  {
  }
}
