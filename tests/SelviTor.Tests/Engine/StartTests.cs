/*
 * Tests login and the tutorial's first steps through GameHarness: a fresh login, a returning
 * player loaded from the PlayerPrefs file and server of an earlier harness, logins the stub server
 * refuses, name checks and player creation, and the initial hero choice leading into the tutorial
 * dungeon. Values recorded under the first harness are compared after a second harness restarts
 * the game. The first harness is disposed before the second is built, so both never run at once.
 */
using System.Linq;
using SelviTor.Engine;
using SelviTor.Engine.Messages;
using Xunit;

namespace SelviTor.Tests.Engine
{
  public class StartTests
  {
    [Fact]
    public void NewPlayerIsCreatedOnTheServerAndLogsIn()
    {
      using (var h = new GameHarness())
      {
        var started = (GameStartedEvent)h.Start();
        Assert.True(started.NewPlayer);
        // A fresh stub server gives the first player created the id player1.
        Assert.Equal("player1", (string)started.PlayerId);
        Assert.Equal(TutorialStage.PlayerCreation, started.TutorialStage);
      }
    }

    [Fact]
    public void ReturningPlayerIsLoadedFromPlayerPrefsAndReentersTheTutorialDungeon()
    {
      // These are declared outside the using blocks so that the values read in the first session
      // remain available to the second.
      string[] party, heroes;
      GameHarness first;
      using (first = new GameHarness())
      {
        first.StartNewPlayer("Returning");
        first.Game.SelectInitialHero((HeroDataId)"Nerida");
        first.Until<SelectInitialHeroEvent>(e => e.Success);
        // The first harness is disposed while the tutorial dungeon is open, so the save holds an
        // unfinished dungeon.
        first.Game.StartTutorial();
        first.Until<DungeonEnteredEvent>();
        party = first.Metagame.Party.Select(id => (string)id).ToArray();
        heroes = first.Metagame.CollectedHeroes.Select(id => (string)first.Metagame.GetHeroDataId(id)).ToArray();
      }

      using (var h = new GameHarness(first.PrefsPath, first.Server))
      {
        var started = (GameStartedEvent)h.Start();
        Assert.False(started.NewPlayer);
        Assert.Equal("player1", (string)started.PlayerId);
        Assert.Equal(TutorialStage.TutorialDungeon, started.TutorialStage);
        Assert.Equal("Returning", h.Player.Name);
        // The ids are compared as strings because the HeroIds come from different game instances.
        Assert.Equal(party, h.Metagame.Party.Select(id => (string)id));
        Assert.Equal(heroes, h.Metagame.CollectedHeroes.Select(id => (string)h.Metagame.GetHeroDataId(id)));
        // An unfinished tutorial dungeon is entered again without StartTutorial.
        Assert.Equal(h.Game.GetTutorialDungeonId, h.Until<DungeonEnteredEvent>().DungeonId);
      }
    }

    [Theory]
    [InlineData(1, "DeviceUnsupported")]
    [InlineData(2, "ClientUnsupported")]
    [InlineData(7, "OtherLoginFail")]
    public void RefusedLoginTellsWhyAndDoesNotStart(int failcode, string notification)
    {
      using (var h = new GameHarness())
      {
        // The stub server refuses the login with this code, and each code maps to the notification
        // given with it in InlineData.
        h.Server.RefuseLoginCode = failcode;
        h.Server.RefuseLoginText = "refused";
        // Start returns the first login result, which must be the failure.
        var failed = Assert.IsType<LoginFailedEvent>(h.Start());
        Assert.Equal(notification, (string)failed.NotificationId);
        Assert.Equal("refused", failed.DescriptionVariables[0]);
        // Draining confirms that no GameStartedEvent follows the failure.
        h.Drain();
        Assert.DoesNotContain(h.Events, e => e is GameStartedEvent);
      }
    }

