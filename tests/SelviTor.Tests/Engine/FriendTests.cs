using System.Linq;
using SelviTor.Engine;
using SelviTor.Engine.Messages;
using Xunit;

namespace SelviTor.Tests.Engine
{
  /// <summary>
  /// Two players on one backend, each in its own harness (PlayerPrefs file), one after the other;
  /// a returning player asks the backend for the friend list at start.
  /// </summary>
  public class FriendTests
  {
    /// <summary>
    /// A new player whose profile (name, rank, leader) the backend has from the friend list request.
    /// </summary>
    static GameHarness NewPlayer(GameServer.Stub.GameServer server, string name)
    {
      var h = new GameHarness(null, server);
      h.StartNewPlayer(name);
      h.Game.SelectInitialHero((HeroDataId)"Pyra");
      h.Until<FriendListUpdatedEvent>();
      return h;
    }

    static GameHarness Returning(string prefsPath, GameServer.Stub.GameServer server)
    {
      var h = new GameHarness(prefsPath, server);
      h.Start();
      h.Until<FriendListUpdatedEvent>();
      return h;
    }

    /// <summary>
    /// The reply of the backend to a request has come in: it opens a run of the metagame routine.
    /// </summary>
    static void Answered(GameHarness h)
    {
      h.Until<GameActionEvent>();
    }

    [Fact]
    public void InviteAndAcceptMakeBothFriendsAndRemoveUndoesIt()
    {
      using (var server = new GameServer.Stub.GameServer())
      {
        string alicePrefs, bobPrefs;
        using (var alice = NewPlayer(server, "Alice")) alicePrefs = alice.PrefsPath;
        using (var bob = NewPlayer(server, "Bob"))
        {
          bobPrefs = bob.PrefsPath;
          var a = bob.Metagame.FriendIds.Single();
          Assert.Equal("Alice", bob.Metagame.GetFriendName(a));
          Assert.Equal(1, bob.Metagame.GetFriendRank(a));
          Assert.Equal("Pyra", bob.Metagame.GetHeroDataId(bob.Metagame.GetFriendLeaderHeroId(a)).ToString());
          Assert.Equal(FriendStatus.Acquaintance, bob.Metagame.GetFriendStatus(a));
          bob.Metagame.InviteFriend(a);
          Assert.Equal(FriendStatus.Invited, bob.Metagame.GetFriendStatus(a));
          Answered(bob);
        }
        using (var alice = Returning(alicePrefs, server))
        {
          var b = alice.Metagame.FriendIds.Single();
          Assert.Equal(FriendStatus.Inviting, alice.Metagame.GetFriendStatus(b));
          alice.Metagame.AcceptFriend(b);
          Assert.Equal(1, alice.Metagame.GetFriendCount());
          Answered(alice);
        }
        using (var bob = Returning(bobPrefs, server))
        {
          var a = bob.Metagame.FriendIds.Single();
          Assert.Equal(FriendStatus.Friend, bob.Metagame.GetFriendStatus(a));
          // The remove button asks first; the player confirms.
          bob.Game.RemoveFriend(a);
          var ask = bob.Until<InfoEvent>();
          Assert.Equal("Friends.Remove", ask.NotificationId.ToString());
          ask.Calls[0]();
          Assert.Equal(a, bob.Until<FriendRemovedEvent>().FriendId);
          Assert.Equal(FriendStatus.Acquaintance, bob.Metagame.GetFriendStatus(a));
          Answered(bob);
        }
        using (var alice = Returning(alicePrefs, server))
          Assert.Equal(FriendStatus.Acquaintance, alice.Metagame.GetFriendStatus(alice.Metagame.FriendIds.Single()));
      }
    }

    [Fact]
    public void AUsedAcquaintanceIsOfferedAnInviteEarnsHonorAndIsOfferedAgainLater()
    {
      using (var server = new GameServer.Stub.GameServer())
      {
        string alicePrefs, bobPrefs;
        using (var alice = NewPlayer(server, "Alice")) alicePrefs = alice.PrefsPath;
        using (var bob = NewPlayer(server, "Bob"))
        {
          bobPrefs = bob.PrefsPath;
          var a = bob.Metagame.ReinforcementFriendIds.First();
          bob.Game.AddReinforcement(a, bob.Metagame.GetFriendLeaderHeroId(a));
          Assert.True(bob.Until<AddToPartyEvent>().Success);
          bob.Game.EnterDungeon((DungeonId)"Dungeon01");
          bob.Until<DungeonEnteredEvent>();
          Assert.False(bob.Metagame.GetFriendAvailability(a));
          // The replies to useFriend and to the new friend list request.
          Answered(bob);
          Answered(bob);
          bob.Game.GiveUpDungeon();
          Assert.True(bob.Until<DungeonFinishedEvent>().WaitForFriendInvite);
          Assert.Equal("Friends.Invite", bob.Until<InfoEvent>().NotificationId.ToString());
        }
        using (var bob = Returning(bobPrefs, server))
        {
          // The backend sends her cooling down, but an acquaintance among the five most recently
          // active is offered again.
          var a = bob.Metagame.FriendIds.Single();
          Assert.True(bob.Metagame.GetFriendAvailability(a));
          Assert.Equal(0, bob.Metagame.GetFriendCoolDownSeconds(a));
        }
        using (var alice = Returning(alicePrefs, server))
        {
          var b = alice.Metagame.FriendIds.Single();
          Assert.Equal(5, alice.Metagame.GetFriendCollectableHonorPoints(b));
          alice.Metagame.CollectHonorPoints(b);
          Assert.Equal(5, alice.Player.Honor);
          Assert.Equal(0, alice.Metagame.GetFriendCollectableHonorPoints(b));
        }
      }
    }

    [Fact]
    public void ADummyReinforcementAsksNoInviteAndStaysInTheParty()
    {
      using (var server = new GameServer.Stub.GameServer())
      using (var h = NewPlayer(server, "Alone"))
      {
        var dummy = h.Metagame.ReinforcementFriendIds.First();
        var hero = h.Metagame.GetFriendLeaderHeroId(dummy);
        h.Game.AddReinforcement(dummy, hero);
        h.Game.EnterDungeon((DungeonId)"Dungeon01");
        h.Until<DungeonEnteredEvent>();
        h.Game.GiveUpDungeon();
        Assert.False(h.Until<DungeonFinishedEvent>().WaitForFriendInvite);
        h.Drain();
        Assert.DoesNotContain(h.Events, e => e is InfoEvent);
        Assert.Equal(hero, h.Metagame.PartyFriend);
      }
    }
  }
}
