/*
 * Tests the hero collection through the engine as the client drives it. Each test builds a
 * GameHarness, makes a new player who chose Pyra, calls game actions, and waits with Until for the
 * event that answers before reading player and metagame state. Cheater calls are not waited on, so
 * their effect must be visible as soon as they return. Where a notice and then a result are
 * awaited by two Until calls in a row, the InfoEvent must come first, because Until consumes every
 * event it polls past. Saved state is checked by a second harness that reuses the first one's
 * PlayerPrefs file and server.
 */
using System.Linq;
using SelviTor.Engine;
using SelviTor.Engine.Messages;
using Xunit;

namespace SelviTor.Tests.Engine
{
  public class HeroTests
  {
    /// <summary>
    /// A named player who chose Pyra: Pyra, Nerida and Sylvan are collected and in the party.
    /// </summary>
    internal static HeroId[] NewPlayer(GameHarness h)
    {
      h.StartNewPlayer();
      h.Game.SelectInitialHero((HeroDataId)"Pyra");
      // Until with e.Success polls past a refused selection, so the collection is read only after
      // a selection has succeeded.
      h.Until<SelectInitialHeroEvent>(e => e.Success);
      // Callers index this array as Pyra, Nerida, Sylvan, so they depend on the collection keeping
      // that order.
      return h.Player.HeroCollection.CollectedHeroes.ToArray();
    }

    /// <summary>
    /// GiveHero is not followed by any polling, so the hero must already be in the collection when
    /// the cheat returns.
    /// </summary>
    static HeroId Give(GameHarness h, string heroDataId)
    {
      h.Game.Cheater.GiveHero((HeroDataId)heroDataId);
      // Reading Last() returns the new hero only if the cheat appends it to the end of
      // CollectedHeroes.
      return h.Player.HeroCollection.CollectedHeroes.Last();
    }

    static string DataId(GameHarness h, HeroId heroId)
    {
      return h.Metagame.GetHeroDataId(heroId).ToString();
    }

    [Fact]
    public void EachSummonTakesItsCurrencyAndTheFirstComesFromTheFirstPool()
    {
      using (var h = new GameHarness())
      {
        NewPlayer(h);
        h.Game.Cheater.GiveHonor(100);
        h.Game.BuyGemPack((ShopDataId)"GemPack02");
        // The purchase is awaited so the gems are credited before the Hard summon needs them.
        h.Until<BuyGemPackEvent>();

        // Each summon type has its own pool of data ids, and the drawn hero's data id must be in
        // that pool.
        var firstPools = new[] {
          new { Type = SummonType.Soft, Heroes = new[] { "Pyra", "Nerida", "Sylvan" } },
          new { Type = SummonType.Hard, Heroes = new[] { "Solaris", "Nyx" } },
          new { Type = SummonType.Material, Heroes = new[] { "FireEssence", "WaterEssence", "NatureEssence" } },
        };
        foreach (var summon in firstPools)
        {
          h.Game.SummonHero(summon.Type);
          var e = h.Until<SummonEvent>();
          Assert.True(e.Success, e.Reason);
          Assert.Contains(e.HeroId, h.Player.HeroCollection.CollectedHeroes);
          Assert.Contains(DataId(h, e.HeroId), summon.Heroes);
        }
        // The 100 honor given is used up by the Soft and Material summons. Gold is unchanged at 0
        // and 35 gems remain after the Hard summon.
        Assert.Equal(new[] { 0, 35, 0 }, new[] { h.Player.Honor, h.Player.Gems, h.Player.Gold });
        // 6 = the 3 heroes from the initial selection plus one hero from each of the 3 summons.
        Assert.Equal(6, h.Player.HeroCollection.CollectedHeroCount);
      }
    }

    [Fact]
    public void SummonAndHeroLimitAreRefusedWithoutCurrency()
    {
      using (var h = new GameHarness())
      {
        NewPlayer(h);
        // Material summons are refused for honor, like Soft ones, so they pay in honor.
        var notices = new[] { (SummonType.Soft, "NotEnoughHonor"), (SummonType.Hard, "NotEnoughGems"), (SummonType.Material, "NotEnoughHonor") };
        foreach (var (type, notice) in notices)
        {
          h.Game.SummonHero(type);
          Assert.Equal(notice, h.Until<InfoEvent>().NotificationId.ToString());
          // The filter on !Success waits for the refused summon.
          Assert.Equal("Summon.NotEnoughCurrency", h.Until<SummonEvent>(e => !e.Success).ReasonId);
        }
        h.Game.IncreaseHeroLimit();
        Assert.Equal("NotEnoughGems", h.Until<IncreaseHeroLimitEvent>(e => !e.Success).ReasonId);
        // The refusals change nothing: there are still 3 heroes, and the limit stays at the
        // starting 20.
        Assert.Equal(3, h.Player.HeroCollection.CollectedHeroCount);
        Assert.Equal(20, h.Player.HeroCollection.CollectionLimit);
      }
    }

