/*
 * Applies the player's inventory and rune actions and reports each outcome as event messages
 * produced from coroutine-style enumerators. ProcessAction picks a handler by the action's runtime
 * type. Each handler changes the Player held by the Metagame and yields a result event with a
 * success flag, a reason text and a reason id. The rune "Try" handlers change nothing: they yield
 * a confirmation InfoEvent whose callbacks go back through metagame.game to send the real action,
 * so confirming takes a second pass. One random state drives upgrade rolls and disenchant rewards,
 * so the order of draws changes the outcomes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SelviTor.Engine;
using SelviTor.Utility;
using UnityEngine.Events;

namespace SelviTor.Engine.Impl {
  class InventoryEngine {
    Metagame metagame;
    readonly SelviTorConfig conf;

    /// <summary>
    /// Built once from the noise value and shared by UpgradeRune and DisenchantRune, so each draw
    /// moves the sequence on for every later roll.
    /// </summary>
    IRandomState random;

    #region Init -------------------

    public InventoryEngine(SelviTorConfig c, Metagame m, INoiseVal noise) {
      conf = c; metagame = m; random = noise.ToRng();
    }

    #endregion --------------------

    #region Common --------------------

    /// <summary>
    /// Player and Player_ return the same metagame.Player, one as the interface and one as the
    /// concrete type; the mutating calls such as EquipItem, SaveRuneData and TryConsumeGold go
    /// through Player_.
    /// </summary>
    IPlayer Player => metagame.Player;
    Player Player_ => metagame.Player;

    #endregion --------------------

    #region Actions/Events --------------------

    /// <summary>
    /// Yields the chosen handler's enumerator as one item rather than its events, so the consumer
    /// has to step into nested enumerators to reach them; an action of no listed type yields
    /// nothing.
    /// </summary>
    internal IEnumerator ProcessAction(Engine.Messages.InventoryAction action) {
      if(action is Engine.Messages.RuneAction) yield return ProcessAction(action as Engine.Messages.RuneAction);
      else if(action is Engine.Messages.EquipItemAction) yield return EquipItem(action as Engine.Messages.EquipItemAction);
      else if(action is Engine.Messages.UnequipItemAction) yield return UnequipItem(action as Engine.Messages.UnequipItemAction);
    }

    internal IEnumerator EquipItem(Engine.Messages.EquipItemAction action) {
      bool success = true; string reason = string.Empty, reasonId = string.Empty;

      ItemDataId itemId = action.ItemId;

      // The slot overload is used only for a non-negative slot and an item not yet equipped; a
      // negative slot or an item already equipped falls back to the slotless overload.
      if(action.Slot >= 0 && !Player_.EquippedItems.Contains(itemId)) {
        Player_.EquipItem(action.ItemId, action.Slot, action.Amount);
      } else {
        Player_.EquipItem(action.ItemId, action.Amount);
      }
      yield return new Engine.Messages.EquipItemEvent() {
        ItemId = action.ItemId, Amount = action.Amount, Slot = action.Slot, Success = success, ReasonId = reasonId, Reason = reason,
      };
    }

    internal IEnumerator UnequipItem(Engine.Messages.UnequipItemAction action) {
      bool success = true; string reason = string.Empty, reasonId = string.Empty;

      // Records where the item sat before it is removed, so the event can report the old slot;
      // this is -1 when the item is not among the equipped items.
      action.Slot = Array.IndexOf(Player_.EquippedItems.ToArray(), action.ItemId);

      // A positive Amount removes that many copies one call at a time; zero or a negative Amount
      // removes every copy.
      if(action.Amount > 0) {
        for(int i = 0; i < action.Amount; i++) Player_.UnequipItem(action.ItemId);
      } else {
        Player_.UnequipItemAll(action.ItemId);
      }
      yield return new Engine.Messages.UnequipItemEvent() {
        ItemId = action.ItemId, Amount = action.Amount, Slot = action.Slot, Success = success, ReasonId = reasonId, Reason = reason,
      };
    }

    #endregion --------------------

    #region Runes --------------------

    internal IEnumerator ProcessAction(Engine.Messages.RuneAction action) {
      if(action is Engine.Messages.UpgradeRuneAction) yield return UpgradeRune(action as Engine.Messages.UpgradeRuneAction);
      else if(action is Engine.Messages.TryEquipRuneAction) yield return TryEquipRune(action as Engine.Messages.TryEquipRuneAction);
      else if(action is Engine.Messages.EquipRuneAction) yield return EquipRune(action as Engine.Messages.EquipRuneAction);
      else if(action is Engine.Messages.TryUnequipRuneAction) yield return TryUnequipRune(action as Engine.Messages.TryUnequipRuneAction);
      else if(action is Engine.Messages.UnequipRuneAction) yield return UnequipRune(action as Engine.Messages.UnequipRuneAction);
      else if(action is Engine.Messages.DisenchantRuneAction) yield return DisenchantRune(action as Engine.Messages.DisenchantRuneAction);
      else if(action is Engine.Messages.TryDisenchantRuneAction) yield return TryDisenchantRune(action as Engine.Messages.TryDisenchantRuneAction);
    }

    #region -- TryEquip --

    internal IEnumerator TryEquipRune(Engine.Messages.TryEquipRuneAction action) {
      // The lambda captures the action, so the rune and hero ids are read when the player
      // confirms, not when this event is built.
      UnityAction[] calls = { () => metagame.game.EquipRune(action.RuneId, action.HeroId) };
      yield return new Engine.Messages.InfoEvent() {
        NotificationId = (NotificationDataId)"Rune.Bind", Calls = calls,
      };
    }

    internal IEnumerator EquipRune(Engine.Messages.EquipRuneAction action) {
      bool result = false; string reason = string.Empty, reasonId = string.Empty;

      IEnumerable<IRune> runes = metagame.GetHeroRunes(action.HeroId);
      IRune rune = Player.GetCollectedRune(action.RuneId);

      bool setActivated = false;

      // The slot comes from the rune itself, not from the action, and must index into the hero's
      // rune list; with four entries, slots 0 to 3 pass and 4 or -1 fail.
      if(rune.Slot >= 0 && rune.Slot < runes.Count()) {
        if(!rune.IsEquipped()) {
          IRune attachedRune = runes.ToArray()[rune.Slot];
          // A null entry marks an empty slot; anything else sends the player to the replace prompt
          // below.
          if(attachedRune == null) {
            Hero hero = metagame.GetHero(action.HeroId);
            // Captured before equipping so that setActivated flags only the change from an
            // inactive set to an active one, not a set that was already active.
            bool wasActive = hero.IsRuneSetActive(rune);

            hero.EquipRune(rune, rune.Slot);
            // Runs after hero.EquipRune, so the saved EquippedHeroId is the value the equip just
            // set.
            Player_.SaveRuneData(rune, "EquippedHeroId", rune.EquippedHeroId);

            if(!wasActive && hero.IsRuneSetActive(rune)) {
              setActivated = true;
            }

            result = true;
            reason = $"Succesfully equipped hero {hero} with rune {rune}";
          } else {
            reason = $"Slot {rune.Slot} already has a rune ({attachedRune})! Replace?";
            // On confirmation the current rune is unequipped first and the new rune is equipped
            // second; the reverse order would find the slot still taken.
            UnityAction[] calls = { () => {
              GameExts.UnequipRune(metagame.game, attachedRune.Id, action.HeroId, true, true);
              GameExts.EquipRune(metagame.game, action.RuneId, action.HeroId);
            }};
            yield return new Engine.Messages.InfoEvent() {
              NotificationId = (NotificationDataId)"Rune_ReplaceExistingWarning",
              DescriptionVariables = new object[] { attachedRune.RemoveCost, attachedRune.RemoveCost },
              Calls = calls,
            };
          }
        } else { reason = $"Rune is already equipped on hero {rune.EquippedHeroId}!"; }
      } else { reason = $"Invalid slot '{rune.Slot}'"; }

      // Also yielded after the replace prompt, so in that case the caller gets both the InfoEvent
      // and a failed EquipRuneEvent.
      yield return new Engine.Messages.EquipRuneEvent() {
        RuneId = action.RuneId, Slot = rune.Slot, HeroId = action.HeroId, RuneSetActivated = setActivated, Success = result, ReasonId = reasonId, Reason = reason,
      };
    }

    #endregion --------------------

    #region -- TryUnequip --

    internal IEnumerator TryUnequipRune(Engine.Messages.TryUnequipRuneAction action) {
      IRune rune = Player.GetCollectedRune(action.RuneId);
      UnityAction[] calls = { () => metagame.game.UnequipRune(action.RuneId, action.HeroId) };
      yield return new Engine.Messages.InfoEvent() {
        NotificationId = (NotificationDataId)"Rune.Unbind", DescriptionVariables = new object[] { rune.RemoveCost, rune.RemoveCost }, Calls = calls,
      };
    }

    internal IEnumerator UnequipRune(Engine.Messages.UnequipRuneAction action) {
      bool result = false; string reason = string.Empty, reasonId = string.Empty;

      IRune rune = Player.GetCollectedRune(action.RuneId);
      if(rune.IsEquipped()) {
        // Gold is charged only when RequireGold is set; the short-circuit skips TryConsumeGold
        // entirely otherwise.
        if(!action.RequireGold || Player_.TryConsumeGold(rune.RemoveCost)) {
          // The hero is looked up from the rune's own EquippedHeroId, not from action.HeroId,
          // which is only echoed back in the event.
          Hero hero = metagame.GetHero(rune.EquippedHeroId);
          hero.UnequipRune(rune.Slot);
          Player_.SaveRuneData(rune, "EquippedHeroId", rune.EquippedHeroId);

          reason = $"Succesfully unequipped rune {rune} from hero {hero}!"; result = true;
        } else { reason = "Not enough gold!"; reasonId = "NotEnoughGold";
          yield return new Engine.Messages.InfoEvent() { NotificationId = (NotificationDataId)reasonId, DescriptionVariables = new object[] { rune.RemoveCost, Player.Gold } };
        }
      } else { reason = "Rune is already unequipped!"; }

      yield return new Engine.Messages.UnequipRuneEvent() {
        RuneId = action.RuneId, Slot = rune.Slot, HeroId = action.HeroId, Replace = action.Replace, Success = result, ReasonId = reasonId, Reason = reason,
      };
    }

    #endregion --------------------

    #region -- Upgrade --

    internal IEnumerator UpgradeRune(Engine.Messages.UpgradeRuneAction action) {
      bool gotNewSecondaryBonus = false; int[] increasedIndices = new int[0];
      bool result = false; string reason = string.Empty, reasonId = string.Empty;

      IRune rune = Player.GetCollectedRune(action.RuneId);
      if(rune.CanUpgrade()) {
        int goldReq = rune.UpgradeGoldRequirement;
        // Gold is only checked here and is taken after the shards, so the shard check can still
        // refuse the upgrade without any gold being spent.
        if(Player.Gold >= goldReq) {
          if(TryConsumeShards(rune as Rune)) {
            Player_.TryConsumeGold(goldReq);
            // Shards and gold have already been spent, so a failed roll keeps both. The success
            // rate is cast to int before the roll, which drops any fractional part.
            if(NoiseExts.WithPercentage(random.Next(), (int)rune.UpgradeSuccessRate)) {
              Rune conv = rune as Rune;
              conv.Upgrade();
              // A new secondary effect and a boost to existing ones never happen together: the
              // boost is tried only when no new effect was given, and increasedIndices stays empty
              // otherwise.
              if(conv.TryGiveSecondaryEffect()) {
                gotNewSecondaryBonus = true;
              } else {
                conv.TryIncreaseSecondaryBonuses(out increasedIndices);
              }
              Player_.SaveRune(rune);
              // The four upgrade achievements each advance by 1, only on a successful upgrade.
              metagame.AchievementEngine.IncreaseAchievementProgression((AchievementDataId)"RuneUpgrade01", 1);
              metagame.AchievementEngine.IncreaseAchievementProgression((AchievementDataId)"RuneUpgrade02", 1);
              metagame.AchievementEngine.IncreaseAchievementProgression((AchievementDataId)"RuneUpgrade03", 1);
              metagame.AchievementEngine.IncreaseAchievementProgression((AchievementDataId)"RuneUpgrade04", 1);
              result = true; reason = "Rune upgrade succeeded!"; reasonId = "Rune_Upgrade_Success";
            } else {
              result = false; reason = "Rune upgrade failed!"; reasonId = "Rune_Upgrade_Failed";
            }
          } else { reason = "Not enough shards!"; reasonId = "Rune_Upgrade_NotEnoughShards";
            yield return new Engine.Messages.InfoEvent() {
              NotificationId = (NotificationDataId)"Rune_Upgrade_NotEnoughShards", DescriptionVariables = new object[] { rune.UpgradeShardRequirement, rune.UpgradeShardType }
            };
          }
        } else { reason = "Not enough gold!"; reasonId = "NotEnoughGold"; }
      } else { reason = "Rune cannot be upgraded!"; }

      yield return new Engine.Messages.UpgradeRuneEvent() {
        RuneId = action.RuneId,
        GotNewSecondaryBonus = gotNewSecondaryBonus,
        IncreasedSecondaryIndices = increasedIndices,
        Success = result,
        ReasonId = reasonId,
        Reason = reason,
      };
    }

    /// <summary>
    /// Takes the first shards of the required type in the order Player.RuneShards lists them, and
    /// removes them only when enough were found. For example, with a requirement of 3 and two
    /// matching shards, collected ends at 2, nothing is removed and the result is false.
    /// </summary>
    bool TryConsumeShards(Rune rune) {
      RuneShardType shardType = rune.UpgradeShardType;
      int requirement = rune.UpgradeShardRequirement;

      int collected = 0; List<IRuneShard> toCollect = new List<IRuneShard>();
      foreach(IRuneShard shard in Player.RuneShards) {
        if(shard.Type != shardType) continue;
        collected++; toCollect.Add(shard);
        // Stops as soon as the requirement is met, so extra matching shards stay with the player.
        if(collected == requirement) break;
      }

      if(collected == requirement) {
        Player_.RemoveRuneShard(toCollect);
        return true;
      }
      return false;
    }

    #endregion --------------------

    #region -- Disenchant --

    internal IEnumerator TryDisenchantRune(Engine.Messages.TryDisenchantRuneAction action) {
      UnityAction[] calls = { () => metagame.game.DisenchantRune(action.RuneId) };

      Dictionary<string, string> additionalDescriptions = new Dictionary<string, string>();
      IRune rune = Player.GetCollectedRune(action.RuneId);
      additionalDescriptions.Add("RuneName", $"{rune.Name}");
      additionalDescriptions.Add("RuneLevel", $"Lv.{rune.Level}");
      // Shows a range only when the bounds differ: min 2 and max 4 give "2-4", while min and max
      // both 3 give "3".
      additionalDescriptions.Add("Shards", rune.MinDisenchantShardGain != rune.MaxDisenchantShardGain ?
        $"{rune.MinDisenchantShardGain}-{rune.MaxDisenchantShardGain}" : $"{rune.MinDisenchantShardGain}");

      yield return new Engine.Messages.InfoEvent() {
        NotificationId = (NotificationDataId)"Rune.Disenchant", DescriptionVariables = null, AdditionalDescriptions = additionalDescriptions, Calls = calls, RuneId = action.RuneId,
      };
    }

    internal IEnumerator DisenchantRune(Engine.Messages.DisenchantRuneAction action) {
      bool result = true; string reason = string.Empty, reasonId = string.Empty;

      IRune rune = Player.GetCollectedRune(action.RuneId);
      // An equipped rune is not destroyed here. The player gets a warning whose callbacks unequip
      // it and then send the disenchant again, and no DisenchantRuneEvent is yielded on this path.
      if(rune.IsEquipped()) {
        UnityAction[] calls = { () => GameExts.UnequipRune(metagame.game, action.RuneId, rune.EquippedHeroId, false, false), () => metagame.game.DisenchantRune(action.RuneId) };
        yield return new Engine.Messages.InfoEvent() {
          NotificationId = (NotificationDataId)"Rune_DestroyAttachedWarning", DescriptionVariables = null, Calls = calls,
        };
      } else {
        // The upper argument is one past the maximum shard gain.
        int shardCount = NoiseExts.Between(random.Next(), rune.MinDisenchantShardGain, rune.MaxDisenchantShardGain + 1);
        for(int i = 0; i < shardCount; i++) {
          // Each shard gets its own draw from the shared random state as its seed.
          RuneShard shard = new RuneShard(rune.DisenchantShardType, random.Next());
          Player_.GiveRuneShard(shard, true);
        }
        Player_.GiveGold(rune.DisenchantGoldGain);
        // Shards and gold are given before the rune is removed, and all the reward values are read
        // from the rune while it is still held.
        Player_.RemoveRune(rune);
        yield return new Engine.Messages.DisenchantRuneEvent() {
          RuneId = action.RuneId, Success = result, ReasonId = reasonId, Reason = reason,
        };
      }
    }

    #endregion --------------------

    #endregion --------------------
  }
}
