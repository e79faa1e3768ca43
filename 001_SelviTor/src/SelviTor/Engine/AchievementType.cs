/*
 * Achievement kinds with explicit values: Daily is 0, Persistent is 1.
 */
namespace SelviTor.Engine
{
    public enum AchievementType
    {
        Daily = 0,
        Persistent = 1
    }
}
