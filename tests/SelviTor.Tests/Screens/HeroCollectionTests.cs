/*
 * Tests the hero collection screen and the screens it leads to: party editing on battle
 * preparation, selling heroes, and raising the collection limit for gems. A shared static helper
 * class turns a hero id into the tappable path of its tile, and taps paths while asserting that
 * each one succeeded. The same helper class drives the debug options and shop screens to give a
 * hero or 10 gems. Each test launches a fresh saved player, so values such as 150 gold and a 4/20
 * count come from that save. Outcomes are checked on the rendered text, the metagame and
 * PlayerPrefs.
 */
using System.Linq;
using SelviTor.Client;
using SelviTor.Engine;
using SelviTor.Example;
using SelviTor.Tests.Start;
using UnityEngine;
using Xunit;

namespace SelviTor.Tests.Screens
{
  /// <summary>
  /// The hero screens from the main menu's Heroes button, on the saved player: Pyra (h3, the
  /// leader), Nerida (h4) and Sylvan (h5) in the party, Sprout (h6) not; 150 gold, no gems.
  /// </summary>
  static class HeroScreens
  {
    /// <summary>The path of the hero's tile in the screen's hero grid, as the user taps it.</summary>
    public static string Tile(GameHost host, string screen, string heroId)
    {
      var grid = host.Find(screen, "HeroesGrid");
      // Tiles are instantiated copies whose object names carry a "(Clone)" suffix that the tap
      // path must not contain. First throws if no tile in the grid has that hero id.
      return screen + "/HeroesGrid/" + grid.GetComponentsInChildren<HeroElement>().First(e => e.Id == heroId).name.Replace("(Clone)", "");
    }

    /// <summary>
    /// The Heroes button, then the time the player looks at the collection (the other screens go
    /// on loading behind it).
    /// </summary>
    public static void Enter(GameHost host)
    {
      Tap(host, "MainNavigation/Heroes");
      Assert.True(host.Command("wait 2"));
    }

    public static void Tap(GameHost host, params string[] paths)
    {
      foreach (var path in paths)
        Assert.True(host.Command("tap " + path), path + " " + string.Join("\n", Host.Exceptions));
    }

    /// <summary>The Options screen's cheat gives the hero; the shop's first gem pack gives 10 gems.</summary>
    public static void GiveHero(GameHost host, string heroDataId)
    {
      Tap(host, "MainMenuScreen/DebugButton");
      // The type command fills the options input with the hero data id before GiveHeroButton is
      // tapped.
      Assert.True(host.Command("type OptionsScreen/InputField " + heroDataId));
      Tap(host, "OptionsScreen/GiveHeroButton", "OptionsScreen/CloseButton");
    }

    public static void BuyGems(GameHost host)
    {
      // Opens the shop, buys the first gem pack and closes it. The limit tests rely on these 10
      // gems being exactly the price of one limit raise.
      Tap(host, "PlayerInfo/ShopButton", "ShopScreen/BuyGemsButton01", "ShopScreen/CloseButton");
    }
  }

  public class HeroCollectionTests
  {
    [Fact]
    public void TheCollectionShowsTheHeroesAndATapOpensTheHerosInfo()
    {
      using (var host = SavedPlayer.Launch())
      {
        HeroScreens.Enter(host);
        Assert.Equal(ScreenType.HeroCollection, host.Screen());
        Assert.Contains("HeroCollectionScreen/HeroCount: 4/20", host.Show());
        var tiles = host.Find("HeroCollectionScreen", "HeroesGrid").GetComponentsInChildren<HeroElement>().Select(e => e.Id);
        // The four heroes come first, then one Empty placeholder, then the IncreaseLimit tile, in
        // this order.
        Assert.Equal(new[] { "h3", "h4", "h5", "h6", "Empty", "IncreaseLimit" }, tiles);

        HeroScreens.Tap(host, HeroScreens.Tile(host, "HeroCollectionScreen", "h3"));
        Assert.Equal(ScreenType.HeroInfo, host.Screen());
        var shown = host.Show();
        Assert.Contains("HeroInfoScreen/HeroName: Pyra", shown);
        Assert.Contains("HeroInfoScreen/HeroLevel: Level 1/10", shown);
        Assert.Contains("HeroInfoScreen/Health: 95", shown);
        Assert.Contains("HeroInfoScreen/PartyCost: 5", shown);
        Assert.Contains("HeroInfoScreen/LeaderSkill: Leader Skill: Flame Banner", shown);
        Assert.Contains("HeroInfoScreen/Ability: Skill: Fireball", shown);
        Assert.Contains("HeroInfoScreen/ComboName: Combo Skill: Steam Burst", shown);
        // No runes: the five slots of the preview show no rarity.
        var slots = Enumerable.Range(1, 5).Select(i => host.Find("HeroInfoScreen", "Slot0" + i).transform);
        Assert.All(slots, s => Assert.False(s.Find("Rarity").gameObject.activeSelf));

        HeroScreens.Tap(host, "HeroInfoScreen/CloseButton/Button");
        Assert.Equal(ScreenType.HeroCollection, host.Screen());
      }
    }

