/*
 * Sends notifications straight through the client, either with TriggerLevelUp or with
 * SendNotification's format arguments and its array of UnityAction callbacks, then answers them by
 * tapping. Each callback appends a word to a shared list, so the list's final order shows which
 * button ran which action. Every notification is closed and waited out before the next is sent on
 * the same host.
 */
using System.Collections.Generic;
using SelviTor.Engine;
using SelviTor.Example;
using SelviTor.Tests.Start;
using UnityEngine.Events;
using Xunit;

namespace SelviTor.Tests.Screens
{
  /// <summary>
  /// The notifications as the game's screens send them (the dungeon's rewards, the rune, friend
  /// and hero screens), answered with the user's taps.
  /// </summary>
  public class NotificationTests
  {
    /// <summary>
    /// Lets 2.5 seconds of game time pass after the answering tap, then requires that no shown path
    /// still contains the notification's name. This way the next notification in the same test
    /// opens on a clear screen.
    /// </summary>
    static void Closes(GameHost host, string name)
    {
      Assert.True(host.Command("wait 2.5"));
      Assert.DoesNotContain(name, host.Show());
    }

    [Fact]
    public void LevelUpConfirmationsYesNoAndToggleOpenAnswerAndClose()
    {
      using (var host = SavedPlayer.Launch())
      {
        var client = host.Client;
        var answers = new List<string>();
        // A level-up notification carries no callbacks, so its Ok tap adds nothing to the answers.
        client.TriggerLevelUp(client.GameEngine.Metagame.Player, 1);
        Assert.True(host.Command("wait 0.5"));
        var shown = host.Show();
        Assert.Contains("NotificationPrefab_LevelUp/Content/Title: Level up!", shown);
        Assert.Contains("NotificationPrefab_LevelUp/Content/Rewards/Reward01/Description: Max Party Cost", shown);
        Assert.True(host.Command("tap NotificationPrefab_LevelUp/OkButton"));
        Closes(host, "NotificationPrefab_LevelUp");

        // The format argument 200 fills the currency button's text. That button runs the first
        // action, so "unbind" is recorded.
        client.SendNotification((NotificationDataId)"Rune.Unbind", new object[] { 200 }, new UnityAction[] { () => answers.Add("unbind"), () => answers.Add("keep") });
        Assert.True(host.Command("wait 0.5"));
        Assert.Contains("NotificationPrefab_Middle_GoldConfirmation/Content/Buttons/UseCurrencyButton/Text: Use 200", host.Show());
        Assert.True(host.Command("tap NotificationPrefab_Middle_GoldConfirmation/UseCurrencyButton"));
        Closes(host, "NotificationPrefab_Middle_GoldConfirmation");

        client.SendNotification((NotificationDataId)"IncreaseHeroLimit", null, new UnityAction[] { () => answers.Add("raise"), () => answers.Add("not raised") });
        Assert.True(host.Command("wait 0.5"));
        Assert.Contains("NotificationPrefab_Middle_GemConfirmation/Content/Description: Raise your hero limit by 5 for 10 gems?", host.Show());
        // Cancel runs the second action, "not raised". No on the yes/no prefab likewise runs the
        // second action, "kept".
        Assert.True(host.Command("tap NotificationPrefab_Middle_GemConfirmation/CancelButton"));
        Closes(host, "NotificationPrefab_Middle_GemConfirmation");

        client.SendNotification((NotificationDataId)"Friends.Remove", new object[] { "Player Two" }, new UnityAction[] { () => answers.Add("removed"), () => answers.Add("kept") });
        Assert.True(host.Command("wait 0.5"));
        Assert.Contains("NotificationPrefab_Middle_YesNo/Content/Description: Remove Player Two from your friends?", host.Show());
        Assert.True(host.Command("tap NotificationPrefab_Middle_YesNo/NoButton"));
        Closes(host, "NotificationPrefab_Middle_YesNo");

        client.SendNotification((NotificationDataId)"Friends.Full", null, new UnityAction[] { () => answers.Add("on"), () => answers.Add("off") });
        Assert.True(host.Command("wait 0.5"));
        // Switching the toggle on before Ok runs the first action, "on".
        Assert.True(host.Command("tap NotificationPrefab_Middle_Toggle/Toggle"));
        Assert.True(host.Command("tap NotificationPrefab_Middle_Toggle/OkButton"));
        Closes(host, "NotificationPrefab_Middle_Toggle");

        // Four entries in this order mean each answer ran exactly one callback, and the level-up
        // added none.
        Assert.Equal(new[] { "unbind", "not raised", "kept", "on" }, answers);
      }
    }

    [Fact]
    public void ANotificationSentAgainWhileOpenIsShownOnce()
    {
      using (var host = SavedPlayer.Launch())
      {
        var answers = new List<string>();
        host.Client.SendNotification((NotificationDataId)"Friends.Remove", new object[] { "Player Two" }, new UnityAction[] { () => answers.Add("first") });
        // The second send arrives while the first is still open.
        host.Client.SendNotification((NotificationDataId)"Friends.Remove", new object[] { "Player Three" }, new UnityAction[] { () => answers.Add("second") });
        Assert.True(host.Command("wait 0.5"));
        // Only one clone of the prefab is listed. It shows the second send's text, and Yes runs
        // only the second send's callback.
        Assert.EndsWith("notifications [NotificationPrefab_Middle_YesNo(Clone)]", host.Shown());
        Assert.Contains("Remove Player Three from your friends?", host.Show());
        Assert.True(host.Command("tap NotificationPrefab_Middle_YesNo/YesButton"));
        Closes(host, "NotificationPrefab_Middle_YesNo");
        Assert.Equal(new[] { "second" }, answers);
      }
    }
  }
}
