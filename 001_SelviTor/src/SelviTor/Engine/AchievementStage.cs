/*
 * Achievement progress stages with explicit values 0 through 3, None first.
 */
namespace SelviTor.Engine
{
    public enum AchievementStage
    {
        None = 0,
        InProgress = 1,
        Completed = 2,
        Collected = 3
    }
}
