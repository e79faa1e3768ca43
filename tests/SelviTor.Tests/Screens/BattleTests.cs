using System;
using System.Collections;
using System.IO;
using System.Linq;
using SelviTor.Client;
using SelviTor.Client.Battle;
using SelviTor.Engine;
using SelviTor.Example;
using SelviTor.Tests.Start;
using UnityEngine;
using Xunit;

namespace SelviTor.Tests.Screens
{
  /// <summary>
  /// The battle screen's jobs past deal, hit and stand, from the saved player's main menu through
  /// the map. The cards come at random, so the tests play on turn by turn until what they need
  /// turns up.
  /// </summary>
  public class BattleTests
  {
    /// <summary>The saved player with a Potion (2) and a Mega Potion (1) equipped for the battle.</summary>
    static GameHost LaunchWithItems()
    {
      var dir = AppContext.BaseDirectory;
      while (!Directory.Exists(Path.Combine(dir, "tests", "SelviTor.Tests", "Start"))) dir = Path.GetDirectoryName(dir);
      var prefs = Path.Combine(Path.GetTempPath(), "selvitor-items-" + Guid.NewGuid().ToString("N") + ".json");
      File.Copy(Path.Combine(dir, "tests", "SelviTor.Tests", "Screens", "BattleItemsPlayer.json"), prefs);
      File.Copy(Path.Combine(dir, "tests", "SelviTor.Tests", "Start", "SavedPlayer.backend.json"), Path.ChangeExtension(prefs, ".backend.json"));
      var host = new GameHost(prefs, Path.ChangeExtension(prefs, ".backend.json"), false) { Out = TextWriter.Null };
      Assert.True(host.Launch(), "the saved player's start");
      return host;
    }

    /// <summary>Quest, the area, the dungeon's list item, party, reinforcements: the battle.</summary>
    static BattleClient Enter(GameHost host, string area, int item)
    {
      Assert.True(host.Command("tap MainMenuScreen/QuestButton"));
      Assert.True(host.Command("tap MapScreen/" + area));
      Assert.True(host.Command("tap DungeonListItem#" + item));
      Assert.True(host.Command("tap DungeonInfo/OKButton/Button"));
      Assert.True(host.Command("tap BattlePreparationScreen/OKButton/Button"));
      Assert.True(host.Command("tap ReinforcementsScreen/QuestButton/Button"));
      Assert.True(host.Run(1200, () => host.Screen() == ScreenType.Battle && host.Client.BattleClient != null && host.Client.BattleClient.IsInited));
      return host.Client.BattleClient;
    }

    static bool Offered(GameHost host, string button)
    {
      var tap = host.NextTap();
      return tap != null && tap.Item1.StartsWith("BattleScreen/" + button);
    }

    /// <summary>Plays on as the start does until a hand is dealt and the player may hit or stand.</summary>
    static bool Turn(GameHost host)
    {
      return host.Play(6000, () => Offered(host, "HitButton") || Offered(host, "StandButton")) && host.Look();
    }

    static string Hero(BattleClient battle, BattleHeroId id)
    {
      return "BattleScreen/HeroField/" + battle.GetHeroObject(id).name;
    }

    static UnityEngine.UI.Button Interactable(GameHost host, string path)
    {
      var found = host.Find(path);
      var button = found == null ? null : found.GetComponent<UnityEngine.UI.Button>();
      return button != null && button.interactable ? button : null;
    }

