using System;
using SelviTor.Engine;
using SelviTor.Engine.Impl;
using SelviTor.Engine.Messages;
using UnityEngine;
using Xunit;

namespace SelviTor.Tests.Engine
{
  /// <summary>
  /// Time passes through the skip-time cheat of the options screen, or, for a returning player,
  /// through the time since the save.
  /// </summary>
  public class TickerTests
  {
    /// <summary>
    /// The tutorial won takes the player to rank 2, where the gem mine opens.
    /// </summary>
    static void RankTwoPlayer(GameHarness h)
    {
      HeroTests.NewPlayer(h);
      h.Game.StartTutorial();
      h.PlayDungeon(b => { h.Game.Cheater.BattleCheater.WinRoom(); return true; });
      h.Drain();
      Assert.Equal(h.Metagame.GetGemMineUnlockRank(), h.Player.Level);
    }

    [Fact]
    public void EnergyRegeneratesUpToTheMaxWhileTheLockedGemMineStaysEmpty()
    {
      using (var h = new GameHarness())
      {
        HeroTests.NewPlayer(h);
        h.Game.Cheater.SpendEnergy();
        h.Game.Cheater.SkipTime(3 * SelviTorGame.SECONDS_PER_ENERGY);
        var gained = h.Until<PlayerEnergyChangedEvent>();
        Assert.Equal(3, gained.NewEnergy);
        Assert.Equal(3, gained.EnergyGiven);
        h.Game.Cheater.SkipTime(100 * SelviTorGame.SECONDS_PER_ENERGY);
        Assert.Equal(h.Player.CurrentPlayerProgressionData.MaxEnergy, h.Until<PlayerEnergyChangedEvent>().NewEnergy);
        h.Drain();
        Assert.DoesNotContain(h.Events, e => e is GemMineChangedEvent);
        Assert.Equal(0, h.Player.GemMineCount);
      }
    }

    [Fact]
    public void TheGemMineFillsUpToItsCapAndCollectingEmptiesIt()
    {
      using (var h = new GameHarness())
      {
        RankTwoPlayer(h);
        var gems = h.Player.Gems;
        h.Game.Cheater.SkipTime(2 * h.Game.GemMineTickRate);
        var mined = h.Until<GemMineChangedEvent>();
        Assert.Equal(2, mined.Gems);
        Assert.Equal(2, mined.GemsGiven);
        h.Game.Cheater.SkipTime(5 * h.Game.GemMineTickRate);
        Assert.Equal(h.Player.GemMineMax, h.Until<GemMineChangedEvent>().Gems);

        h.Game.CollectGemMine();
        Assert.Equal(h.Player.GemMineMax, h.Until<GemMineCollectedEvent>().CollectedGems);
        Assert.Equal(gems + h.Player.GemMineMax, h.Player.Gems);
        Assert.Equal(0, h.Player.GemMineCount);
        // Collected from a full mine, the next gem is a whole interval away.
        Assert.InRange(h.Player.SecondsToNextGemMineGain, h.Game.GemMineTickRate - 1, h.Game.GemMineTickRate);
      }
    }

    [Fact]
    public void AReturningPlayerCatchesUpTheTimeOffline()
    {
      const int offline = 5400;
      string prefs;
      GameServer.Stub.GameServer server;
      using (var h = new GameHarness())
      {
        RankTwoPlayer(h);
        h.Game.Cheater.SpendEnergy();
        // What the client does on quitting.
        h.Player.SavePlayer();
        prefs = h.PrefsPath;
        server = h.Server;
      }
      using (var h = new GameHarness(prefs, server))
      {
        // As if the save was made `offline` seconds ago.
        var playerId = PlayerPrefs.GetString("PlayerId");
        PlayerPrefs.SetString("PlayerId" + playerId + ".DateTime", DateTime.UtcNow.AddSeconds(-offline).ToString());
        var lastTick = long.Parse(PlayerPrefs.GetString("GemMineTicker.SecondsAtLastTick"));
        PlayerPrefs.SetString("GemMineTicker.SecondsAtLastTick", (lastTick - offline).ToString());

        h.Start();
        h.Drain();
        Assert.Equal(offline / SelviTorGame.SECONDS_PER_ENERGY, h.Player.Energy);
        Assert.Equal(offline / h.Game.GemMineTickRate, h.Player.GemMineCount);
      }
    }
  }
}
