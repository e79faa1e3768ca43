using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SelviTor.Engine.Config;
using SelviTor.Engine.Impl.Battle;
using SelviTor.Engine.Messages;
using SelviTor.Utility;
using UnityEngine;
using UnityEngine.Events;

namespace SelviTor.Engine.Impl
{
    /// <summary>
    /// The engine facade. Actions wait in actionQueue in the order they were sent. PollEvent runs
    /// the game routine as a stack of coroutines, the way PlayerTurn.WaitForResponse does: a
    /// yielded event is returned, a yielded routine is run nested, and a yielded null ends the
    /// call with no event, so the client polls again on a later frame.
    /// </summary>
    public class SelviTorGame : IGame
    {
        public const int SECONDS_PER_ENERGY = 600;
        /// <summary>
        /// The gem mine gains one gem per hour.
        /// </summary>
        const int SECONDS_PER_GEM = 3600;

        /// <summary>
        /// SelvitorNoise refuses to read a seed twice in one process, so every game takes a root
        /// seed of its own from the clock and this count.
        /// </summary>
        static int gameCount = 0;

        readonly SelviTorConfig conf;
        readonly INoiseVal noise;
        readonly IRandomState random;

        internal Metagame metagame;
        internal Queue<GameAction> actionQueue = new Queue<GameAction>();
        internal TutorialStage tutorialStage;
        internal Ticker gemMineTicker;
        internal Ticker gameTicker;

        Cheater cheater;
        BattleEngine battle;
        bool started;

        readonly Stack<IEnumerator> routines = new Stack<IEnumerator>();
        /// <summary>
        /// Events raised between routine steps, such as energy ticks; PollEvent hands these out
        /// first.
        /// </summary>
        readonly Queue<GameEvent> events = new Queue<GameEvent>();
        /// <summary>
        /// One check per running HTTP request; each returns true once its reply has been queued.
        /// </summary>
        readonly List<Func<bool>> requests = new List<Func<bool>>();

        /// <summary>
        /// Builds the config from the sheets, then the metagame, which must exist before any player
        /// is loaded. Nothing runs until the StartAction arrives.
        /// </summary>
        public SelviTorGame(Func<string, IEnumerable<IEnumerable<string>>> sheetData)
        {
            conf = new SelviTorConfig(sheetData);
            noise = new SelvitorNoise(Str.Format("{0}.{1}", DateTime.UtcNow.Ticks, gameCount++));
            random = noise.ToRng();

            gameTicker = new Ticker(Ticker.GetSecondsSinceEpoch(), SECONDS_PER_ENERGY);
            gemMineTicker = new Ticker(Ticker.GetSecondsSinceEpoch(), GemMineTickRate);

            metagame = new Metagame(conf, this, random.Next());

            routines.Push(GameRoutine());
        }

        #region Logging
        public static void Log(string fmt, params object[] parms)
        {
            Debug.LogFormat(fmt, parms);
        }

        public static void LogWarning(string fmt, params object[] parms)
        {
            Debug.LogWarningFormat(fmt, parms);
        }

        public static void LogError(string fmt, params object[] parms)
        {
            Debug.LogErrorFormat(fmt, parms);
        }
        #endregion

        #region IGame
        public IMetagame Metagame { get { return metagame; } }

        public INoiseVal Noise { get { return noise; } }

        public TutorialStage GetTutorialStage { get { return tutorialStage; } }

        /// <summary>
        /// The dungeon the tutorial plays at its stage: the tutorial dungeon, and in the FirstDungeon
        /// stage the dungeon that it opens.
        /// </summary>
        public DungeonId GetTutorialDungeonId
        {
            get
            {
                var tutorialDungeonId = conf.tutorialGlobals.TutorialDungeonIds[0];
                return tutorialStage == TutorialStage.FirstDungeon ? conf.dungeons[tutorialDungeonId].NextDungeonId : tutorialDungeonId;
            }
        }

        public WorldDataId InitialWorldId { get { return conf.globals.InitialWorldId; } }