    [Fact]
    public void NameCheckRejectsEmptyAndForbiddenNamesAlsoInLeetAndCreationTakesOnlyValidOnes()
    {
      using (var h = new GameHarness())
      {
        h.Start();
        h.Game.CheckPlayerName("");
        var empty = h.Until<CheckPlayerNameEvent>();
        Assert.True(empty.IsEmpty);
        Assert.False(empty.IsValid);
        // A letter-and-digit spelling of a forbidden name is refused as well.
        h.Game.CheckPlayerName("S3lv1t0r");
        Assert.False(h.Until<CheckPlayerNameEvent>().IsValid);
        h.Game.CheckPlayerName("Tester");
        Assert.True(h.Until<CheckPlayerNameEvent>().IsValid);

        h.Game.CreatePlayer("TheAdmin");
        var refused = h.Until<CreatePlayerEvent>();
        Assert.False(refused.Success);
        Assert.Equal("NameNotValid", refused.ReasonId);
        // A refused creation leaves the player at the PlayerCreation stage.
        Assert.Equal(TutorialStage.PlayerCreation, h.Game.GetTutorialStage);

        h.Game.CreatePlayer("Tester");
        Assert.True(h.Until<CreatePlayerEvent>().Success);
        Assert.Equal("Tester", h.Player.Name);
        Assert.Equal(TutorialStage.InitialHeroSelection, h.Game.GetTutorialStage);
      }
    }

    [Fact]
    public void InitialHeroIsOneOfTheSelectionAndTheTutorialDungeonLeadsToTheFirstDungeon()
    {
      GameHarness first;
      int experience;
      using (var h = first = new GameHarness())
      {
        h.StartNewPlayer();
        h.Game.SelectInitialHero((HeroDataId)"Chronos");
        // Chronos is not in the initial selection and is refused.
        Assert.Equal("HeroDataIdNotValid", h.Until<SelectInitialHeroEvent>().ReasonId);
        h.Game.SelectInitialHero((HeroDataId)"Pyra");
        var selected = h.Until<SelectInitialHeroEvent>();
        Assert.True(selected.Success);
        Assert.Equal(selected.HeroId, h.Metagame.Party.First());
        // The chosen hero fills the first slot, and Party always lists PartySize slots, including
        // empty ones.
        Assert.Equal(h.Metagame.PartySize, h.Metagame.Party.Count());
        Assert.Equal("FireLeader", (string)h.Metagame.LeaderSkill);
        h.Game.SelectInitialHero((HeroDataId)"Sylvan");
        // A second selection is refused once a hero has been chosen.
        Assert.False(h.Until<SelectInitialHeroEvent>().Success);

        h.Game.StartTutorial();
        var entered = h.Until<DungeonEnteredEvent>();
        Assert.Equal(h.Game.GetTutorialDungeonId, entered.DungeonId);
        Assert.Equal(TutorialStage.TutorialDungeon, h.Game.GetTutorialStage);
        var heroCount = h.Metagame.CollectedHeroes.Count();

        // With no turn function, PlayDungeon stands on each turn and forfeits only if the party
        // falls.
        var finished = h.PlayDungeon();
        Assert.True(finished.Won);
        Assert.True(finished.IsTutorial);
        Assert.Equal(TutorialStage.FirstDungeon, finished.TutorialStage);
        // The player had no gold before, so their gold now equals the dungeon's gold reward.
        Assert.Equal(finished.DungeonRewards.Gold, h.Player.Gold);
        Assert.Equal(2, h.Player.Level);
        // The training slime is always caught, and the slime king always drops an item.
        Assert.Equal(heroCount + 1, h.Metagame.CollectedHeroes.Count());
        Assert.NotEmpty(h.Player.Items);
        Assert.Equal(DungeonState.Open, h.Metagame.GetDungeon((DungeonId)"Dungeon01").DungeonState);
        // The client's reinforcement screen enters the tutorial's dungeon of the new stage.
        Assert.Equal((DungeonId)"Dungeon01", h.Game.GetTutorialDungeonId);
        // The experience is recorded to check that the restart keeps what was left over after
        // levelling up.
        experience = h.Player.Experience;
      }

      // A restart finds the level and the experience left over from it.
      using (var h = new GameHarness(first.PrefsPath, first.Server))
      {
        h.Start();
        Assert.Equal((2, experience), (h.Player.Level, h.Player.Experience));
      }
    }
  }
}
