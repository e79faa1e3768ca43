/*
 * Plays dungeons through GameHarness, whose PlayDungeon calls a per-turn callback until it returns
 * false and then reports the finished run. AfterTutorial brings a new player past the tutorial
 * dungeon, and Seen flattens grouped events so checks can find any event. The tests cover a won
 * run with its rewards and unlocks, a loss with a refused continue, restarting and giving up with
 * and without energy, and an event dungeon that opens at the event rank.
 */
using System.Collections.Generic;
using System.Linq;
using SelviTor.Engine;
using SelviTor.Engine.Messages;
using Xunit;

namespace SelviTor.Tests.Engine
{
  public class DungeonTests
  {
    static readonly DungeonId First = (DungeonId)"Dungeon01", Second = (DungeonId)"Dungeon02";

    /// <summary>
    /// A new player who picked Pyra and won the tutorial dungeon (rank 2, 30 energy, a potion).
    /// </summary>
    static void AfterTutorial(GameHarness h)
    {
      h.StartNewPlayer();
      h.Game.SelectInitialHero((HeroDataId)"Pyra");
      h.Until<SelectInitialHeroEvent>(e => e.Success);
      h.Game.StartTutorial();
      Assert.True(h.PlayDungeon().Won);
      h.Drain();
    }

    /// <summary>
    /// Every event seen, those handed out in groups too.
    /// </summary>
    static IEnumerable<GameEvent> Seen(GameHarness h)
    {
      // A GroupEvent carries several events at once; each is listed in its place, so the checks
      // below find events whichever way they were sent.
      return h.Events.SelectMany(e => e is GroupEvent ? ((GroupEvent)e).GroupedEvents.Cast<GameEvent>() : new[] { e });
    }

    [Fact]
    public void DungeonPlayedWithHitsAbilityComboAndItemPaysItsRewardsAndOpensTheNext()
    {
      using (var h = new GameHarness())
      {
        AfterTutorial(h);
        var potion = (ItemDataId)"Potion";
        h.Game.EquipItem(potion, 1);
        h.Until<EquipItemEvent>(e => e.Success);
        // Taken before entering, for the reward and cost sums checked after the run.
        int energy = h.Player.Energy, gold = h.Player.Gold, exp = h.Player.TotalExperience;
        int heroes = h.Metagame.CollectedHeroes.Count(), items = h.Player.Items.Count(), runes = h.Player.Runes.Count();

        h.Game.EnterDungeon(First);
        // Entering Dungeon01 takes 3 energy.
        Assert.Equal(energy - 3, h.Until<PlayerEnergyChangedEvent>().NewEnergy);
        // A ready combo is cast at once, a special ability once a combo has been (it would use up
        // the tokens a combo needs). Until item, combo and special are used, a turn with nothing
        // else to do is skipped, so the monsters live on and hurt the party; then it stands, as it
        // does in a room whose last monster a cast has killed.
        var finished = h.PlayDungeon(b =>
        {
          // False ends the callback once the room has no live monster left.
          if (!b.LiveMonsters.Any()) return false;
          var ids = b.Heroes.ToArray();
          var combo = ids.FirstOrDefault(id => b.CanHeroUseCombo(id, b.GetAbility(b.GetHeroComboAbilityId(id)).Name));
          bool itemUsed = Seen(h).Any(e => e is ItemUsedEvent), comboUsed = Seen(h).Any(e => e is ComboCastEvent);
          bool specialUsed = Seen(h).Any(e => e is SuperCastEvent), hit = Seen(h).Any(e => e is HitCardEvent && ((HitCardEvent)e).DealCards == 0);
          // The order is: the potion once when the party is hurt, then a ready combo, a special
          // only after a combo, a hit while no zero-deal hit has happened or mana is at most 11,
          // stop once item, combo and special are all used, else skip.
          if (!itemUsed && b.CombinedHealth < b.CombinedMaxHealth) h.Game.UseItem(potion, ids[0]);
          else if (combo is not null) h.Game.UseComboAbility(combo, BattleMonsterId.Empty, BattleHeroId.Empty);
          else if (comboUsed && ids.Any(b.HasHeroEnoughTokens)) h.Game.UseSpecialAbility(ids.First(b.HasHeroEnoughTokens));
          else if (!hit || b.Mana <= 11) h.Game.HitCard();
          else if (itemUsed && comboUsed && specialUsed) return false;
          else h.Game.SkipTurn();
          // True means an action was sent for this turn.
          return true;
        });

        Assert.Contains(Seen(h), e => e is CardDrawnEvent && ((CardDrawnEvent)e).HandIndex == 3);
        Assert.Contains(Seen(h), e => e is ComboCastEvent);
        Assert.Contains(Seen(h), e => e is SuperCastEvent);
        Assert.Contains(Seen(h), e => e is ItemUsedEvent && ((ItemUsedEvent)e).ItemId == potion);
        Assert.True(finished.Won);
        Assert.Equal(TutorialStage.SecondDungeon, finished.TutorialStage);
        var rewards = finished.DungeonRewards;
        Assert.True(rewards.Gold >= 100);
        Assert.Equal(gold + rewards.Gold, h.Player.Gold);
        // Dungeon01 gives exactly 30 experience.
        Assert.Equal(exp + 30, h.Player.TotalExperience);
        Assert.Equal(heroes + rewards.Heroes.Count, h.Metagame.CollectedHeroes.Count());
        // One item fewer for the potion used, plus any item rewards.
        Assert.Equal(items - 1 + rewards.Items.Count, h.Player.Items.Count());
        Assert.Equal(runes + rewards.Runes.Count, h.Player.Runes.Count());
        // Only the 3 energy paid on entering is gone; the won run gives none back.
        Assert.Equal(energy - 3, h.Player.Energy);
        Assert.Equal(Second, h.Events.OfType<DungeonUnlockedEvent>().Last().DungeonId);
        Assert.Equal(DungeonState.Completed, h.Metagame.GetDungeon(First).DungeonState);
        Assert.Equal(DungeonState.Open, h.Metagame.GetDungeon(Second).DungeonState);

        // The next dungeon ends the area and the tutorial: its reward, the next area and the
        // area's nightmare dungeon.
        h.Game.EnterDungeon(Second);
        Assert.Equal(TutorialStage.Finished, h.PlayDungeon().TutorialStage);
        h.Drain();
        // Ending the tutorial gives 50 gems and one free rare summon.
        Assert.Equal(50, h.Player.Gems);
        Assert.Equal(1, h.Player.FreeRareSummons);
        Assert.Equal("Area02", (string)h.Events.OfType<AreaUnlockedEvent>().Single().AreaId);
        // All unlocks seen, in order: the event dungeon at the event rank during the tutorial,
        // then Dungeon02, and then Dungeon03 and Nightmare01 with Area02.
        Assert.Equal(new[] { "Event01Dungeon", "Dungeon02", "Dungeon03", "Nightmare01" }, h.Events.OfType<DungeonUnlockedEvent>().Select(e => (string)e.DungeonId));
      }
    }

