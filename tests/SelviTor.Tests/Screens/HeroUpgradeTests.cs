/*
 * Tests the hero menu's fusion, evolve and rune screens and the reinforcement screen's inventory,
 * each on a freshly launched saved player. Helpers build paths from what is shown: a hero's card
 * from its id in the hero menu's list, and an inventory entry from its item name. Taps runs raw
 * host commands such as tap, drag, type and wait, and fails on the first one refused. Tests that
 * spend gold first tap the debug options' GiveGoldButton, and the gold asserts count down from the
 * resulting 10150. LaunchFinished starts a player past the tutorial, which the evolve screen
 * requires.
 */
using System;
using System.Linq;
using SelviTor.Client;
using SelviTor.Example;
using SelviTor.Tests.Start;
using UnityEngine;
using Xunit;

namespace SelviTor.Tests.Screens
{
  /// <summary>
  /// The hero menu's screens from the saved player's main menu (Heroes, then the collection's
  /// buttons): fusion, evolve and runes; its heroes are h3 Pyra, h4 Nerida and h5 Sylvan (the party)
  /// and h6 Sprout, all at level 1, with 150 gold.
  /// </summary>
  public class HeroUpgradeTests
  {
    /// <summary>The path of the hero's card in the hero menu's list.</summary>
    static string Card(GameHost host, string heroId)
    {
      var list = host.Find("HeroMenuScreen", "HeroesContent").transform;
      // The true argument also finds inactive cards. The card's object name is used as found, with
      // no suffix removed.
      return "HeroMenuScreen/" + list.GetComponentsInChildren<HeroElement>(true).First(e => e.HeroId.ToString() == heroId).name;
    }

    static void Taps(GameHost host, params string[] commands)
    {
      foreach (var command in commands)
        Assert.True(host.Command(command), command);
    }

    /// <summary>Nerida the target, Sylvan (a party member: the player says yes) the material.</summary>
    static void ChooseFusion(GameHost host)
    {
      Taps(host, "tap MainNavigation/Heroes", "tap HeroCollectionScreen/Fuse");
      Assert.Equal(ScreenType.HeroFusion, host.Screen());
      // The target is dragged first, and the level readout confirms it took the target slot before
      // any material is added.
      Taps(host, "drag " + Card(host, "h4") + " HeroFusionScreen/TargetHero");
      Assert.Contains("HeroFusionScreen/TargetInfo/HeroLevel: Level 1/10", host.Show());
      Taps(host, "drag " + Card(host, "h5") + " HeroFusionScreen/Sacrifices");
      // Sylvan is in the party, so adding him as material raises a confirmation.
      Assert.Contains("Title: Party member", host.Show());
      Taps(host, "tap NotificationPrefab_Middle_YesNo/YesButton");
      // This fusion costs 200 gold, 50 more than the save's 150; the refusal test relies on that
      // gap.
      Assert.Contains("HeroFusionScreen/SacrificeInfo/Gold: 200", host.Show());
    }

    [Fact]
    public void FusionLevelsTheTargetUpAndItsResultShowsTheLevelAndExperienceGained()
    {
      using (var host = SavedPlayer.Launch())
      {
        var metagame = host.Client.GameEngine.Metagame;
        // GiveGoldButton raises the save's 150 gold to the 10150 that the gold assertion below
        // subtracts from.
        Taps(host, "tap MainMenuScreen/DebugButton", "tap OptionsScreen/GiveGoldButton", "tap OptionsScreen/CloseButton");
        ChooseFusion(host);
        // The wait covers the fusion sequence before the result screen appears.
        Taps(host, "tap HeroFusionScreen/FusionButton", "wait 14");
        Assert.Equal(ScreenType.HeroFusionResult, host.Screen());
        var level = metagame.GetHeroLevel((SelviTor.Engine.HeroId)"h4");
        // Only "above 1" is asserted, because the exact level depends on the success multiplier.
        Assert.True(level > 1);
        var shown = host.Show();
        Assert.Contains("HeroFusionResultScreen/FusionInfo/Level: Level " + level + "/10", shown);
        // Sylvan's 80 fusion experience (no element shared with Nerida) times the success multiplier.
        Assert.Contains(new[] { "80", "120", "160" }, x => shown.Contains("HeroPanel/GainedExperience: " + x));
        // Sylvan, the material, is consumed, and the other three heroes keep their order.
        Assert.Equal(new[] { "h3", "h4", "h6" }, metagame.Player.HeroCollection.CollectedHeroes.Select(h => h.ToString()));
        Assert.Equal(10150 - 200, PlayerPrefs.GetInt("PlayerIdplayer1.Gold"));
        // With h3, h4 and h6 left, HeroCollection.1 in prefs is Nerida.
        Assert.Equal(3, PlayerPrefs.GetInt("PlayerIdplayer1.HeroCollectionSize"));
        Assert.Equal(level, PlayerPrefs.GetInt("PlayerIdplayer1.HeroCollection.1.Level"));
        Taps(host, "tap HeroFusionResultScreen/OKButton/Button");
        Assert.Equal(ScreenType.HeroFusion, host.Screen());
        Assert.Contains("HeroFusionScreen/TargetInfo/HeroLevel: Level " + level + "/10", host.Show());
      }
    }

