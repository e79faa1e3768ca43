/*
 * Runs the non-combat side of the game: it owns the player, the hero registry, the party and a
 * friend list kept in memory, and builds the sub-engines from one seeded random source.
 * MetagameRoutine drives it: it forwards queued events, waits for one GameAction from
 * game.actionQueue and hands it to a routine here or to an engine. Results come back as yielded
 * GameEvents, or as events posted to Events from confirmation callbacks. Player setup goes through
 * TryLoadPlayer or CreateNewPlayer, then LoginPlayer over WWW, which retries only when a
 * ReconnectAction arrives. The party list holds PartySize own slots plus one trailing
 * reinforcement slot, and the friend list is rebuilt from server replies and replaced as a whole
 * on each change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;
using SelviTor.Client.Tracking;
using SelviTor.Engine.Config;
using SelviTor.Engine.Messages;
using SelviTor.Utility;
using UnityEngine;
using UnityEngine.Events;

namespace SelviTor.Engine.Impl
{
    /// <summary>
    /// Serves both IMetagame and IMetagame_Friends; most public members are thin wrappers over
    /// Player, conf, the hero registry or one of the engines.
    /// </summary>
    internal class Metagame : IMetagame_Friends, IMetagame
    {
        /// <summary>
        /// Shared game object that supplies the action queue, the tutorial stage and MakeRequest
        /// for server calls.
        /// </summary>
        internal SelviTorGame game;
        readonly SelviTorConfig conf;
        /// <summary>
        /// Shared with AchievementEngine and EventEngine. MetagameRoutine forwards its pending
        /// events while it waits, and confirmation callbacks post their results here with Post(...,
        /// false) because they run after their routine has ended.
        /// </summary>
        internal readonly EventQueue Events = new EventQueue();


        #region Engines
        internal FusionEngine FusionEngine;
        internal EvolutionEngine EvolutionEngine;
        internal ShopEngine ShopEngine;
        internal SummonEngine SummonEngine;
        internal InventoryEngine InventoryEngine;
        internal DungeonEngine DungeonEngine;
        internal AchievementEngine AchievementEngine;
        internal EventEngine EventEngine;
        #endregion
        /// <summary>
        /// Milliseconds added to the local clock to approximate server time. LoginPlayer sets it
        /// from the reply's time field and GetSyncedTime reads it, so it stays 0 until a login
        /// reply has been parsed.
        /// </summary>
        internal long serverTimeDiff;

        /// <summary>
        /// Seeds handed to the engines, the player and new heroes below come from successive Next
        /// calls on this one source.
        /// </summary>
        internal IRandomState random;

        /// <summary>
        /// Seeds are drawn in the order the engines are built, so reordering these lines or adding
        /// a Next call before them changes which seed each engine gets. EvolutionEngine and
        /// ShopEngine take no seed and do not advance the sequence.
        /// </summary>
        internal Metagame(SelviTorConfig c, SelviTorGame g, INoiseVal noise ) {
            conf = c;
            game = g;
            random = noise.ToRng();

            FusionEngine = new FusionEngine(conf, this, random.Next());
            EvolutionEngine = new EvolutionEngine(conf, this);
            ShopEngine = new ShopEngine(conf, this);
            SummonEngine = new SummonEngine( conf, this, random.Next() );
            InventoryEngine = new InventoryEngine(conf, this, random.Next());
            DungeonEngine = new DungeonEngine(conf, this, random.Next());
            AchievementEngine = new AchievementEngine(Events, conf, this, random.Next());
            EventEngine = new EventEngine(Events, conf, this, random.Next());
        }
        
        /// <summary>
        /// Handles at most one action per run, so the caller has to start it again for the next
        /// one. The first yield re-enables input with an empty action list. If a dungeon becomes
        /// current while it waits, the routine ends without dequeuing and leaves queued actions for
        /// a later run.
        /// </summary>
        internal IEnumerator MetagameRoutine() {
            //Enable actions after loading has finished
            yield return new GameActionEvent { Actions = new Type[0] };

            while (game.actionQueue.Count == 0) {
                // Pending events are forwarded before the dungeon check, so events posted in the
                // same frame a dungeon starts are still delivered.
                foreach (var e in Events.GetEvents()) yield return e;

                if (!DungeonEngine.currentDungeonId.IsEmpty()) yield break;

                yield return null;
            }
            
            // Dispatch goes by runtime type, in the order of the checks below. An action that
            // matches none of them is dequeued and dropped with no event. Each branch yields the
            // handler's enumerator for the caller to run.
            GameAction action = game.actionQueue.Dequeue();
            
            if (action is FriendListHttpResponseAction) yield return UpdateFriendList((FriendListHttpResponseAction)action);

            else if (action is CheckPlayerNameAction) yield return CheckPlayerNameRoutine((CheckPlayerNameAction)action);

            else if (action is FusionAction) yield return FusionEngine.ProcessAction((FusionAction)action);
            else if (action is AddToPartyAction) yield return AddToPartyRoutine((AddToPartyAction)action);
            else if (action is RemoveFromPartyAction) yield return RemoveFromPartyRoutine((RemoveFromPartyAction)action);
            else if (action is AddReinforcementAction) yield return AddReinforcementRoutine((AddReinforcementAction)action);
            else if (action is RemoveReinforcementAction) yield return RemoveReinforcementRoutine((RemoveReinforcementAction)action);

            else if (action is TryEvolveAction) yield return EvolutionEngine.ProcessAction(((TryEvolveAction)action));
            else if (action is SellHeroesAction) yield return SellHeroes((SellHeroesAction)action);

            else if (action is ShopAction) yield return ShopEngine.ProcessAction((ShopAction)action);
            else if (action is SummonAction) yield return SummonEngine.ProcessAction((SummonAction)action);
            else if (action is InventoryAction) yield return InventoryEngine.ProcessAction((InventoryAction)action);

            else if (action is CreatePlayerAction) yield return CreatePlayerRoutine((CreatePlayerAction)action);
            else if (action is SelectInitialHeroAction) yield return SelectInitialHeroRoutine((SelectInitialHeroAction)action);
            else if (action is StartTutorialAction) yield return StartTutorialRoutine((StartTutorialAction)action);

            else if (action is AchievementAction) yield return AchievementEngine.ProcessAction((AchievementAction)action);
            else if (action is EventAction) yield return EventEngine.ProcessAction((EventAction)action);

            else if (action is RemoveFriendAction) yield return HandleRemoveFriend((RemoveFriendAction)action);

            else if (action is CollectGemMineAction) yield return CollectGemMine((CollectGemMineAction)action);

        }
        #region Player
        /// <summary>
        /// Exposes the internal Player through the IMetagame interface type.
        /// </summary>
        IPlayer IMetagame.Player { get { return Player; } }

        public IEnumerable<HeroDataId> InitialHeroSelection { get { return conf.globals.InitialHeroSelection; } }
        /// <summary>
        /// Reads through Player, so it works only once a player has been loaded or created.
        /// </summary>
        public IEnumerable<HeroId> CollectedHeroes { get { return Player.HeroCollection.CollectedHeroes; } }

        internal Player Player { get; private set; }

        /// <summary>
        /// Validates the name before touching player state. On rejection the event carries ReasonId
        /// NameNotValid and nothing is initialised. Player must already exist, because
        /// InitializeNewPlayer calls Player.Initialize.
        /// </summary>
        IEnumerator CreatePlayerRoutine(CreatePlayerAction action){
            
            bool success = false;
            string reason = string.Empty;
            string reasonId = string.Empty;

            if (IsNameValid( action.Name )) {
                InitializeNewPlayer( action.Name );
                success = true;
            } else {
                reason = Str.Format( "Name '{0}' is not valid!", action.Name);
                reasonId = "NameNotValid";
            }
            yield return new CreatePlayerEvent { Success = success, Reason = reason, ReasonId = reasonId };
        }
        /// <summary>
        /// Reports empty and invalid input separately. Null or empty input gives IsEmpty true and
        /// IsValid false without running the filter; any other input takes IsValid from
        /// IsNameValid.
        /// </summary>
        IEnumerator CheckPlayerNameRoutine(CheckPlayerNameAction action) {

            var name = action.Name;
            var isEmpty = string.IsNullOrEmpty(name);
            var isValid = !isEmpty;

            if (!isEmpty) {
                isValid = IsNameValid( name );
            }

            yield return new CheckPlayerNameEvent {
                Name = name,
                IsValid = isValid,
                IsEmpty = isEmpty
            };      
        }

        /// <summary>
        /// Does nothing for a null or empty name. Otherwise it moves the tutorial to
        /// InitialHeroSelection, tracks the stage and stores it under the TutorialStage key.
        /// </summary>
        public void InitializeNewPlayer(string name) {
            if (!string.IsNullOrEmpty(name)){
                Player.Initialize(name);
                game.tutorialStage = TutorialStage.InitialHeroSelection;

                Analytics.Instance.TrackFTUE("TutorialStage_"+game.tutorialStage.ToString());

                EngineUtils.SaveData("TutorialStage",TutorialStage.InitialHeroSelection.ToString());
            }
        }

        /// <summary>
        /// Clears Player first, so a false return leaves it null and the caller has to create a
        /// player through CreateNewPlayer. Success needs only a non-empty stored PlayerId; the id
        /// is not checked with the server here.
        /// </summary>
        internal bool TryLoadPlayer() {
            Player = null;
            var playerId = EngineUtils.LoadString("PlayerId");
            if (string.IsNullOrEmpty(playerId)) return false;
            SelviTorGame.Log("Loaded playerId: {0}", playerId);
            Player = new Player(game, conf, (PlayerId)playerId, random.Next());
            return true;
        }


        /// <summary>
        /// Asks the server for a new player id and keeps retrying on network errors. Each failure
        /// yields a RetryConnectionEvent and then waits for the next queued action. That action
        /// must be a ReconnectAction; anything else ends the routine with
        /// InvalidOperationException. It takes actions from the same game.actionQueue as
        /// MetagameRoutine.
        /// </summary>
        internal IEnumerator<GameEvent> CreateNewPlayer() {
            var url = Str.Format("{0}?action=createPlayer", serverPath);
            WWW www;
            while (true) {
                www = new WWW(url);
                // Polls once per frame until the request finishes or reports an error.
                while (!www.isDone && string.IsNullOrEmpty(www.error))
                    yield return null;
                if (string.IsNullOrEmpty(www.error)) break;

                
                
                SelviTorGame.LogWarning("WWW.Error: {0}", www.error);
                
                // The event offers ReconnectAction as the only choice. The inner loop waits for
                // the next queued action, retries on ReconnectAction and throws on anything else.
                yield return new RetryConnectionEvent { Actions = new Type[] { typeof(ReconnectAction) } };
                while (true) {
                    while (game.actionQueue.Count == 0) yield return null;
                    var act = game.actionQueue.Dequeue();
                    if (act is ReconnectAction) break; //try again
                    throw new InvalidOperationException("the only option is to reconnect");
                }
            }

            #region parse txt
            var txt = www.text;
            // 9 is the length of "playerId=", so start points just past it, and the id runs up to
            // the next newline. Example: "ok\nplayerId=ab12\n" gives start 12, end 16 and id ab12.
            int start = txt.IndexOf("playerId=") + 9, end = txt.IndexOf('\n', start);
            PlayerId id = (PlayerId)txt.Substring(start, end - start).Trim();
            #endregion

            Player.CreateNewPlayer(id, game, conf);

            Player = new Player(game, conf, id, random.Next());
                    

        }

        #region Login

        /// <summary>
        /// Packs a dotted version into one number with three decimal digits per part. Example:
        /// "1.2.3" gives ((0*1000+1)*1000+2)*1000+3 = 1002003.
        /// </summary>
        long encodeVersionString(string version) {
            var res = 0L;
            foreach (var part in version.Split('.'))
                res = res * 1000L + Str.ToLong(part);
            return res;
        }

        /// <summary>
        /// Reads android.os.Build.DEVICE through Unity's Java bridge, which works only when running
        /// on Android.
        /// </summary>
        String GetAndroidDevice() {
            return new AndroidJavaClass("android.os.Build").GetStatic<string>("DEVICE");
        }

        /// <summary>
        /// Combines the package versionName and versionCode into one long: the encoded name is
        /// multiplied by 10^9 and the code is added. Example: versionName 1.2.3 and versionCode 45
        /// give 1002003 * 1000000000 + 45 = 1002003000000045.
        /// </summary>
        long GetVersion() {
            AndroidJavaObject currentActivity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaObject pm = currentActivity.Call<AndroidJavaObject>("getPackageManager");
            var context = currentActivity.Call<AndroidJavaObject>("getPackageName");
            var packageInfo = pm.Call<AndroidJavaObject>("getPackageInfo", context, 0);
            return encodeVersionString(packageInfo.Get<string>("versionName")) * 1000000000L
                + packageInfo.Get<int>("versionCode");
        }

        void OpenAppStorePage() {
            Application.OpenURL("market://details?id=com.torvario.selvitor");
        }
        
        public bool IsLogged { get; private set; }

        /// <summary>
        /// Local milliseconds since startup plus serverTimeDiff. Friend cooldown and last-active
        /// timestamps are compared against this value in milliseconds.
        /// </summary>
        long GetSyncedTime() { return (long)(Time.realtimeSinceStartup * 1000) + serverTimeDiff; }

        /// <summary>
        /// Needs Player set, because the form sends Player.Id. It posts the login form with the
        /// same ReconnectAction retry loop as CreateNewPlayer, merges the reply lines into a tree,
        /// records the clock offset and then sets IsLogged unless the reply reports failure. A
        /// failure ends the routine with a LoginFailedEvent and leaves IsLogged false.
        /// </summary>
        internal IEnumerator<GameEvent> LoginPlayer() {
            var url = serverPath;
            var form = new WWWForm();
            form.AddField("action", "login");
            form.AddField("clientPlatform", "2");
            form.AddField("androidDevice", GetAndroidDevice());
            form.AddField("unityDeviceModel", SystemInfo.deviceModel);
            form.AddField("clientVersion", string.Empty + GetVersion());
                                           //client platform android-2
            form.AddField("protocol", 1);
            form.AddField("deviceMemory", SystemInfo.systemMemorySize);
            form.AddField("confHash", 42);
            form.AddField("playerId", (string)Player.Id);

            #region Login
            WWW www;
            while (true) {
                www = new WWW(url, form);
                while (!www.isDone && string.IsNullOrEmpty(www.error))
                    yield return null;
                if (string.IsNullOrEmpty(www.error)) break;
                
                SelviTorGame.LogWarning("WWW.Error: {0}", www.error);
                yield return new RetryConnectionEvent { Actions = new Type[] { typeof(ReconnectAction) } };
                while (true) {
                    while (game.actionQueue.Count == 0) yield return null;
                    var act = game.actionQueue.Dequeue();
                    if (act is ReconnectAction) break; //try again
                    throw new InvalidOperationException("the only option is to reconnect");
                }
            }
            #endregion

            #region parse serialised dict from reply
            var reader = new StringReader(www.text);
            StrTree res = StrTree.Empty;
            string line;
            // Reply lines are merged into one tree until the first blank line. A null from
            // ReadLine at the end of the text becomes an empty string, so the loop also stops
            // there.
            while (null != (line = (reader.ReadLine() ?? string.Empty).Trim())) {
                if (line.Length == 0) break;
                res = res.Union(line);
            }
            #endregion
            // The offset is the reply time minus local unscaled time in milliseconds. It is taken
            // before the success check, so it is set even when login fails. Example: reply time
            // 5000000 and unscaledTime 2.5 s give 5000000 - 2500 = 4997500.
            serverTimeDiff = Str.ToLong(res.GetStringValue("time")) - (long)(UnityEngine.Time.unscaledTime * 1000);

            // Login counts as failed only when a success key is present and equals 0; a reply
            // without that key falls through to IsLogged = true. failcode 1 and 2 select their own
            // notifications, and any other or missing failcode gives OtherLoginFail.
            if (res.ContainsKey("success") && res.GetIntValue("success") == 0) {
                #region handle errors
                var errortext = res.ContainsKey("failtext") ? res.GetStringValue("failtext") : string.Empty;
                switch (res.ContainsKey("failcode") ? res.GetIntValue("failcode") : 0) {
                    case 1:
                        yield return new LoginFailedEvent {
                            NotificationId = (NotificationDataId)"DeviceUnsupported",
                            DescriptionVariables = new[] { errortext }
                        };
                        yield break;
                    case 2: {
                            // For failcode 2 the notification carries a callback that opens the
                            // store page.
                            var calls = new UnityAction[] {
                            delegate { OpenAppStorePage(); }
                        };
                            yield return new LoginFailedEvent {
                                NotificationId = (NotificationDataId)"ClientUnsupported",
                                DescriptionVariables = new[] { errortext },
                                Calls = calls
                            };
                            yield break;
                        }
                    default:
                        yield return new LoginFailedEvent {
                            NotificationId = (NotificationDataId)"OtherLoginFail",
                            DescriptionVariables = new[] { errortext }
                        };
                        yield break;
                }
                #endregion
            }

            IsLogged = true;
        }
        #endregion

        #endregion

        #region Notifications
        /// <summary>
        /// Ignores null or empty names and passes any other name to Player.ChangeName without
        /// running IsNameValid.
        /// </summary>
        public void ChangePlayerName(string name) {
            if (!string.IsNullOrEmpty(name))
                Player.ChangeName( name); 
        }
        #endregion
        #region Name solicitation
        /// <summary>
        /// this maps characters that are commonly used as 'leet' replacements onto common characters
        /// </summary>
        class CharMap {
            public char Char1, Char2;
            public CharMap(char char1, char char2) {
                Char1 = char1;
                Char2 = char2;
            }
        }
        /// <summary>
        /// Digit-to-letter pairs applied before filtering, so a pattern written in letters also
        /// matches digit spellings. Example: "h3ll0" becomes "hello". Every target is a letter, so
        /// the order of the replacements does not change the result.
        /// </summary>
        CharMap[] charMaps = new CharMap[] {
            new CharMap('0', 'o'),
            new CharMap('1', 'i'),
            new CharMap('3', 'e'),
            new CharMap('4', 'a'),
            new CharMap('5', 's'),
            new CharMap('6', 'g'),
            new CharMap('7', 't'),
        };

        /// <summary>
        /// Rejects null or empty names. It then tests the mapped name against each non-empty
        /// configured pattern as a case-insensitive regular expression, and the first match rejects
        /// it. Entries in InvalidStrings are regexes, so characters such as . or * act as
        /// metacharacters. The logged name is the mapped form, not the input.
        /// </summary>
        internal bool IsNameValid(string name) {
            if (string.IsNullOrEmpty(name)) return false;
            foreach (var charMap in charMaps) name = name.Replace(charMap.Char1, charMap.Char2);
            foreach (var invalidString in conf.globals.InvalidStrings.Where(str => !string.IsNullOrEmpty(str))) {
                if (!Regex.IsMatch(name, invalidString, RegexOptions.IgnoreCase)) continue;
                SelviTorGame.Log("Invalid string {0} found in name {1}", invalidString, name);
                return false;
            }

            return true;
        }
        #endregion
        #region Tutorial

        /// <summary>
        /// Acts only while the hero collection is empty, so the initial choice can be made once.
        /// After collecting the chosen hero and the default heroes, it places collected heroes into
        /// free own slots in collection order and skips the rest once no slot is free. It then
        /// refreshes skills, saves the party and requests friends. The already-chosen case sets
        /// Reason but leaves ReasonId empty.
        /// </summary>
        IEnumerator SelectInitialHeroRoutine(SelectInitialHeroAction action){

            bool success = false;
            string reasonId = string.Empty;
            string reason = string.Empty;
            HeroId heroId = HeroId.Empty;

            if (Player.HeroCollection.CollectedHeroCount == 0){
                if (InitialHeroSelection.Contains(action.HeroDataId)){

                    // The hero is built from its data id with the next random seed, and only its
                    // Id is kept. IsNew is set to false on creation.
                    heroId = new Hero(conf, action.HeroDataId, game.metagame, random.Next()){IsNew=false}.Id;

                    if (Player.CollectHero(heroId, HeroSource.Initial)){

                        Player.HeroCollection.LoadDefaultHeroes();

                        foreach(HeroId hId in Player.HeroCollection.CollectedHeroes) {
                            int index = -1;
                            if(TryGetFreePartySlotIndex(out index)){
                                party[index] = hId;
                            }
                        }

                        // Party becomes a deferred Where over party, so later edits to own slots
                        // show through it without another assignment. Index PartySize, the
                        // reinforcement slot, is excluded.
                        Party = party.Where((h, i) => i < PartySize);
                        RefreshLeaderSkills();
                        SaveParty();

                        // LoadFriends needs a leader in the first own slot, which the loop above
                        // has just filled.
                        LoadFriends();

                        success = true;
                    
                    }else{
                        reasonId = "UnableToCollectHero";
                        reason = Str.Format( "Failed to collect new hero with HeroDataId '{0}'.", action.HeroDataId);
                    }

                } else {
                    reasonId = "HeroDataIdNotValid";
                    reason = Str.Format( "HeroDataId '{0}' is not valid as initial hero selection!", action.HeroDataId );
                }
            } else {
                reason = Str.Format( "Initial hero already chosen" );
            }

            yield return new SelectInitialHeroEvent {
                HeroId=heroId,
                Success = success,
                ReasonId = reasonId,
                Reason = reason
            };
        }

        /// <summary>
        /// Collects through Player and reports the amount it returns in a GemMineCollectedEvent.
        /// </summary>
        IEnumerator CollectGemMine(CollectGemMineAction action){

            var collectedGems = Player.CollectGemMine();

            yield return new GemMineCollectedEvent {
                CollectedGems = collectedGems
            };
        }
        #region ITutorialMetagame
        public TutorialSlideData GetTutorialSlideData(TutorialSlideDataId tutorialSlideDataId) {
            return conf.tutorialSlideDatas[tutorialSlideDataId];
        }
        #endregion
        /// <summary>
        /// Stores the TutorialDungeon stage and makes the first configured tutorial dungeon
        /// current. A later MetagameRoutine run then stops at its currentDungeonId check while no
        /// action is queued. Yields no event of its own.
        /// </summary>
        IEnumerator StartTutorialRoutine(StartTutorialAction action){
            game.tutorialStage = TutorialStage.TutorialDungeon;

            Analytics.Instance.TrackFTUE("TutorialStage_"+game.tutorialStage.ToString());

            EngineUtils.SaveData("TutorialStage",TutorialStage.TutorialDungeon.ToString());

            DungeonEngine.currentDungeonId = conf.tutorialGlobals.TutorialDungeonIds[0];
            yield return null;
        }

        public int GetRunesUnlockRank() { return conf.tutorialGlobals.RunesUnlockRank; }
        public int GetEventsUnlockRank() { return conf.tutorialGlobals.EventsUnlockRank; }
        public int GetGemMineUnlockRank() { return conf.tutorialGlobals.GemMineUnlockRank; }
        #endregion Tutorial

        #region Party
        /// <summary>
        /// Own slots 0 to PartySize-1, followed by one reinforcement slot at index PartySize.
        /// Example: PartySize 5 gives six entries, and index 5 holds PartyFriend. Code below
        /// indexes party[PartySize] directly, so the list has to carry that extra slot.
        /// </summary>
        internal List<HeroId> party { get; private set; }
        public SkillDataId LeaderSkill { get; private set; }
        public SkillDataId ReinforcementSkill { get; private set; }

        /// <summary>
        /// The leader skill comes from slot 0 and the reinforcement skill from the hero at index
        /// PartySize, with "None" for an empty slot. The reinforcement skill also needs a
        /// ReinforcementFriendId, so a friend hero placed without one reports None.
        /// </summary>
        internal void RefreshLeaderSkills() {
            LeaderSkill = party.Count() == 0 || party[0].IsEmpty()
                ? (SkillDataId)"None" 
                : GetHeroData(party[0]).LeaderSkill;

            ReinforcementSkill = party.Count() == 0 || party[PartySize].IsEmpty() || ReinforcementFriendId.IsEmpty()
                ? (SkillDataId)"None" 
                : GetHeroData(party[PartySize]).LeaderSkill;
        }
        

        /// <summary>
        /// Own slots only. It is an array snapshot after SetPartyInternal or LoadParty, and a
        /// deferred view over party after the add, remove and selection routines.
        /// </summary>
        public IEnumerable<HeroId> Party { get; internal set; }
        public IEnumerable<HeroId> FullParty { get { return party; } }
        public HeroId PartyFriend { get; internal set; }

        public FriendId ReinforcementFriendId { get; internal set; } = FriendId.Empty;

        /// <summary>
        /// Resets to PartySize empty own slots plus an empty reinforcement slot, without saving. It
        /// also clears the friend id, which SetPartyInternal does not touch.
        /// </summary>
        public void SetEmptyParty() {
            SetPartyInternal(Enumerable.Repeat(HeroId.Empty, PartySize), HeroId.Empty, false);
            ReinforcementFriendId = FriendId.Empty;
        }

        /// <summary>
        /// Takes the own slots from newParty and appends newPartyFriend as the reinforcement slot.
        /// Party is captured as an array before the append, so it excludes the friend. A null entry
        /// throws ArgumentNullException after party has already been replaced. Only LeaderSkill is
        /// recomputed here; ReinforcementSkill keeps its previous value.
        /// </summary>
        internal void SetPartyInternal(IEnumerable<HeroId> newParty, HeroId newPartyFriend, bool save) {
            party = newParty.ToList();
            foreach (var hero in party)
                if (ReferenceEquals(hero, null)) throw new ArgumentNullException("newParty", "party member is null");
            PartyFriend = newPartyFriend;
            Party = party.ToArray();
            LeaderSkill = party.Count() == 0 || party[0].IsEmpty()
                ? (SkillDataId) "None"
                : GetHeroData(party[0]).LeaderSkill;
            
            party.Add(PartyFriend);
            if (save) SaveParty();
			SelviTorGame.LogWarning ("New Party Size: {0}", Party.Count ());
        }

        /// <summary>
        /// Writes own slots only, as PartyMember0, PartyMember1 and so on; the reinforcement slot
        /// is not stored. Example: Party [A, B, C] writes PartyMember0=A, PartyMember1=B,
        /// PartyMember2=C.
        /// </summary>
        internal void SaveParty() {
            var i = 0;
            foreach (var heroId in Party) {
                EngineUtils.SaveData(Str.Format("PartyMember{0}", i), (string) heroId);
                ++i;
            }
        }

        /// <summary>
        /// Rebuilds PartySize own slots from the saved keys. A missing key, or an id that is no
        /// longer in CollectedHeroes, becomes an empty slot. The reinforcement slot is restored
        /// empty. The hero collection has to be loaded first, because the saved ids are filtered
        /// against it.
        /// </summary>
        internal void LoadParty() {
            var partySize = conf.globals.PartySize;

            party = new List<HeroId>();
            var collected = CollectedHeroes.ToArray();

            for (int i = 0; i < partySize; i++) {
                var loaded = EngineUtils.LoadString(Str.Format("PartyMember{0}", i));
                var loadedId = string.IsNullOrEmpty(loaded) ? HeroId.Empty : (HeroId)loaded;
                if (!collected.Contains(loadedId))
                    loadedId = HeroId.Empty;
                party.Add(loadedId);
            }

            var loadedPartyFriend = HeroId.Empty;
            Party = party.ToArray();
            foreach (var hero in Party)
                if (ReferenceEquals(hero, null)) throw new InvalidOperationException("party member is null");
            PartyFriend = loadedPartyFriend;
            party.Add(PartyFriend);
            RefreshLeaderSkills();
        }

        /// <summary>
        /// All three precondition checks run, and a later failing check overwrites the reason of an
        /// earlier one; for these checks ReasonId stays empty. Only when they all pass does it look
        /// for the first free own slot and then test the cost cap. A full party yields an InfoEvent
        /// before the final AddToPartyEvent, so the caller receives two events.
        /// </summary>
        internal IEnumerator AddToPartyRoutine(AddToPartyAction action ) {
            var heroId = action.HeroId;

            bool result = true; string reason = string.Empty; string reasonId = string.Empty;

            var index = -1;

            if (!CollectedHeroes.Contains( heroId )) {
                result = false;
                reason = Str.Format( "Tried to add a friend hero {0} as a normal party member!", heroId);
            }

            if (heroId.IsEmpty()) {
                result = false;
                reason = "Couldn't find the hero with Id " + (string)heroId + ", unable to add to party!";
            }
            
            if (party.Contains( heroId )) {
                result = false;
                reason = Str.Format( "Hero '{0}' is already added to the party!", heroId);
            }

            if (result) {
                if (TryGetFreePartySlotIndex(out index)) {
                    if (HeroCostFits( heroId )) {
                        party[index] = heroId;
                        // Slot 0 is the leader, whose data is sent with the friend request, so a
                        // new leader triggers a friend reload.
                        if (index == 0) LoadFriends();
                        result = true;
                    } else {
                        result = false;
                        reason = "Hero " + (string) heroId + " cost exceeds max party cost!";
                        reasonId = "ExceedPartyCost";
                    }
                } else {
                    result = false;
                    reason = "Party doesn't have any free slots";
                    reasonId = "PartyFull";

                    yield return new InfoEvent {
                        NotificationId = (NotificationDataId)"PartyFull"
                    };
                }
            }

            if (result) {
                reason = "Successfully added hero to party";
                // Only a successful add rebuilds the view, refreshes skills and saves.
                Party = party.Where((h, i) => i < PartySize);
                RefreshLeaderSkills();
                SaveParty();
            }

            yield return new AddToPartyEvent {
                HeroId = heroId,
                Index = index,
                Success = result,
                Reason = reason,
                ReasonId = reasonId
            };
        }
        
        /// <summary>
        /// Covers own slots and the reinforcement slot alike, since the accepted range includes
        /// PartySize. Clearing index PartySize also drops PartyFriend and ReinforcementFriendId. A
        /// hero that is not in the party gives index -1 and a failed event.
        /// </summary>
        internal IEnumerator RemoveFromPartyRoutine( RemoveFromPartyAction action) {
            bool result = true; string reason = string.Empty; string reasonId = string.Empty;

            var index = GetPartyMemberIndex( action.HeroId );
            if (index>=0 && index<=PartySize) {
                party[index] = HeroId.Empty;
                if (index == PartySize) {
                    PartyFriend = HeroId.Empty;
                    ReinforcementFriendId = FriendId.Empty;
                }
                Party = party.Where((h, i) => i < PartySize);
                RefreshLeaderSkills();
                SaveParty();
            } else {
                result = false;
                reason = Str.Format("Got invalid party member index '{0}' for heroId '{1}', unable to remove from party",index,action.HeroId);
                reasonId = "Invalid party member index";
            }

            yield return new RemoveFromPartyEvent {
                HeroId = action.HeroId,
                Index = index,
                Success = result,
                Reason = reason,
                ReasonId = reasonId,
            };

        }

        /// <summary>
        /// The hero must not be in the player's collection, must not be empty and must not already
        /// be in the party; the last failing check sets the reason. An occupied reinforcement slot
        /// is first cleared through RemoveFromPartyRoutine, which yields its own
        /// RemoveFromPartyEvent ahead of this routine's result. The result reuses AddToPartyEvent,
        /// with Index equal to PartySize.
        /// </summary>
        internal IEnumerator AddReinforcementRoutine(AddReinforcementAction action ) {
            var friendId = action.FriendId;
            var heroId = action.HeroId;
            bool result = true; string reason = string.Empty; string reasonId = string.Empty;
            var index = -1;

            if (CollectedHeroes.Contains( heroId )) {
                result = false;
                reason = Str.Format( "Tried to add a collected hero {0} as a reinforcement!", heroId);
            }

            if (heroId.IsEmpty()) {
                result = false;
                reason = "Couldn't find the hero with Id " + (string)heroId + ", unable to add to party!";
            }
            
            if (party.Contains( heroId )) {
                result = false;
                reason = Str.Format("Hero '{0}' is already added to the party!", heroId);
            }

            if (result) {
                index = PartySize;
                if (!party[index].IsEmpty())
                    yield return RemoveFromPartyRoutine(new RemoveFromPartyAction { HeroId = party[index] });
                
                // The friend fields are assigned after the removal step, which clears them when it
                // empties the reinforcement slot.
                party[index] = heroId;
                PartyFriend = heroId;
                ReinforcementFriendId = friendId;

                reason = "Successfully added friend hero to party";

                Party = party.Where((h, i) => i < PartySize);
                RefreshLeaderSkills();
                SaveParty();
            }

            yield return new AddToPartyEvent {
                HeroId = heroId,
                Index = index,
                Success = result,
                Reason = reason,
                ReasonId = reasonId
            };
        }

        /// <summary>
        /// Delegates to RemoveFromPartyRoutine, which accepts any party hero id, not just the
        /// reinforcement.
        /// </summary>
        internal IEnumerator RemoveReinforcementRoutine(RemoveReinforcementAction action) {
            yield return RemoveFromPartyRoutine(new RemoveFromPartyAction { HeroId = action.HeroId });
        }

        /// <summary>
        /// Acts only when a reinforcement is set and ends by clearing the slot and both friend
        /// fields. A dummy helper makes it return at once and leaves them set. When only
        /// PartyFriend is known, the friend id is recovered by matching leader hero ids. A helper
        /// who is not a friend, or is an acquaintance, gets an invite offer when there is room.
        /// Otherwise a friends-full notice appears while Notify.FriendsFull is 1.
        /// </summary>
        internal IEnumerator<GameEvent> UseReinforcementRoutine() {
            if (!ReinforcementFriendId.IsEmpty() || !PartyFriend.IsEmpty()) {
                if (IsDummy(ReinforcementFriendId)) yield break;

                if (ReinforcementFriendId.IsEmpty()) {
                    foreach (var fId in ReinforcementFriendIds) {
                        if (GetFriendLeaderHeroId(fId) == PartyFriend) {
                            ReinforcementFriendId = fId;
                            break;
                        }
                    }
                }

                FriendId friendId = ReinforcementFriendId;

                if (!FriendIds.Contains(friendId) || GetFriendStatus(friendId) == FriendStatus.Acquaintance) {

                    if (GetFriendCount() < GetMaxFriends()) {

                        // The first callback sends the invite and posts FriendInviteSentEvent; the
                        // second posts one with Dummy true. Both capture the local friendId, so
                        // clearing ReinforcementFriendId below does not change whom the invite
                        // goes to.
                        var calls = new UnityAction[] {
                        delegate {
                            InviteFriend(friendId);
                            Events.Post(new FriendInviteSentEvent(), false);
                        },
                        delegate {
                            Events.Post(new FriendInviteSentEvent { Dummy = true }, false);
                        },
                    };

                        var friendHeroId = GetFriendLeaderHeroId(ReinforcementFriendId);

                        var s = new Dictionary<string, string>();
                        s.Add("PlayerName", Str.Format("{0}", GetFriendName(ReinforcementFriendId)));
                        s.Add("Rank", Str.Format("Rank {0}", GetFriendRank(ReinforcementFriendId)));

                        // Last-online text is shown only up to this many seconds; anything larger
                        // reads Unknown.
                        if(GetLastActiveSeconds(friendId) <= 157680000) {
                            s.Add("LastOnline", Str.Format("Last Online:{0}", Str.FormatToTime(GetLastActiveSeconds(friendId))));

                        } else {
                            s.Add("LastOnline", "Last Online: Unknown");
                        }

                        yield return new InfoEvent {
                            NotificationId = (NotificationDataId)"Friends.Invite",
                            Calls = calls,
                            HeroId = friendHeroId,
                            AdditionalDescriptions = s
                        };
                    } else if (Player.LoadPlayerDataInt("Notify.FriendsFull", 1) == 1) {

                        var calls = new UnityAction[] {
                        delegate {
                            // Declining stores 0, which stops the full-list notice on later runs.
                            Player.SavePlayerData("Notify.FriendsFull", 0);
                        },
                    };

                        yield return new InfoEvent {
                            NotificationId = (NotificationDataId)"Friends.Full",
                            Calls = calls,
                        };
                    }
                }

                // Reached on every path that passed the dummy check, so the reinforcement serves
                // one use.
                party[PartySize] = HeroId.Empty;
                PartyFriend = HeroId.Empty;
                ReinforcementFriendId = FriendId.Empty;
            }
        }

        /// <summary>
        /// Scans the full list, reinforcement slot included, comparing through the SelvitorId cast.
        /// Empty slots are skipped, so an empty id does not match.
        /// </summary>
        public bool IsPartyMember(HeroId heroId) {
            foreach (var p in party) {
                if (p.IsEmpty()) continue;
                if ((SelvitorId) p == (SelvitorId) heroId) return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the first matching index, PartySize for the reinforcement slot, or -1. Example:
        /// PartySize 5 with the hero in the friend slot returns 5.
        /// </summary>
        internal int GetPartyMemberIndex(HeroId heroId) {
            int i = 0;
            foreach (var p in party) {
                if (!p.IsEmpty() 
                && (SelvitorId) p == (SelvitorId) heroId) return i;
                ++i;
            }
            return -1;
        }

        /// <summary>
        /// Adds the candidate's cost to the own-slot total and compares the sum with the player's
        /// MaxPartyCost; reaching the cap exactly is allowed. Example: current 30 plus hero 12
        /// gives 42, which fails a cap of 40 and passes a cap of 42.
        /// </summary>
        public bool HeroCostFits(HeroId heroId) {
            var p = Player; 
            var newCost = CurrentPartyCost + GetHeroCost(heroId);

            if (newCost <= p.CurrentPlayerProgressionData.MaxPartyCost) return true;
            return false;
        }


        /// <summary>
        /// NOTE: Party size does not include reinforcement slot
        /// </summary>
        public int PartySize { get { return conf.globals.PartySize; } }

        public bool PartyHasRoom() {
            var index = 0;
            return TryGetFreePartySlotIndex(out index);
        }

        /// <summary>
        /// Returns the first empty own slot; the reinforcement slot is never offered because of the
        /// index &lt; PartySize test. Example: PartySize 5 and party [A, empty, B, empty, empty, F]
        /// give index 1. On a false return, index holds the number of slots scanned.
        /// </summary>
        internal bool TryGetFreePartySlotIndex(out int index) {
            index = 0;
            foreach (var hero in party) {
                if (hero.IsEmpty() && index < PartySize) return true; //index now points to the empty slot
                ++index;
            }
            return false;
        }

        /// <summary>
        /// Sums the costs of non-empty own slots and stops at PartySize, so the reinforcement
        /// hero's cost does not count toward the cap.
        /// </summary>
        public int CurrentPartyCost {
            get {
                int cost = 0;
                var numMembers = 0;
                foreach (var h in party) {
                    if (numMembers >= PartySize) break;
                    if (!h.IsEmpty()) cost += GetHeroCost(h);
                    ++numMembers;
                }
                return cost;
            }
        }

        #endregion

        #region ICollectionMetagame
        /// <summary>
        /// Sells in order until it reaches a party member. At that point the heroes sold before it
        /// are reported with their gold, and it asks for confirmation and stops.
        /// </summary>
        IEnumerator SellHeroes(SellHeroesAction action) {
            // Example: [A, B, C] with B in the party sells A, posts an event for A, asks about B
            // and leaves C unsold. Without a party member, one event reports the whole input list
            // and the total gold.
            var heroIds = action.HeroIds;

            var playerGold = 0;
            var heroList = string.Empty;
            var removedHeroes = new List<HeroId>();

            for (int i = 0; i < heroIds.Length; i++) {
                var heroId = heroIds[i];

                if (IsPartyMember(heroId)) {
                    if (removedHeroes.Count > 0)
                        Events.Post(new SellHeroesEvent { Success = true, SoldHeroIds = removedHeroes.ToArray(), GainedGold = playerGold }, false);
                    var description = new[] { GetHeroName(heroId) };
                    var calls = new UnityAction[] {
                        delegate {
                            // Runs only on confirmation. It sells just this hero, and the event
                            // reports only this hero and its gold.
                            RemoveFromPartyRoutine(new RemoveFromPartyAction { HeroId = heroId }).FinishWith(()=>{
                                // Overwrites the captured playerGold with this hero's price alone.
                                playerGold = SellHero(heroId);

                                Analytics.Instance.TrackHeroEvent(
                                    HeroEvent.Sell,
                                    "Sell Hero",
                                    GetHeroElements(heroId) + " " +
                                    GetHeroRarity(heroId) + " " +
                                    GetHeroName(heroId));

                                Events.Post(new SellHeroesEvent { Success = true, SoldHeroIds = new[] { heroId }, GainedGold = playerGold }, false);
                            });
                        }
                    };

                    yield return new InfoEvent {
                        NotificationId = NotificationDataId.SellingPartyMember,
                        DescriptionVariables = description,
                        Calls = calls
                    };

                    yield break;
                }

                playerGold += SellHero(heroId);
                removedHeroes.Add(heroId);

                Analytics.Instance.TrackHeroEvent(
                    HeroEvent.Sell,
                    "Sell Hero",
                    GetHeroElements(heroId) + " " +
                    GetHeroRarity(heroId) + " " +
                    GetHeroName(heroId));

                if (i == 0) {
                    heroList = Str.Format("{0}", GetHeroName(heroId));
                } else if (i == heroIds.Length - 1) {
                    heroList = Str.Format("{0} and {1}", heroList, GetHeroName(heroId));
                } else {
                    heroList = Str.Format("{0}, {1}", heroList, GetHeroName(heroId));
                }
            }

            Events.Post(new SellHeroesEvent { Success = true, SoldHeroIds = heroIds, GainedGold = playerGold }, false);
        }

        /// <summary>
        /// Reads the price while the hero is still present, then removes the hero and credits the
        /// gold. The amount is returned so that callers can total it.
        /// </summary>
        int SellHero(HeroId heroId) {
            var gold = GetHeroSellPrice(heroId);
            Player.HeroCollection.RemoveHero(heroId);

            Player.GiveGold(gold);
            return gold;
        }

        #endregion

        #region ICollectionMetaEngineHero

        /// <summary>
        /// Typed as IDictionary so that indexing goes through HeroDict's explicit interface
        /// indexer, which logs the known keys before throwing on a missing id.
        /// </summary>
        internal IDictionary<HeroId, Hero> heroes = new HeroDict();

        internal bool TryGetHero(HeroId heroId, out Hero hero) {
            if (heroes.TryGetValue(heroId, out hero)) return true;
            return false;
        }

        /// <summary>
        /// Throws KeyNotFoundException for an unknown id after HeroDict has logged the keys. The
        /// accessors below that take a HeroId all go through it.
        /// </summary>
        internal Hero GetHero(HeroId heroId) {
            return heroes[heroId];
        }

        public bool TryGetHeroNextFormData(HeroId heroId, out HeroDataId heroDataId) { return GetHero(heroId).TryGetNextFormData(out heroDataId); }

        #region Runes
        public IEnumerable<IRune> GetHeroRunes(HeroId heroId) {  return GetHero(heroId).Runes; }

        #endregion

        public AbilityData GetHeroAbility(HeroId heroId) { return conf.abilities[GetHero(heroId).AbilityId]; }

        public HeroDataId GetHeroDataId(HeroId heroId) {  return GetHero(heroId).HeroData.Id; }
        public HeroData GetHeroData(HeroId heroId) { return GetHero(heroId).HeroData; }
        public HeroData GetHeroData(HeroDataId heroDataId) { return conf.heroes[heroDataId]; }

        public int GetHeroLevel(HeroId heroId) {  return GetHero(heroId).Level; }
        public int GetHeroStars(HeroId heroId) {  return GetHero(heroId).HeroData.Stars; }
        public HeroLevelProgressionData GetHeroLevelProgressionData(HeroId heroId, int level) { return GetHero(heroId).GetHeroLevelProgressionData(level); }
        public HeroLevelProgressionData GetCurrentHeroProgressionData(HeroId heroId){ return GetHero(heroId).CurrentHeroProgressionData; }
        public int GetHeroExperience(HeroId heroId){ return GetHero(heroId).Experience; }

        public string GetHeroName(HeroId heroId) { return GetHero(heroId).Name; }
        public string GetHeroDescription(HeroId heroId) { return GetHero(heroId).Description; }
        public HeroRarity GetHeroRarity(HeroId heroId) { return GetHero(heroId).Rarity; }
        public Traits GetHeroTraits(HeroId heroId) { return GetHeroData( heroId ).Traits; }
        public TraitData GetTraitData(Traits trait) { return conf.traits[ (TraitDataId)trait.ToString() ]; }

        public HeroAlignmentDataId GetHeroAlignmentDataId(HeroId heroId) { return GetHero(heroId).AlignmentDataId; }
        public HeroAlignmentData GetHeroAlignmentData(HeroId heroId) { return GetHero(heroId).AlignmentData; }
        
        //STATS
        public int GetHeroHealth(HeroId heroId) { return GetHero(heroId).Health; }
        public int GetHeroBaseHealth(HeroId heroId) { return GetHero(heroId).BaseHealth; }
        public int GetHeroHealthAtLevel(HeroId heroId, int level) { return GetHero(heroId).HealthAtLevel(level); }

        public int GetHeroAttack(HeroId heroId) { return GetHero(heroId).Attack; }
        public int GetHeroBaseAttack(HeroId heroId) { return GetHero(heroId).BaseAttack; }
        public int GetHeroAttackAtLevel(HeroId heroId, int level) { return GetHero(heroId).AttackAtLevel(level); }
        
        public int GetHeroDefence(HeroId heroId) { return GetHero(heroId).Defence; }
        public int GetHeroBaseDefence(HeroId heroId) { return GetHero(heroId).BaseDefence; }
        public int GetHeroDefenceAtLevel(HeroId heroId, int level) { return GetHero(heroId).DefenceAtLevel(level); }
        /// <summary>
        /// Converts the hero's current Defence into a percentage using the configured defence
        /// table.
        /// </summary>
        public float GetHeroDefencePercentage(HeroId heroId) {
            return EngineUtils.CalculateDefencePercentage(GetHero(heroId).Defence, conf.playerDefenceDatas);
        }

        public int GetHeroRecovery(HeroId heroId) { return GetHero(heroId).Recovery; }
        public int GetHeroBaseRecovery(HeroId heroId) { return GetHero(heroId).BaseRecovery; }
        public int GetHeroRecoveryAtLevel(HeroId heroId, int level) { return GetHero(heroId).RecoveryAtLevel(level); }

        /// <summary>
        /// Truncates the rune bonus to int, while IsHeroRuneBonusActive tests the untruncated
        /// value. A bonus of 0.4 therefore shows as 0 but counts as active.
        /// </summary>
        public int GetHeroRuneBonus(HeroId heroId, RuneType runeType) { return (int) GetHero(heroId).GetRuneBonus(runeType); }

        public float GetHeroRuneSecondaryBonus(HeroId heroId, RuneType runeType ) { return GetHero(heroId).GetRuneSecondaryBonus(runeType); }
        public bool IsHeroRuneBonusActive(HeroId heroId, RuneType runeType) { return GetHero(heroId).GetRuneBonus(runeType) > 0.0f; }
        /// <summary>
        /// A rune with no equipped hero is reported as not part of an active set.
        /// </summary>
        public bool IsHeroRuneSetActive(IRune rune) { return rune.EquippedHeroId.IsEmpty() ? false : GetHero(rune.EquippedHeroId).IsRuneSetActive(rune); }
        public bool IsHeroRuneSetActive(HeroId heroId, IRune rune) { return GetHero(heroId).IsRuneSetActive(rune); }
        public bool IsHeroRuneSetActive(HeroId heroId, RuneType runeSetType) { return GetHero(heroId).IsRuneSetActive(runeSetType); }
        public int HeroRuneSetValidRuneCount(HeroId heroId, IRune rune) { return GetHero(heroId).RuneSetValidRuneCount(rune); }
        public float GetHeroRuneSetBonus(HeroId heroId, RuneType runeSetType ) { return GetHero(heroId).GetRuneSetBonus(runeSetType); }

        public Elements GetHeroElements(HeroId heroId) { return GetHero(heroId).Elements; }
        public Elements GetHeroElements(HeroDataId heroDataId) { return conf.heroes[heroDataId].Elements; }

        public int GetHeroCost(HeroId heroId) { return GetHero(heroId).Cost; }

        public int GetHeroMaxLevel(HeroId heroId) { return GetHero(heroId).GetMaxLevel(); }
        public int GetHeroMaxLevel(HeroId heroId, int star) { return GetHero(heroId).GetMaxLevel(star); }
        
        public bool IsHeroMaxLevel(HeroId heroId) { return GetHero(heroId).IsMaxLevel(); }
        public int GetHeroFusionExp(HeroId heroId) { return GetHero(heroId).GetFusionExp(); }

        public int GetHeroEvolveCost(HeroId heroId) { return GetHero(heroId).EvolveCost; }

        public int GetHeroSellPrice(HeroId heroId) { return GetHero(heroId).SellPrice; }

        public AbilityData GetHeroComboAbility(HeroId heroId, string comboName) { return conf.abilities[GetHero(heroId).GetComboAbilityId(comboName)]; }
        /// <summary>
        /// Returns null instead of throwing when the combo ability id is not configured. The log
        /// line is skipped for an empty id.
        /// </summary>
        public AbilityData GetHeroComboAbility(HeroId heroId) {
            AbilityData ab;
            var id = GetHero(heroId).GetComboAbilityId();
            if (conf.abilities.TryGetValue(id, out ab))
                return ab;

            if(!id.IsEmpty())
            SelviTorGame.Log("Couldn't find combo ability '{0}' for hero '{1}'",id,GetHeroDataId(heroId));
            return null;
        }

        public SkillData GetLeaderSkill(HeroId heroId) { return conf.skills[GetHeroData(heroId).LeaderSkill]; }

        public bool HeroIsNew(HeroId heroId) { return GetHero(heroId).IsNew; }
        public void SetHeroIsNew(HeroId heroId, bool isNew) { GetHero(heroId).IsNew = isNew; }

        #region Monsters
        internal MonsterData GetMonsterData(MonsterDataId monsterDataId) { return conf.monsters[monsterDataId]; }

        public string GetMonsterName(MonsterDataId monsterDataId) { return GetMonsterData(monsterDataId).Name; }
        public int GetMonsterLevel(MonsterDataId monsterDataId) { return GetMonsterData(monsterDataId).Level; }
        public int GetMonsterStars(MonsterDataId monsterDataId) { return GetMonsterData(monsterDataId).Stars; }
        public Elements GetMonsterElements(MonsterDataId monsterDataId) { return GetMonsterData(monsterDataId).Elements; }
        public HeroDataId GetMonsterPortraitId(MonsterDataId monsterDataId) { return GetMonsterData(monsterDataId).PortraitId; }
        public HeroDataId GetMonsterCaptureId(MonsterDataId monsterDataId) { return GetMonsterData(monsterDataId).CaptureId; }
        public int GetMonsterCaptureChance(MonsterDataId monsterDataId) { return GetMonsterData(monsterDataId).ChanceToCapture; }
        public MonsterType GetMonsterType(MonsterDataId monsterDataId) { return GetMonsterData(monsterDataId).Type; }
        public Traits GetMonsterTraits(MonsterDataId monsterDataId) { return GetMonsterData(monsterDataId).Traits; }

        #endregion

        public RuneSetData GetRuneSetData(RuneSetDataId runeSetId) { return conf.runeSets[runeSetId]; }

        #endregion

        #region ICollectionMetaAdvanced

        /// <summary>
        /// Looks up the shop entry named SummonHero plus the summon type, so a type that prints as
        /// X uses SummonHeroX. A gem cost wins over gold and gold over honor, and HonorCost is
        /// returned even when it is zero. -1 means there is no such shop entry.
        /// </summary>
        public int GetSummonCost(SummonType summonType) {
            var shopId = (ShopDataId)Str.Format("SummonHero{0}", summonType);
            ShopData shopData;
            if (conf.shop.TryGetValue(shopId, out shopData)) {
                if (shopData.GemCost > 0) return shopData.GemCost;
                if (shopData.GoldCost > 0) return shopData.GoldCost;
                return shopData.HonorCost;
            }
            return -1;
        }

        #endregion

        #region CombatMetaEngine
        /// <summary>
        /// Counts own slots only, because Party excludes the reinforcement slot.
        /// </summary>
        public int TotalHealth {
            get {
                var res = 0;
                foreach (var heroId in Party) {
                    if (heroId.IsEmpty()) continue;
                    res += GetHero(heroId).Health;
                }
                return res;
            }
        }

        /// <summary>
        /// A hero counts only when its Elements value equals element exactly.
        /// </summary>
        public int GetTotalAttack(Elements element) {
            var res = 0;
            foreach (var heroId in Party) {
                if (heroId.IsEmpty()) continue;
                var hero = GetHero(heroId);
                if (hero.Elements != element) continue;
                res += hero.Attack;
            }

            return res;
        }

        #endregion

        #region Friends

        /// <summary>
        /// Typed view over one friend subtree, filled from a server reply or from
        /// GenerateDummyFriends. status, lastActive, coolDownUntil and collectableHonor fall back
        /// to defaults when a read throws; playerId, name, rank, leaderHeroId and available have no
        /// fallback.
        /// </summary>
        class FriendListEntry : StrTree {

            /// <summary>
            /// Reads the shown properties once while the entry is built, so a getter that throws
            /// does so at construction rather than at a later lookup.
            /// </summary>
            protected FriendListEntry(ByteTreeBuilder bld) : base(bld) {
                var foo_player = playerId;
                var foo_name = name;
                var foo_status = status;
                var foo_collectableHonor = collectableHonor;
                var foo_rank = rank;
                var foo_leaderHeroId = leaderHeroId;
                var foo_avilable = available;
            }

            public String playerId
            {
                get {
                    return GetStringValue("playerId");
                }
            }
            public String name
            {
                get {
                    return GetStringValue("name");
                }
            }
            public FriendStatus status
            {
                get {
                    try {
                        // A status that cannot be read counts as Acquaintance.
                        return (FriendStatus)GetIntValue("status");
                    } catch (Exception) {
                        return FriendStatus.Acquaintance;
                    }
                }
            }
            public long lastActive 
            {
                get {
                    try {
                        return Str.ToLong(GetStringValue("lastActive"));
                    } catch (Exception) {
                        return 0;
                    }
                }
            }
            public long coolDownUntil 
            {
                get {
                    try {
                        return Str.ToLong(GetStringValue("coolDownUntil"));
                    } catch (Exception) {
                        return 0;
                    }
                }
            }
            public int collectableHonor
            {
                get {
                    try {
                        return GetIntValue("collectableHonor");
                    } catch (Exception) {
                        return 0;
                    }
                }
            }

            public int rank
            {
                get {
                    return GetIntValue("rank");
                }
            }
            public HeroId leaderHeroId
            {
                get {
                    return (HeroId)GetStringValue("leaderHeroId");
                }
            }
            public bool available
            {
                get {
                    return GetIntValue("available") != 0;
                }
            }
        }

        /// <summary>
        /// Tree keyed by friend player id, where each child is read as a FriendListEntry.
        /// </summary>
        class FriendList : StrTree {

            /// <summary>
            /// Reads every entry through the indexer, which builds each FriendListEntry and so runs
            /// its property reads during construction.
            /// </summary>
            protected FriendList(ByteTreeBuilder bld) : base(bld) {
                foreach(FriendId key in Keys){
                    var val = this[key];
                }
            }

            /// <summary>
            /// Hides the base indexer, so an unknown id throws InvalidOperationException.
            /// </summary>
            public new FriendListEntry this[FriendId fId] {
                get {
                    if (!ContainsKey((string)(SelvitorId)fId)) throw new InvalidOperationException(Str.Format("id {0} not found in friendlist", fId));
                    return GetTreeValue<FriendListEntry>((string)(SelvitorId)fId);
                }
            }

            /// <summary>
            /// Non-throwing lookup, used by GetFriend before it falls back to the dummy list.
            /// </summary>
            public bool TryGetValue(FriendId fId, out FriendListEntry fle) {
                fle = null;
                if (!ContainsKey((string)(SelvitorId)fId)) return false;
                fle = GetTreeValue<FriendListEntry>((string)(SelvitorId)fId);
                return true;
            }

            public IEnumerable<FriendId> Keys
            {
                get
                {
                    foreach ( string k in base.Keys )
                    {
                        yield return (FriendId)k;
                    }
                }
            }

        }

        /// <summary>
        /// Both lists start empty. Every change replaces the whole field with a new tree from
        /// ReplaceKey, cast back to FriendList.
        /// </summary>
        FriendList friendList = SelviTor.Utility.ByteTreeBase.Cast<FriendList>(StrTree.Empty);
        FriendList dummyFriendList = SelviTor.Utility.ByteTreeBase.Cast<FriendList>(StrTree.Empty);
        List<string> usedFriends = new List<string>();

        /// <summary>
        /// Endpoint for login, player creation and every friend request.
        /// </summary>
        String serverPath = "https://backend.example/eocserver";

        /// <summary>
        /// Needs a leader in Party's first slot; with none it sends nothing. The request sends
        /// leaderHeroData as baseId=…,level=…, the same shape UpdateFriendList parses from each
        /// returned entry.
        /// </summary>
        internal void LoadFriends() {
            var leaderId = Party.First();
            if (leaderId.IsEmpty()) return;
            var hero = GetHero(leaderId);

            game.MakeRequest<FriendListHttpResponseAction>(serverPath,
                "action", "friendList",
                "playerId", (string)Player.Id,
                "name", Player.Name,
                "rank", String.Empty + Player.Level,
                "leaderHeroData", Str.Format( "baseId={0},level={1}",hero.HeroData.Id, hero.Level)
                );
        }

        /// <summary>
        /// Reports use of every friend whose leader hero is the current reinforcement, then
        /// requests a fresh list.
        /// </summary>
        internal void DungeonEntered(DungeonId dungeonId) {
            var partyFriend = PartyFriend;
            foreach (var fId in friendList.Keys) {
                if ((SelvitorId)GetFriend(fId).leaderHeroId == (SelvitorId)partyFriend)
                    UseFriend(fId);
            }
            LoadFriends();
        }

        /// <summary>
        /// The reply must contain playerid within its first 50 characters, ignoring case. Otherwise
        /// the old list is kept and a warning is logged. FriendListUpdatedEvent is yielded in both
        /// cases.
        /// </summary>
        IEnumerator<GameEvent> UpdateFriendList(FriendListHttpResponseAction act) {
            if (!act.text.Substring(0, Math.Min(50, act.text.Length)).ToLowerInvariant().Contains("playerid")) {
                SelviTorGame.LogWarning("error while fetching friends from {0}", act.url);
            } else {
                
                var reader = new StringReader(act.text);
                // The list is rebuilt from scratch, so friends missing from the reply disappear
                // from it.
                friendList = SelviTor.Utility.ByteTreeBase.Cast<FriendList>(StrTree.Empty);
                // Reads at most 20 blocks separated by blank lines, one per friend. The end of the
                // text reads as an empty line, so a spent reader gives an empty block, which ends
                // the loop.
                for (var i = 0; i < 20; ++i) {
                    StrTree content = StrTree.Empty;
                    string line;
                    while (null != (line = (reader.ReadLine() ?? string.Empty).Trim())) {
                        if (line.Length == 0) break;
                        content = content.Union(line);
                    }

                    if (content.Count() > 0) {
                        try {
                            if (content.Subtree("leaderHeroData").Count() > 0) {
                                string[] align = content.GetStringValue("leaderHeroData").Split(',');
                                if (align.Length >= 2) {
                                    // 7 and 6 are the lengths of the "baseId=" and "level="
                                    // prefixes. Example: "baseId=Knight,level=12" splits into
                                    // "baseId=Knight" and "level=12", giving base id Knight and
                                    // level 12.
                                    HeroDataId baseId = (HeroDataId)align[0].Substring(7);
                                    int level = Str.ToInt(align[1].Substring(6));

                                    // A hero is built at that level with the next random seed, and
                                    // its Id is stored in the entry as leaderHeroId.
                                    var heroData = new Hero(conf, baseId, this, level, random.Next());

                                    content = content.Union("leaderHeroId=" + (string)heroData.Id);
                                }
                            }

                            // Entries are keyed by the value of their playerId line.
                            friendList = SelviTor.Utility.ByteTreeBase.Cast<FriendList>(
                                friendList.ReplaceKey(content.Subtree("playerId").First(), content));
                        } catch (Exception e) {
                            // A failing entry is logged with its innermost exception and skipped,
                            // and parsing goes on with the next block.
                            Exception innermostEx = e;
                            while (innermostEx.InnerException != null) innermostEx = innermostEx.InnerException;
                            SelviTorGame.LogError("got {0}: {1} while parsing friendlist entry {2}\n\n{3}", innermostEx.GetType().ToString(), innermostEx.Message, content.Aggregate(string.Empty, (a, b) => a + "\n" + b), innermostEx.StackTrace);
                        }
                    } else break;
                }

                UpdateAcquaintanceAvailability();
            }
            yield return new FriendListUpdatedEvent();
        }

        public IEnumerable<FriendId> FriendIds { get { return friendList.Keys; } }

        /// <summary>
        /// Offers friends and acquaintances, ranked as available friends, then available
        /// acquaintances, then unavailable ones; OrderBy keeps the list order within a rank. With
        /// no candidate it falls back to the generated dummy helpers.
        /// </summary>
        public IEnumerable<FriendId> ReinforcementFriendIds {
            get {
                var fl = friendList;

                var res = fl.Keys.Where(e => fl[e].status == FriendStatus.Friend || fl[e].status == FriendStatus.Acquaintance)
                    .OrderBy(e => fl[e].available ? ( fl[e].status == FriendStatus.Friend ? 0 : 1) : 2 );
                if (res.Count() > 0)
                    return res;

                return DummyReinforcementIds;
            }
        }
        
        public IEnumerable<FriendId> DummyReinforcementIds { get { return dummyFriendList.Keys; } }


        /// <summary>
        /// Looks in the real list first and then the dummy list, so the accessors below also work
        /// for dummies. An id found in neither throws InvalidOperationException from the FriendList
        /// indexer.
        /// </summary>
        FriendListEntry GetFriend(FriendId friendId) {
            FriendListEntry result;
            if (friendList.TryGetValue((FriendId)friendId, out result)) return result;
            return dummyFriendList[friendId];
        }

        public string GetFriendName(FriendId friendId) {
            return GetFriend(friendId).name;
        }
        public int GetFriendRank(FriendId friendId) {
            return GetFriend(friendId).rank;
        }

	    public HeroId GetFriendLeaderHeroId(FriendId friendId) {
            return GetFriend(friendId).leaderHeroId;
        }

        public bool GetFriendAvailability(FriendId friendId){
            return GetFriend(friendId).available;
        }
        /// <summary>
        /// 0 while the friend is available. Otherwise it gives the whole seconds until
        /// coolDownUntil on the synced clock, clamped at 0. Example: coolDownUntil 90000 and synced
        /// time 30500 leave 59500 ms, reported as 59.
        /// </summary>
        public int GetFriendCoolDownSeconds(FriendId friendId) {
		    return GetFriend(friendId).available ? 0 : (int) (Math.Max( GetFriend(friendId).coolDownUntil - GetSyncedTime(), 0 ) / 1000);
	    }
        /// <summary>
        /// Whole seconds since lastActive on the synced clock, clamped at 0. A lastActive that
        /// cannot be read counts as 0.
        /// </summary>
        public int GetLastActiveSeconds(FriendId friendId) {
            return (int)(Math.Max(GetSyncedTime() - GetFriend(friendId).lastActive, 0) / 1000);
        }
        public FriendStatus GetFriendStatus(FriendId friendId) {
            return GetFriend(friendId).status;
        }
        public int GetFriendCollectableHonorPoints(FriendId friendId) {
		    return GetFriend(friendId).collectableHonor;
	    }
        public int GetMaxFriends() {
            return Player.CurrentPlayerProgressionData.MaxFriendCount;
        }
        /// <summary>
        /// Counts status Friend only, whereas CanInviteFriends also counts pending invites against
        /// the same cap.
        /// </summary>
        public int GetFriendCount() {
            return FriendIds.Count( f=> GetFriendStatus(f) == FriendStatus.Friend  );
        }
        public bool CanInviteFriends() {
            return friendList.Keys.Count(id => friendList[id].status == FriendStatus.Friend 
                                            || friendList[id].status == FriendStatus.Invited) < GetMaxFriends();
        }


        /// <summary>
        /// Sends the request and marks the entry Invited straight away, without waiting for a
        /// reply. An id not in the real list is still sent but left unchanged here.
        /// </summary>
        public void InviteFriend(FriendId friendId) {
            game.MakeRequest<HttpResponseAction>(serverPath,
                "action", "inviteFriend",
                "playerId", (string)Player.Id,
                "friendId", (string)friendId
                );

            if (friendList.ContainsKey((string)(SelvitorId)friendId))
                friendList = SelviTor.Utility.ByteTreeBase.Cast<FriendList>(
                    friendList.ReplaceKey((string)(SelvitorId)friendId, friendList[friendId].ReplaceKey("status", ((int)FriendStatus.Invited).ToString())));
        }

        /// <summary>
        /// Nothing is removed until the player confirms; the callback then calls RemoveFriend and
        /// posts FriendRemovedEvent.
        /// </summary>
        private IEnumerator<GameEvent> HandleRemoveFriend(RemoveFriendAction action) {

            var description = new[] { GetFriendName(action.FriendId)};

            var calls = new UnityAction[]{
                delegate {
                    RemoveFriend(action.FriendId);
                    Events.Post(new FriendRemovedEvent { FriendId = action.FriendId }, false);
                }
            };

            yield return new InfoEvent {
                NotificationId = (NotificationDataId)"Friends.Remove",
                DescriptionVariables = description,
                Calls = calls
            };
        }

        /// <summary>
        /// Demotes the entry to Acquaintance instead of deleting it, so it stays among the
        /// reinforcement candidates. The id must be in friendList, or the indexer throws.
        /// </summary>
        public void RemoveFriend(FriendId friendId) {
            game.MakeRequest<HttpResponseAction>(serverPath,
                "action", "removeFriend",
                "playerId", (string)Player.Id,
                "friendId", (string)friendId
                );

            friendList = SelviTor.Utility.ByteTreeBase.Cast<FriendList>(
                friendList.ReplaceKey((string)(SelvitorId)friendId, friendList[friendId].ReplaceKey("status", ((int)FriendStatus.Acquaintance).ToString())));
        }

        /// <summary>
        /// Marks the entry Friend straight away. As with RemoveFriend, the id must be in
        /// friendList.
        /// </summary>
        public void AcceptFriend(FriendId friendId) {
            game.MakeRequest<HttpResponseAction>(serverPath,
                "action", "acceptFriend",
                "playerId", (string)Player.Id,
                "friendId", (string)friendId
                );
            
            friendList = SelviTor.Utility.ByteTreeBase.Cast<FriendList>(
                friendList.ReplaceKey((string)(SelvitorId)friendId, friendList[friendId].ReplaceKey("status", ((int)FriendStatus.Friend).ToString())));
        }          

        /// <summary>
        /// Reads the collectable amount before zeroing it, and credits the player with that stored
        /// value rather than anything from the server reply.
        /// </summary>
        public void CollectHonorPoints(FriendId friendId) {
            game.MakeRequest<HttpResponseAction>(serverPath,
                "action", "collectHonor",
                "playerId", (string)Player.Id,
                "friendId", (string)friendId
                );

            var collectableHP = GetFriendCollectableHonorPoints(friendId);

            Player.GiveHonor(collectableHP);
            
            friendList = SelviTor.Utility.ByteTreeBase.Cast<FriendList>(
                friendList.ReplaceKey((string)(SelvitorId)friendId, friendList[friendId].ReplaceKey("collectableHonor", "0")));
        }

        public void CollectAllHonorPoints() {
            foreach (var fId in FriendIds)
                CollectHonorPoints(fId);
        }

        /// <summary>
        /// Orders entries by lastActive, newest first, and marks the five most recently active
        /// acquaintances available and the rest unavailable; other statuses are left untouched.
        /// Example: acquaintances with lastActive 9, 7, 5, 3, 2 and 1 leave the one at 1
        /// unavailable.
        /// </summary>
        public void UpdateAcquaintanceAvailability() {
            var i = 0;
            foreach (var f in friendList.Keys.OrderBy(fid => -friendList[fid].lastActive)) {
                if (friendList[f].status == FriendStatus.Acquaintance) {
                    friendList = SelviTor.Utility.ByteTreeBase.Cast<FriendList>(
                        friendList.ReplaceKey((string)(SelvitorId)f, friendList[f].
                        ReplaceKey("available", i < 5 ? "1" : "0")));

                    ++i;
                }
            }
        }

        /// <summary>
        /// Sets status and available to 0, then recomputes acquaintance availability over the
        /// changed list.
        /// </summary>
        public void UseFriend(FriendId friendId) {
            game.MakeRequest<HttpResponseAction>(serverPath,
                 "action", "useFriend",
                 "playerId", (string)Player.Id,
                 "friendId", (string)friendId
                 );
            
            friendList = SelviTor.Utility.ByteTreeBase.Cast<FriendList>(
                friendList.ReplaceKey((string)(SelvitorId)friendId, friendList[friendId].ReplaceKey("status", "0")));
            friendList = SelviTor.Utility.ByteTreeBase.Cast<FriendList>(
                friendList.ReplaceKey((string)(SelvitorId)friendId, friendList[friendId].ReplaceKey("available", "0")));
                

            UpdateAcquaintanceAvailability();
        }

        /// <summary>
        /// Replaces the dummy list with one helper per configured hero id, keyed dummy0, dummy1 and
        /// so on in list order. Each is named Unknown, has rank 1, is available and leads with a
        /// level 1 hero built with the next random seed.
        /// </summary>
        internal void GenerateDummyFriends() {
            dummyFriendList = SelviTor.Utility.ByteTreeBase.Cast<FriendList>(StrTree.Empty);

            IEnumerable<HeroDataId> heroes = conf.globals.DummyReinforcementHeroIds;

            int i = 0;
            foreach (HeroDataId hero in heroes) {
                StrTree tree = StrTree.Empty;
                tree = tree.Union("playerId=dummy" + i);
                tree = tree.Union("name=Unknown");
                tree = tree.Union("rank=" + 1);
                tree = tree.Union("available=" + 1);

                var heroData = new Hero(conf, hero, this, 1, random.Next());

                tree = tree.Union("leaderHeroId=" + (string)heroData.Id);
                

                dummyFriendList = SelviTor.Utility.ByteTreeBase.Cast<FriendList>(
                    dummyFriendList.ReplaceKey(tree.Subtree("playerId").First(), tree));

                ++i;
            }
        }

        /// <summary>
        /// Checks the dummy list only, so a real friend id returns false.
        /// </summary>
        public bool IsDummy(FriendId friendId) {
            if (dummyFriendList.ContainsKey(((string)(SelvitorId)friendId))) return true;
            return false;
        }

        #endregion

        /// <summary>
        /// Only indices 0 to 2 have descriptions; any other index logs an error and returns
        /// "Error".
        /// </summary>
        public string GetInitialHeroSelectionDescription(int index) {
            switch (index) {
                case 0: return conf.tutorialGlobals.HeroSelectionDescription1;
                case 1: return conf.tutorialGlobals.HeroSelectionDescription2;
                case 2: return conf.tutorialGlobals.HeroSelectionDescription3;
                default:
                    SelviTorGame.LogError("Invalid index '{0}' for initial hero selection description", index);
                    return "Error";
            }
        }

        #region IInventoryMetaEngine
        /// <summary>
        /// Player.Items can hold repeats, so the result is the number of matching entries.
        /// </summary>
        public int GetItemCount(ItemDataId itemDataId)
        {
            return Player.Items.Where(i => (SelvitorId)i == (SelvitorId)itemDataId).Count();
        }

        /// <summary>
        /// EquippedItems and EquippedItemCounts are read as parallel sequences. The count at the
        /// position of the first matching item is returned, or 0 when nothing matches. Example:
        /// items [A, B] with counts [3, 1] give 1 for B.
        /// </summary>
        public int GetEquippedItemCount(ItemDataId itemDataId)
        {
            var equippedItems = Player.EquippedItems.ToArray();
            for(int j = 0; j < equippedItems.Length; j++)
            {
                if((SelvitorId)equippedItems[j] == (SelvitorId)itemDataId)
                {
                    return Player.EquippedItemCounts.ToArray()[j];
                }
            }
            return 0;
        }

        public IEnumerable<ItemDataId> ItemIds { get { return Player.Items; } }
        /// <summary>
        /// Same items as ItemIds with repeats removed.
        /// </summary>
        public IEnumerable<ItemDataId> ItemIdsUnique { get { return Player.Items.Distinct(); } }
        public IEnumerable<ItemDataId> EquippedItemIds { get { return Player.EquippedItems; } }
        #endregion
        #region IEvolutionMetaEngine
        public int EvolveMaterialsOwned(HeroId heroId, HeroDataId materialId)
        {
            return EvolutionEngine.EvolveMaterialsOwned(heroId, materialId);
        }
        #endregion
        #region IDungeonMetaEngine
        /// <summary>
        /// Dungeon queries are passed straight to DungeonEngine.
        /// </summary>
        public IArea GetArea(AreaDataId areaId)
        {
            return DungeonEngine.GetArea(areaId);
        }

        public AreaDataId GetCurrentAreaId()
        {
            return DungeonEngine.GetCurrentAreaId();
        }

        public AreaDataId GetCurrentAreaId(WorldDataId worldId)
        {
            return DungeonEngine.GetCurrentAreaId(worldId);
        }

        public IDungeon GetDungeon(DungeonId dungeonId)
        {
            return DungeonEngine.GetDungeon(dungeonId);
        }

        public DungeonData CurrentDungeonData { get { return DungeonEngine.CurrentDungeon; } }

        public DungeonId GetCurrentDungeonId()
        {
            return DungeonEngine.GetCurrentDungeonId();
        }

        public DungeonId GetCurrentDungeonId(AreaDataId areaId)
        {
            return DungeonEngine.GetCurrentDungeonId(areaId);
        }
        #endregion

        #region Achievements
        /// <summary>
        /// Achievement getters read AchievementEngine's data for the given id.
        /// </summary>
        public IEnumerable<AchievementDataId> GetAllAchievements { get { return AchievementEngine.GetAllAchievements;}}
        public IEnumerable<AchievementDataId> GetAchievementsInProgress(AchievementType type, string poolId = "") {
            return AchievementEngine.GetAchievementsInProgress(type, poolId); 
        }
        public string[] GetAchievementSlots { get { return AchievementEngine.GetAchievementSlots; } }
        /// <summary>
        /// Reads the achievement in the given daily slot.
        /// </summary>
        public AchievementDataId GetAchievementInSlot(int slot) {
            return AchievementEngine.GetAchievementInDailySlot(slot); 
        }
        public string GetAchievementName(AchievementDataId achievementDataId) {
            return AchievementEngine.GetAchievementData(achievementDataId).Name;
        }
        public string GetAchievementDescription(AchievementDataId achievementDataId) {
            return AchievementEngine.GetAchievementData(achievementDataId).Description;
        }
        public int GetAchievementGoal(AchievementDataId achievementDataId) {
            return AchievementEngine.GetAchievementData(achievementDataId).Goal;
        }
        public int GetAchievementMinRank(AchievementDataId achievementDataId) {
            return AchievementEngine.GetAchievementData(achievementDataId).MinRank;
        }
        public AchievementType GetAchievementType(AchievementDataId achievementDataId) {
            return AchievementEngine.GetAchievementData(achievementDataId).Type;
        }
        public bool GetAchievementInDungeon(AchievementDataId achievementDataId) {
            return AchievementEngine.GetAchievementData(achievementDataId).InDungeon;
        }
        public DungeonId[] GetAchievementDungeonIds(AchievementDataId achievementDataId) {
            return AchievementEngine.GetAchievementData(achievementDataId).DungeonIds;
        }
        public int GetAchievementGoldReward(AchievementDataId achievementDataId) {
            return AchievementEngine.GetAchievementData(achievementDataId).GoldReward;
        }
        public int GetAchievementGemReward(AchievementDataId achievementDataId) {
            return AchievementEngine.GetAchievementData(achievementDataId).GemReward;
        }
        public int GetAchievementExperienceReward(AchievementDataId achievementDataId) {
            return AchievementEngine.GetAchievementData(achievementDataId).ExperienceReward;
        }
        public int GetAchievementHonorReward(AchievementDataId achievementDataId) {
            return AchievementEngine.GetAchievementData(achievementDataId).HonorReward;
        }
        public int GetAchievementSummonReward(AchievementDataId achievementDataId) {
            return AchievementEngine.GetAchievementData(achievementDataId).SummonReward;
        }
        public int GetAchievementRareSummonReward(AchievementDataId achievementDataId) {
            return AchievementEngine.GetAchievementData(achievementDataId).RareSummonReward;
        }
        public HeroDataId GetAchievementHeroReward(AchievementDataId achievementDataId) {
            return AchievementEngine.GetAchievementData(achievementDataId).HeroReward;
        }
        public AchievementStage GetAchievementStage(AchievementDataId achievementDataId) {
            return AchievementEngine.GetAchievementStage(achievementDataId); 
        }
        public int GetAchievementProgression(AchievementDataId achievementDataId) {
            return AchievementEngine.GetAchievementProgression(achievementDataId); 
        }
        #endregion

        #region Events

        /// <summary>
        /// Event getters are passed straight to EventEngine.
        /// </summary>
        public bool EventsAvailable { get { return EventEngine.EventsAvailable; } }
        public IEnumerable<EventDataId> GetActiveEvents { get { return EventEngine.GetActiveEvents; } }
        public string GetEventName(EventDataId eventDataId) {
            return EventEngine.GetEventData(eventDataId).Name;
        }
        public string GetEventDescription(EventDataId eventDataId) {
            return EventEngine.GetEventData(eventDataId).Description;
        }
        public DungeonId[] GetEventDungeonIds(EventDataId eventDataId) {
            return EventEngine.GetEventData(eventDataId).DungeonIds;
        }
        public string GetEventIllustrationId(EventDataId eventDataId) {
            return EventEngine.GetEventData(eventDataId).IllustrationId;
        }
        public EventButtonLayout GetEventLayout(EventDataId eventDataId) {
            return EventEngine.GetEventData(eventDataId).Layout;
        }
        #endregion

        #region Type Registrations
        /// <summary>
        /// Only lookups made through the IDictionary interface reach this indexer; the class
        /// indexer inherited from Dictionary still throws without logging.
        /// </summary>
        internal class HeroDict : Dictionary<HeroId, Hero>, IDictionary<HeroId, Hero> {
            Hero IDictionary<HeroId, Hero>.this[HeroId id] { 
                get {
                    try {
                        // On a missing id, every stored key is logged with its position before
                        // KeyNotFoundException is thrown.
                        return base[id];
                    } catch {

                        var msg = Str.Format("Hero with id '{0}' not found", id);
                        SelviTorGame.LogWarning("{0}, listing keys...", msg);
                        var i = 0;
                        foreach (var heroId in Keys) {
                            SelviTorGame.LogWarning("HeroId: {0} at index {1}", heroId, i);
                            ++i;
                        }

                        throw new KeyNotFoundException(Str.Format("{0}, logged all found IDs above", msg));
                    }
                }
                // Assignment goes straight to the base dictionary and adds or replaces the entry.
                set { base[id] = value; }
            } 
        } 
        #endregion
    }
}