    [Fact]
    public void TheEmptySlotTakesNoTap()
    {
      using (var host = SavedPlayer.Launch())
      {
        HeroScreens.Enter(host);
        // The bare HeroCollectionItem path is the empty slot the test name refers to. Tapping it
        // must neither change the screen nor record an exception.
        HeroScreens.Tap(host, "HeroCollectionScreen/HeroCollectionItem");
        Assert.Equal(ScreenType.HeroCollection, host.Screen());
        Assert.Empty(Host.Exceptions);
      }
    }
  }

  public class HeroCollectionPartyTests
  {
    [Fact]
    public void TappingHeroesAddsAndRemovesThemAndTheLeaderAndMetersFollow()
    {
      using (var host = SavedPlayer.Launch())
      {
        HeroScreens.Enter(host);
        HeroScreens.Tap(host, "HeroCollectionScreen/Party");
        Assert.Equal(ScreenType.BattlePreparation, host.Screen());
        // A party cost of 15 out of 22: Pyra's cost of 5 (see the info test) plus 10 for Nerida
        // and Sylvan together.
        Assert.Contains("BattlePreparationScreen/Content/PartySize: 15/22", host.Show());

        // Adding Sprout makes 15 + 3 = 18 of 22. Sprout fills the fourth on-screen slot, Slot4,
        // which is saved as PartyMember3 because prefs count from 0.
        HeroScreens.Tap(host, HeroScreens.Tile(host, "BattlePreparationScreen", "h6"));
        var shown = host.Show();
        Assert.Contains("BattlePreparationScreen/Content/PartySize: 18/22", shown);
        Assert.Contains("BattlePreparationScreen/Content/NatureDamageMeter: 32", shown);
        Assert.Contains("BattlePreparationScreen/PartySlots/Slot4/HeroCard/", shown);
        Assert.Equal("h6", PlayerPrefs.GetString("PartyMember3"));

        // The leader's card in the first slot: the party loses Pyra and her leader skill.
        HeroScreens.Tap(host, "BattlePreparationScreen/Slot1/" + host.Find("BattlePreparationScreen", "Slot1").GetComponentInChildren<HeroElement>().name.Replace("(Clone)", ""));
        shown = host.Show();
        // Removing Pyra gives 18 - 5 = 13. Fire damage falls to 0, so all of the party's fire
        // damage came from her.
        Assert.Contains("BattlePreparationScreen/Content/PartySize: 13/22", shown);
        Assert.Contains("BattlePreparationScreen/Content/FireDamageMeter: 0", shown);
        Assert.Contains("BattlePreparationScreen/Content/LeaderSkill: No leader skill.", shown);
        Assert.DoesNotContain("PartySlots/Slot1/", shown);
        // The leader's slot 0 is saved as an empty string.
        Assert.Equal("", PlayerPrefs.GetString("PartyMember0"));
      }
    }

