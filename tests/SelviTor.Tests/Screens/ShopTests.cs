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
        Assert.Equal(70, host.Client.GameEngine.Metagame.Player.Gems);
        Assert.Equal(70, PlayerPrefs.GetInt("PlayerIdplayer1.Gems"));
        Assert.True(host.Command("tap ShopScreen/CloseButton"));
        Assert.Equal(ScreenType.MainMenu, host.Screen());
        Assert.Contains("PlayerInfo/Gems: 70", host.Show());
      }
    }

    [Fact]
    public void FullEnergyForGemsIsRefusedWithoutGems()
    {
      using (var host = SavedPlayer.Launch())
      {
        Assert.True(host.Command("tap MainMenuScreen/DebugButton"));
        Assert.True(host.Command("tap OptionsScreen/SpendEnergyButton"));
        Assert.True(host.Command("tap OptionsScreen/CloseButton"));
        // What the reinforcement screen's quest button sends (the map leads there).
        host.Client.GameEngine.EnterDungeon((DungeonId)"Dungeon02");
        Assert.True(host.Command("wait 0.5"));
        Assert.Contains("NotificationPrefab_Middle_GemConfirmation/Content/Buttons/UseCurrencyButton/Text: Use 10", host.Show());
        Assert.True(host.Command("tap NotificationPrefab_Middle_GemConfirmation/UseCurrencyButton"));
        Assert.Contains("NotificationPrefab_Middle/Content/Title: Not enough gems", host.Show());
        Assert.Equal(0, host.Client.GameEngine.Metagame.Player.Energy);
        Assert.Equal(ScreenType.MainMenu, host.Screen());
      }
    }
  }
}