    [Fact]
    public void AFullCollectionRefusesSummonsUntilTheLimitIsRaisedForGems()
    {
      using (var h = new GameHarness())
      {
        NewPlayer(h);
        while (h.Player.HeroCollection.CollectedHeroCount < 20) Give(h, "Ember");
        h.Game.Cheater.GiveHonor(50);
        h.Game.SummonHero(SummonType.Soft);
        Assert.Equal("Summon_MaximumHeroes", h.Until<SummonEvent>().ReasonId);
        // A summon refused for a full collection does not take the 50 honor.
        Assert.Equal(50, h.Player.Honor);

        h.Game.BuyGemPack((ShopDataId)"GemPack01");
        h.Game.IncreaseHeroLimit();
        Assert.True(h.Until<IncreaseHeroLimitEvent>().Success);
        // The gems from GemPack01 pay exactly for one raise of the limit, leaving 0.
        Assert.Equal(0, h.Player.Gems);
        // One raise adds 5 slots, from 20 to 25.
        Assert.Equal(25, h.Player.HeroCollection.CollectionLimit);
        h.Game.SummonHero(SummonType.Soft);
        Assert.True(h.Until<SummonEvent>().Success);

        using (var back = new GameHarness(h.PrefsPath, h.Server))
        {
          back.Start();
          Assert.Equal(25, back.Player.HeroCollection.CollectionLimit);
          // 21 = the 20 heroes in the full collection plus the summon made after the raise.
          Assert.Equal(21, back.Player.HeroCollection.CollectedHeroCount);
        }
      }
    }

    [Fact]
    public void PartyIsSetChangedGivenAReinforcementAndSaved()
    {
      using (var h = new GameHarness())
      {
        var heroes = NewPlayer(h);
        HeroId pyra = heroes[0], nerida = heroes[1], sylvan = heroes[2], none = HeroId.Empty;

        h.Game.SetParty(new[] { sylvan, pyra, none, none }, none);
        Assert.Equal(new[] { sylvan, pyra, none, none }, h.Until<SetPartyEvent>().Party);
        // With Sylvan in the first slot, the leader skill is NatureLeader.
        Assert.Equal("NatureLeader", h.Metagame.LeaderSkill.ToString());

        h.Game.RemoveFromParty(pyra);
        // Removing Pyra reports the slot it left (1), and Nerida is then added into that freed
        // slot.
        Assert.Equal(1, h.Until<RemoveFromPartyEvent>(e => e.Success).Index);
        h.Game.AddToParty(nerida);
        Assert.Equal(1, h.Until<AddToPartyEvent>(e => e.Success).Index);

        var friend = h.Metagame.ReinforcementFriendIds.First();
        var friendHero = h.Metagame.GetFriendLeaderHeroId(friend);
        h.Game.AddReinforcement(friend, friendHero);
        // Party holds PartySize regular slots, so the reinforcement is reported at index
        // PartySize, one past the last of them. It is kept apart in PartyFriend and does not
        // appear in Party.
        Assert.Equal(h.Metagame.PartySize, h.Until<AddToPartyEvent>(e => e.Success).Index);
        Assert.Equal(friendHero, h.Metagame.PartyFriend);
        Assert.Equal(new[] { sylvan, nerida, none, none }, h.Metagame.Party);

        using (var back = new GameHarness(h.PrefsPath, h.Server))
        {
          back.Start();
          // Only the regular slots are checked after the restart.
          Assert.Equal(new[] { sylvan, nerida, none, none }, back.Metagame.Party);
        }
      }
    }

