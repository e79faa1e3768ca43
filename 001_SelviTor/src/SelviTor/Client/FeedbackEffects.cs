/*
 * Three feedback effect kinds, valued 0, 1 and 2.
 */
namespace SelviTor.Client
{
    public enum FeedbackEffects
    {
        Hit = 0,
        Critical,
        CriticalHUD
    }
}
