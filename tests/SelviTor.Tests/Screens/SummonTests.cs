/*
 * Checks hero summoning for a saved player whose tutorial stage is set to finished, so the summon
 * button is open. The tests cover a soft summon paid with honor, two summons in one session and
 * their order in the collection grid, and a hard summon refused for lack of gems. Each test drives
 * the screens with tap commands and compares the engine's hero collection before and after.
 */
using System;
using System.Linq;
using SelviTor.Client;
using SelviTor.Engine;
using SelviTor.Example;
using SelviTor.Tests.Start;
using UnityEngine;
using Xunit;

namespace SelviTor.Tests.Screens
{
  public class SummonTests
  {
    [Fact]
    public void ASoftSummonForHonorShowsTheNewHeroOnTheResultScreenAndKeepsIt()
    {
      using (var host = SavedPlayer.LaunchFinished())
      {
        var player = host.Client.GameEngine.Metagame.Player;
        // ToList copies the collection now, so Except below yields only heroes added after this
        // point.
        var before = player.HeroCollection.CollectedHeroes.ToList();
        Assert.True(host.Command("tap MainMenuScreen/DebugButton"));
        Assert.True(host.Command("tap OptionsScreen/GiveHonorButton"));
        Assert.True(host.Command("tap OptionsScreen/CloseButton"));
        Assert.True(host.Command("tap MainNavigation/Summon"));
        Assert.True(host.Command("tap SummonScreen/SummonSoftButton"));
        Assert.Equal(ScreenType.HeroSummon, host.Screen());
        Assert.Contains("HeroSummonScreen/Content/BottomPanel/Cost: 50", host.Show());
        Assert.True(host.Command("tap HeroSummonScreen/SummonButton"));
        // Single fails if the summon added no hero or more than one.
        var hero = player.HeroCollection.CollectedHeroes.Except(before).Single();
        // Paying the cost of 50 shown above leaves no honor.
        Assert.Equal(0, player.Honor);
        // The capsule deals the hero's card; turning it over leads to the result screen.
        Assert.True(host.Command("tap HeroSummonScreen/Card/Common"));
        // Run keeps advancing the game until the result screen shows, giving up after its limit of
        // 300.
        Assert.True(host.Run(300, () => host.Screen() == ScreenType.SummonResult));
        Assert.Contains("SummonResultScreen/Content/CharacterText: " + host.Client.GameEngine.Metagame.GetHeroDescription(hero), host.Show());
        // The saved collection size has grown by one, so the hero was stored as well as added in
        // memory.
        Assert.Equal(before.Count + 1, PlayerPrefs.GetInt("PlayerIdplayer1.HeroCollectionSize"));
      }
    }

    [Fact]
    public void TwoSummonsInOneSessionAreBothListedInTheCollection()
    {
      using (var host = SavedPlayer.LaunchFinished())
      {
        var before = host.Client.GameEngine.Metagame.CollectedHeroes.ToList();
        // Honor is granted twice, one grant for each soft summon in the loop below.
        HeroScreens.Tap(host, "MainMenuScreen/DebugButton", "OptionsScreen/GiveHonorButton", "OptionsScreen/GiveHonorButton",
          "OptionsScreen/CloseButton", "MainNavigation/Summon", "SummonScreen/SummonSoftButton");
        for (int i = 0; i < 2; i++)
        {
          HeroScreens.Tap(host, "HeroSummonScreen/SummonButton", "HeroSummonScreen/Card/Common");
          Assert.True(host.Run(300, () => host.Screen() == ScreenType.SummonResult));
          // Closing the result and then the hero info returns to the summon screen for the next
          // round.
          HeroScreens.Tap(host, "SummonResultScreen/OKButton", "HeroInfoScreen/CloseButton/Button");
        }
        var summoned = host.Client.GameEngine.Metagame.CollectedHeroes.Except(before).Select(h => h.ToString());
        Assert.Equal(2, summoned.Count());
        HeroScreens.Tap(host, "HeroSummonScreen/BackButton/Button", "SummonScreen/CloseButton");
        HeroScreens.Enter(host);
        var tiles = host.Find("HeroCollectionScreen", "HeroesGrid").GetComponentsInChildren<HeroElement>().Select(e => e.Id);
        // The grid lists the four earlier heroes, then both new ones in collection order, and ends
        // with the IncreaseLimit tile.
        Assert.Equal(new[] { "h3", "h4", "h5", "h6" }.Concat(summoned).Concat(new[] { "IncreaseLimit" }), tiles);
        // No exception was recorded by the host during the whole run.
        Assert.Empty(Host.Exceptions);
      }
    }

    [Fact]
    public void ARareSummonWithoutGemsIsRefusedWithItsNotification()
    {
      using (var host = SavedPlayer.LaunchFinished())
      {
        var count = host.Client.GameEngine.Metagame.Player.HeroCollection.CollectedHeroCount;
        Assert.True(host.Command("tap MainNavigation/Summon"));
        Assert.True(host.Command("tap SummonScreen/SummonHardButton"));
        Assert.Contains("HeroSummonScreen/Content/BottomPanel/Cost: 25", host.Show());
        // A hard summon shows the gem amount and hides the honor amount.
        Assert.NotNull(host.Find("HeroSummonScreen/HardAmount"));
        Assert.Null(host.Find("HeroSummonScreen/SoftAmount"));
        Assert.True(host.Command("tap HeroSummonScreen/SummonButton"));
        Assert.Contains("NotificationPrefab_Middle/Content/Title: Not enough gems", host.Show());
        Assert.True(host.Command("tap NotificationPrefab_Middle/OkButton"));
        // The wait lets the closed notification leave before the check that it is gone.
        Assert.True(host.Command("wait 2.5"));
        Assert.DoesNotContain("Not enough gems", host.Show());
        Assert.Equal(ScreenType.HeroSummon, host.Screen());
        // The refused summon added no hero.
        Assert.Equal(count, host.Client.GameEngine.Metagame.Player.HeroCollection.CollectedHeroCount);
      }
    }
  }
}
