using System.Linq;
using SelviTor.Client;
using SelviTor.Engine;
using SelviTor.Example;
using SelviTor.Tests.Start;
using Xunit;

namespace SelviTor.Tests.Screens
{
  /// <summary>
  /// The reinforcement screen of the saved player ("player1" on its backend) on its way into Sunken
  /// Halls, with other players the backend stand-in made through its own calls before the game
  /// logged in and asked for its friend list.
  /// </summary>
  public class ReinforcementTests
  {
    /// <summary>A friend of the saved player: it invited the player, who accepted.</summary>
    static string NewFriend(GameHost host, string name, string leader)
    {
      var id = Backend.NewPlayer(host, name, leader);
      Backend.Send(host, "action", "inviteFriend", "playerId", id, "friendId", Backend.Me);
      Backend.Send(host, "action", "acceptFriend", "playerId", Backend.Me, "friendId", id);
      return id;
    }

    /// <summary>The path of the leader's card on that player's entry of the list.</summary>
    static string Leader(GameHost host, string name)
    {
      var names = host.Show().Split('\n').Where(l => l.Contains("/PlayerName: ")).Select(l => l.Substring(l.IndexOf(": ") + 2).Trim()).ToList();
      return "ReinforcementLayout#" + (names.IndexOf(name) + 1) + "/HeroCard";
    }

    static string Line(string reply, string id, string key)
    {
      return reply.Split("\n\n").Single(b => b.StartsWith("playerId=" + id + "\n")).Split('\n').Single(l => l.StartsWith(key + "="));
    }

    [Fact]
    public void AnAcquaintancesOrAFriendsLeaderTappedIsTakenIntoTheDungeon()
    {
      string bob = null, carol = null;
      using (var host = SavedPlayer.Launch(h =>
      {
        bob = NewFriend(h, "Bob", "baseId=Solaris,level=5");
        carol = Backend.NewPlayer(h, "Carol", "baseId=Umbra,level=2");
      }))
      {
        var metagame = host.Client.GameEngine.Metagame;
        MapTests.ToReinforcements(host, 2);
        var shown = host.Show();
        Assert.Contains("ReinforcementLayout/PlayerInfo/PlayerName: Bob", shown);
        Assert.Contains("ReinforcementLayout/PlayerInfo/PlayerName: Carol", shown);
        Assert.DoesNotContain("Unknown", shown);

        Assert.True(host.Command("tap " + Leader(host, "Carol")));
        Assert.Equal(metagame.GetFriendLeaderHeroId((FriendId)carol), metagame.PartyFriend);
        Assert.True(host.Command("tap " + Leader(host, "Bob")));
        Assert.Equal(metagame.GetFriendLeaderHeroId((FriendId)bob), metagame.PartyFriend);

        Assert.True(host.Command("tap ReinforcementsScreen/QuestButton/Button"));
        Assert.True(host.Run(600, () => host.Screen() == ScreenType.Battle));
        // Bob's leader went in: the player may not take it again for a while, and Bob has honor to collect.
        Assert.Equal("available=0", Line(Backend.Send(host, "action", "friendList", "playerId", Backend.Me, "name", "Player One", "rank", "2", "leaderHeroData", "baseId=Pyra,level=1"), bob, "available"));
        Assert.Equal("collectableHonor=10", Line(Backend.Send(host, "action", "friendList", "playerId", bob, "name", "Bob", "rank", "3", "leaderHeroData", "baseId=Solaris,level=5"), Backend.Me, "collectableHonor"));
      }
    }

    [Fact]
    public void AnAcquaintanceMetAsAReinforcementIsInvitedAfterTheDungeon()
    {
      string carol = null;
      using (var host = SavedPlayer.Launch(h => carol = Backend.NewPlayer(h, "Carol", "baseId=Umbra,level=2")))
      {
        MapTests.ToReinforcements(host, 2);
        Assert.True(host.Command("tap " + Leader(host, "Carol")));
        Assert.True(host.Command("tap ReinforcementsScreen/QuestButton/Button"));
        Assert.True(host.Play(40000, () => host.Find("NotificationPrefab_Friends.Invite/YesButton") != null));
        Assert.True(host.Command("tap NotificationPrefab_Friends.Invite/YesButton"));
        Assert.Equal("status=2", Line(Backend.Send(host, "action", "friendList", "playerId", carol, "name", "Carol", "rank", "3", "leaderHeroData", "baseId=Umbra,level=2"), Backend.Me, "status"));
      }
    }

    [Fact]
    public void AFriendUsedRecentlyIsCoolingDownAndCannotBeTaken()
    {
      using (var host = SavedPlayer.Launch(h =>
      {
        var bob = NewFriend(h, "Bob", "baseId=Solaris,level=5");
        // What the player's game sent when it took Bob's leader into its last dungeon.
        Backend.Send(h, "action", "useFriend", "playerId", Backend.Me, "friendId", bob);
      }))
      {
        MapTests.ToReinforcements(host, 2);
        Assert.Contains("ReinforcementLayout/Cooldown: Available in:", host.Show());
        Assert.True(host.Command("tap " + Leader(host, "Bob")));
        Assert.True(host.Client.GameEngine.Metagame.PartyFriend.IsEmpty());
        // Nor is he taken on the next visit, by the choice made for the player.
        Assert.True(host.Command("tap ReinforcementsScreen/BackButton/Button"));
        Assert.True(host.Command("tap BattlePreparationScreen/OKButton/Button"));
        Assert.True(host.Client.GameEngine.Metagame.PartyFriend.IsEmpty());
      }
    }
  }
}