    [Fact]
    public void FallenPartyCannotContinueWithoutGemsAndForfeitingLosesWithoutRewards()
    {
      using (var h = new GameHarness())
      {
        AfterTutorial(h);
        // Sprout alone falls soon.
        var sprout = h.Metagame.CollectedHeroes.First(id => (string)h.Metagame.GetHeroDataId(id) == "Sprout");
        // Four party slots, Sprout in the first; HeroId.Empty fills the others, and the last
        // argument is also HeroId.Empty.
        h.Game.SetParty(new[] { sprout, HeroId.Empty, HeroId.Empty, HeroId.Empty }, HeroId.Empty);
        h.Until<SetPartyEvent>();
        int gold = h.Player.Gold, energy = h.Player.Energy;
        var stage = h.Game.GetTutorialStage;

        h.Game.EnterDungeon(First);
        var continued = false;
        var lost = h.PlayDungeon(b =>
        {
          // Skip turns until the party's health is gone, then ask once to continue, which the
          // player cannot pay for, then stop.
          if (b.CombinedHealth > 0) h.Game.SkipTurn();
          else if (!continued) { h.Game.ContinueDungeon(); continued = true; }
          else return false;
          return true;
        });

        var death = h.Events.OfType<BattleInfoEvent>().Single();
        Assert.Equal("Dungeon.Death", (string)death.NotificationId);
        Assert.Equal("NotEnoughGems", (string)h.Events.OfType<InfoEvent>().Last().NotificationId);
        Assert.False(lost.Won);
        Assert.False(lost.GiveUp);
        Assert.Equal(stage, lost.TutorialStage);
        Assert.Equal(gold, h.Player.Gold);
        // The 3 energy paid on entering is kept by a lost run, and no gold is given.
        Assert.Equal(energy - 3, h.Player.Energy);
        Assert.Equal(DungeonState.Open, h.Metagame.GetDungeon(First).DungeonState);
        // A loss leaves Dungeon01 Open and Dungeon02 still Locked.
        Assert.Equal(DungeonState.Locked, h.Metagame.GetDungeon(Second).DungeonState);
      }
    }