    [Fact]
    public void AHeroOverTheCostAndAFullPartyAreRefused()
    {
      using (var host = SavedPlayer.Launch())
      {
        // Lumina (cost 8) joins the collection; raising the limit rebuilds the screens' lists.
        HeroScreens.GiveHero(host, "Lumina");
        // Gems are bought before entering the collection, because the limit raise below spends 10
        // of them.
        HeroScreens.BuyGems(host);
        HeroScreens.Enter(host);
        HeroScreens.Tap(host, "HeroCollectionScreen/HeroCollectionLimitIncrease",
          "Notifications/NotificationPrefab_Middle_GemConfirmation/UseCurrencyButton", "HeroCollectionScreen/Party");
        // The given hero is the last one collected, and its id is what its tile carries.
        var lumina = host.Client.GameEngine.Metagame.CollectedHeroes.Last();

        // Lumina's cost of 8 on top of 15 would make 23, over the cap of 22, so she is refused:
        // the size stays 15 and PartyMember3 stays empty.
        HeroScreens.Tap(host, HeroScreens.Tile(host, "BattlePreparationScreen", (string)lumina));
        Assert.Contains("BattlePreparationScreen/Content/PartySize: 15/22", host.Show());
        Assert.Equal("", PlayerPrefs.GetString("PartyMember3"));

        // Sprout brings the party to 18, and Lumina would take it to 26. This time the refusal
        // shows as a Party full notification.
        HeroScreens.Tap(host, HeroScreens.Tile(host, "BattlePreparationScreen", "h6"), HeroScreens.Tile(host, "BattlePreparationScreen", (string)lumina));
        var shown = host.Show();
        Assert.Contains("BattlePreparationScreen/Content/PartySize: 18/22", shown);
        Assert.Contains("NotificationPrefab_Top/Content/Title: Party full", shown);
        Assert.DoesNotContain(lumina, host.Client.GameEngine.Metagame.Party);
      }
    }
  }

  public class HeroCollectionSellTests
  {
    [Fact]
    public void SellingAHeroShowsTheGainAndRaisesTheGold()
    {
      using (var host = SavedPlayer.Launch())
      {
        HeroScreens.Enter(host);
        HeroScreens.Tap(host, "HeroCollectionScreen/SellButton/Button");
        // In sell mode a tile tap selects the hero for sale instead of opening its info screen.
        HeroScreens.Tap(host, HeroScreens.Tile(host, "HeroCollectionScreen", "h6"));
        var shown = host.Show();
        Assert.Contains("HeroCollectionScreen/SellButton: Sell 1", shown);
        // Sprout sells for 60, so the gold goes from 150 to 210 below.
        Assert.Contains("HeroCollectionScreen/SellInfo/SellGain: 60", shown);
        Assert.Contains("HeroCollectionScreen/SellInfo/SellHeroCount: Sell 1 Heroes", shown);

        HeroScreens.Tap(host, "HeroCollectionScreen/SellButton/Button");
        // The short wait lets the sale finish before the gold and hero count are read.
        Assert.True(host.Command("wait 0.5"));
        shown = host.Show();
        Assert.Contains("PlayerInfo/Gold: 210", shown);
        Assert.Contains("HeroCollectionTitle/Content/HeroCapacity: 3/20", shown);
        Assert.Equal(210, PlayerPrefs.GetInt("PlayerIdplayer1.Gold"));
        Assert.DoesNotContain((HeroId)"h6", host.Client.GameEngine.Metagame.CollectedHeroes);
      }
    }