    [Fact]
    public void ChargedHeroesCastTheirSpecialAndTheirComboFromTheAbilityMenu()
    {
      using (var host = SavedPlayer.Launch())
      {
        var battle = Enter(host, "Area1", 2);
        var engine = battle.BattleEngine;
        bool special = false, combo = false, broken = false, watching = false, whole = true;
        // Each frame, the board holds the hand's cards from its first on: none left alone.
        IEnumerator Watch()
        {
          while (watching)
          {
            whole &= battle.BattleBoard.GameCards.Select((c, i) => c.GetComponent<GameCard>().HandIndex == i + 1).All(b => b);
            yield return null;
          }
        }
        for (int turn = 0; turn < 12 && !(special && combo && broken); turn++)
        {
          Assert.True(Turn(host));
          watching = false;
          // Every card of the hand dealt is on the board, also after a Stand tapped on a broken hand.
          Assert.True(whole, "a hand stood as it was dealt");
          Assert.Equal(new[] { 1, 2 }, battle.BattleBoard.GameCards.Select(c => c.GetComponent<GameCard>().HandIndex).OrderBy(i => i));
          var comboCaster = engine.Heroes.FirstOrDefault(h => engine.CanHeroUseCombo(h, engine.GetAbility(engine.GetHeroComboAbilityId(h)).Name));
          // A Frozen or Cursed hero's special is not ready, charged or not.
          var caster = engine.Heroes.FirstOrDefault(h => engine.HasHeroEnoughTokens(h) && engine.GetActorStatus(h).LacksAll(ActorStatus.Frozen | ActorStatus.Cursed) && (combo || engine.Heroes.All(o => !engine.CanHeroUseCombo(o, engine.GetAbility(engine.GetHeroComboAbilityId(o)).Name))));
          var hero = !combo && (object)comboCaster != null ? comboCaster : !special ? caster : null;
          if ((object)hero != null)
          {
            Assert.True(host.Command("tap " + Hero(battle, hero)));
            var useCombo = !combo && (object)comboCaster != null && hero == comboCaster;
            var ability = engine.GetAbility(useCombo ? engine.GetHeroComboAbilityId(hero) : engine.GetHeroAbilityId(hero));
            Assert.Contains((useCombo ? "ComboAbility" : "SpecialAbility") + "/SkillName: " + ability.Name, host.Show());
            Assert.True(host.Command("tap SpecialAbilityMenu/" + (useCombo ? "ComboAbility" : "SpecialAbility") + "/UseButton"));
            Assert.Contains("BattleScreen/OverlayEffects/" + ability.EffectId + "/SkillName: " + ability.Name, host.Show());
            Assert.Equal(0, engine.GetHeroTokenCount(hero));
            Assert.Null(host.Find("BattleScreen/SpecialAbilityMenu"));
            // The effect plays, then the board is back.
            Assert.True(host.Run(300, () => host.Find("BattleScreen/OverlayEffects/" + ability.EffectId) == null && host.Find("BattleScreen/ActionField").GetComponent<Canvas>().enabled));
            if (useCombo) combo = true; else special = true;
            continue;
          }
          // Once, the hand is hit until it breaks (over 21): the Stand tapped then, before the
          // monsters' turn, stands no later hand.
          while (!broken && Interactable(host, "BattleScreen/HitButton") != null) Assert.True(host.Command("tap BattleScreen/HitButton"));
          if (!broken && engine.Mana > 21)
          {
            broken = watching = true;
            host.Client.StartCoroutine(Watch());
          }
          Assert.True(host.Command("tap BattleScreen/StandButton"));
        }
        Assert.True(special && combo && broken, "special " + special + ", combo " + combo + ", broken " + broken);
      }
    }

