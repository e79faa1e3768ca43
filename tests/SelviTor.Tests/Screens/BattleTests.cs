using System;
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
      return host.Play(6000, () => Offered(host, "HitButton") || Offered(host, "StandButton") || Offered(host, "DealButton"))
        && host.Run(60, () => Offered(host, "HitButton") || Offered(host, "StandButton")) && host.Look();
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
        bool special = false, combo = false;
        for (int turn = 0; turn < 12 && !(special && combo); turn++)
        {
          Assert.True(Turn(host));
          var comboCaster = engine.Heroes.FirstOrDefault(h => engine.CanHeroUseCombo(h, engine.GetAbility(engine.GetHeroComboAbilityId(h)).Name));
          var caster = engine.Heroes.FirstOrDefault(h => engine.HasHeroEnoughTokens(h) && (combo || engine.Heroes.All(o => !engine.CanHeroUseCombo(o, engine.GetAbility(engine.GetHeroComboAbilityId(o)).Name))));
          var hero = !combo && (object)comboCaster != null ? comboCaster : !special ? caster : null;
          if ((object)hero != null)
          {
            Assert.True(host.Command("tap " + Hero(battle, hero)));
            // The room's first hand comes before its deal is offered: the menu waits for the next.
            if (host.Find("BattleScreen/SpecialAbilityMenu") != null)
            {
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
          }
          Assert.True(host.Command("tap BattleScreen/StandButton"));
        }
        Assert.True(special && combo, "special " + special + ", combo " + combo);
      }
    }

    [Fact]
    public void AHeroStillChargingOffersNoSpecial()
    {
      using (var host = SavedPlayer.Launch())
      {
        var battle = Enter(host, "Area1", 2);
        var engine = battle.BattleEngine;
        // The room's first hand is dealt before its deal is offered: the menu opens from the next.
        Assert.True(Turn(host));
        Assert.True(host.Command("tap BattleScreen/StandButton"));
        Assert.True(Turn(host));
        var hero = engine.Heroes.Where(h => !engine.HasHeroEnoughTokens(h)).OrderBy(h => engine.GetHeroTokenCount(h)).First();
        var tokens = engine.GetHeroTokenCount(hero);
        var ability = engine.GetAbility(engine.GetHeroAbilityId(hero));
        Assert.True(host.Command("tap " + Hero(battle, hero)));
        Assert.Contains("SpecialAbility/Charging/Text: Skill Energy Charged in " + (ability.TokensNeeded - tokens) + " turns...", host.Show());
        Assert.Null(host.Find("SpecialAbilityMenu/SpecialAbility/UseButton"));
        Assert.True(host.Command("tap SpecialAbilityMenu/SpecialAbility/UseButtonCharging"));
        Assert.Equal(tokens, engine.GetHeroTokenCount(hero));
        Assert.DoesNotContain("OverlayEffects/" + ability.EffectId, host.Show());
        Assert.True(host.Command("tap SpecialAbilityMenu/CloseButton"));
        Assert.Null(host.Find("BattleScreen/SpecialAbilityMenu"));
      }
    }
  }
}
