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
        int energy = h.Player.Energy, gold = h.Player.Gold, exp = h.Player.TotalExperience;
        int heroes = h.Metagame.CollectedHeroes.Count(), items = h.Player.Items.Count(), runes = h.Player.Runes.Count();

        h.Game.EnterDungeon(First);
        Assert.Equal(energy - 3, h.Until<PlayerEnergyChangedEvent>().NewEnergy);
        var finished = h.PlayDungeon(b =>
        {
          var ids = b.Heroes.ToArray();
          System.Console.WriteLine("DBG mana " + b.Mana + " hp " + b.CombinedHealth + " room " + b.RoomId + " mon " + b.LiveMonsters.Count() + " " + string.Join(" ", ids.Select(id => b.GetHeroAbilityId(id) + "=" + b.GetValue("Actors=" + id + "=TokenCount") + (b.HasHeroEnoughTokens(id) ? "!" : "") + (b.CanHeroUseCombo(id, b.GetAbility(b.GetHeroComboAbilityId(id)).Name) ? "C" : ""))));
          if (!Seen(h).Any(e => e is ItemUsedEvent) && b.CombinedHealth < b.CombinedMaxHealth) h.Game.UseItem(potion, ids[0]);
          else if (b.Mana <= 11 || !Seen(h).Any(e => e is HitCardEvent && ((HitCardEvent)e).DealCards == 0)) h.Game.HitCard();
          else if (!Seen(h).Any(e => e is ComboCastEvent) && ids.Any(id => b.CanHeroUseCombo(id, b.GetAbility(b.GetHeroComboAbilityId(id)).Name)))
            h.Game.UseComboAbility(ids.First(id => b.CanHeroUseCombo(id, b.GetAbility(b.GetHeroComboAbilityId(id)).Name)), BattleMonsterId.Empty, BattleHeroId.Empty);
          else if (Seen(h).Any(e => e is ComboCastEvent) && !Seen(h).Any(e => e is SuperCastEvent) && ids.Any(b.HasHeroEnoughTokens))
            h.Game.UseSpecialAbility(ids.First(b.HasHeroEnoughTokens));
          else return false;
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
        Assert.Equal(exp + 30, h.Player.TotalExperience);
        Assert.Equal(heroes + rewards.Heroes.Count, h.Metagame.CollectedHeroes.Count());
        Assert.Equal(items - 1 + rewards.Items.Count, h.Player.Items.Count());
        Assert.Equal(runes + rewards.Runes.Count, h.Player.Runes.Count());
        Assert.Equal(energy - 3, h.Player.Energy);
        Assert.Equal(Second, h.Events.OfType<DungeonUnlockedEvent>().Last().DungeonId);
        Assert.Equal(DungeonState.Completed, h.Metagame.GetDungeon(First).DungeonState);
        Assert.Equal(DungeonState.Open, h.Metagame.GetDungeon(Second).DungeonState);
      }
    }
  }
}