        public WorldData GetWorld(WorldDataId worldId) { return conf.worlds[worldId]; }

        public AreaData GetAreaData(AreaDataId areaId) { return conf.areas[areaId]; }

        public RoomData GetRoom(RoomDataId roomId) { return conf.rooms[roomId]; }

        public IEnumerable<ItemDataId> AvailableItems { get { return conf.items.Keys; } }

        public ItemData GetItemData(ItemDataId itemId) { return conf.items[itemId]; }

        public void SendAction(GameAction act)
        {
            actionQueue.Enqueue(act);
        }

        /// <summary>
        /// Queues finished HTTP replies as actions and passes due energy and gem mine ticks before
        /// stepping the routines.
        /// </summary>
        public GameEvent PollEvent()
        {
            requests.RemoveAll(request => request());
            if (started) PassTicks();
            if (events.Count > 0) return events.Dequeue();

            while (routines.Count > 0)
            {
                IEnumerator top = routines.Peek();
                if (!top.MoveNext())
                {
                    routines.Pop();
                    continue;
                }
                var ge = top.Current as GameEvent;
                var ie = top.Current as IEnumerator;
                if (ge != null) return ge;
                if (ie == null) return null;
                if (routines.Count > 20) throw new InvalidOperationException("routines nested deeper than 20");
                routines.Push(ie);
            }
            return null;
        }

        /// <summary>
        /// Null until the player exists.
        /// </summary>
        public ICheater Cheater { get { return cheater; } }

        public HeroId TargetHeroId { get { return metagame.FusionEngine.TargetHeroId; } }

        public IEnumerable<HeroId> FusionHeroIds { get { return metagame.FusionEngine.FusionHeroIds; } }

        public NotificationData GetNotificationData(NotificationDataId notificationId) { return conf.notifications[notificationId]; }

        public bool TryGetInfoData(InfoDataId infoId, out InfoData infoData) { return conf.infos.TryGetValue(infoId, out infoData); }

        public TipData GetRandomTip() { return random.Next().PickOne(conf.tips.Values); }

        public SkillData GetSkill(SkillDataId leaderSkill) { return conf.skills[leaderSkill]; }

        public int GemMineTickRate { get { return SECONDS_PER_GEM; } }

        /// <summary>
        /// Dailies turn over at midnight UTC.
        /// </summary>
        public TimeSpan GetTimeUntilDailyRefresh()
        {
            var now = DateTime.UtcNow;
            return now.Date.AddDays(1) - now;
        }
        #endregion

        internal Hero GetHero(HeroId heroId)
        {
            return metagame.GetHero(heroId);
        }

        /// <summary>
        /// Moves both tickers back, so the skipped time is paid out as energy and gem mine ticks on
        /// the next poll after the game has started.
        /// </summary>
        internal void SkipTime(long seconds)
        {
            gameTicker.Skip(seconds);
            gemMineTicker.Skip(seconds);
        }

        void PassTicks()
        {
            var player = metagame.Player;
            var energyTicks = gameTicker.PassTicks();
            if (energyTicks > 0) QueueEvents(player.PassEnergyTicks(energyTicks));
            var gemTicks = gemMineTicker.PassTicks();
            if (gemTicks > 0) QueueEvents(player.PassGemMineTicks(gemTicks));
        }

        void QueueEvents(IEnumerator<GameEvent> routine)
        {
            while (routine.MoveNext())
                if (routine.Current != null) events.Enqueue(routine.Current);
        }

        /// <summary>
        /// Posts the key/value pairs as a form to url. The reply, or an empty text after a network
        /// error, comes back later as a T in the action queue.
        /// </summary>
        internal void MakeRequest<T>(string url, params string[] keyValues) where T : HttpResponseAction, new()
        {
            var form = new WWWForm();
            for (int i = 0; i + 1 < keyValues.Length; i += 2)
                form.AddField(keyValues[i], keyValues[i + 1]);

            var www = new WWW(url, form);
            requests.Add(() => {
                if (!www.isDone) return false;
                if (!string.IsNullOrEmpty(www.error)) LogWarning("WWW.Error: {0}", www.error);
                actionQueue.Enqueue(new T {
                    url = url,
                    text = string.IsNullOrEmpty(www.error) ? www.text : string.Empty
                });
                return true;
            });
        }

