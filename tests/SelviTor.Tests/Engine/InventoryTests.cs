/*
 * Tests of runes, items, gem packs and energy bought with gems, each run in its own GameHarness
 * that is disposed at the end. Each test makes a new player through HeroTests.NewPlayer, grants
 * resources with Game.Cheater, calls a Game action and then waits with Until for the reply event
 * before checking the player's state. Confirm answers the InfoEvent prompts the engine sends
 * before some actions. Until consumes events in order, so a test must wait for events in the order
 * the engine sends them.
 */
using System.Linq;
using SelviTor.Engine;
using SelviTor.Engine.Messages;
using Xunit;

namespace SelviTor.Tests.Engine
{
  public class InventoryTests
  {
    /// <summary>
    /// Confirms the InfoEvent the engine asks with, as the player's "yes" does.
    /// </summary>
    static void Confirm(GameHarness h, string notificationId)
    {
      // Runs every call of the matching InfoEvent. Until throws a TimeoutException when no event
      // with that id arrives, and any events it skips on the way are not matched by later waits.
      foreach (var call in h.Until<InfoEvent>(e => e.NotificationId.ToString() == notificationId).Calls) call();
    }

    [Fact]
    public void RuneIsEquippedUnequippedUpgradedAndDisenchanted()
    {
      using (var h = new GameHarness())
      {
        var pyra = HeroTests.NewPlayer(h)[0];
        h.Game.Cheater.GiveRune();
        var rune = h.Player.Runes.Single();

        // TryEquipRune first sends a "Rune.Bind" prompt, and the EquipRuneEvent arrives only after
        // that prompt; EquipRune further down is awaited without any prompt.
        h.Game.TryEquipRune(rune.Id, pyra);
        Confirm(h, "Rune.Bind");
        var equipped = h.Until<EquipRuneEvent>();
        Assert.True(equipped.Success, equipped.Reason);
        Assert.Equal(pyra, rune.EquippedHeroId);
        // GetHeroRunes is indexed by slot, so the rune sits at the position given by its own Slot.
        Assert.Same(rune, h.Metagame.GetHeroRunes(pyra).ToArray()[rune.Slot]);
        // A second harness on the same prefs file and backend acts as the returning player and
        // must still see the rune bound to pyra.
        using (var back = new GameHarness(h.PrefsPath, h.Server))
        {
          back.Start();
          Assert.Equal(pyra, back.Player.Runes.Single().EquippedHeroId);
        }

        // Only RemoveCost is granted, so reading 0 gold afterwards shows that unbinding took
        // exactly that amount.
        h.Game.Cheater.GiveGold(rune.RemoveCost);
        h.Game.TryUnequipRune(rune.Id, pyra);
        Confirm(h, "Rune.Unbind");
        Assert.True(h.Until<UnequipRuneEvent>().Success);
        Assert.False(rune.IsEquipped());
        Assert.Equal(0, h.Player.Gold);
        Assert.DoesNotContain(rune, h.Metagame.GetHeroRunes(pyra));

        h.Game.Cheater.GiveRuneShards();
        h.Game.Cheater.GiveGold(rune.UpgradeGoldRequirement);
        var shardType = rune.UpgradeShardType;
        // The expected count after the upgrade: for example, 10 shards with a requirement of 4
        // should leave 6.
        var shards = h.Player.GetRuneShardCount(shardType) - rune.UpgradeShardRequirement;
        h.Game.UpgradeRune(rune.Id);
        Assert.True(h.Until<UpgradeRuneEvent>().Success);
        Assert.Equal(2, rune.Level);
        Assert.Equal(0, h.Player.Gold);
        Assert.Equal(shards, h.Player.GetRuneShardCount(shardType));

        // The disenchant must add between the rune's minimum and maximum shard gain, counted as
        // new RuneShards entries.
        var shardCount = h.Player.RuneShards.Count();
        h.Game.TryDisenchantRune(rune.Id);
        Confirm(h, "Rune.Disenchant");
        Assert.True(h.Until<DisenchantRuneEvent>().Success);
        Assert.Empty(h.Player.Runes);
        Assert.Equal(rune.DisenchantGoldGain, h.Player.Gold);
        Assert.InRange(h.Player.RuneShards.Count() - shardCount, rune.MinDisenchantShardGain, rune.MaxDisenchantShardGain);
      }
    }

