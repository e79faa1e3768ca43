/*
 * Taps each cheat button on the debug options screen and checks its effect both on the in-memory
 * player and metagame and on the PlayerPrefs keys where the player is saved. The buttons are
 * tapped in one sequence on one host, so later checks build on earlier ones. For example, the hero
 * and item land at index 4 after the four saved ones.
 */
using System.Linq;
using SelviTor.Engine;
using SelviTor.Tests.Start;
using UnityEngine;
using Xunit;

namespace SelviTor.Tests.Screens
{
  public class OptionsTests
  {
    [Fact]
    public void EachCheatButtonDoesItsPart()
    {
      using (var host = SavedPlayer.Launch())
      {
        var metagame = host.Client.GameEngine.Metagame;
        var player = metagame.Player;
        Assert.True(host.Command("tap MainMenuScreen/DebugButton"));
        Assert.True(host.Command("tap OptionsScreen/SpendEnergyButton"));
        Assert.Equal(0, player.Energy);
        // Seconds to a full bar are read after energy is emptied so both skips have time to take
        // off. The first skip takes 30 seconds and the second takes 1800 more, giving 1830 in
        // total. Each range allows one extra second for the clock passing during the taps.
        var toFull = player.SecondsToEnergyFull;
        Assert.True(host.Command("tap OptionsScreen/SkipTimeButton"));
        Assert.InRange(toFull - player.SecondsToEnergyFull, 30, 31);
        Assert.True(host.Command("tap OptionsScreen/SkipTimeButton02"));
        Assert.InRange(toFull - player.SecondsToEnergyFull, 1830, 1831);
        Assert.True(host.Command("tap OptionsScreen/GiveGoldButton"));
        Assert.True(host.Command("tap OptionsScreen/GiveHonorButton"));
        // The saved player starts with 150 gold, as the settings test shows, and the button adds
        // 10000.
        Assert.Equal(10150, PlayerPrefs.GetInt("PlayerIdplayer1.Gold"));
        Assert.Equal(50, PlayerPrefs.GetInt("PlayerIdplayer1.Honor"));
        Assert.True(host.Command("tap OptionsScreen/GiveRuneButton"));
        Assert.Equal(2, PlayerPrefs.GetInt("PlayerIdplayer1.Inventory.RuneCount"));
        Assert.True(host.Command("tap OptionsScreen/GiveRuneShardsButton"));
        // Two shard types with 50 shards each, counted in order of first appearance.
        Assert.Equal(new[] { 50, 50 }, player.RuneShards.GroupBy(s => s.Type).Select(g => g.Count()));
        Assert.True(host.Command("tap OptionsScreen/UnlockNextDungeonButton"));
        // Unlocking the next dungeon opens Dungeon03 only. Nightmare01 stays locked until all
        // dungeons are unlocked.
        Assert.Equal("Open", PlayerPrefs.GetString("Dungeon03State"));
        Assert.Equal(DungeonState.Locked, metagame.GetDungeon((DungeonId)"Nightmare01").DungeonState);
        Assert.True(host.Command("tap OptionsScreen/UnlockDungeonsButton"));
        Assert.Equal(DungeonState.Open, metagame.GetDungeon((DungeonId)"Nightmare01").DungeonState);
        Assert.True(host.Command("tap OptionsScreen/ResetAchievementsButton"));
        Assert.Equal(0, PlayerPrefs.GetInt("Achievements.Guardian01.Progression"));
        Assert.True(host.Command("tap OptionsScreen/CompleteAllAchievementsButton"));
        Assert.Equal((int)AchievementStage.Completed, PlayerPrefs.GetInt("Achievements.Recruiter01.Stage"));
        Assert.True(host.Command("type OptionsScreen/GiveHeroButton/InputField Lumina"));
        Assert.True(host.Command("tap OptionsScreen/GiveHeroButton"));
        // The saved collection holds 4 heroes, so the typed hero becomes the fifth, at index 4.
        // The item is stored under Item4 the same way.
        Assert.Equal(5, PlayerPrefs.GetInt("PlayerIdplayer1.HeroCollectionSize"));
        Assert.Equal("Lumina", PlayerPrefs.GetString("PlayerIdplayer1.HeroCollection.4.BaseHeroId"));
        Assert.True(host.Command("type OptionsScreen/GiveItemButton/InputField FireCharm"));
        Assert.True(host.Command("tap OptionsScreen/GiveItemButton"));
        Assert.Equal("FireCharm", PlayerPrefs.GetString("PlayerIdplayer1.Inventory.Item4.ItemDataId"));
        Assert.True(host.Command("tap OptionsScreen/CloseButton"));
        // After closing, the main menu's player info shows the given gold.
        Assert.Contains("PlayerInfo/Gold: 10150", host.Show());
      }
    }

    [Fact]
    public void AnUnknownHeroOrItemIdChangesNothing()
    {
      using (var host = SavedPlayer.Launch())
      {
        var player = host.Client.GameEngine.Metagame.Player;
        Assert.True(host.Command("tap MainMenuScreen/DebugButton"));
        Assert.True(host.Command("type OptionsScreen/GiveHeroButton/InputField Nobody"));
        Assert.True(host.Command("tap OptionsScreen/GiveHeroButton"));
        Assert.True(host.Command("type OptionsScreen/GiveItemButton/InputField Nothing"));
        Assert.True(host.Command("tap OptionsScreen/GiveItemButton"));
        // Unknown ids are ignored, so four heroes and four items remain both in memory and in the
        // saved keys.
        Assert.Equal(4, player.HeroCollection.CollectedHeroCount);
        Assert.Equal(4, player.Items.Count());
        Assert.Equal(4, PlayerPrefs.GetInt("PlayerIdplayer1.HeroCollectionSize"));
        Assert.Equal(4, PlayerPrefs.GetInt("PlayerIdplayer1.Inventory.ItemCount"));
      }
    }
  }
}
