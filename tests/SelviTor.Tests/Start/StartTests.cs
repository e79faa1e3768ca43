/*
 * Starts the game from fresh temporary PlayerPrefs and backend files and checks three things: the
 * Android startup's expansion file check, a new player's creation and the reminders scheduled when
 * the game pauses. The pause test uses the saved player instead. NewHost gives each test its own
 * files under a GUID-based name, so no test sees another's saved state.
 */
using System;
using System.IO;
using System.Linq;
using Area730.Notifications;
using SelviTor.Client;
using SelviTor.Engine;
using SelviTor.Example;
using UnityEngine;
using Xunit;

namespace SelviTor.Tests.Start
{
  public class StartTests
  {
    static GameHost NewHost()
    {
      // The backend file takes the same unique name with a different extension, so the two always
      // belong together.
      var prefs = Path.Combine(Path.GetTempPath(), "selvitor-start-" + Guid.NewGuid().ToString("N") + ".json");
      return new GameHost(prefs, Path.ChangeExtension(prefs, ".backend.json"), false) { Out = TextWriter.Null };
    }

    [Fact]
    public void AndroidStartupLoadsMainWhenThePatchHoldsTheMainFilesHash()
    {
      using (var host = NewHost())
      {
        Assert.True(host.Launch());
        Assert.Equal(ScreenType.Intro, host.Screen());
        // A successful check records the size it found valid, 4096 here.
        Assert.Equal(4096, PlayerPrefs.GetInt("validobbsize"));
      }
    }

    [Fact]
    public void AndroidStartupWithAWrongHashFetchesAgainAndGivesUpAfterItsTries()
    {
      using (var host = NewHost())
      {
        var main = Path.Combine(host.ObbPath, "main.1.selvitor.obb");
        var patch = Path.Combine(host.ObbPath, "patch.1.selvitor.obb");
        var bytes = File.ReadAllBytes(main);
        // The patch holds a hash of 32 zeros, which does not match the main file, so the startup
        // rejects it.
        File.WriteAllText(patch, new string('0', 32) + "\n");
        // The startup component is added directly instead of calling Launch, so its check runs
        // frame by frame in the loop below.
        new GameObject("AndroidStartup").AddComponent<AndroidStartup>();
        // The store's download, each time the game has deleted the files and fetches them.
        int fetches = 0;
        for (int frame = 0; frame < 100; frame++)
        {
          Host.RunFrame();
          // While the main file exists, nothing happens. Once the game deletes it, the loop
          // restores both files as a store download would, and counts one fetch.
          if (File.Exists(main)) continue;
          fetches++;
          File.WriteAllBytes(main, bytes);
          File.WriteAllText(patch, new string('0', 32) + "\n");
        }
        // After four fetches the startup gives up: no client is created and no valid size is
        // stored.
        Assert.Equal(4, fetches);
        Assert.Null(host.Client);
        Assert.False(PlayerPrefs.HasKey("validobbsize"));
      }
    }

    [Fact]
    public void ANewPlayerRefusedAnEmptyNameIsNamedAndTakesTheHeroSwipedToTheMiddle()
    {
      using (var host = NewHost())
      {
        Assert.True(host.Launch());
        Assert.True(host.Command("tap IntroScreen/SkipButton/Button"));
        // The trailing space types a name of one space, which is refused, so the screen stays on
        // player creation.
        Assert.True(host.Command("type PlayerCreationScreen/PlayerNameInput "));
        Assert.True(host.Command("tap PlayerCreationScreen/AcceptButton"));
        Assert.Equal(ScreenType.PlayerCreation, host.Screen());
        Assert.True(host.Command("type PlayerCreationScreen/PlayerNameInput Mira"));
        Assert.True(host.Command("tap PlayerCreationScreen/AcceptButton"));
        Assert.True(host.Run(3000, () => host.Screen() == ScreenType.InitialHeroSelection) && host.Look());
        // The second hero, Nerida, dragged onto the first one's place.
        Assert.True(host.Command("drag InitialHeroSelectionScreen/LargePortrait#2 InitialHeroSelectionScreen/LargePortrait#1"));
        Assert.True(host.Command("tap InitialHeroSelectionScreen/OKButton"));
        Assert.True(host.Run(3000, () => host.Client.GameEngine.GetTutorialStage == TutorialStage.TutorialDungeon));
        // Player keys are prefixed with PlayerId plus the stored id.
        var player = "PlayerId" + PlayerPrefs.GetString("PlayerId");
        Assert.Equal("Mira", PlayerPrefs.GetString(player + ".Name"));
        // The first collection slot holds the hero left in the middle.
        Assert.Equal("Nerida", PlayerPrefs.GetString(player + ".HeroCollection.0.BaseHeroId"));
      }
    }

    [Fact]
    public void PausingTheGameSchedulesTheRemindersOnce()
    {
      using (var host = SavedPlayer.Launch())
      {
        host.Command("tap MainMenuScreen/DebugButton");
        host.Command("tap OptionsScreen/SpendEnergyButton");
        // A notification with id 9 is scheduled before the pause; the assertion below shows the
        // pause removes it.
        AndroidNotifications.scheduleNotification(new NotificationBuilder(9, "old", "old").build());
        Host.Pause(true);
        var player = host.Client.GameEngine.Metagame.Player;
        Assert.True(player.SecondsToEnergyFull > 0);
        var energy = AndroidNotifications.Scheduled.Single(n => n.Id == 1);
        // The energy reminder, id 1, fires when energy is full: the seconds left times 1000 ms.
        Assert.Equal(player.SecondsToEnergyFull * 1000L, energy.DelayMs);
        // Five Come back reminders at 20, 44, 92, 164 and 236 hours, at 3,600,000 ms per hour.
        Assert.Equal(new[] { 20, 44, 92, 164, 236 }.Select(h => h * 3600000L), AndroidNotifications.Scheduled.Where(n => n.Title == "Come back!").Select(n => n.DelayMs));
        Assert.DoesNotContain(AndroidNotifications.Scheduled, n => n.Id == 9);
        var count = AndroidNotifications.Scheduled.Count;
        // A second pause leaves the count unchanged, so the reminders are replaced rather than
        // added again.
        Host.Pause(true);
        Assert.Equal(count, AndroidNotifications.Scheduled.Count);
      }
    }
  }
}
