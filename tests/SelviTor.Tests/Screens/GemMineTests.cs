using SelviTor.Client;
using SelviTor.Tests.Start;
using UnityEngine;
using Xunit;

namespace SelviTor.Tests.Screens
{
  public class GemMineTests
  {
    [Fact]
    public void TheGemMineFillsByTheHourAndATapCollectsItsGems()
    {
      using (var host = SavedPlayer.Launch())
      {
        Assert.Matches("MainMenuScreen/GemMine/MineUI/MineTimer: +\\d+m", host.Show());
        Assert.NotNull(host.Find("MainMenuScreen/MineGems/Gem1/Loading"));
        Assert.True(host.Command("tap MainMenuScreen/DebugButton"));
        Assert.True(host.Command("tap OptionsScreen/SkipTimeButton02"));
        Assert.True(host.Command("tap OptionsScreen/SkipTimeButton02"));
        Assert.True(host.Command("tap OptionsScreen/CloseButton"));
        // The mine redraws as its timer's second (the device's clock) turns.
        Assert.True(host.Run(3000, () => host.Find("MainMenuScreen/MineGems/Gem1/Ready") != null));
        Assert.NotNull(host.Find("MainMenuScreen/MineGems/Gem2/Loading"));
        Assert.True(host.Command("tap MainMenuScreen/GemMine"));
        Assert.True(host.Run(3000, () => host.Find("MainMenuScreen/MineGems/Gem1/Loading") != null));
        Assert.Contains("PlayerInfo/Gems: 1", host.Show());
        Assert.Equal(1, PlayerPrefs.GetInt("PlayerIdplayer1.Gems"));
        Assert.Equal(0, PlayerPrefs.GetInt("PlayerIdplayer1.GemMineCount"));
        Assert.DoesNotContain("Info/Infos/", host.Show());
      }
    }

    [Fact]
    public void TappingAnEmptyGemMineShowsItsInfoUntilTheInfoIsTapped()
    {
      using (var host = SavedPlayer.Launch())
      {
        Assert.True(host.Command("tap MainMenuScreen/GemMine"));
        Assert.Contains("Info/Infos/InfoPrefab.Bottom/LayoutRight/Description: The gem mine fills by one gem an hour, up to three.", host.Show());
        Assert.Equal(0, host.Client.GameEngine.Metagame.Player.Gems);
        Assert.True(host.Command("tap InfoPrefab.Bottom"));
        Assert.DoesNotContain("Info/Infos/", host.Show());
        Assert.Equal(ScreenType.MainMenu, host.Screen());
      }
    }
  }
}