    [Fact]
    public void FusionWithoutTheGoldIsRefused()
    {
      using (var host = SavedPlayer.Launch())
      {
        ChooseFusion(host);
        Taps(host, "tap HeroFusionScreen/FusionButton");
        var shown = host.Show();
        Assert.Contains("Title: Fusion: not enough gold", shown);
        Assert.Contains("Description: Fusion needs 50 more gold.", shown);
        Assert.Equal(ScreenType.HeroFusion, host.Screen());
        Assert.Equal(4, host.Client.GameEngine.Metagame.Player.HeroCollection.CollectedHeroCount);
        Assert.Equal(150, PlayerPrefs.GetInt("PlayerIdplayer1.Gold"));
      }
    }

    [Fact]
    public void TheHeroMenusPartyButtonOpensTheParty()
    {
      using (var host = SavedPlayer.Launch())
      {
        // Fuse opens the hero menu, and its Party button must close both it and the collection.
        Taps(host, "tap MainNavigation/Heroes", "tap HeroCollectionScreen/Fuse", "tap HeroMenuScreen/Party");
        Assert.Equal(ScreenType.BattlePreparation, host.Screen());
        Assert.Contains("BattlePreparationScreen/Content/PartySize: 15/22", host.Show());
        // Neither the collection the fusion screen was opened from nor the hero menu stays behind.
        Assert.Null(host.Find("HeroCollectionScreen/Party"));
        Assert.Null(host.Find("HeroMenuScreen/Party"));
      }
    }

    /// <summary>The collection's Evolve button, tapped: true when it opened the evolve screen.</summary>
    static bool OpensEvolve(GameHost host)
    {
      Taps(host, "tap MainNavigation/Heroes", "tap HeroCollectionScreen/Evolve");
      // The evolve screen is compared after the tap, so a locked button yields false instead of
      // failing inside Taps.
      return host.Screen() == ScreenType.HeroEvolve;
    }

    [Fact]
    public void EvolveTakesAHeroAtMaxLevelWithItsMaterialToItsNextForm()
    {
      using (var host = SavedPlayer.LaunchFinished())
      {
        var metagame = host.Client.GameEngine.Metagame;
        // NatureEssence, the material the evolve screen counts as 1/1, is given together with the
        // gold.
        Taps(host, "tap MainMenuScreen/DebugButton", "tap OptionsScreen/GiveGoldButton", "type OptionsScreen/GiveHeroButton/InputField NatureEssence",
          "tap OptionsScreen/GiveHeroButton", "tap OptionsScreen/CloseButton");
        // Sprout to its maximum level 5 (160 experience): Sylvan's 120 and Pyra's 80, yes to each party member.
        Taps(host, "tap MainNavigation/Heroes", "tap HeroCollectionScreen/Fuse", "drag " + Card(host, "h6") + " HeroFusionScreen/TargetHero",
          "drag " + Card(host, "h5") + " HeroFusionScreen/Sacrifices", "tap NotificationPrefab_Middle_YesNo/YesButton", "wait 2",
          "drag " + Card(host, "h3") + " HeroFusionScreen/Sacrifices", "tap NotificationPrefab_Middle_YesNo/YesButton",
          "tap HeroFusionScreen/FusionButton", "wait 14", "tap HeroFusionResultScreen/OKButton/Button");
        var sprout = (SelviTor.Engine.HeroId)"h6";
        // Sprout has to be at max level before evolving, which the fusion above achieves.
        Assert.True(metagame.IsHeroMaxLevel(sprout));
        Taps(host, "tap HeroMenuScreen/Evolve");
        Assert.Equal(ScreenType.HeroEvolve, host.Screen());
        var shown = host.Show();
        Assert.Contains("HeroEvolveScreen/EvolveUI/MaterialSlots/Slot1/Amount: 1/1", shown);
        // Evolving costs 100 gold on top of the 400 spent on the two-material fusion: 10150 - 400
        // - 100.
        Assert.Contains("HeroEvolveScreen/EvolveUI/Gold: 100", shown);
        Taps(host, "tap HeroEvolveScreen/EvolveButton", "wait 1");
        Assert.Equal(ScreenType.HeroEvolveResult, host.Screen());
        // The hero keeps the id h6, but its data becomes Sylvan.
        Assert.Equal("Sylvan", metagame.GetHeroData(sprout).Id.ToString());
        Assert.Contains("HeroEvolveResultScreen/Content/CharacterText: " + metagame.GetHeroDescription(sprout), host.Show());
        // The essence is consumed by the evolve.
        Assert.DoesNotContain(metagame.Player.HeroCollection.CollectedHeroes, h => metagame.GetHeroData(h).Id.ToString() == "NatureEssence");
        Assert.Equal(10150 - 400 - 100, PlayerPrefs.GetInt("PlayerIdplayer1.Gold"));
        // Pyra and Sylvan went into the fusion, leaving Nerida at index 0 and Sprout at index 1,
        // now saved with base id Sylvan.
        Assert.Equal("Sylvan", PlayerPrefs.GetString("PlayerIdplayer1.HeroCollection.1.BaseHeroId"));
      }
    }