        #region Routines
        /// <summary>
        /// Waits for the StartAction, starts the game and then runs forever: each pass hands out
        /// metagame events, runs the current dungeon if one is set, and otherwise takes the next
        /// action.
        /// </summary>
        IEnumerator GameRoutine()
        {
            while (actionQueue.Count == 0) yield return null;
            if (!(actionQueue.Dequeue() is StartAction)) throw new InvalidOperationException("the game has to be started first");

            yield return StartRoutine();
            if (!started) yield break;

            while (true)
            {
                foreach (var e in metagame.Events.GetEvents()) yield return e;

                if (!metagame.DungeonEngine.currentDungeonId.IsEmpty())
                {
                    yield return DungeonRoutine();
                    continue;
                }

                if (actionQueue.Count == 0)
                {
                    yield return null;
                    continue;
                }

                var action = actionQueue.Peek();
                if (action is EnterDungeonAction)
                {
                    actionQueue.Dequeue();
                    yield return EnterDungeonRoutine((EnterDungeonAction)action);
                }
                else yield return OOBRoutine();
            }
        }

        /// <summary>
        /// Loads the saved player or creates one on the server, logs in, and loads the rest of the
        /// game for that player. A refused login stops here, with the LoginFailedEvent already
        /// handed out.
        /// </summary>
        IEnumerator StartRoutine()
        {
            var newPlayer = !metagame.TryLoadPlayer();
            if (newPlayer) yield return metagame.CreateNewPlayer();

            yield return metagame.LoginPlayer();
            if (!metagame.IsLogged) yield break;

            cheater = new Cheater(this, metagame.Player, conf);

            metagame.DungeonEngine.Init();
            metagame.EventEngine.RefreshDungeonLocks();
            metagame.AchievementEngine.LoadProgression();
            metagame.LoadParty();
            metagame.GenerateDummyFriends();
            metagame.LoadFriends();

            // A player without a saved stage has not yet been named.
            var savedStage = EngineUtils.LoadString("TutorialStage");
            tutorialStage = string.IsNullOrEmpty(savedStage) ? TutorialStage.PlayerCreation : (TutorialStage)Enum.Parse(typeof(TutorialStage), savedStage);
            // A tutorial dungeon left unfinished is entered again at once.
            if (tutorialStage == TutorialStage.TutorialDungeon)
                metagame.DungeonEngine.currentDungeonId = conf.tutorialGlobals.TutorialDungeonIds[0];

            started = true;
            yield return new GameStartedEvent {
                NewPlayer = newPlayer,
                PlayerId = metagame.Player.Id,
                TutorialStage = tutorialStage
            };
        }

        /// <summary>
        /// The facade takes party changes itself; every other action at the head of the queue goes
        /// to one run of the metagame routine, which drops the actions it has no branch for.
        /// </summary>
        IEnumerator OOBRoutine()
        {
            var action = actionQueue.Peek();
            if (action is SetPartyAction)
            {
                actionQueue.Dequeue();
                return SetPartyRoutine((SetPartyAction)action);
            }
            return metagame.MetagameRoutine();
        }

        IEnumerator SetPartyRoutine(SetPartyAction action)
        {
            metagame.SetPartyInternal(action.Party, action.PartyFriend, action.Save);
            yield return new SetPartyEvent {
                Success = true,
                Party = metagame.Party.ToArray()
            };
        }

