namespace SelviTor.Client
{
    /// <summary>
    /// The screen of type ScreenType.Capsule. It behaves as any UIScreen; the type lets callers
    /// find it with a cast.
    /// </summary>
    public class CapsuleScreen : UIScreen
    {
    }
}
