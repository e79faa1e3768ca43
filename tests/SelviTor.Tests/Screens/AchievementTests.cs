/*
 * Drives the client's Achievements window on a player launched from a save, using text commands
 * such as "tap <path>". A command returns false when there is nothing to tap. Each check reads the
 * text dump from Show, with Rows picking the row fields, alongside the engine's Metagame and
 * PlayerPrefs. The row names and progress values asserted here depend on that saved player.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using SelviTor.Client;
using SelviTor.Engine;
using SelviTor.Tests.Start;
using UnityEngine;
using Xunit;

namespace SelviTor.Tests.Screens
{
  /// <summary>
  /// Achievements, a window over the saved player's main menu: the dailies Hunter (2/5) and Gem
  /// Splurge, then the quests, Guardian I (2/2, completed) third.
  /// </summary>
  public class AchievementTests
  {
    /// <summary>The names and progressions of the rows, in the order shown.</summary>
    static string[] Rows(string shown, string field)
    {
      // For each dump line on an AchievementListItem with this field, the text after the first ":
      // " is kept. For example, ".../AchievementListItem/Name: Hunter" gives "Hunter". The rows
      // keep the order of the dump.
      return shown.Split('\n').Where(l => l.Contains("/AchievementListItem/" + field + ": ")).Select(l => l.Substring(l.IndexOf(": ") + 2).Trim()).ToArray();
    }

    [Fact]
    public void AchievementsShowProgressPayACompletedOneAndRefreshFillsAnEmptiedDaily()
    {
      using (var host = SavedPlayer.Launch())
      {
        var player = host.Client.GameEngine.Metagame.Player;
        var metagame = host.Client.GameEngine.Metagame;
        Assert.True(host.Command("tap MainMenuScreen/AchievementButton"));
        Assert.Equal("screen MainMenu; overlays [MainNavigation, PlayerInfo]; window Achievements", host.Shown());
        var shown = host.Show();
        Assert.Equal(new[] { "Hunter", "Gem Splurge", "Guardian I", "Collector I" }, Rows(shown, "Name").Take(4));
        Assert.Equal(new[] { "2/5", "0/25", "2/2", "1/1" }, Rows(shown, "Completion/Progression").Take(4));
        // The timer counts down to the next UTC midnight.
        var timer = Regex.Match(shown, @"DailyRefreshTimer: All daily quests refresh in (\d\d):(\d\d):(\d\d)");
        var left = DateTime.UtcNow.Date.AddDays(1) - DateTime.UtcNow;
        // The hh:mm:ss is turned into seconds, so 01:02:03 gives 3723. This must fall from 5
        // seconds under to 1 second over the time left, measured after the dump was taken.
        Assert.InRange(int.Parse(timer.Groups[1].Value) * 3600 + int.Parse(timer.Groups[2].Value) * 60 + int.Parse(timer.Groups[3].Value), (int)left.TotalSeconds - 5, (int)left.TotalSeconds + 1);

        // Guardian I pays 5 gems; Guardian II takes its row.
        var gems = player.Gems;
        // Row numbers after # start at 1, so #3 is the third row, Guardian I, while Rows indexes
        // from 0.
        Assert.True(host.Command("tap AchievementListItem#3/CollectButton"));
        Assert.Equal(gems + 5, player.Gems);
        // Collecting writes the Collected stage to PlayerPrefs.
        Assert.Equal((int)AchievementStage.Collected, PlayerPrefs.GetInt("Achievements.Guardian01.Stage"));
        shown = host.Show();
        Assert.Contains("PlayerInfo/Gems: " + player.Gems, shown);
        Assert.Equal("Guardian II", Rows(shown, "Name")[2]);
        // Guardian II starts with the same progress of 2 that completed Guardian I.
        Assert.Equal("2/5", Rows(shown, "Completion/Progression")[2]);
        Assert.True(host.Command("tap AchievementsScreen/BackButton/Button"));
        Assert.Equal("screen MainMenu; overlays [MainNavigation, PlayerInfo]", host.Shown());

        // The daily Hunter, completed by the cheat and collected, pays 20 honor and leaves its slot
        // empty until the refresh button draws a new daily.
        Assert.True(host.Command("tap MainMenuScreen/DebugButton"));
        // The options screen cheat completes every achievement, including the daily Hunter.
        Assert.True(host.Command("tap OptionsScreen/CompleteAllAchievementsButton"));
        Assert.True(host.Command("tap OptionsScreen/CloseButton"));
        Assert.True(host.Command("tap MainMenuScreen/AchievementButton"));
        var honor = player.Honor;
        Assert.True(host.Command("tap AchievementListItem#1/CollectButton"));
        Assert.Equal(honor + 20, player.Honor);
        // The collected daily leaves slot 0 empty, and Gem Splurge moves up into the first row
        // shown.
        Assert.True(metagame.GetAchievementInSlot(0).IsEmpty());
        shown = host.Show();
        Assert.Contains("PlayerInfo/Honor: " + player.Honor, shown);
        Assert.Equal("Gem Splurge", Rows(shown, "Name")[0]);
        Assert.True(host.Command("tap AchievementsScreen/RefreshButton"));
        var daily = metagame.GetAchievementInSlot(0);
        Assert.False(daily.IsEmpty());
        Assert.Equal(metagame.GetAchievementName(daily), Rows(host.Show(), "Name")[0]);
        // The daily drawn by the refresh is saved under the slot's key.
        Assert.Equal((string)daily, PlayerPrefs.GetString("Achievements.DailySlot0"));
      }
    }

    [Fact]
    public void AnAchievementInADungeonLeadsToTheMapOrTravelsToOneOfItsDungeons()
    {
      using (var host = SavedPlayer.Launch())
      {
        Assert.True(host.Command("tap MainMenuScreen/AchievementButton"));
        Assert.Equal("Hunter", Rows(host.Show(), "Name")[0]);
        // Hunter has a map button, and tapping it opens the map screen.
        Assert.True(host.Command("tap AchievementListItem#1/MapButton"));
        Assert.Equal(ScreenType.Map, host.Screen());

        // Collector II, after Collector I is collected, names its dungeons: the travel button lists them.
        Assert.True(host.Command("tap MapScreen/BackButton/Button"));
        Assert.True(host.Command("tap MainMenuScreen/AchievementButton"));
        Assert.True(host.Command("tap AchievementListItem#4/CollectButton"));
        Assert.Equal("Collector II", Rows(host.Show(), "Name")[3]);
        // Collector II has no map button, so the command finds nothing to tap.
        Assert.False(host.Command("tap AchievementListItem#4/MapButton"));
        Assert.True(host.Command("tap AchievementListItem#4/TravelButton"));
        var shown = host.Show();
        Assert.Contains("DungeonPanel/DungeonList/ListContent/DungeonListContent/DungeonListItem/Name: Ember Woods", shown);
        Assert.Contains("DungeonPanel/DungeonList/ListContent/DungeonListContent/DungeonListItem/Name: Sunken Halls", shown);
        // The second dungeon in the list is Sunken Halls, and the map opens on its info panel.
        Assert.True(host.Command("tap DungeonPanel/DungeonListItem#2"));
        Assert.Equal(ScreenType.Map, host.Screen());
        Assert.Contains("DungeonInfo/Content/DungeonName: Sunken Halls", host.Show());
      }
    }

    [Fact]
    public void AQuestInProgressOffersNoCollectAndRefreshKeepsFullDailySlots()
    {
      using (var host = SavedPlayer.Launch())
      {
        var player = host.Client.GameEngine.Metagame.Player;
        var metagame = host.Client.GameEngine.Metagame;
        Assert.True(host.Command("tap MainMenuScreen/AchievementButton"));
        var honor = player.Honor;
        // A quest in progress has no collect button, so the tap fails and no honor is paid.
        Assert.False(host.Command("tap AchievementListItem#1/CollectButton"));
        Assert.Equal(honor, player.Honor);
        var dailies = new[] { metagame.GetAchievementInSlot(0), metagame.GetAchievementInSlot(1) };
        Assert.True(host.Command("tap AchievementsScreen/RefreshButton"));
        // Both daily slots are full, so the refresh keeps the same dailies.
        Assert.Equal(dailies, new[] { metagame.GetAchievementInSlot(0), metagame.GetAchievementInSlot(1) });
        Assert.Equal(new[] { "Hunter", "Gem Splurge" }, Rows(host.Show(), "Name").Take(2));
        // No exception was recorded by the host during the whole test.
        Assert.Empty(Host.Exceptions);
      }
    }
  }
}