        /// <summary>
        /// Takes the dungeon's energy and makes it the current dungeon. Without enough energy the
        /// player is offered full energy, which enters the dungeon once bought.
        /// </summary>
        IEnumerator EnterDungeonRoutine(EnterDungeonAction action)
        {
            var player = metagame.Player;
            var dungeonData = metagame.GetDungeon(action.DungeonId).DungeonData;

            if (!player.TryConsumeEnergy(dungeonData.EnergyCost))
            {
                ShopData shopData;
                var cost = conf.shop.TryGetValue((ShopDataId)"FullEnergy", out shopData) ? shopData.GemCost : Int32.MaxValue;
                yield return new InfoEvent {
                    NotificationId = (NotificationDataId)"EnergyRequired",
                    DescriptionVariables = new object[] { cost, player.Energy, dungeonData.EnergyCost },
                    Calls = new UnityAction[] {
                        () => this.BuyFullEnergy(new Action[] { () => this.EnterDungeon(action.DungeonId) })
                    }
                };
                yield break;
            }

            yield return new PlayerEnergyChangedEvent {
                NewEnergy = player.Energy,
                EnergyGiven = -dungeonData.EnergyCost
            };

            metagame.DungeonEntered(action.DungeonId);
            metagame.DungeonEngine.currentDungeonId = action.DungeonId;
        }

        /// <summary>
        /// Plays the current dungeon until it ends; a restart pays the energy again and plays it
        /// anew. The dungeon is cleared afterwards.
        /// </summary>
        IEnumerator DungeonRoutine()
        {
            var restart = true;
            while (restart)
            {
                var dungeonData = metagame.DungeonEngine.CurrentDungeon;
                battle = new BattleEngine(this, conf, random.Next());
                metagame.AchievementEngine.battleEngine = battle;
                cheater.InitBattleCheater(battle);

                DungeonFinishedEvent finished = null;
                var afterFinish = new List<GameEvent>();
                var waitForRoom = false;
                var announced = false;
                var offered = false;
                PlayerActionEvent dealOffer = null;
                string monstersTurnId = null;

                var dungeon = battle.DungeonRoutine(dungeonData);
                while (dungeon.MoveNext())
                {
                    var e = dungeon.Current;
                    if (e != null)
                    {
                        // The client asks for each room with an EnterRoomAction once it has shown
                        // the dungeon or the room before.
                        var roomFinished = e as RoomFinishedEvent;
                        if (e is DungeonEnteredEvent || (roomFinished != null && !roomFinished.Final && !roomFinished.GiveUp && !roomFinished.Restart))
                            waitForRoom = true;
                        if (e is DungeonFinishedEvent)
                        {
                            finished = (DungeonFinishedEvent)e;
                            afterFinish.AddRange(FinishDungeon(finished, dungeonData));
                        }
                        // A new player turn first offers its deal (the hand is dealt at once), never
                        // before the client has closed the room's entry and the monsters' turn before
                        // it; the turn's events wait for the offer, so none overtakes that turn.
                        if (e is OpponentTurnEvent) monstersTurnId = e.EventId = Guid.NewGuid().ToString();
                        var hit = e as HitCardEvent;
                        if (hit != null && hit.DealCards == 2)
                        {
                            dealOffer = new PlayerActionEvent {
                                Actions = new[] { typeof(DealAction), typeof(UseItemAction) },
                                CanHit = false,
                                CanDeal = true,
                                EventId = Guid.NewGuid().ToString(),
                                PrerequisiteEvents = new[] { typeof(RoomEnteredEvent) },
                                PrerequisiteEventIds = monstersTurnId == null ? new string[0] : new[] { monstersTurnId }
                            };
                            yield return dealOffer;
                        }
                        if (dealOffer != null && e is BattleEvent) e.PrerequisiteEventIds = e.PrerequisiteEventIds.Concat(new[] { dealOffer.EventId }).ToArray();
                        yield return e;
                        continue;
                    }

                    // A step of the battle is done: hand out metagame events and take actions
                    // before the next step.
                    foreach (var me in metagame.Events.GetEvents()) yield return me;
                    while (waitForRoom)
                    {
                        var next = actionQueue.Count > 0 ? actionQueue.Peek() : null;
                        if (next is EnterRoomAction)
                        {
                            actionQueue.Dequeue();
                            waitForRoom = false;
                        }
                        // A hit or stand tapped once its hand is over belongs to no later hand: dropped.
                        else if (next is HitAction || next is StandAction) actionQueue.Dequeue();
                        // Any other action for the battle itself belongs to the next room, which then
                        // starts without waiting.
                        else if (next is BattleAction || next is GiveUpDungeonAction) waitForRoom = false;
                        else if (next is OOBAction) yield return OOBRoutine();
                        else yield return null;
                    }
                    // With its hand dealt, the player turn tells the client what it may do, and
                    // again after each action; never before the client has closed the monsters' turn.
                    if (battle.phase != Phase.Player) { announced = offered = false; dealOffer = null; }
                    else if (!announced && actionQueue.Count == 0 && battle.room.playerturn.hand.cards.Count >= 2 && battle.room.playerturn.HeroesCanAct())
                    {
                        battle.Events.Post(new PlayerActionEvent {
                            Actions = new[] { typeof(HitAction), typeof(StandAction), typeof(UseSpecialAbilityAction), typeof(UseComboAbilityAction), typeof(UseItemAction) },
                            CanHit = battle.room.playerturn.hand.BestValue < 21,
                            CanDeal = false,
                            PrerequisiteEvents = new[] { typeof(CardDrawnEvent), typeof(RoomEnteredEvent), typeof(OpponentTurnEvent) }
                        });
                        announced = offered = true;
                    }
                    if (actionQueue.Count > 0)
                    {
                        var action = actionQueue.Peek();
                        // Before this turn's hand is offered, a hit or stand was tapped for an earlier hand.
                        if ((action is HitAction || action is StandAction) && !offered) actionQueue.Dequeue();
                        else if (battle.phase == Phase.Player && (action is BattleAction || action is GiveUpDungeonAction))
                        {
                            announced = false;
                            actionQueue.Dequeue();
                            var handler = HandleBattleAction(battle.room.playerturn, action);
                            if (handler != null) while (handler.MoveNext()) { }
                        }
                        else if (action is OOBAction && !(action is GiveUpDungeonAction)) yield return OOBRoutine();
                    }
                    yield return null;
                }

                foreach (var e in afterFinish) yield return e;

                restart = finished.Restart;
                if (restart)
                {
                    metagame.Player.TryConsumeEnergy(dungeonData.EnergyCost);
                    yield return new PlayerEnergyChangedEvent {
                        NewEnergy = metagame.Player.Energy,
                        EnergyGiven = -dungeonData.EnergyCost
                    };
                }
            }

            battle = null;
            metagame.DungeonEngine.currentDungeonId = DungeonId.Empty;
        }