    [Fact]
    public void AHeroStillChargingOffersNoSpecial()
    {
      using (var host = SavedPlayer.Launch())
      {
        var battle = Enter(host, "Area1", 2);
        var engine = battle.BattleEngine;
        // The room's first hand: the hero tapped opens its menu.
        Assert.True(Turn(host));
        var hero = engine.Heroes.Where(h => !engine.HasHeroEnoughTokens(h)).OrderBy(h => engine.GetHeroTokenCount(h)).FirstOrDefault();
        if ((object)hero == null)
        {
          // A blackjack charged them all: one casts its special and charges again.
          var caster = engine.Heroes.First();
          Assert.True(host.Command("tap " + Hero(battle, caster)));
          Assert.True(host.Command("tap SpecialAbilityMenu/SpecialAbility/UseButton"));
          var effect = "BattleScreen/OverlayEffects/" + engine.GetAbility(engine.GetHeroAbilityId(caster)).EffectId;
          Assert.NotNull(host.Find(effect));
          Assert.True(host.Run(300, () => host.Find(effect) == null && host.Find("BattleScreen/ActionField").GetComponent<Canvas>().enabled));
          hero = caster;
        }
        Assert.True(host.Command("tap " + Hero(battle, hero)));
        Assert.NotNull(host.Find("BattleScreen/SpecialAbilityMenu"));
        Assert.NotNull(hero);
        var tokens = engine.GetHeroTokenCount(hero);
        var ability = engine.GetAbility(engine.GetHeroAbilityId(hero));
        Assert.Contains("SpecialAbility/Charging/Text: Skill Energy Charged in " + (ability.TokensNeeded - tokens) + " turns...", host.Show());
        Assert.Null(host.Find("SpecialAbilityMenu/SpecialAbility/UseButton"));
        Assert.True(host.Command("tap SpecialAbilityMenu/SpecialAbility/UseButtonCharging"));
        Assert.Equal(tokens, engine.GetHeroTokenCount(hero));
        Assert.DoesNotContain("OverlayEffects/" + ability.EffectId, host.Show());
        Assert.True(host.Command("tap SpecialAbilityMenu/CloseButton"));
        Assert.Null(host.Find("BattleScreen/SpecialAbilityMenu"));
      }
    }

    /// <summary>Stands turn after turn until the monsters have hurt the party.</summary>
    static void StandUntilHurt(GameHost host, IBattle engine)
    {
      for (int turn = 0; turn < 10 && engine.CombinedHealth == engine.CombinedMaxHealth; turn++)
      {
        Assert.True(host.Command("tap BattleScreen/StandButton"));
        Assert.True(Turn(host));
      }
      Assert.True(engine.CombinedHealth < engine.CombinedMaxHealth);
    }

    [Fact]
    public void APotionFromTheItemBarHealsTheHeroTappedAndAMegaPotionThePartyWithItsButton()
    {
      using (var host = LaunchWithItems())
      {
        var battle = Enter(host, "Area1", 2);
        var engine = battle.BattleEngine;
        var metagame = host.Client.GameEngine.Metagame;
        Assert.True(Turn(host));
        Assert.Contains("ItemSlots/Slot01/ItemPrefab/Count: 2", host.Show());
        Assert.Contains("ItemSlots/Slot02/ItemPrefab/Count: 1", host.Show());
        StandUntilHurt(host, engine);
        var health = engine.CombinedHealth;
        Assert.True(host.Command("tap BattleScreen/Slot01/ItemPrefab"));
        Assert.Contains("ItemUseMenu/Menu/Info/ItemName: Potion", host.Show());
        Assert.True(host.Command("tap " + Hero(battle, engine.Heroes.Last())));
        Assert.True(host.Run(60, () => engine.CombinedHealth > health));
        Assert.Equal(Math.Min(health + 50, engine.CombinedMaxHealth), engine.CombinedHealth);
        Assert.Equal(1, metagame.GetEquippedItemCount((ItemDataId)"Potion"));
        Assert.Equal(2, metagame.GetItemCount((ItemDataId)"Potion"));
        Assert.Contains("ItemSlots/Slot01/ItemPrefab/Count: 1", host.Show());
        // The hero tapped also opens its ability menu.
        Assert.True(host.Command("tap SpecialAbilityMenu/CloseButton"));

        StandUntilHurt(host, engine);
        health = engine.CombinedHealth;
        Assert.True(host.Command("tap BattleScreen/Slot02/ItemPrefab"));
        Assert.Contains("ItemUseMenu/Menu/Info/ItemName: Mega Potion", host.Show());
        Assert.True(host.Command("tap BattleScreen/ItemUseMenu/AreaButtons/UseButton"));
        Assert.True(host.Run(60, () => engine.CombinedHealth > health));
        Assert.Equal(Math.Min(health + 150, engine.CombinedMaxHealth), engine.CombinedHealth);
        Assert.Equal(0, metagame.GetEquippedItemCount((ItemDataId)"MegaPotion"));
        Assert.Null(host.Find("BattleScreen/Slot02/ItemPrefab"));
        // The saved inventory: one potion and the mega potion used.
        Assert.Equal(3, PlayerPrefs.GetInt("PlayerIdplayer1.Inventory.ItemCount"));
        Assert.Equal(1, PlayerPrefs.GetInt("PlayerIdplayer1.Inventory.EquippedItem0.Count"));
        Assert.Equal("", PlayerPrefs.GetString("PlayerIdplayer1.Inventory.EquippedItem1.ItemDataId"));
      }
    }

