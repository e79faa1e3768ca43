/*
 * Runs each cheat of the options screen on a new player and checks the player or metagame state it
 * leaves: currencies, runes and shards, heroes and items, dungeon locks, and achievement stages.
 * The dungeon test also reloads the player from the same prefs file and server to show the unlock
 * was saved.
 */
using System.Linq;
using SelviTor.Engine;
using Xunit;

namespace SelviTor.Tests.Engine
{
  /// <summary>
  /// The cheats of the options screen, with the values its buttons pass. SkipTime and SpendEnergy
  /// drive TickerTests.
  /// </summary>
  public class CheatTests
  {
    [Fact]
    public void CurrencyCheatsGiveGoldAndHonorAndSpendAllEnergy()
    {
      using (var h = new GameHarness())
      {
        HeroTests.NewPlayer(h);
        var cheater = h.Game.Cheater;
        cheater.GiveGold(10000);
        cheater.GiveHonor(50);
        // SpendEnergy takes energy to 0, whatever the player held.
        cheater.SpendEnergy();
        Assert.Equal(10000, h.Player.Gold);
        Assert.Equal(50, h.Player.Honor);
        Assert.Equal(0, h.Player.Energy);
      }
    }

    [Fact]
    public void CollectionCheatsGiveRunesShardsHeroesAndItemsAndIgnoreUnknownIds()
    {
      using (var h = new GameHarness())
      {
        HeroTests.NewPlayer(h);
        var cheater = h.Game.Cheater;
        cheater.GiveRune();
        Assert.Single(h.Player.Runes);
        cheater.GiveRuneShards();
        // One call gives 50 shards of each of the two types.
        Assert.Equal(50, h.Player.GetRuneShardCount(RuneShardType.Rune));
        Assert.Equal(50, h.Player.GetRuneShardCount(RuneShardType.Soul));

        var heroes = h.Metagame.CollectedHeroes.Count();
        cheater.GiveHero((HeroDataId)"Solaris");
        // An unknown id adds nothing: the hero count rises by one, for Solaris only.
        cheater.GiveHero((HeroDataId)"Nobody");
        Assert.Equal(heroes + 1, h.Metagame.CollectedHeroes.Count());
        Assert.Equal("Solaris", h.Metagame.GetHeroDataId(h.Metagame.CollectedHeroes.Last()).ToString());

        cheater.GiveItem((ItemDataId)"Potion");
        cheater.GiveItem((ItemDataId)"Nothing");
        // Likewise the item list holds Potion and nothing for the unknown id.
        Assert.Equal(new[] { "Potion" }, h.Player.Items.Select(i => i.ToString()));
      }
    }

    [Fact]
    public void DungeonCheatsOpenTheNextLockedDungeonAndSaveItOrOpenAll()
    {
      using (var h = new GameHarness())
      {
        HeroTests.NewPlayer(h);
        var m = h.Metagame;
        h.Game.Cheater.UnlockNextDungeon();
        // Only the first locked dungeon opens; Dungeon03 after it stays locked.
        Assert.Equal(DungeonState.Open, m.GetDungeon((DungeonId)"Dungeon02").DungeonState);
        Assert.Equal(DungeonState.Locked, m.GetDungeon((DungeonId)"Dungeon03").DungeonState);
        h.Game.Cheater.UnlockAllDungeons();
        Assert.Equal(DungeonState.Open, m.GetDungeon((DungeonId)"Dungeon03").DungeonState);
        Assert.Equal(DungeonState.Open, m.GetDungeon((DungeonId)"Nightmare01").DungeonState);

        // A second harness on the same prefs path and server loads the saved player, so the unlock
        // survives a restart.
        using (var back = new GameHarness(h.PrefsPath, h.Server))
        {
          back.Start();
          Assert.Equal(DungeonState.Open, back.Metagame.GetDungeon((DungeonId)"Dungeon02").DungeonState);
        }
      }
    }

    [Fact]
    public void AchievementCheatsCompleteWhatIsInProgressAndResetStartsOver()
    {
      using (var h = new GameHarness())
      {
        HeroTests.NewPlayer(h);
        var m = h.Metagame;
        var first = (AchievementDataId)"Recruiter01";
        var next = (AchievementDataId)"Recruiter02";
        // Only what is in progress is completed: Recruiter02, not started yet, stays None, and the
        // daily in slot 0 becomes Completed.
        h.Game.Cheater.CompleteAllAchievements();
        Assert.Equal(AchievementStage.Completed, m.GetAchievementStage(first));
        Assert.Equal(AchievementStage.None, m.GetAchievementStage(next));
        Assert.Equal(AchievementStage.Completed, m.GetAchievementStage(m.GetAchievementInSlot(0)));

        // Reset puts Recruiter01 and the daily back to InProgress; Recruiter02 stays None.
        h.Game.Cheater.ResetAchievements();
        Assert.Equal(AchievementStage.InProgress, m.GetAchievementStage(first));
        Assert.Equal(AchievementStage.None, m.GetAchievementStage(next));
        Assert.Equal(AchievementStage.InProgress, m.GetAchievementStage(m.GetAchievementInSlot(0)));
      }
    }
  }
}
