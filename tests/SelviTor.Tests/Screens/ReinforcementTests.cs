using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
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
    const string Me = "player1";

    /// <summary>One request to the backend, as a player's game sends it: its reply.</summary>
    static string Backend(GameHost host, params string[] fields)
    {
      var form = new Dictionary<string, string>();
      for (int i = 0; i + 1 < fields.Length; i += 2) form[fields[i]] = fields[i + 1];
      using (var http = new HttpClient())
        return http.PostAsync(host.Server.Url + "/eocserver", new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result;
    }

    /// <summary>A new player on the backend with its name, rank and leader sent: its id.</summary>
    static string NewPlayer(GameHost host, string name, string leader)
    {
      var id = Backend(host, "action", "createPlayer").Trim().Split('=')[1];
      Backend(host, "action", "friendList", "playerId", id, "name", name, "rank", "3", "leaderHeroData", leader);
      return id;
    }

    /// <summary>A friend of the saved player: it invited the player, who accepted.</summary>
    static string NewFriend(GameHost host, string name, string leader)
    {
      var id = NewPlayer(host, name, leader);
      Backend(host, "action", "inviteFriend", "playerId", id, "friendId", Me);
      Backend(host, "action", "acceptFriend", "playerId", Me, "friendId", id);
      return id;
    }

    /// <summary>From the main menu to Sunken Halls' reinforcement screen.</summary>
    static void ToReinforcements(GameHost host)
    {
      Assert.True(host.Command("tap MainMenuScreen/QuestButton"));
      Assert.True(host.Command("tap MapScreen/Area1"));
      Assert.True(host.Command("tap DungeonListItem#2"));
      Assert.True(host.Command("tap DungeonInfo/OKButton/Button"));
      Assert.True(host.Command("tap BattlePreparationScreen/OKButton/Button"));
      Assert.Equal(ScreenType.Reinforcements, host.Screen());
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
        carol = NewPlayer(h, "Carol", "baseId=Umbra,level=2");
      }))
      {
        var metagame = host.Client.GameEngine.Metagame;
        ToReinforcements(host);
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
        Assert.Equal("available=0", Line(Backend(host, "action", "friendList", "playerId", Me, "name", "Player One", "rank", "2", "leaderHeroData", "baseId=Pyra,level=1"), bob, "available"));
        Assert.Equal("collectableHonor=10", Line(Backend(host, "action", "friendList", "playerId", bob, "name", "Bob", "rank", "3", "leaderHeroData", "baseId=Solaris,level=5"), Me, "collectableHonor"));
      }
    }

    [Fact]
    public void AnAcquaintanceMetAsAReinforcementIsInvitedAfterTheDungeon()
    {
      string carol = null;
      using (var host = SavedPlayer.Launch(h => carol = NewPlayer(h, "Carol", "baseId=Umbra,level=2")))
      {
        ToReinforcements(host);
        Assert.True(host.Command("tap " + Leader(host, "Carol")));
        Assert.True(host.Command("tap ReinforcementsScreen/QuestButton/Button"));
        Assert.True(host.Play(40000, () => host.Find("NotificationPrefab_Friends.Invite/YesButton") != null));
        Assert.True(host.Command("tap NotificationPrefab_Friends.Invite/YesButton"));
        Assert.Equal("status=2", Line(Backend(host, "action", "friendList", "playerId", carol, "name", "Carol", "rank", "3", "leaderHeroData", "baseId=Umbra,level=2"), Me, "status"));
      }
    }

    [Fact]
    public void AFriendUsedRecentlyIsCoolingDownAndCannotBeTaken()
    {
      using (var host = SavedPlayer.Launch(h =>
      {
        var bob = NewFriend(h, "Bob", "baseId=Solaris,level=5");
        // What the player's game sent when it took Bob's leader into its last dungeon.
        Backend(h, "action", "useFriend", "playerId", Me, "friendId", bob);
      }))
      {
        ToReinforcements(host);
        Assert.Contains("ReinforcementLayout/Cooldown: Available in:", host.Show());
        Assert.True(host.Command("tap " + Leader(host, "Bob")));
        Assert.True(host.Client.GameEngine.Metagame.PartyFriend.IsEmpty());
      }
    }
  }
}
