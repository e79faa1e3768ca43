/*
 * Runs one dungeon for the party and answers battle queries. DungeonStepsRoutine walks the dungeon
 * room by room, drives each Room's routine and posts events to the shared Events queue.
 * DungeonRoutine wraps it: after each step it drains that queue and folds events between
 * StartGroupEvent and EndGroupEvent into ordered GroupEvents. The party shares one health pool,
 * CombinedHealth, which HurtHero and HealHero adjust. Loot from kills and captures accumulates in
 * DungeonRewards, which is created when a dungeon starts. The getters resolve battle ids to live
 * heroes and monsters or to config data, looking at the current room before earlier ones.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SelviTor.Engine.Config;
using SelviTor.Engine.Messages;
using SelviTor.Utility;

namespace SelviTor.Engine.Impl.Battle
{
    internal class BattleEngine : IBattleState, IBattle
    {
        internal readonly SelviTorGame game;
        readonly SelviTorConfig conf;

        /// <summary>
        /// The room being fought. It is replaced for each room, and the old one is kept in
        /// previousRooms so monsters killed earlier can still be looked up.
        /// </summary>
        internal Room room;
        /// <summary>
        /// Player while a player turn takes actions, Opponent from the end of that turn until the
        /// next one begins; None until the first turn.
        /// </summary>
        internal Phase phase = Phase.None;
        internal IRandomState random;
        List<Room> previousRooms = new List<Room>();
        /// <summary>
        /// Actions held back during the dungeon. They are moved back onto game.actionQueue once the
        /// dungeon ends.
        /// </summary>
        internal Queue<GameAction> skippedActions = new Queue<GameAction>();

        /// <summary>
        /// Shared with the heroes and rooms built here. Its LiveState answers most state queries,
        /// and DungeonRoutine drains it after each step.
        /// </summary>
        internal readonly BattleEventQueue Events = new BattleEventQueue();

        internal BattleEngine(SelviTorGame g, SelviTorConfig c, INoiseVal noise)
        {
            conf = c;
            game = g;
            heroes = new Dictionary<BattleHeroId, BattleHero>();
            random = noise.ToRng();

            // Each non-empty party slot becomes a BattleHero with its own noise drawn from the
            // engine's stream, so party order affects the draws. The pool starts as the sum of
            // each hero's metagame health, not max health.
            var heroHealth = 0;
            foreach (var heroId in metagame.FullParty)
            {
                if (!heroId.IsEmpty())
                {
                    var hero = new BattleHero(Events, conf, this, game.GetHero(heroId), LeaderSkill,
                        ReinforcementSkill, random.Next(), false);
                    heroes.Add(hero.Id, hero);
                    heroHealth += game.Metagame.GetHeroHealth(heroId);
                }
            }
            CombinedHealth = heroHealth;
        }

        /// <summary>
        /// IBattleState reads go straight to the queue's live state, so they reflect every event
        /// posted so far.
        /// </summary>
        string IBattleState.GetValue(string name)
        {
            return Events.LiveState.GetValue(name);
        }

        SelviTor.Utility.StrTree IBattleState.Values
        {
            get { return Events.LiveState.Values; }
        }

        Metagame metagame
        {
            get { return game.metagame; }
        }

        internal DungeonData dungeonData
        {
            get { return game.metagame.DungeonEngine.CurrentDungeon; }
        }

        internal Dictionary<BattleHeroId, BattleHero> heroes { get; private set; }

        internal DungeonRewards DungeonRewards { get; private set; }

        internal Queue<GameAction> actionQueue
        {
            get { return game.actionQueue; }
        }

        internal SkillDataId LeaderSkill
        {
            get { return metagame.LeaderSkill; }
        }

        internal SkillDataId ReinforcementSkill
        {
            get { return metagame.ReinforcementSkill; }
        }

        /// <summary>
        /// Allows at most one capture per room: CanCaptureMonster is set true as each room starts
        /// and cleared on a success. It needs DungeonRewards, so it only works once
        /// DungeonStepsRoutine has begun. A capture fails when the chance roll misses or the
        /// monster's CaptureId has no hero config.
        /// </summary>
        internal bool TryCaptureHero(MonsterData monsterData)
        {
            if (!DungeonRewards.CanCaptureMonster)
                return false;

            if (random.Next().WithPercentage(monsterData.ChanceToCapture) && conf.heroes.ContainsKey(monsterData.CaptureId))
            {
                var hero = new Hero(conf, monsterData.CaptureId, game.metagame, random.Next());
                DungeonRewards.AddHero(hero.Id);
                DungeonRewards.CanCaptureMonster = false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Puts each live state value on its own line, each preceded by a newline. Returns an empty
        /// string when there are no values.
        /// </summary>
        public string DumpState()
        {
            var r = string.Empty;
            foreach (var item in Events.LiveState.Values)
            {
                r += "\n" + item;
            }
            return r;
        }

        /// <summary>
        /// Picks a loot-chance table by monster type and rolls one reward. Normal monsters use the
        /// table named after their capture hero's star count, e.g. a 3-star capture hero gives the
        /// key "3Star". A Normal monster whose CaptureId has no hero config gets Nothing, as does a
        /// None monster. Other types use the table named by the type. The out value holds only this
        /// kill's reward, while the same reward is also added to DungeonRewards.
        /// </summary>
        internal RewardType AddReward(MonsterData monsterData, out DungeonRewards rewards)
        {
            rewards = new DungeonRewards(DungeonRewards.DungeonName);
            LootChanceData lootChancesData = null;

            switch (monsterData.Type)
            {
                case MonsterType.None:
                    return RewardType.Nothing;

                case MonsterType.Normal:
                    HeroData heroData;
                    if (conf.heroes.TryGetValue(monsterData.CaptureId, out heroData))
                    {
                        lootChancesData = conf.lootChances[(LootChanceDataId)Str.Format("{0}Star", heroData.Stars)];
                    }
                    break;
                default:
                    lootChancesData = conf.lootChances[(LootChanceDataId)Str.Format("{0}", monsterData.Type)];
                    break;
            }

            if (lootChancesData != null)
            {
                return RandomizeReward(lootChancesData, monsterData, ref rewards);
            }

            return RewardType.Nothing;
        }

        private RewardType RandomizeReward(LootChanceData lootChances, MonsterData monsterData, ref DungeonRewards rewards)
        {
            SelviTorGame.Log("Randomizing rewards... LootChanceData: {0}", lootChances.ToString());
            // Chances are percentages scaled by 100 against a total of 10000, so 12.5 becomes
            // 1250. The bucket index follows the argument order Nothing, Rune, Item, Money, Chest.
            switch (random.Next().GetBucket(10000, (int)Math.Round(lootChances.Nothing * 100), (int)Math.Round(lootChances.Rune * 100), (int)Math.Round(lootChances.Item * 100), (int)Math.Round(lootChances.Money * 100), (int)Math.Round(lootChances.Chest * 100)))
            {
                case 0:
                    SelviTorGame.Log("Got Nothing!");
                    return RewardType.Nothing;

                case 1:
                    // A dungeon with no rune sets turns a rune roll into Nothing.
                    if (dungeonData.RuneSetIds.Length == 0)
                        goto case 0;
                    SelviTorGame.Log("Got Runes!");
                    rewards.AddRune(AddRuneReward(lootChances));
                    return RewardType.Rune;

                case 2:
                    // Items come from both the dungeon and room drop lists. Only when both are
                    // empty does the roll turn into gold.
                    if (dungeonData.ItemDrops.Length == 0 && room.roomData.ItemDrops.Length == 0)
                        goto case 3;
                    SelviTorGame.Log("Got Items!");
                    rewards.AddItem(AddItemReward());
                    return RewardType.Item;

                case 3:
                    SelviTorGame.Log("Got Money!");
                    // rewards.Gold is this kill's amount; AddGoldReward has already added it to
                    // DungeonRewards.Gold.
                    rewards.Gold = AddGoldReward(monsterData);
                    return RewardType.Gold;

                case 4:
                    SelviTorGame.Log("Got a Chest!");
                    rewards.AddChest(AddChest(lootChances, monsterData));
                    return RewardType.Chest;

                default:
                    SelviTorGame.LogWarning("Didn't get anything, shouldn't happen! LootChances: {0}", lootChances.ToString());
                    return RewardType.Nothing;
            }
        }

        /// <summary>
        /// The Add helpers draw a reward and also record it in DungeonRewards. The Get helpers only
        /// draw, and AddChest uses them so chest contents are counted only inside the chest.
        /// </summary>
        private int AddGoldReward(MonsterData monsterData)
        {
            var gold = GetGoldReward(monsterData);
            DungeonRewards.Gold += gold;
            return gold;
        }

        /// <summary>
        /// A fresh random value is mapped into the monster's GoldDropMin to GoldDropMax range.
        /// </summary>
        private int GetGoldReward(MonsterData monsterData)
        {
            var min = monsterData.GoldDropMin;
            var max = monsterData.GoldDropMax;
            var randomVal = random.Next();
            return randomVal.Between(min, max);
        }

        private ItemDataId AddItemReward()
        {
            ItemDataId item = GetItemReward();
            DungeonRewards.AddItem(item);
            return item;
        }

        /// <summary>
        /// Room drops are appended to the dungeon's, so the current room widens the pool. Both
        /// callers first check that the combined list is not empty.
        /// </summary>
        private ItemDataId GetItemReward ()
        {
            return random.Next().PickOne(dungeonData.ItemDrops.Concat(room.roomData.ItemDrops));
        }

        private IRune AddRuneReward(LootChanceData lootChances)
        {
            var rune = GetRuneReward(lootChances);
            DungeonRewards.AddRune(rune);
            return rune;
        }

        /// <summary>
        /// Uses three separate draws: one for rarity, one for the rune set from the dungeon's
        /// RuneSetIds, and one for the rune's own noise.
        /// </summary>
        private IRune GetRuneReward(LootChanceData lootChances)
        {
            var rarity = Rune.GetRandomRarity(lootChances, random.Next());
            var rune = new Rune(conf, rarity, random.Next().PickOne(dungeonData.RuneSetIds), random.Next());
            return rune;
        }

        /// <summary>
        /// A chest gets one reward picked from GIRChances against a total of 100, in the order
        /// Gold, Item, Rune. Item and rune rolls fall back to gold when the dungeon and room have
        /// none. The chest is added to DungeonRewards as a whole, not its contents.
        /// </summary>
        private RewardChest AddChest(LootChanceData lootChances, MonsterData monsterData)
        {
            RewardChest r = new RewardChest();
            SelviTorGame.Log("RewardChestData: " + conf.rewardChestDatas.ToString());
            switch (random.Next().GetBucket(100, conf.rewardChestDatas.GIRChances))
            {
                case 0:
                    r.Gold += GetGoldReward(monsterData);
                    SelviTorGame.Log("Chest got Gold!");
                    break;
                case 1:
                    if (dungeonData.ItemDrops.Length == 0 && room.roomData.ItemDrops.Length == 0)
                        goto case 0;
                    r.Items.Add(GetItemReward());
                    SelviTorGame.Log("Chest got Items!");
                    break;
                case 2:
                    if (dungeonData.RuneSetIds.Length == 0)
                        goto case 0;
                    r.Runes.Add(GetRuneReward(lootChances));
                    SelviTorGame.Log("Chest got Runes!");
                    break;
                default:
                    SelviTorGame.LogError("Derp shouldn't happen! TotalChance: {0}", conf.rewardChestDatas.GIRChances.Sum());
                    break;
            }
            DungeonRewards.AddChest(r);
            return r;
        }

        /// <summary>
        /// Advances DungeonStepsRoutine one step at a time. After each step it emits everything
        /// that step posted, then null to mark the step's end. Events between StartGroupEvent and
        /// EndGroupEvent become one GroupEvent, ordered by ArrangeGroupedEvents and carrying the
        /// EndGroupEvent's prerequisites. Non-BattleEvents inside a group pass through on their
        /// own.
        /// </summary>
        public IEnumerator<GameEvent> DungeonRoutine(DungeonData dung)
        {
            var et1 = DungeonStepsRoutine(dung);
            while (et1.MoveNext())
            {
                // Grouping state is rebuilt for each step, so a group has to open and close within
                // the events of one step. Events gathered for a group that is not closed are not
                // emitted.
                var grouping = false;
                List<BattleEvent> groupedEvents = new List<BattleEvent>();
                foreach (GameEvent e in Events.GetEvents())
                {
                    if (e is StartGroupEvent)
                    {
                        grouping = true;
                    }
                    else if (e is EndGroupEvent)
                    {
                        grouping = false;
                        ArrangeGroupedEvents(ref groupedEvents);
                        yield return new GroupEvent
                        {
                            GroupedEvents = groupedEvents.ToArray(),
                            PrerequisiteEventIds = e.PrerequisiteEventIds,
                            PrerequisiteEvents = e.PrerequisiteEvents
                        };
                        // ToArray above copied the events, so clearing the list leaves the emitted
                        // group intact.
                        groupedEvents.Clear();
                    }
                    else if (grouping && e is BattleEvent)
                    {
                        groupedEvents.Add(e as BattleEvent);
                    }
                    else
                    {
                        yield return e;
                    }
                }
                yield return null;
            }
        }

        /// <summary>
        /// Sorting algorithm which tries to bring events into order if some PrerequisiteEvents require it.
        /// This won't work for all cases and will fail if we have some pretty messed up requirements. 
        /// It's good enough for now.
        /// </summary>
        /// <param name="groupedEvents">reference to groupedEvents</param>
        private void ArrangeGroupedEvents(ref List<BattleEvent> groupedEvents)
        {
            var tobeSorted = new Queue<BattleEvent>(groupedEvents);
            var sortedEvents = new List<BattleEvent>();
            var requireToBeSorted = new Queue<Tuple<BattleEvent, BattleEvent>>();

            // first sort out which eevents require other events in order to be sorted correctly,
            // and sort all events into their correct order which does not have any requirements.
            while (tobeSorted.Count > 0)
            {
                var myEvent = tobeSorted.Dequeue();
                BattleEvent requiredEvent = null;
                // go through remaining events and check if there is some event which has to be placed in front of current event
                foreach (var eventToBePlaced in myEvent.PrerequisiteEvents)
                {
                    foreach (var innerEvent in tobeSorted)
                    {
                        // Matching is by exact runtime type, so a subclass of a prerequisite type
                        // does not count. When several later events match, the last one scanned
                        // wins.
                        if (innerEvent.GetType() == eventToBePlaced)
                        {
                            requiredEvent = innerEvent;
                        }
                    }
                }
                if (requiredEvent == null)
                {
                    sortedEvents.Add(myEvent); // this can be placed at the end of the already sorted events
                }
                else
                {
                    requireToBeSorted.Enqueue(new Tuple<BattleEvent, BattleEvent>(requiredEvent, myEvent)); // this should be placed after another event
                }
            }

            // now that we know that we cleanly sorted some events, try to sort the rest in as best we can.
            int tries = 0;
            // Attempts are counted over all dequeues, not per pair, and capped at three times the
            // number of deferred pairs. Example: [A needs B, B needs C, C] defers (B,A) and (C,B)
            // and places C. Then (B,A) is requeued, (C,B) gives [C,B], and (B,A) gives [C,B,A], in
            // 3 of 6 allowed tries.
            int maxTries = requireToBeSorted.Count;
            while (requireToBeSorted.Count > 0)
            {
                var ordering = requireToBeSorted.Dequeue();
                if (tries < maxTries * 3)
                {
                    // try to find the pre-requisit event to place to be sorted event in front of
                    var index = sortedEvents.IndexOf(ordering.Item1);
                    if (index == -1)
                    {
                        requireToBeSorted.Enqueue(ordering); // we don't know yet where to sort this event, so try it later again
                    }
                    else
                    {
                        // Insertion goes right after the required event, so several dependents of
                        // one event end up in reverse of the order they were placed: (B,A1) then
                        // (B,A2) yields [B,A2,A1].
                        sortedEvents.Insert(index + 1, ordering.Item2);
                    }
                }
                else
                {
                    sortedEvents.Add(ordering.Item2); // tired to find correct order, so just sort the event at the end
                }
                tries++;
            }

            // The caller's variable now refers to the new list; the list it held before is left
            // unchanged.
            groupedEvents = sortedEvents;
        }

        /// <summary>
        /// Each yield ends one step that DungeonRoutine then flushes: one after entering, one per
        /// step of each room's routine, and a final one after the finish event. DungeonRewards is
        /// replaced here, so totals from an earlier run on this engine are not carried over.
        /// </summary>
        public IEnumerator<Null> DungeonStepsRoutine(DungeonData dung)
        {
            DungeonRewards = new DungeonRewards(dung.Name);
            var heroes = SelviTor.Utility.StrTree.Empty;
            foreach (var hero in this.heroes)
            {
                // Each hero's base dump lines are prefixed with the hero's key and "=BaseHero=",
                // so the merged tree keeps heroes apart.
                heroes = heroes.Union(hero.Value.BaseHero.Dump().Select(prop => (string)(SelvitorId)hero.Key + "=BaseHero=" + prop));
            }
            Events.Post(new DungeonEnteredEvent
            {
                Battle = this,
                DungeonId = dungeonData.Id,
                Heroes = heroes
            });
            yield return null;

            var roomNum = 1;
            foreach (var roomDataId in dung.Rooms)
            {
                DungeonRewards.CanCaptureMonster = true;
                if (room != null)
                {
                    // The finished room is archived so GetMonster can still resolve its monsters.
                    previousRooms.Add(room);
                }
                // Each room gets its own noise from the engine's stream.
                room = new Room(Events, conf, random.Next());
                var it = room.RoomRoutine(this, roomNum, dung.Rooms.Length, roomDataId, dung);
                while (it.MoveNext())
                    yield return null;
                // stop going through rooms if we did not win the last one
                if (!room.Won)
                    break;
                roomNum++;
            }

            // Completion gold is added only when the last room reached was won, which after the
            // loop means every room was cleared. Tutorial stages advance one step per won dungeon:
            // TutorialDungeon to FirstDungeon to SecondDungeon to Finished, and the last step also
            // grants gems and one free rare summon. Any other stage is left as it is, and each
            // change is tracked and saved.
            if (room.Won)
            {
                DungeonRewards.Gold += dungeonData.CompletionGoldReward;
                switch (game.tutorialStage)
                {
                    case (SelviTor.Engine.TutorialStage.TutorialDungeon):
                        game.tutorialStage = SelviTor.Engine.TutorialStage.FirstDungeon;
                        SelviTor.Client.Tracking.Analytics.Instance.TrackFTUE("TutorialStage_" + game.tutorialStage.ToString());
                        EngineUtils.SaveData("TutorialStage", SelviTor.Engine.TutorialStage.FirstDungeon.ToString());
                        break;
                    case (SelviTor.Engine.TutorialStage.FirstDungeon):
                        game.tutorialStage = SelviTor.Engine.TutorialStage.SecondDungeon;
                        SelviTor.Client.Tracking.Analytics.Instance.TrackFTUE("TutorialStage_" + game.tutorialStage.ToString());
                        EngineUtils.SaveData("TutorialStage", SelviTor.Engine.TutorialStage.SecondDungeon.ToString());
                        break;
                    case (SelviTor.Engine.TutorialStage.SecondDungeon):
                        game.metagame.Player.GiveGems(conf.tutorialGlobals.TutorialReward);
                        game.metagame.Player.GiveFreeRareSummon(1);
                        game.tutorialStage = SelviTor.Engine.TutorialStage.Finished;
                        SelviTor.Client.Tracking.Analytics.Instance.TrackFTUE("TutorialStage_" + game.tutorialStage.ToString());
                        EngineUtils.SaveData("TutorialStage", SelviTor.Engine.TutorialStage.Finished.ToString());
                        break;
                }
            }

            // The RoomFinishedEvent prerequisite lets ArrangeGroupedEvents place this after the
            // room's finish event when both are in one group.
            Events.Post(new DungeonFinishedEvent
            {
                DungeonId = dung.Id,
                Won = room.Won,
                GiveUp = room.GiveUp,
                Restart = room.Restart,
                ExitScreen = room.ExitScreen,
                TutorialStage = game.tutorialStage,
                DungeonRewards = DungeonRewards,
                PrerequisiteEvents = new Type[] { typeof(RoomFinishedEvent) }
            });

            // return events which we skipped
            while (skippedActions.Count > 0)
            {
                // Dequeuing in order puts the skipped actions behind anything already queued and
                // keeps their relative order.
                actionQueue.Enqueue(skippedActions.Dequeue());
            }
            // Ends the last step like every other one, so DungeonRoutine hands out the
            // DungeonFinishedEvent.
            yield return null;
        }

        /// <summary>
        /// ToArray returns a snapshot, so callers iterating it are unaffected by later changes to
        /// heroes.
        /// </summary>
        internal IEnumerable<BattleHero> HeroObjects
        {
            get { return heroes.Values.ToArray(); }
        }

        public IEnumerable<BattleHeroId> Heroes
        {
            get { return heroes.Keys.ToArray(); }
        }

        internal IEnumerable<HeroDataId> BaseHeroIds
        {
            get
            {
                var r = new List<HeroDataId>();
                foreach (var h in HeroObjects)
                {
                    r.Add(this.GetHeroDataId (h.Id));
                }
                return r;
            }
        }

        /// <summary>
        /// One health pool for the whole party, not per hero. It starts at the sum of metagame hero
        /// health and changes through HurtHero and HealHero.
        /// </summary>
        public int CombinedHealth { get; private set; }

        /// <summary>
        /// Recomputed on every read from each hero's max health in live state.
        /// </summary>
        public int CombinedMaxHealth
        {
            get
            {
                var r = 0;
                foreach (var hero in HeroObjects)
                {
                    r += Events.LiveState.GetHeroMaxHealth(hero.Id);
                }
                return r;
            }
        }

        public IEnumerable<BattleMonsterId> LiveMonsters
        {
            get { return room.LiveMonsters; }
        }

        public IEnumerable<BattleMonsterId> AllMonsters
        {
            get { return room.AllMonsters; }
        }

        /// <summary>
        /// Null before the first room or outside a player turn. Mana and CardsUsingAlt then report
        /// 0 and an empty list instead of failing.
        /// </summary>
        private Hand Hand
        {
            get
            {
                return room == null ? null :
                    room.playerturn == null ? null :
                    room.playerturn.hand;
            }
        }

        public int Mana
        {
            get
            {
                return Hand == null ? 0 : Hand.BestValue;
            }
        }

        public IEnumerable<int> CardsUsingAlt
        {
            get
            {
                return Hand == null ? new List<int>() : Hand.BestHand.CardsUsingAlt;
            }
        }

        /// <summary>
        /// Reads room directly, so it throws a NullReferenceException before the first room starts.
        /// </summary>
        public RoomDataId RoomId
        {
            get
            {
                return room.roomDataId;
            }
        }

        public DungeonData GetDungeon(DungeonId dungeonId)
        {
            return conf.dungeons[dungeonId];
        }

        public RoomData GetRoom(RoomDataId roomDataId)
        {
            return conf.rooms[roomDataId];
        }

        public HeroData GetHeroData(HeroDataId heroDataId)
        {
            return conf.heroes[heroDataId];
        }

        /// <summary>
        /// An empty id returns null instead of doing a config lookup.
        /// </summary>
        public AbilityData GetAbility(AbilityDataId abilityDataId)
        {
            if (abilityDataId.IsEmpty())
                return null;
            return conf.abilities[abilityDataId];
        }

        /// <summary>
        /// Searches the current room, then earlier rooms newest first, so monsters from finished
        /// rooms still resolve. Returns null when no room has the id; getters that dereference the
        /// result then throw for an unknown id.
        /// </summary>
        private BattleMonster GetMonster(BattleMonsterId id)
        {
            BattleMonster m;
            if (room.TryGetMonster(id, out m))
                return m;

            // in case this monster was already killed, look at other rooms just in case
            var rooms = previousRooms.ToArray().Reverse();
            foreach (var r in rooms)
            {
                if (r.TryGetMonster(id, out m))
                    return m;
            }
            return null;
        }

        /// <summary>
        /// An unknown id throws an ArgumentException naming the id, rather than the dictionary's
        /// own KeyNotFoundException.
        /// </summary>
        private BattleHero GetHero(BattleHeroId id)
        {
            if (!heroes.ContainsKey(id))
                throw new ArgumentException(Str.Format("hero {0} not found", id));
            return heroes[id];
        }

        internal void HealHero(BattleHeroId heroId, int amount, bool refreshCombinedHealth = true, bool silent = false, bool fromAbility = false)
        {
            // Healing at full health is dropped entirely, so no HeroHealedEvent is posted;
            // otherwise it is capped at CombinedMaxHealth, while the event still reports the
            // requested amount. A heal from an ability waits for the cast that caused it.
            if (CombinedHealth == CombinedMaxHealth)
                return;
            // Example: with the pool at 90 of 100, a heal of 25 sets it to 100, while the event
            // still reports 25.
            CombinedHealth = Math.Min(CombinedHealth + amount, CombinedMaxHealth);
            Events.Post(new HeroHealedEvent
            {
                HeroId = heroId,
                Heal = amount,
                RefreshCombinedHealth = refreshCombinedHealth,
                PrerequisiteEvents = fromAbility ? new Type[] { typeof(SuperCastEvent), typeof(ComboCastEvent) } : new Type[0]
            }, silent);
        }

        /// <summary>
        /// Reductions apply in order: shield, then defence, then each active ability's barrier. The
        /// defence value is Defence scaled by the leader and reinforcement skills' combined
        /// DefBoost percent; e.g. Defence 50 with boosts 10 and 20 gives 50*30/100 = 15. Returns
        /// the damage after reductions, which can be more than the pool actually lost when the
        /// floor applies.
        /// </summary>
        internal int HurtHero(BattleHeroId heroId, int amount, bool allowDeath = false, bool isMonster = false)
        {
            var sh = GetHero(heroId);
            amount = sh.ApplyShield(amount);
            // apply hero defence which can relief all damage
            amount = EngineUtils.ApplyPlayerDefence(amount, EngineUtils.CeilDivide(sh.Defence * (conf.skills[sh.LeaderSkill].DefBoost + conf.skills[sh.ReinforcementSkill].DefBoost), 100), conf.playerDefenceDatas);
            // calculate barrier resistance without defence
            foreach (var a in Events.LiveState.GetActiveAbilities(heroId))
            {
                // Barriers compound on the remaining amount: two 20% barriers turn 100 into 80 and
                // then 64.
                amount -= EngineUtils.CeilDivide(amount * conf.abilities[a].Barrier, 100);
            }
            // A monster's blow, or any hit with allowDeath, may empty the pool; other damage leaves
            // at least 1, so it cannot kill the party.
            CombinedHealth = Math.Max(CombinedHealth - amount, allowDeath || isMonster ? 0 : 1);
            return amount;
        }

        /// <summary>
        /// Looks up the effectiveness table under the attack direction, with the attacker's
        /// elements before the defender's. GetHeroAbilityEffectiveness swaps both.
        /// </summary>
        public AbilityEffectiveness GetMonsterAbilityEffectiveness(BattleMonsterId mid, BattleHeroId hid)
        {
            return conf.effectivenessDatas[
                "MonsterAttack",
                GetMonsterElements(mid),
                this.GetHeroElements(hid)
            ];
        }

        public AbilityEffectiveness GetHeroAbilityEffectiveness(BattleHeroId hid, BattleMonsterId mid)
        {
            return conf.effectivenessDatas[
                "HeroAttack",
                this.GetHeroElements(hid),
                GetMonsterElements(mid)
            ];
        }

        /// <summary>
        /// Returns Empty outside a player turn instead of asking the turn.
        /// </summary>
        public BattleMonsterId AutoTargetMonsterId
        {
            get
            {
                if (room == null || room.playerturn == null)
                    return BattleMonsterId.Empty;
                return room.playerturn.GetAutoTargetMonsterId();
            }
        }

        /// <summary>
        /// A hero whose melee strength with the current hand is above zero uses its ability's type;
        /// any other hero gets OffensiveSingle.
        /// </summary>
        public SpellType GetSpellType(BattleHeroId hid)
        {
            var hero = GetHero(hid);
            return heroes[hid].GetMeleeAttackStrength(Hand) > 0 ? hero.Ability.Type : SpellType.OffensiveSingle;
        }

        public int ActiveHeroesCount
        {
            get
            {
                var activeHeroCount = 0;
                foreach (var id in Heroes)
                {
                    var hero = GetHero(id);
                    // Counts only heroes that live state reports as able to act.
                    if (Events.LiveState.GetHeroCanAct (hero.Id))
                    {
                        activeHeroCount++;
                    }
                }
                return activeHeroCount;
            }
        }

        /// <summary>
        /// Monster config is reached through the live monster's MonsterDataId. Getters built on
        /// GetMonsterData read static config, while those built on GetMonster read fields of the
        /// battle instance, such as Strength and Defence.
        /// </summary>
        MonsterData GetMonsterData(BattleMonsterId monsterId)
        {
            return conf.monsters[GetMonsterDataId(monsterId)];
        }

        public MonsterDataId GetMonsterDataId(BattleMonsterId monsterId)
        {
            return GetMonster(monsterId).MonsterDataId;
        }

        public MonsterType GetMonsterType(BattleMonsterId monsterId)
        {
            return GetMonsterData(monsterId).Type;
        }

        public int GetMonsterStrength(BattleMonsterId monsterId)
        {
            return GetMonster(monsterId).Strength;
        }

        public int GetMonsterDefence(BattleMonsterId monsterId)
        {
            return GetMonster(monsterId).Defence;
        }

        public int GetMonsterMaxHealth(BattleMonsterId monsterId)
        {
            return GetMonster(monsterId).MaxHealth;
        }

        public int GetMonsterAreaStrength(BattleMonsterId monsterId)
        {
            return GetMonster(monsterId).AreaStrength;
        }

        public AbilityDataId GetMonsterMeleeAbilityId(BattleMonsterId monsterId)
        {
            return GetMonster(monsterId).MeleeAbilityDataId;
        }

        public string GetMonsterHitEffectId(BattleMonsterId monsterId)
        {
            return GetMonster(monsterId).HitEffectId;
        }

        public Elements GetMonsterElements(BattleMonsterId monsterId)
        {
            return GetMonsterData(monsterId).Elements;
        }

        public string GetMonsterName(BattleMonsterId monsterId)
        {
            return GetMonsterData(monsterId).Name;
        }

        public HeroDataId GetMonsterCaptureId(BattleMonsterId monsterId)
        {
            return GetMonsterData(monsterId).CaptureId;
        }

        public SpecialSkills GetMonsterSpecialSkills(BattleMonsterId monsterId)
        {
            return GetMonsterData(monsterId).SpecialSkills;
        }

        public string GetMonsterSkillHitEffectId(BattleMonsterId monsterId)
        {
            return GetMonsterData(monsterId).SkillHitEffectId;
        }

        public string GetMonsterSkillSelfHitEffectId(BattleMonsterId monsterId)
        {
            return GetMonsterData(monsterId).SkillSelfHitEffectId;
        }

        public ActorStatus GetMonsterStatusResistance(BattleMonsterId monsterId)
        {
            return GetMonsterData(monsterId).StatusResistance;
        }

        public Traits GetMonsterTraits(BattleMonsterId monsterId)
        {
            return GetMonsterData(monsterId).Traits;
        }

        public AbilityDataId GetHeroAbilityId(BattleHeroId heroId)
        {
            return GetHero(heroId).AbilityId;
        }


        public string GetHeroAbilityEffectId(BattleHeroId heroId)
        {
            return GetHero(heroId).Ability.EffectId;
        }

        public string GetHeroAbilityHitEffectId(BattleHeroId heroId)
        {
            return GetHero(heroId).Ability.HitEffectId;
        }

        public bool HasHeroEnoughTokens(BattleHeroId heroId)
        {
            return GetHero(heroId).HasEnoughTokens;
        }

        public bool CanHeroMeleeAttack(BattleHeroId heroId)
        {
            return GetHero(heroId).CanMeleeAttack(Hand);
        }

        public int GetHeroMeleeAttackStrength(BattleHeroId heroId)
        {
            return GetHero(heroId).GetMeleeAttackStrength(Hand);
        }

        public AbilityDataId GetHeroComboAbilityId(BattleHeroId heroId)
        {
            return GetHero(heroId).ComboAbilityId;
        }

        /// <summary>
        /// Uses the current hand, which may be null outside a player turn. The overload below lets
        /// a caller test any hand.
        /// </summary>
        public bool CanHeroUseCombo(BattleHeroId heroId, string comboName)
        {
            return CanHeroUseCombo(heroId, Hand, comboName);
        }

        public bool CanHeroUseCombo(BattleHeroId heroId, Hand hand, string comboName)
        {
            return GetHero(heroId).CanUseCombo(hand, comboName);
        }
    }
}
