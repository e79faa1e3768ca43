/*
 * Checks that the player info bar on the main menu shows each change to gold, honor, gems and
 * energy, and that its experience meter opens and closes an info panel. The cheats and the gem
 * purchase are made first, and the bar is then read once the energy timer has appeared.
 */
using System.Text.RegularExpressions;
using SelviTor.Tests.Start;
using Xunit;

namespace SelviTor.Tests.Screens
{
  public class PlayerInfoTests
  {
    [Fact]
    public void ThePlayerInfoFollowsEachChangeAndItsInfoButtonOpensTheExperience()
    {
      using (var host = SavedPlayer.Launch())
      {
        var shown = host.Show();
        Assert.Contains("PlayerInfo/Level: 2", shown);
        // Energy of 27 is above the maximum of 21, so no refill timer is shown.
        Assert.Contains("PlayerInfo/Energy: 27/21", shown);
        Assert.DoesNotContain("PlayerInfo/EnergyTimer", shown);
        Assert.True(host.Command("tap MainMenuScreen/DebugButton"));
        Assert.True(host.Command("tap OptionsScreen/GiveGoldButton"));
        Assert.True(host.Command("tap OptionsScreen/GiveHonorButton"));
        Assert.True(host.Command("tap OptionsScreen/SpendEnergyButton"));
        Assert.True(host.Command("tap OptionsScreen/CloseButton"));
        Assert.True(host.Command("tap PlayerInfo/ShopButton"));
        // The first gem pack adds the 10 gems checked below.
        Assert.True(host.Command("tap ShopScreen/BuyGemsButton01"));
        Assert.True(host.Command("tap ShopScreen/CloseButton"));
        // The timers follow the device's clock, whose seconds pass while the frames run.
        Assert.True(host.Run(3000, () => host.Show().Contains("PlayerInfo/EnergyTimer")));
        shown = host.Show();
        Assert.Contains("PlayerInfo/Gold: 10150", shown);
        Assert.Contains("PlayerInfo/Honor: 50", shown);
        Assert.Contains("PlayerInfo/Gems: 10", shown);
        Assert.Contains("PlayerInfo/Energy: 0/21", shown);
        // The timer text is captured as minutes and two-digit seconds. Waiting until that exact
        // text is gone proves the timer is counting.
        var timer = Regex.Match(shown, "PlayerInfo/EnergyTimer: (\\d+:\\d\\d)").Groups[1].Value;
        Assert.NotEqual("", timer);
        Assert.True(host.Run(3000, () => !host.Show().Contains("PlayerInfo/EnergyTimer: " + timer)));
        Assert.True(host.Command("tap PlayerInfo/ExperienceMeter"));
        // The experience info shows 35 points and ends with the player id.
        Assert.Contains("Info/Infos/InfoPrefab.Bottom/LayoutRight/Description: Experience 35/", host.Show());
        Assert.Contains(". Player ID: player1", host.Show());
      }
    }

    [Fact]
    public void ASecondTapOnAnInfoButtonClosesItsInfo()
    {
      using (var host = SavedPlayer.Launch())
      {
        Assert.True(host.Command("tap PlayerInfo/ExperienceMeter"));
        Assert.Contains("Info/Infos/InfoPrefab.Bottom", host.Show());
        // The second tap on the same meter removes every info panel.
        Assert.True(host.Command("tap PlayerInfo/ExperienceMeter"));
        Assert.DoesNotContain("Info/Infos/", host.Show());
      }
    }
  }
}