    [Fact]
    public void APotionCancelledStaysInTheBar()
    {
      using (var host = LaunchWithItems())
      {
        var battle = Enter(host, "Area1", 2);
        var engine = battle.BattleEngine;
        var metagame = host.Client.GameEngine.Metagame;
        Assert.True(Turn(host));
        // Cancelled, the next hero tapped takes none, though the party is hurt.
        Assert.True(host.Command("tap BattleScreen/Slot01/ItemPrefab"));
        Assert.Contains("ItemUseMenu/Menu/Info/ItemName: Potion", host.Show());
        Assert.True(host.Command("tap BattleScreen/ItemUseMenu/SingleButtons/CancelButton"));
        Assert.Null(host.Find("BattleScreen/ItemUseMenu/Menu"));
        StandUntilHurt(host, engine);
        var health = engine.CombinedHealth;
        Assert.True(host.Command("tap " + Hero(battle, engine.Heroes.First())));
        Assert.True(host.Look());
        Assert.Equal(health, engine.CombinedHealth);
        Assert.Equal(2, metagame.GetEquippedItemCount((ItemDataId)"Potion"));
        Assert.Contains("ItemSlots/Slot01/ItemPrefab/Count: 2", host.Show());
      }
    }

    [Fact]
    public void ATappedMonsterIsTheTargetTheHeroesStrikeWhenTheyStand()
    {
      using (var host = SavedPlayer.Launch())
      {
        var battle = Enter(host, "Area1", 2);
        var engine = battle.BattleEngine;
        Assert.True(Turn(host));
        var target = engine.LiveMonsters.Last();
        var others = engine.LiveMonsters.Where(m => m != target).ToArray();
        Assert.True(host.Tap(battle.GetMonsterObject(target)) && host.Look());
        Assert.Equal(target, battle.CurrentMonsterId);
        Assert.Contains("BattleScreen/OpponentField/MonsterInfo/Name: " + engine.GetMonsterName(target), host.Show());
        Assert.Equal(battle.GetMonsterObject(target).transform.position.x, battle.TargetIndicator.position.x);
        var health = engine.GetMonsterHealth(target);
        var othersHealth = others.Select(m => engine.GetMonsterHealth(m)).ToArray();
        // A hand no hero can strike with stands at once: the target waits for the next.
        for (int turn = 0; turn < 6 && engine.GetMonsterHealth(target) == health; turn++)
        {
          Assert.True(host.Command("tap BattleScreen/StandButton"));
          Assert.True(Turn(host));
        }
        Assert.True(engine.GetMonsterHealth(target) < health);
        if (engine.GetMonsterHealth(target) > 0)
          Assert.Equal(othersHealth, others.Select(m => engine.GetMonsterHealth(m)).ToArray());
      }
    }

    [Fact]
    public void TappingTheTargetAgainLetsTheHeroesChoose()
    {
      using (var host = SavedPlayer.Launch())
      {
        var battle = Enter(host, "Area1", 2);
        var engine = battle.BattleEngine;
        Assert.True(Turn(host));
        var target = engine.LiveMonsters.Last();
        Assert.True(host.Tap(battle.GetMonsterObject(target)) && host.Look());
        Assert.True(host.Tap(battle.GetMonsterObject(target)) && host.Look());
        Assert.True(battle.CurrentMonsterId.IsEmpty());
        Assert.DoesNotContain("MonsterInfo/Name", host.Show());
        Assert.Equal(new Vector3(-1000, -1000), battle.TargetIndicator.position);
      }
    }

