/*
 * Checks the friends screen against a backend whose other players are created and linked by direct
 * Backend.Send calls inside the launch callback. The screen side is read by parsing the host's
 * Show text into the player names of each list, and a name is turned into the path of its row. The
 * backend side is read by asking another player's friend list for the saved player's status. Rows
 * are found by name rather than by a fixed index, so the taps hit the right player whatever order
 * a list renders in.
 */
using System.Linq;
using SelviTor.Client;
using SelviTor.Example;
using SelviTor.Tests.Start;
using Xunit;

namespace SelviTor.Tests.Screens
{
  /// <summary>
  /// Friends from the saved player's main menu ("player1" on its backend), with other players the
  /// backend stand-in made through its own calls before the game logged in: Bob and Carol invite
  /// the player, Dave took the player's leader into a dungeon (5 honor to collect), and the player
  /// has invited Erin (the call the game's invite sends, as after a dungeon with Erin's leader).
  /// </summary>
  public class FriendsTests
  {
    /// <summary>The status the other player's friend list gives the saved player.</summary>
    static string StatusSeenBy(GameHost host, string id, string name)
    {
      // Calls friendList as the other player, sending its name, rank and leader fields with the
      // request. The reply holds blank-line-separated blocks of key=value lines.
      var list = Backend.Send(host, "action", "friendList", "playerId", id, "name", name, "rank", "3", "leaderHeroData", "baseId=Pyra,level=4");
      // Picks the one block whose first line is the saved player's playerId, then the status line
      // inside it. Substring(7) drops the seven characters of "status=", so "status=3" gives "3".
      // Single throws when the saved player is absent from the list or listed twice.
      return list.Split("\n\n").Single(b => b.StartsWith("playerId=" + Backend.Me + "\n")).Split('\n').Single(l => l.StartsWith("status=")).Substring(7);
    }

    static GameHost Launch(out string bob, out string carol, out string erin)
    {
      // Out parameters can't be assigned inside a lambda, so the ids go through these locals and
      // are copied out once Launch has returned.
      string b = null, c = null, e = null;
      var host = SavedPlayer.Launch(h =>
      {
        b = Backend.NewPlayer(h, "Bob");
        c = Backend.NewPlayer(h, "Carol");
        var dave = Backend.NewPlayer(h, "Dave");
        Backend.Send(h, "action", "inviteFriend", "playerId", b, "friendId", Backend.Me);
        Backend.Send(h, "action", "inviteFriend", "playerId", c, "friendId", Backend.Me);
        Backend.Send(h, "action", "useFriend", "playerId", dave, "friendId", Backend.Me);
        e = Backend.NewPlayer(h, "Erin");
        // This request goes the other way, from the saved player to Erin, so Erin's row offers
        // Cancel instead of Accept or Deny.
        Backend.Send(h, "action", "inviteFriend", "playerId", Backend.Me, "friendId", e);
      });
      bob = b;
      carol = c;
      erin = e;
      return host;
    }

    static string[] Names(string shown, string list)
    {
      // Keeps only the PlayerName lines under the given list, matched with slashes on both sides,
      // and returns the text after the first ": " in display order. For example,
      // "FriendRequests/FriendLayout/PlayerName: Bob" gives "Bob".
      return shown.Split('\n').Where(l => l.Contains("/" + list + "/") && l.Contains("/PlayerName: ")).Select(l => l.Substring(l.IndexOf(": ") + 2).Trim()).ToArray();
    }

    /// <summary>The path of the button on that player's row of the list.</summary>
    static string Button(GameHost host, string list, string name, string button)
    {
      // Rows are addressed as FriendLayout#n counting from 1, so the name's 0-based index is
      // shifted by one. A name that isn't shown gives IndexOf -1 and so the path #0.
      return list + "/FriendLayout#" + (System.Array.IndexOf(Names(host.Show(), list), name) + 1) + "/" + button;
    }

