/*
 * Drives the events flow on a launched saved player through on-screen commands, then checks both
 * the rendered screen text and the engine's metagame state. One test walks from the main menu's
 * event button, through the event and dungeon lists, party preparation and reinforcements, into
 * the battle, and checks the energy charge. The other test rewrites the saved prefs before launch
 * so that the player is below the events' rank, and checks that nothing opens.
 */
using System.IO;
using System.Text.Json.Nodes;
using SelviTor.Client;
using SelviTor.Engine;
using SelviTor.Tests.Start;
using Xunit;

namespace SelviTor.Tests.Screens
{
  public class EventTests
  {
    [Fact]
    public void TheEventsScreenListsTheEventAndEntersItsDungeonThroughPartyAndReinforcements()
    {
      using (var host = SavedPlayer.Launch())
      {
        var player = host.Client.GameEngine.Metagame.Player;
        // Read before any tap, so the final check measures the 5-energy charge against whatever
        // the save started with.
        var energy = player.Energy;
        Assert.True(host.Command("tap MainMenuScreen/EventButton"));
        Assert.Contains("EventListItem/Layouts/LayoutTopLeft/Title: Golden Week", host.Show());
        Assert.True(host.Command("tap EventListItem"));
        var shown = host.Show();
        Assert.Contains("DungeonPanel/EventInfo/Layouts/LayoutTopLeft/Title: Golden Week", shown);
        Assert.Contains("DungeonListItem/Name: Gilded Vault", shown);
        Assert.DoesNotContain("EventListItem", shown);
        Assert.True(host.Command("tap DungeonListItem"));
        Assert.Equal(ScreenType.BattlePreparation, host.Screen());
        Assert.True(host.Command("tap BattlePreparationScreen/OKButton/Button"));
        // The cost shown here is the same 5 subtracted from energy at the end, so a change to the
        // cost must update both asserts.
        Assert.Contains("ReinforcementsScreen/EnergyCost: 5", host.Show());
        Assert.True(host.Command("tap ReinforcementsScreen/QuestButton/Button"));
        // Entering the battle is not instant, so Run keeps the game going, bounded by 600, until
        // the battle screen shows; asserting the screen straight after the tap would race the
        // transition.
        Assert.True(host.Run(600, () => host.Screen() == ScreenType.Battle));
        Assert.Equal(energy - 5, player.Energy);
        Assert.Equal((DungeonId)"Event01Dungeon", host.Client.GameEngine.Metagame.CurrentDungeonData.Id);
      }
    }

    [Fact]
    public void BelowTheEventRankTheEventAndItsDungeonStayClosed()
    {
      // The saved player taken back to rank 1, below the events' rank 2 (no player past the
      // tutorial dungeon is), with the event dungeon not yet opened.
      using (var host = SavedPlayer.Launch(h =>
      {
        // The callback edits the prefs file at PrefsPath before the game reads it. Each pref is
        // stored as a [type, value] pair, so every overwrite keeps that shape.
        var prefs = JsonNode.Parse(File.ReadAllText(h.PrefsPath));
        prefs["PlayerIdplayer1.Level"] = new JsonArray("int", "1");
        prefs["PlayerIdplayer1.Experience"] = new JsonArray("int", "0");
        prefs["Event01DungeonState"] = new JsonArray("string", "Locked");
        File.WriteAllText(h.PrefsPath, prefs.ToJsonString());
      }))
      {
        // Command returns false because the button takes no tap, and the screen stays on the main
        // menu.
        Assert.False(host.Command("tap MainMenuScreen/EventButton"));
        Assert.Equal(ScreenType.MainMenu, host.Screen());
        Assert.Equal(DungeonState.Locked, host.Client.GameEngine.Metagame.GetDungeon((DungeonId)"Event01Dungeon").DungeonState);
      }
    }
  }
}