    [Fact]
    public void EvolveIsLockedUntilTheTutorialIsFinishedAndRefusedBelowMaxLevel()
    {
      // A player still in the tutorial can't open evolve. This host is disposed before the
      // finished player launches.
      using (var host = SavedPlayer.Launch())
        Assert.False(OpensEvolve(host));
      using (var host = SavedPlayer.LaunchFinished())
      {
        Taps(host, "tap MainMenuScreen/DebugButton", "tap OptionsScreen/GiveGoldButton", "type OptionsScreen/GiveHeroButton/InputField NatureEssence",
          "tap OptionsScreen/GiveHeroButton", "tap OptionsScreen/CloseButton");
        Assert.True(OpensEvolve(host));
        Taps(host, "tap HeroEvolveScreen/EvolveButton");
        // Sprout is at level 1, below its maximum, so the evolve is refused and the gold stays at
        // 10150.
        Assert.Contains("Title: Level too low", host.Show());
        Assert.Equal(ScreenType.HeroEvolve, host.Screen());
        Assert.Equal("Sprout", host.Client.GameEngine.Metagame.GetHeroData((SelviTor.Engine.HeroId)"h6").Id.ToString());
        Assert.Equal(10150, PlayerPrefs.GetInt("PlayerIdplayer1.Gold"));
      }
    }

    [Fact]
    public void TheHeroMenuShowsTheInfosHeroAndTheOneASwipeLeavesInTheMiddle()
    {
      using (var host = SavedPlayer.LaunchFinished())
      {
        Taps(host, "tap MainNavigation/Heroes");
        Taps(host, "tap " + HeroScreens.Tile(host, "HeroCollectionScreen", "h4"));
        Assert.Contains("HeroInfoScreen/HeroName: Nerida", host.Show());
        // The rune screen's first visit shows a tutorial dialogue, which must be dismissed before
        // the hero menu responds.
        Taps(host, "tap HeroInfoScreen/RuneButton/Button", "tap Tutorials/Dialogue/DialoguePrefab.Dialogue/OKButton/Button");
        var shown = host.Show();
        Assert.Contains("HeroMenuScreen/HeroName: Nerida", shown);
        Assert.Contains("HeroRuneScreen/DefaultPanel/Health: 100", shown);
        Taps(host, "tap HeroMenuScreen/Evolve");
        Assert.Equal(ScreenType.HeroEvolve, host.Screen());
        // The hero picked on the info screen carries over through the rune and evolve screens.
        Assert.Contains("HeroMenuScreen/HeroName: Nerida", host.Show());
        // Sylvan's card swiped onto Nerida's place in the middle of the list.
        Taps(host, "drag " + Card(host, "h5") + " " + Card(host, "h4"));
        // Dragging a card onto the middle card's place makes that hero the current one.
        Assert.Contains("HeroMenuScreen/HeroName: Sylvan", host.Show());
      }
    }

    /// <summary>From the main menu to the rune screen (its first-visit tutorial slide answered).</summary>
    static void ToRunes(GameHost host)
    {
      Taps(host, "tap MainNavigation/Heroes", "tap HeroCollectionScreen/Runes", "tap Tutorials/Dialogue/DialoguePrefab.Dialogue/OKButton/Button");
      Assert.Equal(ScreenType.HeroRune, host.Screen());
    }