    [Fact]
    public void PartyRefusesAHeroOverTheCostAndAFullParty()
    {
      using (var h = new GameHarness())
      {
        NewPlayer(h);
        var solaris = Give(h, "Solaris");
        h.Game.AddToParty(solaris);
        // Solaris is refused on cost and is not added to the party.
        Assert.Equal("ExceedPartyCost", h.Until<AddToPartyEvent>().ReasonId);
        Assert.False(h.Metagame.IsPartyMember(solaris));

        h.Game.AddToParty(Give(h, "Ember"));
        Assert.True(h.Until<AddToPartyEvent>().Success);
        // 18 is the summed cost after Ember joins Pyra, Nerida and Sylvan.
        Assert.Equal(18, h.Metagame.CurrentPartyCost);

        h.Game.AddToParty(Give(h, "Ripple"));
        // With every slot taken, the notice is sent before the refusal.
        Assert.Equal("PartyFull", h.Until<InfoEvent>().NotificationId.ToString());
        Assert.Equal("PartyFull", h.Until<AddToPartyEvent>().ReasonId);

        h.Game.AddReinforcement(h.Metagame.ReinforcementFriendIds.First(), solaris);
        Assert.False(h.Until<AddToPartyEvent>().Success);
        // A refused reinforcement leaves no friend hero set.
        Assert.Equal(HeroId.Empty, h.Metagame.PartyFriend);
      }
    }

    [Fact]
    public void FusionLevelsTheTargetAndConsumesTheMaterials()
    {
      using (var h = new GameHarness())
      {
        var pyra = NewPlayer(h)[0];
        HeroId ember = Give(h, "Ember"), ripple = Give(h, "Ripple");
        h.Game.Cheater.GiveGold(400);

        // The true flag marks Pyra as the target that gains experience. The other calls add
        // materials, which end up in FusionHeroIds.
        h.Game.TryAddToFusion(pyra, true);
        h.Game.TryAddToFusion(ember);
        h.Game.TryAddToFusion(ripple);
        h.Game.TryFusion();
        var e = h.Until<HeroFusionEvent>();

        Assert.True(e.Success, e.Reason);
        // The consumed heroes are listed in the order they were added.
        Assert.Equal(new[] { ember, ripple }, e.ConsumeHeroIds);
        // 40 experience from each one-star hero, half again from Ember, who shares Pyra's fire.
        Assert.Equal((int)(100 * e.SuccessMultiplier), e.ExperienceGained);
        Assert.True(e.LevelsGained >= 3);
        // Pyra starts at level 1, so her level afterwards is 1 plus the levels gained.
        Assert.Equal(1 + e.LevelsGained, h.Metagame.GetHeroLevel(pyra));
        // The 400 gold given covers the two materials exactly.
        Assert.Equal(0, h.Player.Gold);
        Assert.DoesNotContain(ember, h.Player.HeroCollection.CollectedHeroes);
        Assert.DoesNotContain(ripple, h.Player.HeroCollection.CollectedHeroes);
        Assert.Empty(h.Game.FusionHeroIds);
      }
    }

    [Fact]
    public void FusionAsksBeforeTakingAPartyMemberAndNeedsItsGold()
    {
      using (var h = new GameHarness())
      {
        var heroes = NewPlayer(h);
        HeroId pyra = heroes[0], nerida = heroes[1];
        h.Game.TryAddToFusion(pyra, true);
        h.Game.TryAddToFusion(nerida);
        var ask = h.Until<InfoEvent>();
        Assert.Equal("Fusion.SacrificeInParty", ask.NotificationId.ToString());
        // Nerida is not added while the question is open. FusionHeroIds lists only materials, so
        // Pyra as the target is not in it either.
        Assert.Empty(h.Game.FusionHeroIds);

        // Invoking the first call given with the notice confirms, so Nerida leaves the party and
        // becomes a material.
        ask.Calls[0]();
        // The target's own AddToFusionEvent is also in the queue, so the filter on IsTargetHero
        // passes over it.
        Assert.True(h.Until<AddToFusionEvent>(e => !e.IsTargetHero).Success);
        Assert.False(h.Metagame.IsPartyMember(nerida));
        Assert.Equal(new[] { nerida }, h.Game.FusionHeroIds);

        h.Game.TryFusion();
        var gold = h.Until<InfoEvent>();
        Assert.Equal("Fusion_NotEnoughGold", gold.NotificationId.ToString());
        // The player has 0 gold, and the notice names 200 as the cost for the one material.
        Assert.Equal(200, gold.DescriptionVariables[0]);
        Assert.False(h.Until<HeroFusionEvent>().Success);
        Assert.Contains(nerida, h.Player.HeroCollection.CollectedHeroes);
        // The failed fusion keeps the material and leaves Pyra at level 1.
        Assert.Equal(1, h.Metagame.GetHeroLevel(pyra));
      }
    }