        /// <summary>
        /// Runs while the DungeonFinishedEvent is on its way out, so the client finds the rewards,
        /// experience and friend invite in it. A won dungeon pays its rewards and opens what comes
        /// after it; every end but a restart gives the reinforcement back. Returns the events to hand
        /// out after the DungeonFinishedEvent.
        /// </summary>
        List<GameEvent> FinishDungeon(DungeonFinishedEvent finished, DungeonData dungeonData)
        {
            // Achievement progress from here on goes to the metagame's events.
            metagame.AchievementEngine.battleEngine = null;

            var after = new List<GameEvent>();
            finished.IsTutorial = conf.tutorialGlobals.TutorialDungeonIds.Contains(dungeonData.Id);
            finished.WinSlideId = battle.room.roomData.WinSlideId;
            finished.DeathSlideId = battle.room.roomData.DeathSlideId;

            if (finished.Won)
            {
                var player = metagame.Player;
                var rewards = finished.DungeonRewards;
                rewards.Experience = dungeonData.ExpGain;
                rewards.LevelsGained = player.GiveExperience(dungeonData.ExpGain);
                player.ClaimRewards(rewards);
                after.AddRange(UnlockAfterWin(dungeonData));
            }

            if (!finished.Restart)
            {
                var reinforcement = metagame.UseReinforcementRoutine();
                while (reinforcement.MoveNext())
                {
                    var info = reinforcement.Current as InfoEvent;
                    if (info != null && info.NotificationId == (NotificationDataId)"Friends.Invite")
                        finished.WaitForFriendInvite = true;
                    if (reinforcement.Current != null) after.Add(reinforcement.Current);
                }
            }
            return after;
        }