    /// <summary>
    /// The Options cheats unlock every dungeon and the map's difficulty is set to Nightmare (the
    /// user's choice in its dropdown), whose Ember Woods ends with a dragon.
    /// </summary>
    static BattleClient EnterNightmare(GameHost host)
    {
      Assert.True(host.Command("tap MainMenuScreen/DebugButton"));
      Assert.True(host.Command("tap OptionsScreen/UnlockDungeonsButton"));
      Assert.True(host.Command("tap OptionsScreen/CloseButton"));
      Assert.True(host.Command("tap MainMenuScreen/QuestButton"));
      Assert.True(host.Command("tap MapScreen/Area1"));
      Assert.True(host.Command("tap DifficultySelector/Dropdown"));
      Assert.True(host.Command("tap Dropdown List/Item#2"));
      Assert.Contains("DungeonListItem/Name: Ember Woods (Nightmare)", host.Show());
      Assert.True(host.Command("tap DungeonListItem#1"));
      Assert.True(host.Command("tap DungeonInfo/OKButton/Button"));
      // The leader goes alone, too weak to win.
      foreach (var slot in new[] { "Slot3", "Slot2" })
        Assert.True(host.Command("tap BattlePreparationScreen/" + slot + "/" + host.Find("BattlePreparationScreen", slot).GetComponentInChildren<HeroElement>().name.Replace("(Clone)", "")));
      Assert.True(host.Command("tap BattlePreparationScreen/OKButton/Button"));
      Assert.True(host.Command("tap ReinforcementsScreen/QuestButton/Button"));
      Assert.True(host.Run(1200, () => host.Screen() == ScreenType.Battle && host.Client.BattleClient != null && host.Client.BattleClient.IsInited));
      Assert.Single(host.Client.BattleClient.BattleEngine.Heroes);
      return host.Client.BattleClient;
    }

    /// <summary>
    /// The first room played well (unless the party falls there), then against the dragon the player
    /// draws until the hand breaks, so the heroes never strike, until the party falls.
    /// </summary>
    static void Fall(GameHost host, BattleClient battle)
    {
      var engine = battle.BattleEngine;
      Func<bool> fallen = () => host.Find("NotificationPrefab_Dungeon.Death") != null;
      Assert.True(host.Play(20000, () => battle.CurrentRoomIndex == 2 || fallen()));
      for (int turn = 0; turn < 60 && !fallen(); turn++)
      {
        // Hit whenever it is offered; else what the start would tap (deal, stand on 21, a dialogue).
        Assert.True(host.Run(3000, () => fallen() || host.NextTap() != null));
        if (fallen()) break;
        var next = host.NextTap();
        if (Interactable(host, "BattleScreen/HitButton") != null) Assert.True(host.Command("tap BattleScreen/HitButton"));
        else Assert.True(host.Tap(next.Item2) && host.Look());
      }
      Assert.True(fallen());
      Assert.Equal(0, engine.CombinedHealth);
    }

    [Fact]
    public void AFallenPartyFightsOnForGems()
    {
      using (var host = SavedPlayer.Launch())
      {
        var player = host.Client.GameEngine.Metagame.Player;
        // The gem mine, three gems in three hours, collected twice.
        Assert.True(host.Command("tap MainMenuScreen/DebugButton"));
        for (int i = 0; i < 6; i++) Assert.True(host.Command("tap OptionsScreen/SkipTimeButton02"));
        Assert.True(host.Command("tap OptionsScreen/CloseButton"));
        Assert.True(host.Command("tap MainMenuScreen/GemMine"));
        Assert.True(host.Command("tap MainMenuScreen/DebugButton"));
        for (int i = 0; i < 6; i++) Assert.True(host.Command("tap OptionsScreen/SkipTimeButton02"));
        Assert.True(host.Command("tap OptionsScreen/CloseButton"));
        Assert.True(host.Command("tap MainMenuScreen/GemMine"));
        Assert.Equal(6, player.Gems);
        var battle = EnterNightmare(host);
        Fall(host, battle);
        var shown = host.Show();
        Assert.Contains("Content/Title: Your party has fallen", shown);
        Assert.Contains("Content/Description: Continue the fight for 5 gems?", shown);
        Assert.Contains("Content/CurrentGems: 6", shown);
        Assert.True(host.Command("tap NotificationPrefab_Dungeon.Death/UseCurrencyButton"));
        Assert.True(host.Run(600, () => player.Gems == 1));
        Assert.Equal(1, PlayerPrefs.GetInt("PlayerIdplayer1.Gems"));
        // The party rises healed and the fight goes on to the player's turn, unless the rest of the
        // monsters strike at once and the party falls again (with one gem left).
        Assert.True(host.Run(6000, () => Offered(host, "DealButton") || Offered(host, "HitButton") || Offered(host, "StandButton") || host.Show().Contains("Content/CurrentGems: 1")));
        Assert.Equal(ScreenType.Battle, host.Screen());
        Assert.False(battle.IsFinished);
      }
    }

