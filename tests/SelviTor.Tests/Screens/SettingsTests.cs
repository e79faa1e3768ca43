/*
 * Mutes music and sound on the settings screen and checks that both stay muted when a new GameHost
 * is started from copies of the saved prefs and backend files. The same test checks the credits
 * and feedback buttons. A second test reopens settings several times, then checks that Exit
 * rewrites the player's saved values and asks to quit.
 */
using System;
using System.IO;
using SelviTor.Client;
using SelviTor.Example;
using SelviTor.Tests.Start;
using UnityEngine;
using Xunit;

namespace SelviTor.Tests.Screens
{
  public class SettingsTests
  {
    [Fact]
    public void MutedMusicAndSoundStayMutedAfterARestartAndFeedbackOpensAMail()
    {
      // A GUID in the temp file name keeps concurrent runs from sharing or overwriting each
      // other's copies.
      var copy = Path.Combine(Path.GetTempPath(), "selvitor-settings-" + Guid.NewGuid().ToString("N") + ".json");
      using (var host = SavedPlayer.Launch())
      {
        Assert.True(host.Command("tap MainMenuScreen/SettingsButton"));
        Assert.Equal(ScreenType.Settings, host.Screen());
        Assert.True(host.Command("tap SettingsScreen/MusicButton"));
        Assert.True(host.Command("tap SettingsScreen/SFXButton"));
        Assert.NotNull(host.Find("SettingsScreen/MusicButton/Muted"));
        Assert.Null(host.Find("SettingsScreen/SFXButton/Unmuted"));
        Assert.True(host.Command("tap SettingsScreen/CreditsButton"));
        Assert.True(host.Command("tap SettingsScreen/CloseCreditsButton"));
        Assert.True(host.Command("tap SettingsScreen/FeedbackButton"));
        // The feedback button records exactly one opened mail link in Host.OpenedUrls.
        Assert.Equal("mailto:feedback@studio.example?subject=BattleJack%20Feedback&body=", Assert.Single(Host.OpenedUrls));
        Assert.True(host.Command("tap SettingsScreen/CloseButton"));
        Assert.True(host.Run(300, () => host.Screen() == ScreenType.MainMenu));
        // A muted setting is stored as 1.
        Assert.Equal(1, PlayerPrefs.GetInt("Settings.MuteMusic"));
        Assert.Equal(1, PlayerPrefs.GetInt("Settings.MuteSFX"));
        host.End();
        // The files are copied only after End, in the state End leaves them. The backend copy
        // shares the prefs copy's name with a different extension.
        File.Copy(host.PrefsPath, copy);
        File.Copy(host.BackendPath, Path.ChangeExtension(copy, ".backend.json"));
      }
      // The second host reads the copied files, and its output is discarded through
      // TextWriter.Null.
      using (var host = new GameHost(copy, Path.ChangeExtension(copy, ".backend.json"), false) { Out = TextWriter.Null })
      {
        Assert.True(host.Launch());
        Assert.True(host.Command("tap MainMenuScreen/SettingsButton"));
        Assert.NotNull(host.Find("SettingsScreen/MusicButton/Muted"));
        Assert.NotNull(host.Find("SettingsScreen/SFXButton/Muted"));
        Assert.True(host.Command("tap SettingsScreen/MusicButton"));
        Assert.NotNull(host.Find("SettingsScreen/MusicButton/Unmuted"));
        // Unmuting writes 0 back to the key.
        Assert.Equal(0, PlayerPrefs.GetInt("Settings.MuteMusic"));
      }
    }

    [Fact]
    public void SettingsOpenedAgainCloseWithTheirOneCloseActionAndExitSavesAndQuits()
    {
      using (var host = SavedPlayer.Launch())
      {
        // Two rounds check that settings reopened after a close still close with one tap and leave
        // no close button behind.
        for (int i = 0; i < 2; i++)
        {
          Assert.True(host.Command("tap MainMenuScreen/SettingsButton"));
          Assert.Equal(ScreenType.Settings, host.Screen());
          Assert.True(host.Command("tap SettingsScreen/CloseButton"));
          Assert.True(host.Run(300, () => host.Screen() == ScreenType.MainMenu));
          Assert.Null(host.Find("SettingsScreen/CloseButton"));
        }
        Assert.True(host.Command("tap MainMenuScreen/SettingsButton"));
        // The gold key is deleted before Exit, so finding 150 again proves that Exit saved the
        // player before requesting the quit.
        PlayerPrefs.DeleteKey("PlayerIdplayer1.Gold");
        Assert.True(host.Command("tap SettingsScreen/ExitButton"));
        Assert.True(Host.QuitRequested);
        Assert.Equal(150, PlayerPrefs.GetInt("PlayerIdplayer1.Gold"));
      }
    }
  }
}