    [Fact]
    public void RunesOfAHeroPickedAreEquippedUnequippedUpgradedAndDisenchanted()
    {
      using (var host = SavedPlayer.Launch())
      {
        var player = host.Client.GameEngine.Metagame.Player;
        // The rune object is held and read again after each step, so the asserts see the engine's
        // current state of r1.
        var rune = player.GetCollectedRune((SelviTor.Engine.RuneId)"r1");
        Taps(host, "tap MainMenuScreen/DebugButton", "tap OptionsScreen/GiveGoldButton", "tap OptionsScreen/GiveRuneShardsButton", "tap OptionsScreen/CloseButton");
        ToRunes(host);
        // Nerida's card dragged to the middle of the hero list: her stats.
        Taps(host, "drag " + Card(host, "h4") + " HeroMenuScreen/Heroes");
        Assert.Contains("HeroRuneScreen/DefaultPanel/Health: 100", host.Show());
        Taps(host, "tap HeroRuneScreen/RunePrefab05");
        Assert.Contains("HeroRuneScreen/RunePanel/RuneName: Piercing Rune", host.Show());
        // Equipping asks for confirmation, and the wait lets the equip finish.
        Taps(host, "tap HeroRuneScreen/RunePanel/EquipButton", "tap NotificationPrefab_Middle_YesNo/YesButton", "wait 1");
        Assert.Equal("h4", rune.EquippedHeroId.ToString());
        // Rune0 in prefs is the player's first rune, r1.
        Assert.Equal("h4", PlayerPrefs.GetString("PlayerIdplayer1.Inventory.Rune0.EquippedHeroId"));
        Assert.Contains(host.Find("HeroRuneScreen", "RuneBase").GetComponentsInChildren<RuneElement>(), slot => slot.Id == rune.Id);
        // An equipped rune sits in the hero's rune slots and leaves the selector list.
        Assert.DoesNotContain("RuneSelectorContent/RunePrefab05", host.Show());
        // Taking it off costs 50 gold.
        Taps(host, "tap HeroRuneScreen/RunePanel/UnequipButton", "tap NotificationPrefab_Middle_GoldConfirmation/UseCurrencyButton", "wait 1");
        Assert.False(rune.IsEquipped());
        // After unequipping, the rune is back in the selector, still at level 1.
        Assert.Contains("RuneSelectorContent/RunePrefab05/RuneLevel: Lv.1", host.Show());
        Taps(host, "tap HeroRuneScreen/RunePanel/UpgradeButton");
        var shown = host.Show();
        // Going from level 1 to 2 costs 100 gold and 1 shard. The 50 current shards come from
        // GiveRuneShardsButton.
        Assert.Contains("HeroRuneScreen/RuneUpgradePanel/GoldCost: 100", shown);
        Assert.Contains("HeroRuneScreen/RuneUpgradePanel/ShardCost: 1", shown);
        Assert.Contains("HeroRuneScreen/RuneUpgradePanel/CurrentShards: 50", shown);
        Taps(host, "tap HeroRuneScreen/RuneUpgradePanel/UpgradeButton", "wait 2");
        Assert.Equal(2, rune.Level);
        Assert.Contains("HeroRuneScreen/RunePanel/Level: Lv.2", host.Show());
        // 10150 - 50 for unequipping - 100 for the upgrade. Shards drop from 50 to 49.
        Assert.Equal(10150 - 50 - 100, PlayerPrefs.GetInt("PlayerIdplayer1.Gold"));
        Assert.Equal(49, player.GetRuneShardCount(SelviTor.Engine.RuneShardType.Rune));
        Taps(host, "tap HeroRuneScreen/RuneUpgradePanel/CloseButton", "tap HeroRuneScreen/RunePanel/DisenchantButton");
        Assert.Contains("NotificationPrefab_Rune.Disenchant/Content/Shards: ", host.Show());
        // Disenchanting removes the rune and adds shards, so the count ends above 49.
        Taps(host, "tap NotificationPrefab_Rune.Disenchant/YesButton", "wait 1");
        Assert.Empty(player.Runes);
        Assert.Equal(0, PlayerPrefs.GetInt("PlayerIdplayer1.Inventory.RuneCount"));
        Assert.True(player.GetRuneShardCount(SelviTor.Engine.RuneShardType.Rune) > 49);
        Assert.DoesNotContain("RunePrefab05", host.Show());
      }
    }