    [Fact]
    public void AnActiveSetGivesItsBonusBesideAnInactiveSetOfTheSameType()
    {
      using (var h = new GameHarness())
      {
        // Bulwark (rs2, two runes, 15%) raises attack as Fury (rs1, two runes, 10%) does.
        h.Sheet("RuneSetData").Rows.Single(r => r.Data[0] == "rs2").Data[3] = "Attack";
        var pyra = HeroTests.NewPlayer(h)[0];
        // One Fury rune in a slot before those of two Bulwark runes, so the inactive set is checked first.
        IRune fury = null, bulwark = null, second = null;
        // Draws up to 500 random runes. It looks for a Fury rune in slots 0 to 2, then two Bulwark
        // runes in different slots after it.
        for (int i = 0; i < 500 && second == null; i++)
        {
          h.Game.Cheater.GiveRune();
          var rune = h.Player.Runes.Last();
          if (rune.RuneSetId.ToString() == "rs1" && rune.Slot < 3 && fury == null) fury = rune;
          else if (rune.RuneSetId.ToString() == "rs2" && fury != null && rune.Slot > fury.Slot)
          {
            if (bulwark == null) bulwark = rune;
            else if (rune.Slot != bulwark.Slot) second = rune;
          }
        }
        foreach (var rune in new[] { fury, bulwark, second })
        {
          h.Game.EquipRune(rune.Id, pyra);
          Assert.True(h.Until<EquipRuneEvent>().Success);
        }
        // Only the completed two-rune Bulwark set counts, so the bonus is 0.15 and not 0.10 or
        // 0.25; the comparison uses three decimal places.
        Assert.Equal(0.15f, h.Metagame.GetHeroRuneSetBonus(pyra, RuneType.Attack), 3);
      }
    }

    [Fact]
    public void RuneUpgradeNeedsGoldAndShardsAndAnEquippedRuneIsRemovedFirst()
    {
      using (var h = new GameHarness())
      {
        var pyra = HeroTests.NewPlayer(h)[0];
        h.Game.Cheater.GiveRune();
        var rune = h.Player.Runes.Single();

        h.Game.UpgradeRune(rune.Id);
        // With no gold the upgrade is refused with NotEnoughGold. With gold but no shards, an
        // InfoEvent comes first, then a refusal, and the gold and level stay unchanged.
        Assert.Equal("NotEnoughGold", h.Until<UpgradeRuneEvent>().ReasonId);
        h.Game.Cheater.GiveGold(rune.UpgradeGoldRequirement);
        h.Game.UpgradeRune(rune.Id);
        Assert.Equal("Rune_Upgrade_NotEnoughShards", h.Until<InfoEvent>().NotificationId.ToString());
        Assert.False(h.Until<UpgradeRuneEvent>().Success);
        Assert.Equal(rune.UpgradeGoldRequirement, h.Player.Gold);
        Assert.Equal(1, rune.Level);

        h.Game.EquipRune(rune.Id, pyra);
        h.Until<EquipRuneEvent>();
        // Disenchanting a bound rune waits for the warning prompt, so the rune is still owned
        // until Confirm runs.
        h.Game.DisenchantRune(rune.Id);
        Assert.Contains(rune, h.Player.Runes);
        Confirm(h, "Rune_DestroyAttachedWarning");
        Assert.True(h.Until<UnequipRuneEvent>().Success);
        Assert.True(h.Until<DisenchantRuneEvent>().Success);
        Assert.Empty(h.Player.Runes);
        Assert.All(h.Metagame.GetHeroRunes(pyra), Assert.Null);
        // After the prompt the rune is unequipped and then disenchanted. Gold grows only by
        // DisenchantGoldGain, so this unbinding takes no RemoveCost.
        Assert.Equal(rune.UpgradeGoldRequirement + rune.DisenchantGoldGain, h.Player.Gold);
      }
    }

