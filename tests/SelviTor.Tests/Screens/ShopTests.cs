/*
 * Drives the shop and an energy purchase through the launched saved player's screens with text
 * commands. It checks that gem packs raise the gems in the engine, in the saved PlayerPrefs and on
 * the main menu's player info. It also checks that starting a dungeon without enough energy buys
 * full energy for gems.
 */
using SelviTor.Client;
using SelviTor.Engine;
using SelviTor.Tests.Start;
using UnityEngine;
using Xunit;

namespace SelviTor.Tests.Screens
{
  public class ShopTests
  {
    [Fact]
    public void GemPacksFromThePlayerInfosShopButtonRaiseTheGems()
    {
      using (var host = SavedPlayer.Launch())
      {
        Assert.True(host.Command("tap PlayerInfo/ShopButton"));
        Assert.Equal(ScreenType.Shop, host.Screen());
        Assert.True(host.Command("tap ShopScreen/BuyGemsButton01"));
        Assert.True(host.Command("tap ShopScreen/BuyGemsButton02"));
        // The two packs bought in a row together leave 70 gems, read here from the engine's player
        // and then from player1's saved key.
        Assert.Equal(70, host.Client.GameEngine.Metagame.Player.Gems);
        Assert.Equal(70, PlayerPrefs.GetInt("PlayerIdplayer1.Gems"));
        Assert.True(host.Command("tap ShopScreen/CloseButton"));
        Assert.Equal(ScreenType.MainMenu, host.Screen());
        Assert.Contains("PlayerInfo/Gems: 70", host.Show());
      }
    }

    [Fact]
    public void FullEnergyIsBoughtForGemsWhenADungeonNeedsMore()
    {
      using (var host = SavedPlayer.Launch())
      {
        var player = host.Client.GameEngine.Metagame.Player;
        Assert.True(host.Command("tap PlayerInfo/ShopButton"));
        Assert.True(host.Command("tap ShopScreen/BuyGemsButton01"));
        Assert.True(host.Command("tap ShopScreen/CloseButton"));
        Assert.True(host.Command("tap MainMenuScreen/DebugButton"));
        Assert.True(host.Command("tap OptionsScreen/SpendEnergyButton"));
        Assert.True(host.Command("tap OptionsScreen/CloseButton"));
        // The gems are read only after the pack and the spent energy, so the quest's gem
        // confirmation is the only change measured below.
        var gems = player.Gems;
        MapTests.ToReinforcements(host, 2);
        Assert.True(host.Command("tap ReinforcementsScreen/QuestButton/Button"));
        // Accepting the gem confirmation is what buys the energy; without it the battle below
        // never starts.
        Assert.True(host.Command("tap NotificationPrefab_Middle_GemConfirmation/UseCurrencyButton"));
        Assert.True(host.Run(600, () => host.Screen() == ScreenType.Battle));
        Assert.Equal(gems - 10, player.Gems);
        // Energy was refilled to the maximum, and starting the dungeon then took 4 of it.
        Assert.Equal(player.CurrentPlayerProgressionData.MaxEnergy - 4, player.Energy);
      }
    }
  }
}