    [Fact]
    public void WithoutGemsAFallenPartyIsRefusedAndForfeitsWithoutRewards()
    {
      using (var host = SavedPlayer.Launch())
      {
        var player = host.Client.GameEngine.Metagame.Player;
        var gold = player.Gold;
        var battle = EnterNightmare(host);
        Fall(host, battle);
        Assert.True(host.Command("tap NotificationPrefab_Dungeon.Death/UseCurrencyButton"));
        Assert.Contains("NotificationPrefab_Middle/Content/Description: This needs 5 gems and you have 0.", host.Show());
        Assert.True(host.Command("tap NotificationPrefab_Middle/OkButton"));
        Assert.True(host.Run(300, () => host.Find("NotificationPrefab_Middle") == null));
        Assert.NotNull(host.Find("NotificationPrefab_Dungeon.Death"));
        Assert.True(host.Command("tap NotificationPrefab_Dungeon.Death/CancelButton"));
        Assert.True(host.Run(1200, () => host.Screen() == ScreenType.MainMenu));
        Assert.Equal(gold, player.Gold);
        Assert.Equal(gold, PlayerPrefs.GetInt("PlayerIdplayer1.Gold"));
        Assert.NotEqual(DungeonState.Completed, host.Client.GameEngine.Metagame.GetDungeon((DungeonId)"Nightmare01").DungeonState);
      }
    }

    [Fact]
    public void TheSettingsDungeonPanelRestartsForItsEnergyAndGivesUpHome()
    {
      using (var host = SavedPlayer.Launch())
      {
        var player = host.Client.GameEngine.Metagame.Player;
        var gold = player.Gold;
        Enter(host, "Area1", 2);
        Assert.Equal(23, player.Energy);
        Assert.True(Turn(host));
        Assert.True(host.Command("tap BattleScreen/TopMenu/MenuButton/Button"));
        Assert.Equal(ScreenType.Settings, host.Screen());
        Assert.Contains("DungeonPanel/DungeonName: Sunken Halls", host.Show());
        Assert.Contains("DungeonPanel/RoomNumber: Battle 1/2", host.Show());
        Assert.True(host.Command("tap SettingsScreen/RestartButton"));
        Assert.Contains("NotificationPrefab_Dungeon.Restart/Content/EnergyCost: 4", host.Show());
        Assert.Contains("NotificationPrefab_Dungeon.Restart/Content/CurrentEnergy: 23", host.Show());
        var first = host.Client.BattleClient;
        Assert.True(host.Command("tap NotificationPrefab_Dungeon.Restart/YesButton"));
        Assert.True(host.Run(1200, () => host.Client.BattleClient != null && host.Client.BattleClient != first && host.Client.BattleClient.IsInited && host.Screen() == ScreenType.Battle));
        Assert.True(host.Run(300, () => host.Find("NotificationPrefab_Dungeon.Restart") == null));
        Assert.Equal(19, player.Energy);
        Assert.True(Turn(host));
        Assert.Equal(1, host.Client.BattleClient.CurrentRoomIndex);

        Assert.True(host.Command("tap BattleScreen/TopMenu/MenuButton/Button"));
        Assert.True(host.Command("tap SettingsScreen/HomeButton"));
        Assert.Contains("Content/Title: Give up", host.Show());
        Assert.True(host.Command("tap NotificationPrefab_Middle_YesNo/YesButton"));
        Assert.True(host.Run(1200, () => host.Screen() == ScreenType.MainMenu));
        Assert.Null(host.Client.BattleClient);
        Assert.Equal(gold, player.Gold);
        // Below its maximum, energy comes back by the clock: at most one more meanwhile.
        Assert.InRange(player.Energy, 19, 20);
      }
    }

