/*
 * Checks how achievements move through their stages in a started game: an action raises
 * progression events, CollectAchievement pays the honor reward and starts the next achievement in
 * the chain, and RefreshDailies refills a daily slot only after it has been emptied.
 */
using SelviTor.Engine;
using SelviTor.Engine.Messages;
using Xunit;

namespace SelviTor.Tests.Engine
{
  public class AchievementTests
  {
    [Fact]
    public void ASummonCompletesRecruiterAndCollectingItPaysAndOpensTheNext()
    {
      using (var h = new GameHarness())
      {
        HeroTests.NewPlayer(h);
        var m = h.Metagame;
        var first = (AchievementDataId)"Recruiter01";
        var next = (AchievementDataId)"Recruiter02";
        Assert.Equal(AchievementStage.None, m.GetAchievementStage(next));

        // The 50 honor goes on the soft summon; honor later equals the reward alone, which holds
        // only if the summon spent all 50.
        h.Game.Cheater.GiveHonor(50);
        h.Game.SummonHero(SummonType.Soft);
        Assert.True(h.Until<AchievementProgressionEvent>(e => e.AchievementDataId.Equals(first)).Completed);
        Assert.Equal(AchievementStage.Completed, m.GetAchievementStage(first));

        h.Game.CollectAchievement(first);
        // The collected event names the successor, Recruiter02, which becomes InProgress.
        Assert.Equal(next, h.Until<AchievementCollectedEvent>().NewAchievementDataId);
        Assert.Equal(m.GetAchievementHonorReward(first), h.Player.Honor);
        Assert.Equal(AchievementStage.Collected, m.GetAchievementStage(first));
        Assert.Equal(AchievementStage.InProgress, m.GetAchievementStage(next));
        // A cumulative chain carries the progress on.
        Assert.Equal(1, m.GetAchievementProgression(next));
      }
    }

    [Fact]
    public void RefreshDailiesFillsOnlyASlotLeftEmptyByACollectedDaily()
    {
      using (var h = new GameHarness())
      {
        HeroTests.NewPlayer(h);
        var m = h.Metagame;
        var daily = m.GetAchievementInSlot(0);
        Assert.Equal(AchievementType.Daily, m.GetAchievementType(daily));
        h.Game.RefreshDailies();
        // With the slot still holding an uncollected daily, refreshing adds nothing.
        Assert.False(h.Until<DailiesRefreshedEvent>().NewDailies);

        h.Game.Cheater.CompleteAllAchievements();
        h.Game.CollectAchievement(daily);
        // A daily has no successor: the event names an empty id and slot 0 is left empty until the
        // next refresh.
        Assert.True(h.Until<AchievementCollectedEvent>().NewAchievementDataId.IsEmpty());
        Assert.True(m.GetAchievementInSlot(0).IsEmpty());

        h.Game.RefreshDailies();
        Assert.True(h.Until<DailiesRefreshedEvent>().NewDailies);
        Assert.Equal(AchievementStage.InProgress, m.GetAchievementStage(m.GetAchievementInSlot(0)));
      }
    }
  }
}