    [Fact]
    public void ARuneInAnOccupiedSlotReplacesTheOldOneForItsRemoveCost()
    {
      using (var h = new GameHarness())
      {
        var pyra = HeroTests.NewPlayer(h)[0];
        // Five slots: of six runes two share one.
        while (h.Player.Runes.GroupBy(r => r.Slot).All(g => g.Count() == 1)) h.Game.Cheater.GiveRune();
        var pair = h.Player.Runes.GroupBy(r => r.Slot).First(g => g.Count() > 1).ToArray();
        h.Game.EquipRune(pair[0].Id, pyra);
        h.Until<EquipRuneEvent>(e => e.Success);
        h.Game.Cheater.GiveGold(pair[0].RemoveCost);

        h.Game.EquipRune(pair[1].Id, pyra);
        Confirm(h, "Rune_ReplaceExistingWarning");
        // A replacement shows up as a failed equip, then an unequip flagged Replace, then a
        // successful equip.
        Assert.False(h.Until<EquipRuneEvent>().Success);
        Assert.True(h.Until<UnequipRuneEvent>().Replace);
        Assert.True(h.Until<EquipRuneEvent>().Success);
        Assert.False(pair[0].IsEquipped());
        Assert.Equal(pyra, pair[1].EquippedHeroId);
        Assert.Equal(0, h.Player.Gold);
      }
    }

    [Fact]
    public void ItemsAreEquippedAndUnequipped()
    {
      using (var h = new GameHarness())
      {
        HeroTests.NewPlayer(h);
        ItemDataId potion = (ItemDataId)"Potion", antidote = (ItemDataId)"Antidote";
        h.Game.Cheater.GiveItem(potion);
        h.Game.Cheater.GiveItem(potion);
        h.Game.Cheater.GiveItem(antidote);

        h.Game.EquipItem(potion, 2);
        Assert.True(h.Until<EquipItemEvent>().Success);
        h.Game.EquipItem(antidote, 1, 2);
        Assert.Equal(2, h.Until<EquipItemEvent>().Slot);
        // There are three item slots. Both potions share slot 0, and GetEquippedItemCount reports
        // them as 2.
        Assert.Equal(new[] { potion, ItemDataId.Empty, antidote }, h.Player.EquippedItems);
        Assert.Equal(2, h.Metagame.GetEquippedItemCount(potion));

        h.Game.UnequipItem(potion, 1);
        Assert.Equal(0, h.Until<UnequipItemEvent>().Slot);
        Assert.Equal(1, h.Metagame.GetEquippedItemCount(potion));
        h.Game.UnequipItemAll(antidote);
        h.Until<UnequipItemEvent>();
        Assert.Equal(new[] { potion, ItemDataId.Empty, ItemDataId.Empty }, h.Player.EquippedItems);
        // Unequipping keeps both potions in the inventory count.
        Assert.Equal(2, h.Metagame.GetItemCount(potion));
      }
    }

    [Fact]
    public void GemPackGivesTheGemsOfItsShopEntry()
    {
      using (var h = new GameHarness())
      {
        HeroTests.NewPlayer(h);
        h.Game.BuyGemPack((ShopDataId)"GemPack02");
        var e = h.Until<BuyGemPackEvent>();
        Assert.True(e.Success);
        // GemPack02 gives 60 gems. An unknown pack id is refused and leaves the gem count
        // unchanged.
        Assert.Equal(60, e.Gems);
        Assert.Equal(60, h.Player.Gems);

        h.Game.BuyGemPack((ShopDataId)"NoSuchPack");
        Assert.False(h.Until<BuyGemPackEvent>().Success);
        Assert.Equal(60, h.Player.Gems);
      }
    }

    [Fact]
    public void FullEnergyCostsGemsAndIsRefusedWithoutThem()
    {
      using (var h = new GameHarness())
      {
        HeroTests.NewPlayer(h);
        h.Game.Cheater.SpendEnergy();
        var cancelled = false;
        // With no gems the engine sends the NotEnoughGems prompt and a refused event, and the
        // actions in the second array run.
        h.Game.BuyFullEnergy(null, new System.Action[] { () => cancelled = true });
        Assert.Equal("NotEnoughGems", h.Until<InfoEvent>().NotificationId.ToString());
        Assert.Equal("NotEnoughGems", h.Until<BuyFullEnergyEvent>().ReasonId);
        Assert.True(cancelled);
        Assert.Equal(0, h.Player.Energy);

        // The gems end at 0, so GemPack01 gives exactly the price of full energy here.
        h.Game.BuyGemPack((ShopDataId)"GemPack01");
        var bought = false;
        h.Game.BuyFullEnergy(new System.Action[] { () => bought = true });
        Assert.True(h.Until<BuyFullEnergyEvent>().Success);
        Assert.True(bought);
        Assert.Equal(0, h.Player.Gems);
        Assert.Equal(h.Player.CurrentPlayerProgressionData.MaxEnergy, h.Player.Energy);
      }
    }
  }
}
