// Stand-in for the Google Play services Java binding (Com.Google.Android.Gms.Common.Api.Status): a call's result status, named by the game's Result interface; there is no Java VM here, so none is made.
namespace Com.Google.Android.Gms.Common.Api
{
  public class Status
  {
  }
}