    [Fact]
    public void RuneUpgradeWithoutShardsIsRefused()
    {
      using (var host = SavedPlayer.Launch())
      {
        ToRunes(host);
        Taps(host, "tap HeroRuneScreen/RunePrefab05", "tap HeroRuneScreen/RunePanel/UpgradeButton");
        // Without shards, the cost is wrapped in red color markup.
        Assert.Contains("HeroRuneScreen/RuneUpgradePanel/ShardCost: <color=red>1</color>", host.Show());
        Taps(host, "tap HeroRuneScreen/RuneUpgradePanel/UpgradeButton", "wait 1");
        var shown = host.Show();
        Assert.Contains("Title: Not enough shards", shown);
        Assert.Contains("Description: Upgrading needs 1 Rune shards.", shown);
        Assert.Equal(1, host.Client.GameEngine.Metagame.Player.GetCollectedRune((SelviTor.Engine.RuneId)"r1").Level);
        // The refusal spends no gold and leaves the rune at level 1.
        Assert.Equal(150, PlayerPrefs.GetInt("PlayerIdplayer1.Gold"));
      }
    }

    /// <summary>From the main menu through the map to the reinforcement screen's inventory, opened.</summary>
    static void ToInventory(GameHost host)
    {
      MapTests.ToReinforcements(host, 1);
      Taps(host, "tap Inventory/InventoryButton");
    }

    /// <summary>The path of the inventory's entry of that item.</summary>
    static string Item(GameHost host, string name)
    {
      var names = host.Show().Split('\n').Where(l => l.Contains("/InventoryItem/ItemInfo/ItemName: ")).Select(l => l.Substring(l.IndexOf(": ") + 2).Trim()).ToList();
      // Entries are InventoryItem#n, counted from 1 in display order. A name that isn't listed
      // gives IndexOf -1 and so the path #0.
      return "ItemsContent/InventoryItem#" + (names.IndexOf(name) + 1);
    }

    [Fact]
    public void ItemsAreEquippedAndUnequippedForTheNextDungeon()
    {
      using (var host = SavedPlayer.Launch())
      {
        var metagame = host.Client.GameEngine.Metagame;
        ToInventory(host);
        var shown = host.Show();
        Assert.Contains("ItemsContent/InventoryItem/ItemInfo/ItemName: Potion", shown);
        Assert.Contains("ItemsContent/InventoryItem/ItemInfo/ItemName: Antidote", shown);
        // The Antidote takes the first equip slot and the Potion the second. The third slot stays
        // empty and reads as an empty id.
        Taps(host, "tap " + Item(host, "Antidote"), "tap " + Item(host, "Potion"));
        Assert.Equal(new[] { "Antidote", "Potion", "" }, metagame.EquippedItemIds.Select(i => i.ToString()));
        shown = host.Show();
        Assert.Contains("Inventory/EquipSlot1/Item/ItemPrefab/ItemCount: 1", shown);
        Assert.Contains("Inventory/EquipSlot2/Item/ItemPrefab/ItemCount: 1", shown);
        Assert.Contains("ItemsContent/InventoryItem/ItemCount: 2", shown);
        // A filled slot hides its add button, and the button returns once the item is taken off.
        Assert.Null(host.Find("EquipSlot1/AddItemButton"));
        // The equipped antidote tapped goes back to the inventory.
        Taps(host, "tap EquipSlot1/ItemPrefab");
        Assert.Equal(new[] { "", "Potion", "" }, metagame.EquippedItemIds.Select(i => i.ToString()));
        Assert.NotNull(host.Find("EquipSlot1/AddItemButton"));
        Assert.DoesNotContain("Inventory/EquipSlot1/Item/ItemPrefab", host.Show());
      }
    }

    [Fact]
    public void AnItemWhoseCopiesAreAllEquippedIsNotEquippedAgain()
    {
      using (var host = SavedPlayer.Launch())
      {
        var metagame = host.Client.GameEngine.Metagame;
        ToInventory(host);
        // The second Antidote tap finds no unequipped copy left.
        Taps(host, "tap " + Item(host, "Antidote"), "tap " + Item(host, "Antidote"));
        Assert.Equal(1, metagame.GetEquippedItemCount((SelviTor.Engine.ItemDataId)"Antidote"));
        // Only one copy is equipped, and the second slot stays empty.
        Assert.Equal(new[] { "Antidote", "", "" }, metagame.EquippedItemIds.Select(i => i.ToString()));
        Assert.DoesNotContain("Inventory/EquipSlot2/Item/ItemPrefab", host.Show());
      }
    }
  }
}