    [Fact]
    public void SellingAPartyMemberAsksFirst()
    {
      using (var host = SavedPlayer.Launch())
      {
        HeroScreens.Enter(host);
        HeroScreens.Tap(host, "HeroCollectionScreen/SellButton/Button");
        // h3 is Pyra, a party member, so the sale stops at a Yes/No confirmation.
        HeroScreens.Tap(host, HeroScreens.Tile(host, "HeroCollectionScreen", "h3"), "HeroCollectionScreen/SellButton/Button");
        Assert.Contains("NotificationPrefab_Middle_YesNo/Content/Description: 1 of these heroes are in your party. Sell them anyway?", host.Show());

        HeroScreens.Tap(host, "Notifications/NotificationPrefab_Middle_YesNo/NoButton");
        Assert.True(host.Command("wait 2"));
        Assert.Contains((HeroId)"h3", host.Client.GameEngine.Metagame.CollectedHeroes);
        // No keeps Pyra in the collection and the gold at 150.
        Assert.Equal(150, PlayerPrefs.GetInt("PlayerIdplayer1.Gold"));

        // Yes, then the engine asks once more for the party member itself.
        HeroScreens.Tap(host, "HeroCollectionScreen/SellButton/Button", "Notifications/NotificationPrefab_Middle_YesNo/YesButton");
        Assert.True(host.Command("wait 2"));
        Assert.Contains("NotificationPrefab_Middle_YesNo/Content/Description: Pyra is in your party. Sell it anyway?", host.Show());
        HeroScreens.Tap(host, "Notifications/NotificationPrefab_Middle_YesNo/YesButton");
        Assert.True(host.Command("wait 0.5"));
        Assert.DoesNotContain((HeroId)"h3", host.Client.GameEngine.Metagame.CollectedHeroes);
        Assert.Equal("", PlayerPrefs.GetString("PartyMember0"));
        // Pyra's sale adds 120, taking the gold from 150 to 270.
        Assert.Contains("PlayerInfo/Gold: 270", host.Show());
      }
    }
    [Fact]
    public void AMixedSaleWhosePartyMemberIsKeptShowsTheHeroesSoldBeforeIt()
    {
      using (var host = SavedPlayer.Launch())
      {
        HeroScreens.Enter(host);
        // Sprout and Pyra are selected together. Yes answers the party warning, and the question
        // about Pyra herself comes after the wait.
        HeroScreens.Tap(host, "HeroCollectionScreen/SellButton/Button", HeroScreens.Tile(host, "HeroCollectionScreen", "h6"),
          HeroScreens.Tile(host, "HeroCollectionScreen", "h3"), "HeroCollectionScreen/SellButton/Button",
          "Notifications/NotificationPrefab_Middle_YesNo/YesButton");
        Assert.True(host.Command("wait 2"));
        // No keeps Pyra, but Sprout's sale of 60 has already gone through: 210 gold and 3 heroes,
        // with h6 gone from the grid.
        HeroScreens.Tap(host, "Notifications/NotificationPrefab_Middle_YesNo/NoButton");
        var shown = host.Show();
        Assert.Contains("PlayerInfo/Gold: 210", shown);
        Assert.Contains("HeroCollectionScreen/HeroCount: 3/20", shown);
        var tiles = host.Find("HeroCollectionScreen", "HeroesGrid").GetComponentsInChildren<HeroElement>().Select(e => e.Id);
        Assert.DoesNotContain("h6", tiles);
        Assert.Contains("h3", tiles);
      }
    }
  }

  public class HeroCollectionLimitTests
  {
    [Fact]
    public void TheLimitRisesForGems()
    {
      using (var host = SavedPlayer.Launch())
      {
        HeroScreens.BuyGems(host);
        HeroScreens.Enter(host);
        HeroScreens.Tap(host, "HeroCollectionScreen/HeroCollectionLimitIncrease");
        // One raise adds 5 slots for 10 gems, the exact amount of the pack bought above.
        Assert.Contains("NotificationPrefab_Middle_GemConfirmation/Content/Description: Raise your hero limit by 5 for 10 gems?", host.Show());

        HeroScreens.Tap(host, "Notifications/NotificationPrefab_Middle_GemConfirmation/UseCurrencyButton");
        var shown = host.Show();
        Assert.Contains("HeroCollectionScreen/HeroCount: 4/25", shown);
        Assert.Contains("PlayerInfo/Gems: 0", shown);
        // The single raise is saved as a count of 1.
        Assert.Equal(1, PlayerPrefs.GetInt("PlayerIdplayer1.HeroCollection.LimitIncreases"));
      }
    }

    [Fact]
    public void WithoutGemsTheConfirmationSaysSo()
    {
      using (var host = SavedPlayer.Launch())
      {
        HeroScreens.Enter(host);
        // No gems are bought in this test, so confirming leads to a refusal instead of a raise.
        HeroScreens.Tap(host, "HeroCollectionScreen/HeroCollectionLimitIncrease",
          "Notifications/NotificationPrefab_Middle_GemConfirmation/UseCurrencyButton");
        var shown = host.Show();
        Assert.Contains("NotificationPrefab_Middle/Content/Description: This needs 10 gems and you have 0.", shown);
        Assert.Contains("HeroCollectionScreen/HeroCount: 4/20", shown);
        // 20 is the limit with no raises.
        Assert.Equal(20, host.Client.GameEngine.Metagame.Player.HeroCollection.CollectionLimit);
      }
    }
  }
}
