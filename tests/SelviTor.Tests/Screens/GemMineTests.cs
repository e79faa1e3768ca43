/*
 * Checks the gem mine on the main menu. A helper fills the mine by skipping time on the debug
 * options screen and waits until the collect indicator appears. One test then collects the gems,
 * and the other taps the emptied mine to open its info panel. Results are checked on the screen
 * text, the engine's player state and PlayerPrefs.
 */
using SelviTor.Client;
using SelviTor.Example;
using SelviTor.Tests.Start;
using UnityEngine;
using Xunit;

namespace SelviTor.Tests.Screens
{
  public class GemMineTests
  {
    /// <summary>
    /// Three hours skipped on the options screen: the mine is full whatever it held at the start
    /// (it fills by the device's clock since the player was saved).
    /// </summary>
    static void FillTheMine(GameHost host)
    {
      Assert.True(host.Command("tap MainMenuScreen/DebugButton"));
      for (int i = 0; i < 6; i++)
        Assert.True(host.Command("tap OptionsScreen/SkipTimeButton02"));
      Assert.True(host.Command("tap OptionsScreen/CloseButton"));
      // The mine redraws as its timer's second (the device's clock) turns.
      Assert.True(host.Run(3000, () => host.Find("MainMenuScreen/GemMine/CollectIndicator") != null));
    }

    [Fact]
    public void AFullGemMineShowsItsGemsAndATapCollectsThem()
    {
      using (var host = SavedPlayer.Launch())
      {
        FillTheMine(host);
        Assert.NotNull(host.Find("MainMenuScreen/MineGems/Gem3/Ready"));
        Assert.DoesNotContain("MineTimer", host.Show());
        Assert.True(host.Command("tap MainMenuScreen/GemMine"));
        Assert.True(host.Run(3000, () => host.Find("MainMenuScreen/MineGems/Gem1/Loading") != null));
        // Right after collecting, the timer reads either just under an hour or a full hour
        // depending on where the clock's second falls, so both forms match.
        Assert.Matches("MainMenuScreen/GemMine/MineUI/MineTimer: +(59m|1h 0m)", host.Show());
        Assert.Contains("PlayerInfo/Gems: 3", host.Show());
        Assert.Null(host.Find("MainMenuScreen/GemMine/CollectIndicator"));
        // All 3 collected gems reach the saved gem count, and the saved mine count drops back to
        // 0.
        Assert.Equal(3, PlayerPrefs.GetInt("PlayerIdplayer1.Gems"));
        Assert.Equal(0, PlayerPrefs.GetInt("PlayerIdplayer1.GemMineCount"));
      }
    }

    [Fact]
    public void TappingAnEmptyGemMineShowsItsInfoUntilTheInfoIsTapped()
    {
      using (var host = SavedPlayer.Launch())
      {
        FillTheMine(host);
        // The first tap collects and empties the mine. The second tap, on the now empty mine,
        // opens the info panel instead.
        Assert.True(host.Command("tap MainMenuScreen/GemMine"));
        Assert.True(host.Command("tap MainMenuScreen/GemMine"));
        Assert.Contains("Info/Infos/InfoPrefab.Bottom/LayoutRight/Description: The gem mine fills by one gem an hour, up to three.", host.Show());
        // Still 3 gems: the second tap collected nothing.
        Assert.Equal(3, host.Client.GameEngine.Metagame.Player.Gems);
        Assert.True(host.Command("tap InfoPrefab.Bottom"));
        Assert.DoesNotContain("Info/Infos/", host.Show());
        Assert.Equal(ScreenType.MainMenu, host.Screen());
      }
    }
  }
}