    [Fact]
    public void WithTooLittleEnergyTheRestartOffersARefillAndAGiveUpDeclinedKeepsTheDungeon()
    {
      using (var host = SavedPlayer.Launch())
      {
        var player = host.Client.GameEngine.Metagame.Player;
        // No energy, then an hour: six, and the dungeon takes four.
        Assert.True(host.Command("tap MainMenuScreen/DebugButton"));
        Assert.True(host.Command("tap OptionsScreen/SpendEnergyButton"));
        Assert.True(host.Command("tap OptionsScreen/SkipTimeButton02"));
        Assert.True(host.Command("tap OptionsScreen/SkipTimeButton02"));
        Assert.True(host.Command("tap OptionsScreen/CloseButton"));
        var battle = Enter(host, "Area1", 2);
        Assert.Equal(2, player.Energy);
        Assert.True(Turn(host));
        Assert.True(host.Command("tap BattleScreen/TopMenu/MenuButton/Button"));
        Assert.True(host.Command("tap SettingsScreen/RestartButton"));
        Assert.True(host.Command("tap NotificationPrefab_Dungeon.Restart/YesButton"));
        Assert.True(host.Run(120, () => host.Find("NotificationPrefab_Middle_GemConfirmation") != null));
        // Energy comes back by the clock, so it may have risen by one meanwhile.
        Assert.Contains("Content/Description: Refill your energy for 10 gems? You have " + player.Energy + " energy and need 4.", host.Show());
        Assert.True(host.Command("tap NotificationPrefab_Middle_GemConfirmation/CancelButton"));
        Assert.True(host.Command("tap SettingsScreen/HomeButton"));
        Assert.True(host.Command("tap NotificationPrefab_Middle_YesNo/NoButton"));
        Assert.True(host.Command("wait 2"));
        Assert.Same(battle, host.Client.BattleClient);
        Assert.False(battle.IsFinished);
        Assert.InRange(player.Energy, 2, 3);
        Assert.Equal(ScreenType.Settings, host.Screen());
      }
    }