    [Fact]
    public void PendingRequestsAreAcceptedDeniedOrCancelledHonorIsCollectedAndAFriendRemoved()
    {
      string bob, carol, erin;
      using (var host = Launch(out bob, out carol, out erin))
      {
        var player = host.Client.GameEngine.Metagame.Player;
        Assert.True(host.Command("tap MainNavigation/Friends"));
        Assert.Equal(ScreenType.Friends, host.Screen());
        var shown = host.Show();
        // Sorted before comparing, because the request rows need not follow the order the invites
        // were sent in.
        Assert.Equal(new[] { "Bob", "Carol", "Erin" }, Names(shown, "FriendRequests").OrderBy(n => n));
        Assert.Equal(new[] { "Dave" }, Names(shown, "Rewards"));
        Assert.Contains("Rewards/RewardsContent/FriendLayout/Buttons/CollectButton/HonorAmount: 5", shown);

        Assert.True(host.Command("tap " + Button(host, "FriendRequests", "Bob", "AcceptButton")));
        Assert.True(host.Command("tap " + Button(host, "FriendRequests", "Carol", "DenyButton")));
        // Deny asks for confirmation first, and Carol disappears from the list only after Yes.
        Assert.True(host.Command("tap NotificationPrefab_Middle_YesNo/YesButton"));
        Assert.Equal(new[] { "Erin" }, Names(host.Show(), "FriendRequests"));
        Assert.True(host.Command("tap " + Button(host, "FriendRequests", "Erin", "CancelButton")));
        Assert.True(host.Command("tap NotificationPrefab_Middle_YesNo/YesButton"));
        Assert.Empty(Names(host.Show(), "FriendRequests"));
        // Statuses as the other players see them: Bob, accepted, reads 3. Carol (denied) and Erin
        // (cancelled) read 4, the same value Bob reads after his removal below.
        Assert.Equal("3", StatusSeenBy(host, bob, "Bob"));
        Assert.Equal("4", StatusSeenBy(host, carol, "Carol"));
        Assert.Equal("4", StatusSeenBy(host, erin, "Erin"));

        var honor = player.Honor;
        // Rewards has a single row here, Dave's, so #1 is used directly instead of a lookup by
        // name.
        Assert.True(host.Command("tap Rewards/FriendLayout#1/CollectButton"));
        Assert.Equal(honor + 5, player.Honor);
        Assert.Empty(Names(host.Show(), "Rewards"));

        Assert.True(host.Command("tap FriendsScreen/FriendsButton/Button"));
        shown = host.Show();
        // The title counts friends against a cap of 12, and Bob is the only request accepted.
        Assert.Contains("FriendsScreen/Friends/FriendsTitle: Friends (1/12)", shown);
        Assert.Equal(new[] { "Bob" }, Names(shown, "FriendList"));
        Assert.True(host.Command("tap FriendList/FriendLayout#1/RemoveButton"));
        Assert.True(host.Command("tap NotificationPrefab_Middle_YesNo/YesButton"));
        shown = host.Show();
        Assert.Contains("FriendsScreen/Friends/FriendsTitle: Friends (0/12)", shown);
        Assert.Empty(Names(shown, "FriendList"));
        Assert.Equal("4", StatusSeenBy(host, bob, "Bob"));
        Assert.True(host.Command("tap FriendsScreen/BackButton"));
        Assert.Equal(ScreenType.MainMenu, host.Screen());
      }
    }

    [Fact]
    public void ARemoveAnsweredNoKeepsTheFriend()
    {
      string bob, carol, erin;
      using (var host = Launch(out bob, out carol, out erin))
      {
        Assert.True(host.Command("tap MainNavigation/Friends"));
        Assert.True(host.Command("tap " + Button(host, "FriendRequests", "Bob", "AcceptButton")));
        Assert.True(host.Command("tap FriendsScreen/FriendsButton/Button"));
        Assert.True(host.Command("tap FriendList/FriendLayout#1/RemoveButton"));
        // No on the confirmation leaves the list and Bob's backend status (3, as an accepted
        // friend) unchanged.
        Assert.True(host.Command("tap NotificationPrefab_Middle_YesNo/NoButton"));
        var shown = host.Show();
        Assert.Contains("FriendsScreen/Friends/FriendsTitle: Friends (1/12)", shown);
        Assert.Equal(new[] { "Bob" }, Names(shown, "FriendList"));
        Assert.Equal("3", StatusSeenBy(host, bob, "Bob"));
      }
    }
  }
}
