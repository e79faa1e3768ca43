/*
 * Feedback message kinds, from Damage at 0 up to Supercharge at 5.
 */
namespace SelviTor.Client
{
    public enum FeedbackMessage
    {
        Damage = 0, 
        CriticalHit,
        ResistantHit,
        Heal,
        Overcharge,
        Supercharge,
    }
}