    [Fact]
    public void AWholeDungeonShowsTheMonstersTurnsTheBossAndItsRageAndThenGivingUpLeadsToTheMap()
    {
      // Hit effects the game keeps go back to their pools when it leaves the dungeon, and a back
      // action finds one button to take it: no error of either is logged.
      var errors = new StringWriter();
      var stderr = Console.Error;
      Console.SetError(errors);
      try
      {
        using (var host = SavedPlayer.Launch())
        {
          var player = host.Client.GameEngine.Metagame.Player;
          bool struck = false, warned = false, enraged = false;
          // A monster's hit effect stays under the hero, hidden at its clip's end, until the dungeon is left.
          Func<bool> hit = () => host.Find("BattleScreen", "HeroField").GetComponentsInChildren<CanvasGroup>().Any(g => g.name.StartsWith("ClawHitEffect") || g.name.StartsWith("SlamHitEffect"));
          Func<bool> fallen = () => host.Find("NotificationPrefab_Dungeon.Death") != null;
          // Hands are drawn until they break, so the heroes strike no monster, until the room's
          // monsters have struck the party; no more, lest it fall. One on 21 takes no card and
          // strikes: two such can even win the dungeon first.
          void BreakHands(BattleClient battle)
          {
            for (int hand = 0; hand < 3 && host.Play(6000, () => battle.IsFinished || Offered(host, "HitButton") || Offered(host, "StandButton")) && !battle.IsFinished && !(struck |= hit()); hand++)
            {
              Assert.True(host.Look());
              while (battle.BattleEngine.Mana < 21 && host.Run(600, () => Interactable(host, "BattleScreen/HitButton") != null))
                Assert.True(host.Command("tap BattleScreen/HitButton"));
              if (battle.BattleEngine.Mana == 21) Assert.True(host.Command("tap BattleScreen/StandButton"));
            }
          }
          // The cards are random, and now and then the party falls: it gives up and enters again.
          for (int entry = 0; entry < 3; entry++)
          {
            BreakHands(Enter(host, "Area1", 1));
            // Ember Woods: two rooms of imps and thornlings, then the Fire Golem, which rages at each blow.
            Assert.True(host.Play(30000, () =>
            {
              struck |= hit();
              warned |= host.Find("BattleScreen/Transitions/EarlyBossWarning") != null;
              enraged |= host.Find("BattleScreen/MonsterField/EnragedStatusEffect001") != null;
              // The board stays shown under the Victory overlay after the battle is over, and show reads it.
              if (host.Shown().Contains("Victory")) host.Show();
              return host.Screen() == ScreenType.DungeonReward || fallen();
            }));
            if (!fallen()) break;
            Assert.True(host.Command("tap NotificationPrefab_Dungeon.Death/CancelButton"));
            Assert.True(host.Run(1200, () => host.Screen() == ScreenType.MainMenu));
          }
          Assert.Equal(ScreenType.DungeonReward, host.Screen());
          Assert.True(warned && enraged, "warned " + warned + ", enraged " + enraged);
          Assert.Equal(TutorialStage.Finished, host.Client.GameEngine.GetTutorialStage);
          Assert.Equal(50, player.Gems);
          Assert.True(host.Play(3000, () => host.Find("DungeonRewardScreen/Buttons") != null && host.NextTap() == null));
          var reward = host.Show();
          Assert.Contains("DungeonRewardScreen/DungeonName: Ember Woods", reward);
          // The experience the next level still needs rolls to its new value (level 3, 5 of 90).
          Assert.Contains("DungeonRewardScreen/ExperienceRequired: 85", reward);
          // Out of the tutorial, the reward screen keeps its way home.
          Assert.NotNull(host.Find("DungeonRewardScreen/Buttons/HomeButton"));
          // With the tutorial done, the map is next; its top bar shows what the dungeon gave.
          Assert.True(host.Command("tap DungeonRewardScreen/NextDungeonButton"));
          Assert.True(host.Play(600, () => host.Screen() == ScreenType.Map && host.NextTap() == null));
          var shown = host.Show();
          Assert.Contains("PlayerInfo/Level: 3", shown);
          Assert.Contains("PlayerInfo/Gold: " + player.Gold, shown);
          Assert.Contains("PlayerInfo/Gems: 50", shown);
          Assert.True(host.Command("tap DungeonInfo/CloseInfoButton/Button"));
          Assert.True(host.Command("tap CloseSelectorButton/Button"));
          Assert.True(host.Command("tap MapScreen/BackButton/Button"));

          // With the tutorial done, giving up sends the player where the dungeon panel's button says;
          // before, the monsters strike the party, if they did not in the dungeon won.
          BreakHands(Enter(host, "Area1", 1));
          Assert.True(struck);
          Assert.True(Turn(host));
          Assert.True(host.Command("tap BattleScreen/TopMenu/MenuButton/Button"));
          Assert.True(host.Command("tap SettingsScreen/MapButton"));
          Assert.True(host.Command("tap NotificationPrefab_Middle_YesNo/YesButton"));
          Assert.True(host.Run(1200, () => host.Screen() == ScreenType.Map));
          Assert.Null(host.Client.BattleClient);
        }
      }
      finally
      {
        Console.SetError(stderr);
      }
      Assert.DoesNotContain("SpawnPool", errors.ToString());
      Assert.DoesNotContain("too many back actions", errors.ToString());
    }
  }
}