        /// <summary>
        /// Completes the dungeon and opens the next one, and with it its area when that area was
        /// still locked. An area that is now completed opens its first nightmare dungeon, as at
        /// load.
        /// </summary>
        List<GameEvent> UnlockAfterWin(DungeonData dungeonData)
        {
            var unlocks = new List<GameEvent>();
            var dungeonEngine = metagame.DungeonEngine;

            var dungeon = dungeonEngine.GetDungeon(dungeonData.Id);
            dungeonEngine.SetDungeonState(dungeonData.Id, DungeonState.Completed);
            dungeonEngine.WriteDungeonProgression(dungeon);

            var nextId = dungeonData.NextDungeonId;
            if (!nextId.IsEmpty() && dungeonEngine.GetDungeon(nextId).DungeonState == DungeonState.Locked)
            {
                var next = dungeonEngine.GetDungeon(nextId);
                var areaWasLocked = !next.AreaId.IsEmpty() && dungeonEngine.GetArea(next.AreaId).GetAreaState == AreaState.Locked;
                dungeonEngine.SetDungeonState(nextId, DungeonState.Open);
                dungeonEngine.WriteDungeonProgression(next);
                unlocks.Add(new DungeonUnlockedEvent { DungeonId = nextId });
                if (areaWasLocked) unlocks.Add(new AreaUnlockedEvent { AreaId = next.AreaId });
            }

            if (!dungeon.AreaId.IsEmpty())
            {
                var area = dungeonEngine.GetArea(dungeon.AreaId);
                var nightmareIds = area.AreaData.NightmareDungeonIds;
                if (area.GetAreaState == AreaState.Completed && nightmareIds.Length > 0
                    && dungeonEngine.GetDungeon(nightmareIds[0]).DungeonState == DungeonState.Locked)
                {
                    dungeonEngine.SetDungeonState(nightmareIds[0], DungeonState.Open);
                    dungeonEngine.WriteDungeonProgression(dungeonEngine.GetDungeon(nightmareIds[0]));
                    unlocks.Add(new DungeonUnlockedEvent { DungeonId = nightmareIds[0] });
                }
            }
            return unlocks;
        }

        /// <summary>
        /// Picks the player turn's handler for the action; an action it has no handler for gives
        /// null and is dropped.
        /// </summary>
        IEnumerator<Null> HandleBattleAction(PlayerTurn turn, GameAction action)
        {
            if (action is DealAction) return turn.HandleAction((DealAction)action);
            if (action is HitAction) return turn.HandleAction((HitAction)action);
            if (action is StandAction) return turn.HandleAction((StandAction)action);
            if (action is UseSpecialAbilityAction) return turn.HandleAction((UseSpecialAbilityAction)action);
            if (action is UseComboAbilityAction) return turn.HandleAction((UseComboAbilityAction)action);
            if (action is DeactivateAction) return turn.HandleAction((DeactivateAction)action);
            if (action is MeleeAttackAction) return turn.HandleAction((MeleeAttackAction)action);
            if (action is UseItemAction) return turn.HandleAction((UseItemAction)action);
            if (action is SkipTurnAction) return turn.HandleAction((SkipTurnAction)action);
            if (action is BlackjackAction) return turn.HandleAction((BlackjackAction)action);
            if (action is WinRoomAction) return turn.HandleAction((WinRoomAction)action);
            if (action is GiveUpDungeonAction) return turn.HandleAction((GiveUpDungeonAction)action);
            if (action is RestartDungeonAction) return turn.HandleAction((RestartDungeonAction)action);
            return null;
        }
        #endregion
    }
}