    [Fact]
    public void RestartPaysTheEnergyAgainGivingUpEndsTheDungeonAndNeitherGoesWithoutEnergy()
    {
      using (var h = new GameHarness())
      {
        AfterTutorial(h);
        var energy = h.Player.Energy;
        h.Game.EnterDungeon(First);
        var restarted = h.PlayDungeon(b => { h.Game.RestartDungeon(); return true; });
        Assert.True(restarted.Restart);
        h.Drain();
        // The last energy change is the second entry's -3, so the total cost is 6 for two entries.
        Assert.Equal(-3, h.Events.OfType<PlayerEnergyChangedEvent>().Last().EnergyGiven);
        Assert.Equal(2, h.Events.OfType<DungeonEnteredEvent>().Count(e => e.DungeonId == First));
        Assert.Equal(energy - 6, h.Player.Energy);

        // Without the energy a restart only offers to buy it, and the dungeon goes on.
        h.Game.Cheater.SpendEnergy();
        var asked = false;
        var gaveUp = h.PlayDungeon(b =>
        {
          // First turn: a restart with no energy, which only raises EnergyRequired; every later
          // turn gives up to the map.
          if (!asked) h.Game.RestartDungeon();
          else h.Game.GiveUpDungeon(SelviTor.Client.ScreenType.Map);
          asked = true;
          return true;
        });
        Assert.Equal("EnergyRequired", (string)h.Events.OfType<InfoEvent>().Last().NotificationId);
        Assert.True(gaveUp.GiveUp);
        Assert.False(gaveUp.Won || gaveUp.Restart);
        Assert.Equal(SelviTor.Client.ScreenType.Map, gaveUp.ExitScreen);

        h.Drain();
        // Events before this count are skipped below, so only what this refused entry caused is
        // checked.
        int seen = h.Events.Count;
        h.Game.EnterDungeon(First);
        var refused = h.Until<InfoEvent>();
        Assert.Equal("EnergyRequired", (string)refused.NotificationId);
        Assert.Equal(new object[] { 10, 0, 3 }, refused.DescriptionVariables);
        h.Drain();
        Assert.DoesNotContain(h.Events.Skip(seen), e => e is DungeonEnteredEvent);
        Assert.Equal(0, h.Player.Energy);
      }
    }

    [Fact]
    public void EventDungeonOpensAtTheEventRankAndIsPlayedLikeAnyOther()
    {
      using (var h = new GameHarness())
      {
        h.StartNewPlayer();
        // A new player already has exactly one active event with exactly one dungeon.
        var eventId = h.Metagame.GetActiveEvents.Single();
        Assert.True(h.Metagame.EventsAvailable);
        var dungeonId = h.Metagame.GetEventDungeonIds(eventId).Single();
        Assert.Equal("Event01Dungeon", (string)dungeonId);

        // Below the event rank an event action opens nothing.
        h.Game.SendAction(new EventAction());
        h.Drain();
        Assert.Equal(DungeonState.Locked, h.Metagame.GetDungeon(dungeonId).DungeonState);

        h.Game.SelectInitialHero((HeroDataId)"Nerida");
        h.Until<SelectInitialHeroEvent>(e => e.Success);
        h.Game.StartTutorial();
        h.PlayDungeon();
        h.Drain();
        // The tutorial win brings the player exactly to the event unlock rank, and that opens the
        // event dungeon.
        Assert.Equal(h.Metagame.GetEventsUnlockRank(), h.Player.Level);
        Assert.Contains(h.Events, e => e is DungeonUnlockedEvent && ((DungeonUnlockedEvent)e).DungeonId == dungeonId);
        Assert.Equal(DungeonState.Open, h.Metagame.GetDungeon(dungeonId).DungeonState);

        int gold = h.Player.Gold, energy = h.Player.Energy;
        h.Game.EnterDungeon(dungeonId);
        var finished = h.PlayDungeon();
        Assert.True(finished.Won);
        Assert.Equal(dungeonId, finished.DungeonId);
        Assert.True(finished.DungeonRewards.Gold >= 500);
        Assert.Equal(gold + finished.DungeonRewards.Gold, h.Player.Gold);
        // The event dungeon takes 5 energy, not the 3 of Dungeon01.
        Assert.Equal(energy - 5, h.Player.Energy);
      }
    }
  }
}
