using System.Linq;
using SelviTor.Client;
using SelviTor.Example;
using SelviTor.Tests.Start;
using UnityEngine;
using Xunit;

namespace SelviTor.Tests.Screens
{
  /// <summary>
  /// The hero menu's screens from the saved player's main menu (Heroes, then the collection's
  /// buttons): fusion, evolve and runes; its heroes are h3 Pyra, h4 Nerida and h5 Sylvan (the party)
  /// and h6 Sprout, all at level 1, with 150 gold.
  /// </summary>
  public class HeroUpgradeTests
  {
    /// <summary>The path of the hero's card in the hero menu's list.</summary>
    static string Card(GameHost host, string heroId)
    {
      var list = host.Find("HeroMenuScreen", "HeroesContent").transform;
      return "HeroMenuScreen/" + list.GetComponentsInChildren<HeroElement>().First(e => e.HeroId.ToString() == heroId).name;
    }

    static void Taps(GameHost host, params string[] commands)
    {
      foreach (var command in commands)
        Assert.True(host.Command(command), command);
    }

    /// <summary>Nerida the target, Sylvan (a party member: the player says yes) the material.</summary>
    static void ChooseFusion(GameHost host)
    {
      Taps(host, "tap MainNavigation/Heroes", "tap HeroCollectionScreen/Fuse");
      Assert.Equal(ScreenType.HeroFusion, host.Screen());
      Taps(host, "drag " + Card(host, "h4") + " HeroFusionScreen/TargetHero");
      Assert.Contains("HeroFusionScreen/TargetInfo/HeroLevel: Level 1/10", host.Show());
      Taps(host, "drag " + Card(host, "h5") + " HeroFusionScreen/Sacrifices");
      Assert.Contains("Title: Party member", host.Show());
      Taps(host, "tap NotificationPrefab_Middle_YesNo/YesButton");
      Assert.Contains("HeroFusionScreen/SacrificeInfo/Gold: 200", host.Show());
    }

    [Fact]
    public void FusionLevelsTheTargetUpAndItsResultShowsTheLevelAndExperienceGained()
    {
      using (var host = SavedPlayer.Launch())
      {
        var metagame = host.Client.GameEngine.Metagame;
        Taps(host, "tap MainMenuScreen/DebugButton", "tap OptionsScreen/GiveGoldButton", "tap OptionsScreen/CloseButton");
        ChooseFusion(host);
        Taps(host, "tap HeroFusionScreen/FusionButton", "wait 14");
        Assert.Equal(ScreenType.HeroFusionResult, host.Screen());
        var level = metagame.GetHeroLevel((SelviTor.Engine.HeroId)"h4");
        Assert.True(level > 1);
        var shown = host.Show();
        Assert.Contains("HeroFusionResultScreen/FusionInfo/Level: Level " + level + "/10", shown);
        // Sylvan's 80 fusion experience, half again for the shared element, times the success multiplier.
        Assert.Contains(new[] { "120", "180", "240" }, x => shown.Contains("HeroPanel/GainedExperience: " + x));
        Assert.Equal(new[] { "h3", "h4", "h6" }, metagame.Player.HeroCollection.CollectedHeroes.Select(h => h.ToString()));
        Assert.Equal(10150 - 200, PlayerPrefs.GetInt("PlayerIdplayer1.Gold"));
        Assert.Equal(3, PlayerPrefs.GetInt("PlayerIdplayer1.HeroCollectionSize"));
        Assert.Equal(level, PlayerPrefs.GetInt("PlayerIdplayer1.HeroCollection.1.Level"));
        Taps(host, "tap HeroFusionResultScreen/OKButton/Button");
        Assert.Equal(ScreenType.HeroFusion, host.Screen());
        Assert.Contains("HeroFusionScreen/TargetInfo/HeroLevel: Level " + level + "/10", host.Show());
      }
    }

    [Fact]
    public void FusionWithoutTheGoldIsRefused()
    {
      using (var host = SavedPlayer.Launch())
      {
        ChooseFusion(host);
        Taps(host, "tap HeroFusionScreen/FusionButton");
        var shown = host.Show();
        Assert.Contains("Title: Fusion: not enough gold", shown);
        Assert.Contains("Description: Fusion needs 50 more gold.", shown);
        Assert.Equal(ScreenType.HeroFusion, host.Screen());
        Assert.Equal(4, host.Client.GameEngine.Metagame.Player.HeroCollection.CollectedHeroCount);
        Assert.Equal(150, PlayerPrefs.GetInt("PlayerIdplayer1.Gold"));
      }
    }
  }
}
