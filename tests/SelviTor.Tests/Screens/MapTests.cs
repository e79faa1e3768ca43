/*
 * Drives the quest flow of a launched saved-player game through tapped paths and checks the screen
 * type, the shown text and the metagame state after each step. ToReinforcements is the shared
 * route from the main menu to the reinforcement screen, and the reinforcement tests also use it.
 * Each test gets its own host inside a using block, so no test sees another's taps or spent
 * energy. Every Command result is asserted, so a path that cannot be tapped stops the test at that
 * step rather than at a later check.
 */
using SelviTor.Client;
using SelviTor.Engine;
using SelviTor.Example;
using SelviTor.Tests.Start;
using Xunit;

namespace SelviTor.Tests.Screens
{
  public class MapTests
  {
    /// <summary>From the main menu through the map's first area and its dungeon (1 or 2) to the reinforcement screen.</summary>
    public static void ToReinforcements(GameHost host, int dungeon)
    {
      Assert.True(host.Command("tap MainMenuScreen/QuestButton"));
      Assert.True(host.Command("tap MapScreen/Area1"));
      Assert.True(host.Command("tap DungeonListItem#" + dungeon));
      Assert.True(host.Command("tap DungeonInfo/OKButton/Button"));
      Assert.True(host.Command("tap BattlePreparationScreen/OKButton/Button"));
      Assert.Equal(ScreenType.Reinforcements, host.Screen());
    }

    [Fact]
    public void ADungeonChosenOnTheMapIsEnteredThroughPartyAndReinforcementsForItsEnergy()
    {
      using (var host = SavedPlayer.Launch())
      {
        var player = host.Client.GameEngine.Metagame.Player;
        // Energy is read before any tap so the cost can be checked as a difference rather than as
        // a fixed total.
        var energy = player.Energy;
        Assert.True(host.Command("tap MainMenuScreen/QuestButton"));
        Assert.True(host.Command("tap MapScreen/Area1"));
        // The cost of 4 is shown on the list entry and again on the reinforcement screen, and it
        // is the same amount taken from the player.
        Assert.Contains("DungeonListItem/EnergyCost: 4", host.Show());
        Assert.True(host.Command("tap DungeonListItem#2"));
        Assert.Contains("DungeonInfo/Content/DungeonName: Sunken Halls", host.Show());
        Assert.True(host.Command("tap DungeonInfo/OKButton/Button"));
        Assert.Equal(ScreenType.BattlePreparation, host.Screen());
        Assert.True(host.Command("tap BattlePreparationScreen/OKButton/Button"));
        Assert.Contains("ReinforcementsScreen/EnergyCost: 4", host.Show());
        Assert.True(host.Command("tap ReinforcementsScreen/QuestButton/Button"));
        // Run keeps stepping the game until the battle screen is current, with 600 as its limit,
        // and it fails if that limit is reached.
        Assert.True(host.Run(600, () => host.Screen() == ScreenType.Battle));
        // Energy only drops once the battle has started. The saved player's bar shows 27 in the
        // player info tests, so 27 becomes 23 here.
        Assert.Equal(energy - 4, player.Energy);
        Assert.Equal((DungeonId)"Dungeon02", host.Client.GameEngine.Metagame.CurrentDungeonData.Id);
      }
    }

    [Fact]
    public void ALockedAreaListsNoDungeonsAndTooLittleEnergyOffersTheRefill()
    {
      using (var host = SavedPlayer.Launch())
      {
        // Spending the energy first sets the player to 0, so the later quest tap cannot be paid
        // for.
        Assert.True(host.Command("tap MainMenuScreen/DebugButton"));
        Assert.True(host.Command("tap OptionsScreen/SpendEnergyButton"));
        Assert.True(host.Command("tap OptionsScreen/CloseButton"));
        Assert.True(host.Command("tap MainMenuScreen/QuestButton"));
        Assert.True(host.Command("tap MapScreen/Area2"));
        // Area2 is locked, so no area name appears, and Back returns to the main menu where
        // ToReinforcements must start.
        Assert.DoesNotContain("AreaName", host.Show());
        Assert.True(host.Command("tap MapScreen/BackButton/Button"));
        ToReinforcements(host, 1);
        Assert.True(host.Command("tap ReinforcementsScreen/QuestButton/Button"));
        // With 0 energy the quest tap does not enter battle and offers the gem refill instead.
        Assert.Contains("Content/Title: Not enough energy", host.Show());
        // Without gems the refill is refused too.
        Assert.True(host.Command("tap NotificationPrefab_Middle_GemConfirmation/UseCurrencyButton"));
        Assert.Contains("NotificationPrefab_Middle/Content/Title: Not enough gems", host.Show());
        // Both refusals leave energy at 0 and keep the player on the reinforcement screen.
        Assert.Equal(0, host.Client.GameEngine.Metagame.Player.Energy);
        Assert.Equal(ScreenType.Reinforcements, host.Screen());
      }
    }

    [Fact]
    public void TheDropdownListsTheDifficultiesAndRefusesALockedOne()
    {
      using (var host = SavedPlayer.Launch())
      {
        Assert.True(host.Command("tap MainMenuScreen/QuestButton"));
        Assert.True(host.Command("tap MapScreen/Area1"));
        Assert.True(host.Command("tap DifficultySelector/Dropdown"));
        Assert.Contains("Dropdown/Dropdown List/Item/Item Label: Nightmare", host.Show());
        // Nightmare opens once the area is cleared.
        Assert.True(host.Command("tap Dropdown List/Item#2"));
        Assert.Contains("Nightmare dungeons open once every dungeon of the area is cleared.", host.Show());
        // After the refusal the dropdown list is closed, its value is still 0, and no Nightmare
        // dungeon name is listed.
        Assert.Null(host.Find("Dropdown List"));
        Assert.Equal(0, host.Find("DifficultySelector/Dropdown").GetComponent<UnityEngine.UI.Dropdown>().value);
        Assert.DoesNotContain("(Nightmare)", host.Show());
      }
    }

    [Fact]
    public void BackLeavesTheMapAndContinueOpensTheLastAreaChosen()
    {
      using (var host = SavedPlayer.Launch())
      {
        Assert.True(host.Command("tap MainMenuScreen/QuestButton"));
        Assert.True(host.Command("tap MapScreen/Area1"));
        // Closing the selector hides the area name while staying on the map.
        Assert.True(host.Command("tap CloseSelectorButton/Button"));
        Assert.DoesNotContain("AreaName", host.Show());
        Assert.True(host.Command("tap MapScreen/BackButton/Button"));
        Assert.Equal(ScreenType.MainMenu, host.Screen());
        // Continue goes straight to the map with the last chosen area open. Area1 shows as
        // Greenmarch.
        Assert.True(host.Command("tap MainMenuScreen/ContinueButton"));
        Assert.Equal(ScreenType.Map, host.Screen());
        Assert.Contains("DungeonSelector/Content/AreaName: Greenmarch", host.Show());
      }
    }
  }
}