    [Fact]
    public void EvolveNeedsMaxLevelAndItsMaterialsAndLeavesAPartyItNoLongerFits()
    {
      using (var h = new GameHarness())
      {
        var nerida = NewPlayer(h)[1];
        // Adding Ember raises the party cost, so that the evolved Nerida no longer fits.
        h.Game.AddToParty(Give(h, "Ember"));
        h.Until<AddToPartyEvent>(e => e.Success);
        h.Game.TryEvolve(nerida);
        // Nerida is still at level 1, and evolving is refused before the materials are looked at.
        Assert.Equal("HeroLevelInsufficient", h.Until<HeroEvolveEvent>().ReasonId);

        // Two five-star heroes give the 1020 experience Nerida needs for level 10.
        h.Game.Cheater.GiveGold(700);
        h.Game.TryAddToFusion(nerida, true);
        h.Game.TryAddToFusion(Give(h, "Chronos"));
        h.Game.TryAddToFusion(Give(h, "Chronos"));
        h.Game.TryFusion();
        Assert.True(h.Until<HeroFusionEvent>().Success);
        Assert.Equal(10, h.Metagame.GetHeroLevel(nerida));

        var essence = Give(h, "WaterEssence");
        h.Game.TryEvolve(nerida);
        Assert.Equal("Evolve_InsufficientMaterials", h.Until<InfoEvent>().NotificationId.ToString());
        Assert.Equal("InsufficientMaterials", h.Until<HeroEvolveEvent>().ReasonId);
        // Of the 700 gold, 400 went to fusing the two Chronos and 300 remain. The refused evolve
        // does not touch them.
        Assert.Equal(300, h.Player.Gold);

        Give(h, "WaterEssence");
        h.Game.TryEvolve(nerida);
        // With a second essence, the same call succeeds.
        var e = h.Until<HeroEvolveEvent>();
        Assert.True(e.Success, e.Reason);
        Assert.Equal("Nerida", e.PreviousFormData.Id.ToString());
        Assert.Equal("NeridaAscended", DataId(h, nerida));
        // Evolving changes Nerida's data id but keeps her HeroId, and resets her level to 1.
        Assert.Equal(1, h.Metagame.GetHeroLevel(nerida));
        Assert.DoesNotContain(essence, h.Player.HeroCollection.CollectedHeroes);
        // The evolve costs the 300 gold that remained.
        Assert.Equal(0, h.Player.Gold);
        // Costing 8 instead of 5, Nerida would bring the party over its 20.
        Assert.Contains(h.Events, ev => ev is RemoveFromPartyEvent r && r.HeroId == nerida);
        Assert.False(h.Metagame.IsPartyMember(nerida));
      }
    }

    [Fact]
    public void SellingGivesGoldAndAPartyMemberIsSoldOnlyOnConfirmation()
    {
      using (var h = new GameHarness())
      {
        var pyra = NewPlayer(h)[0];
        HeroId ember = Give(h, "Ember"), ripple = Give(h, "Ripple");
        h.Game.SellHeroes(new[] { ember, ripple });
        // Ember and Ripple together sell for 120, which is also what Pyra alone brings later.
        Assert.Equal(120, h.Until<SellHeroesEvent>().GainedGold);
        Assert.Equal(120, h.Player.Gold);
        Assert.Equal(3, h.Player.HeroCollection.CollectedHeroCount);

        h.Game.SellHeroes(new[] { pyra });
        var ask = h.Until<InfoEvent>();
        Assert.Equal(NotificationDataId.SellingPartyMember, ask.NotificationId);
        // A party member is not sold until the question is confirmed.
        Assert.Contains(pyra, h.Player.HeroCollection.CollectedHeroes);

        ask.Calls[0]();
        var sold = h.Until<SellHeroesEvent>();
        Assert.Equal(new[] { pyra }, sold.SoldHeroIds);
        Assert.Equal(120, sold.GainedGold);
        Assert.Equal(240, h.Player.Gold);
        Assert.DoesNotContain(pyra, h.Player.HeroCollection.CollectedHeroes);
        // Selling a party member also removes it from the party.
        Assert.False(h.Metagame.IsPartyMember(pyra));
      }
    }
  }
}
