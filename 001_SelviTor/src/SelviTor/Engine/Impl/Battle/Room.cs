/*
 * Runs one battle room as a coroutine: it builds the room's monsters, decks and first player turn,
 * then alternates player turns with monster turns until the room is won, abandoned or the heroes'
 * combined health runs out. Results go out as events posted to the shared BattleEventQueue, each
 * naming event types that must be handled before it, and player choices come back through the
 * dungeon's action queue. RoomRoutine must run first, since it sets roomDataId and dungeon, which
 * roomData, CreateMonsters and UpdateActorStatuses depend on. The room's random draws come from
 * one IRandomState built in the constructor.
 */
using SelviTor.Client;
using SelviTor.Engine.Config;
using SelviTor.Engine.Impl;
using SelviTor.Engine.Messages;
using SelviTor.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SelviTor.Engine.Impl.Battle {
    internal class Room {
        private readonly SelviTorConfig       conf;
        private readonly BattleEventQueue  Events;
        /// <summary>
        /// Random draws inside RoomRoutine and CreateMonsters come from this state in a fixed
        /// order, so adding or moving a Next() call changes every later result for the same noise.
        /// </summary>
        public  IRandomState             random;
        private BattleEngine             dungeon;
        /// <summary>
        /// Snapshot of the event state taken by the last UpdateActorStatuses call; it is first set
        /// right after the monsters are created.
        /// </summary>
        private IBattleState             oldStatusState;
        /// <summary>
        /// Won, GiveUp, Restart and ExitScreen are copied from the player turn, or set by the death
        /// handling, just before RoomFinishedEvent is posted.
        /// </summary>
        public  bool                     Won;
        public  bool                     GiveUp;
        public  bool                     Restart;
        internal SelviTor.Client.ScreenType   ExitScreen = SelviTor.Client.ScreenType.MainMenu;
        /// <summary>
        /// Set only by DungeonEnd's action loop, which clears all three on entry and returns once
        /// one of them is true.
        /// </summary>
        private bool                     forfeitDungeon;
        private bool                     continueDungeon;
        private bool                     winDungeon;

        public Room(BattleEventQueue eq, SelviTorConfig c, INoiseVal noise) {
            Events = eq;
            conf = c;
            random = noise.ToRng();
        }

        /// <summary>
        /// Assigned at the start of RoomRoutine; roomData looks the entry up again in conf.rooms on
        /// every access.
        /// </summary>
        internal RoomDataId roomDataId { get; private set; }
        internal RoomData roomData
        {
            get
            {
                return conf.rooms[roomDataId];
            }
        }

        /// <summary>
        /// Null until CreateMonsters runs, and replaced with a new dictionary for each room.
        /// </summary>
        internal Dictionary<BattleMonsterId, BattleMonster> monsters { get; private set; }
        internal PlayerTurn                                 playerturn { get; private set; }

        /// <summary>
        /// Builds the monster list from the room's defined monsters, adds rare monsters only when
        /// none are defined, fills up from the room's pool within the level and size budgets, moves
        /// the highest-level monster to the middle, then creates and initialises the
        /// BattleMonsters.
        /// </summary>
        private void CreateMonsters(BattleEngine dungeon, DungeonData dungeonData) {

            var definedMonsters = roomData.DefinedMonsters.ToList();
            // Running totals of level and size; the pool fill stops adding once the size total
            // would pass 8.
            int curSize = 0, curLevel = 0;
            foreach (var monster in definedMonsters) {
                curLevel += conf.monsters[monster].Level;
                curSize += conf.monsters[monster].Size;
            }

            int addedRareMonsters = 0;
            if (definedMonsters.Count == 0) {
                var rareList = dungeonData.RareMonsters;
                var chanceList = dungeonData.ChanceToAppear;
                if (!(rareList == null || chanceList == null)) {
                    // Rare monsters and their chances are paired by index, so entries past the end
                    // of the shorter array are ignored.
                    int listLength = Math.Min(rareList.Length, chanceList.Length);
                    foreach (var i in random.Next().Permutation(listLength)) {
                        MonsterDataId newRareMonster = rareList[i];
                        // The second argument is 100, 200, then 400 once zero, one or two rares
                        // have been added, so each further rare is harder to get; the candidates
                        // are tried in a random order.
                        if (random.Next().WithChanceOf(chanceList[i], 100 * Math.Max(1, addedRareMonsters * 2))) {
                            var data = conf.monsters[newRareMonster];
                            // A level of 0 is counted as 1, so zero-level monsters still use up
                            // the level budget.
                            curLevel += data.Level == 0 ? 1 : data.Level;
                            curSize += data.Size;
                            definedMonsters.Add(newRareMonster);
                            ++addedRareMonsters;
                        }
                    }
                }
            }

            // The count check stays true only while no pool monster has been added, so the outer
            // loop retries a whole pass of up to 50 draws at most 5 times, and only when a pass
            // added nothing; once one monster is added, the inner loop keeps filling and the outer
            // loop then ends.
            for (int tries=0; curSize <= 8 && tries < 5 && definedMonsters.Count == roomData.DefinedMonsters.Length + addedRareMonsters; ++tries) {
                // An empty pool has nothing to pick from, so no filling is attempted.
                if (roomData.MonsterPool.Length == 0)
                    break;

                for(int trycounter=0; definedMonsters.Count < roomData.MaxEnemies && trycounter < 50; ++trycounter) {
                    var rndMonster = random.Next().PickOne( roomData.MonsterPool );
                    var md = conf.monsters[rndMonster];
                    // A pick that would pass MaxLevel or a total size of 8 is just skipped; the
                    // 50-draw cap ends the loop when nothing fits.
                    if (curLevel + md.Level <= roomData.MaxLevel && curSize + md.Size <= 8) {
                        curLevel += md.Level == 0 ? 1 : md.Level;
                        curSize += md.Size;
                        definedMonsters.Add(rndMonster);
                    }
                }
            }

            // moves the strongest monster into the middle slot
            var middleIdx = definedMonsters.Count/2;
            // One pass swaps any higher-level entry into the middle slot, so it ends holding the
            // maximum level and other positions may shift: levels [5,1,3] have middle index 1, i=0
            // swaps to give [1,5,3], and i=2 leaves it. An empty list skips the loop.
            for (int i = 0; i < definedMonsters.Count; ++i) {
                if (conf.monsters[definedMonsters[i]].Level > conf.monsters[definedMonsters[middleIdx]].Level) {
                    var tempMonsterId = definedMonsters[i];
                    definedMonsters[i] = definedMonsters[middleIdx];
                    definedMonsters[middleIdx] = tempMonsterId;
                }
            }


            // Add throws if two BattleMonsters report the same Id.
            monsters = new Dictionary<BattleMonsterId, BattleMonster>();
            foreach (var monster in definedMonsters) {
                var tempMonster = new BattleMonster(Events, conf, dungeon, monster, random.Next(), false);
                monsters.Add(tempMonster.Id, tempMonster);
            }

            // Waits on PreRoomEnteredEvent, which RoomRoutine posts before calling CreateMonsters.
            Events.Post(new MonstersReadyEvent{
                    PrerequisiteEvents = new[] {typeof(PreRoomEnteredEvent)}
                }
            );

            // PostInit runs only after every monster has been created and MonstersReadyEvent is
            // queued.
            foreach (var m in monsters.Values)
                m.PostInit();
        }

        /// <summary>
        /// Lazily yields each card, giving it the skill's elements OR-ed onto its own with the
        /// skill's GemBoost percentage and otherwise returning it unchanged. The local random comes
        /// from the given noise, so these draws do not advance the room's random state, and they
        /// happen only when the result is enumerated.
        /// </summary>
        public IEnumerable<Card> ApplyLeaderSkillToDeck(SkillDataId s, IEnumerable<Card> cards, INoiseVal noise) {
            var random = noise.ToRng();
            foreach (var card in cards) {
                yield return random.Next().WithPercentage(conf.skills[s].GemBoost) ? new Card(card.Value, card.AltValue, card.Elements | conf.skills[s].Elements, card.Label, card.AltLabel) : card;
            }
        }

        /// <summary>
        /// Compares each live monster's and each hero's status between the last snapshot and the
        /// current event state, calls UpdateStatus only for those that changed, then stores the
        /// current state as the next snapshot.
        /// </summary>
        internal void UpdateActorStatuses() {
            IBattleState newStatusState = Events.State;
            foreach (var mId in LiveMonsters) {
                var oldStatus = oldStatusState.GetActorStatus(mId);
                var newStatus = newStatusState.GetActorStatus(mId);
                if (oldStatus != newStatus)
                    monsters[mId].UpdateStatus(oldStatus, newStatus, string.Empty);
            }
            foreach (var hId in dungeon.Heroes) {
                // An InvalidOperationException for one hero skips only that hero's update; the
                // other heroes are still checked and the snapshot is still replaced.
                try {
                    var oldStatus = oldStatusState.GetActorStatus(hId);
                    var newStatus = newStatusState.GetActorStatus(hId);
                    if (oldStatus != newStatus)
                        dungeon.heroes[hId].UpdateStatus(oldStatus, newStatus, string.Empty, false);
                } catch (InvalidOperationException) {
                }
            }
            oldStatusState = newStatusState;
        }

        /// <summary>
        /// Each yield return null is one step for the caller driving this enumerator with MoveNext;
        /// the routine ends after posting RoomFinishedEvent.
        /// </summary>
        public IEnumerator<Null> RoomRoutine(BattleEngine dungeon,
                                      int index, int max,
                                      RoomDataId roomDataId,
                                      DungeonData dungeonData)
        {
            this.roomDataId = roomDataId;
            this.dungeon = dungeon;
            // Waits on the previous room's RoomFinishedEvent before this room is entered.
            Events.Post(new PreRoomEnteredEvent {
                            RoomIndex = index,
                            TurnIndex = 0,
                            MaxRooms  = max,
                            PrerequisiteEvents = new[] {
                                typeof (RoomFinishedEvent)
                            }
                        }
            );

            CreateMonsters(dungeon, dungeonData);
            // Taken after the monsters exist so the first UpdateActorStatuses has a baseline to
            // compare against.
            oldStatusState = Events.State;

            // The main deck is every configured card with the leader skill applied, then shuffled
            // with a separate draw.
            var deck = new Deck(Events, ApplyLeaderSkillToDeck(dungeon.LeaderSkill, conf.cards, random.Next()));
            deck.Shuffle(random.Next());
            var tutorialDeck = new Deck(Events, conf.tutorialCards);
            // The tutorial deck is kept only in the first listed tutorial dungeon and for room
            // index 2 or lower; for example, room 3 of that dungeon gets an emptied tutorial deck.
            if (conf.tutorialGlobals.TutorialDungeonIds[0] != dungeon.dungeonData.Id || index > 2)
                tutorialDeck.Deplete();

            var overrideCards = new List<Card>();
            // With no OverrideDeck the override deck is created empty.
            if (roomData.OverrideDeck != null) {
                foreach (var ddId in roomData.OverrideDeck) {
                    var dd = conf.deckdata[ddId];
                    overrideCards.Add(new Card(dd.Value, dd.AltValue, dd.Elements, dd.Label, dd.AltLabel));
                }
            }
            var overrideDeck = new Deck(Events, overrideCards);

            yield return null;
            // StartGroupEvent and EndGroupEvent enclose the heroes' setup events; BeforeRoom is
            // told whether this is room 1.
            Events.Post(new StartGroupEvent());
            foreach (var hero in dungeon.heroes.Values) {
                hero.PostInit();
                hero.BeforeRoom(index == 1);
            }
            Events.Post(new EndGroupEvent());
            yield return null;

            // The first player turn is created here; later rounds create a fresh one at the top of
            // the loop, because playerturn is set to null after each monster phase.
            playerturn = new PlayerTurn(Events, conf, dungeon, this, deck, tutorialDeck, overrideDeck, random.Next());
            Events.Post(new RoomEnteredEvent {
                    RoomIndex         = index,
                    DungeonId         = dungeon.dungeonData.Id,
                    TurnIndex         = 0,
                    MaxRooms          = max,
                    TutorialSlideId   = roomData.TutorialSlideId,
                    PrerequisiteEvents = new[] {
                        typeof( PreRoomEnteredEvent ),
                        typeof( MonstersReadyEvent ),
                        typeof( MonsterDiedEvent )
                    },
                });
            UpdateActorStatuses();
            yield return null;

            while (true) {

                if (this.playerturn == null)
                    this.playerturn = new PlayerTurn(Events, conf, dungeon, this, deck, tutorialDeck, overrideDeck, random.Next());

                var playerTurnRoutine = this.playerturn.PlayerTurnRoutine();
                // The nested player turn runs to completion, with one yield per step it takes.
                while (playerTurnRoutine.MoveNext())
                    yield return null;

                // The room ends when no monster is alive or the player turn reports a win, give-up
                // or restart; a room with no live monsters counts as won even without the flag.
                if (LiveMonsters.Count() == 0 || playerturn.Won || playerturn.GiveUp || playerturn.Restart) {
                    Won = playerturn.Won || LiveMonsters.Count() == 0;
                    GiveUp = playerturn.GiveUp;
                    Restart = playerturn.Restart;
                    ExitScreen = playerturn.ExitScreen;
                    // A win may first show the room's win slide and wait for it to close.
                    if (Won) {
                        var routine = DungeonWin(dungeon);
                        while (routine.MoveNext())
                            yield return routine.Current;
                    }

                    // Final is true only when index equals max, so the last room marks the end of
                    // the dungeon.
                    Events.Post(new RoomFinishedEvent {
                            Won = Won,
                            Final = index == max,
                            GiveUp = GiveUp,
                            Restart = Restart,
                            DungeonRewards = dungeon.DungeonRewards,
                            DungeonId = dungeon.dungeonData.Id,
                            RoomIndex = dungeon.GetRoomIndex(),
                            PrerequisiteEvents = new[] {
                                typeof(MonsterDiedEvent),
                            }
                        }
                    );
                    yield return null;
                    yield break;
                }

                // canAttackCount always equals monsterIds.Count; both count live monsters whose
                // WillAttack is true before any of them acts.
                int canAttackCount = 0;
                var monsterIds = new List<BattleMonsterId>();
                foreach (var monster in LiveMonsterObjects) {
                    if (monster.WillAttack) {
                        monsterIds.Add(monster.Id);
                        canAttackCount++;
                    }
                }

                // The turn index is one past the live state's current turn.
                Events.Post(new OpponentTurnEvent {
                        TurnIndex = Events.LiveState.GetTurnIndex() + 1,
                        MonstersAttacking = canAttackCount,
                        MonsterIds = monsterIds,
                        // The room's monsters must be shown before they act, also when the
                        // opening hand stood at once.
                        PrerequisiteEvents = new[] {
                            typeof(MonsterDamagedEvent),
                            typeof(OverchargeEvent),
                            typeof(RoomEnteredEvent)
                        }
                    }
                );

                UpdateActorStatuses();
                yield return null;
                // Every live monster applies its active abilities before any of them takes its
                // turn.
                foreach (var monster in LiveMonsterObjects) {
                    monster.ApplyActiveAbilities();
                }
                var prevMonsterId = BattleMonsterId.Empty;
                // Each monster is told which monster acted just before it, with
                // BattleMonsterId.Empty for the first one.
                foreach (var monster in LiveMonsterObjects) {
                    monster.PlayTurn(random.Next(), prevMonsterId);
                    prevMonsterId = monster.Id;
                }

                // MonstersAttacked reports the monsters picked before the turns began, even if
                // some died while the turns were played.
                Events.Post(new PostOpponentTurnEvent {
                        MonstersAttacked = monsterIds.Count,
                        MonsterIds = monsterIds,
                        CombinedHealth = dungeon.CombinedHealth,
                        PrerequisiteEvents = new[] {
                            typeof(MonsterPreTurnEvent),
                            typeof(MonsterAttackEvent),
                            typeof(MonsterTurnsChangedEvent),
                            typeof(MonsterSpecialAbilityEvent),
                            typeof(MonsterHealedEvent)
                        }
                    }
                );
                yield return null;

                // When the heroes' combined health is 0 or below, DungeonEnd blocks until the
                // player continues, forfeits or wins the room.
                if (dungeon.CombinedHealth <= 0) {
                    var routine = DungeonEnd(dungeon);
                    while (routine.MoveNext())
                        yield return routine.Current;

                    // Continuing heals each hero by their maximum health, then the loop goes on to
                    // a new round in the same room.
                    if (continueDungeon) {
                        Events.Post(new StartGroupEvent());
                        foreach (var hero in dungeon.HeroObjects) {
                            dungeon.HealHero(hero.Id, Events.LiveState.GetHeroMaxHealth(hero.Id), fromAbility: true);
                        }
                        Events.Post(new EndGroupEvent());
                        yield return null;
                    }
                    else {
                        // A win-room choice ends the dungeon as a final won room.
                        if (winDungeon) {
                            Won = true;
                            GiveUp = false;

                            Events.Post(new RoomFinishedEvent {
                                    Won               = Won,
                                    Final             = true,
                                    GiveUp            = GiveUp,
                                    DungeonRewards    = dungeon.DungeonRewards,
                                    DungeonId         = dungeon.dungeonData.Id,
                                    RoomIndex         = dungeon.GetRoomIndex(),
                                    PrerequisiteEvents = new[] {
                                        typeof(PostOpponentTurnEvent),
                                    }
                                }
                            );
                            yield return null;
                        }
                        else {
                            // Forfeiting ends the dungeon as a final lost room.
                            Won = false;
                            GiveUp = playerturn.GiveUp;
                            Events.Post(new RoomFinishedEvent {
                                    Won               = Won,
                                    Final             = true,
                                    GiveUp            = GiveUp,
                                    DungeonRewards    = dungeon.DungeonRewards,
                                    DungeonId         = dungeon.dungeonData.Id,
                                    RoomIndex         = dungeon.GetRoomIndex(),
                                    PrerequisiteEvents = new[] {
                                        typeof(PostOpponentTurnEvent),
                                    }
                                }
                            );
                            yield return null;
                        }
                        yield break;
                    }
                }

                // Clearing the turn makes the next round create a new PlayerTurn with a fresh
                // random draw.
                playerturn = null;
            }
        }

        /// <summary>
        /// ToArray makes each access a snapshot, so monsters dying later do not change a collection
        /// already being enumerated; LiveMonsters takes a new snapshot each time it is enumerated.
        /// </summary>
        internal IEnumerable<BattleMonster> LiveMonsterObjects { get { return monsters.Values.Where(m => m.IsAlive).ToArray(); } }
        internal IEnumerable<BattleMonsterId> LiveMonsters { get { return LiveMonsterObjects.Select(m => m.Id); } }
        internal IEnumerable<BattleMonsterId> AllMonsters { get { return monsters.Keys.ToArray(); } }

        internal bool TryGetMonster(BattleMonsterId id, out BattleMonster monster) {
            return monsters.TryGetValue(id, out monster);
        }

        /// <summary>
        /// Returns at once when the room has no win slide; otherwise it yields every step until the
        /// slide's disable callback sets finished.
        /// </summary>
        private IEnumerator<Null> DungeonWin(BattleEngine dungeon) {
            if (roomData.WinSlideId.IsEmpty())
                yield break;

            var finished = false;
            Events.Post(new BattleSlideEvent() {
                    SlideId      = roomData.WinSlideId,
                    DisableCalls = new [] { new Action( () => { finished = true;} ) },
                    ForceCalls   = true
                }
            );
            while (!finished)
                yield return null;
        }

        /// <summary>
        /// Shows either the standard death dialog (rewards summary plus continue and forfeit
        /// buttons) or the room's own death slide, then repeatedly asks for a player action until a
        /// forfeit, a paid continue or a win-room action arrives.
        /// </summary>
        private IEnumerator<Null> DungeonEnd(BattleEngine dungeon) {

            var dungeonRewards = dungeon.DungeonRewards;
            var heroCount      = dungeonRewards.Heroes.Count();
            var itemCount      = dungeonRewards.Items.Count();
            var runeCount      = dungeonRewards.Runes.Count();

            ShopData shopData;
            // Without a DungeonContinue shop entry the displayed cost is Int32.MaxValue.
            var cost = conf.shop.TryGetValue( (ShopDataId)"DungeonContinue", out shopData ) ? shopData.GemCost : Int32.MaxValue;

            if( roomData.DeathSlideId.IsEmpty() ) {
                var additionalDescriptions = new Dictionary<string, string>();
                additionalDescriptions.Add( "Coins", Str.Format( "{0}", dungeonRewards.Gold) );

                var uniqueRuneCount = dungeonRewards.Runes.Count(r => r.Rarity == RuneRarity.Unique);
                var runeText = Str.Format( "{0}", runeCount );
                // With 5 runes of which 2 are unique, the text becomes "5", a newline, then "(2
                // Unique!)".
                runeText = uniqueRuneCount > 0 ? Str.Format( "{1}{0}({2} Unique!)", Environment.NewLine, runeText, uniqueRuneCount) : runeText;
                additionalDescriptions.Add( "Runes", runeText );

                additionalDescriptions.Add( "Items", Str.Format( "{0}", itemCount ) );
                additionalDescriptions.Add( "Souls", Str.Format( "{0}", heroCount ) );

                additionalDescriptions.Add( "CurrentGems", Str.Format( "{0}", dungeon.game.Metagame.Player.Gems ) ) ;

                var calls = new UnityEngine.Events.UnityAction[] {
                    () => GameExts.ContinueDungeon(dungeon.game),
                    () => GameExts.ForfeitDungeon(dungeon.game)
                };

                Events.Post( new BattleInfoEvent() {
                        NotificationId = (NotificationDataId) "Dungeon.Death",
                        DescriptionVariables = new object[] { cost },
                        AdditionalDescriptions = additionalDescriptions,
                        Calls = calls,
                        PrerequisiteEvents = new[] {
                            typeof( PostOpponentTurnEvent )
                        }
                    }
                );
            }
            else {
                // Closing the death slide calls WinRoom on the game.
                Events.Post( new BattleSlideEvent() {
                        SlideId      = roomData.DeathSlideId,
                        DisableCalls = new [] { new Action(() => GameExts.WinRoom( dungeon.game )) },
                        PrerequisiteEvents = new[] {
                            typeof( PostOpponentTurnEvent )
                        }
                    }
                );
            }

            // Cleared on each call so a second defeat in the same room asks again.
            forfeitDungeon  = false;
            continueDungeon = false;
            winDungeon      = false;
            // The action request is posted again on every pass, including after a continue that
            // failed for lack of gems.
            do {
                Events.Post( new PlayerActionEvent() {
				        Actions = new[] {
                            typeof( ContinueAction ),
                            typeof( ForfeitAction ),
                            typeof( WinRoomAction ),
                        },
				        CanHit = false,
				        CanDeal = false,
				        PrerequisiteEvents = new[] {
					        typeof( PostOpponentTurnEvent )
                        }
                    }
                );

                yield return null;
                // Yields one step at a time until an action is queued.
                while (dungeon.actionQueue.Count == 0)
                    yield return null;

                var action = dungeon.actionQueue.Dequeue();
                if (action is ForfeitAction)
                    forfeitDungeon = true;
                else if (action is ContinueAction) {
                    // A continue does nothing when the shop entry is missing; when gems cannot be
                    // consumed, a NotEnoughGems notice with the cost and current gems is posted
                    // and the loop asks again.
                    if( conf.shop.TryGetValue( (ShopDataId)"DungeonContinue", out shopData ) ) {
                        var player = dungeon.game.metagame.Player;
                        if (player.TryConsumeGems( shopData.GemCost) ) {
                            Events.Post( new ContinueDungeonEvent());
                            continueDungeon = true;
                        } else {
                            Events.Post( new InfoEvent() {
                                    NotificationId = (NotificationDataId)"NotEnoughGems",
                                    DescriptionVariables = new object[] { shopData.GemCost, player.Gems }
                                }
                            );
                        }
                    }
                }
                else if (action is WinRoomAction)
                    winDungeon = true;
                else
                    dungeon.skippedActions.Enqueue(action);

            }
            while (!forfeitDungeon && !continueDungeon && !winDungeon);

            yield return null;
        }
    }
}
