/*
 * Holds one player's profile, currencies, gem mine, runes, rune shards and items, and mirrors them
 * into flat key/value save data under keys prefixed with the player id. The constructor loads
 * everything through LoadPlayer. After that, most Give/TryConsume/Remove methods change one value
 * in memory and write that key straight back, while SavePlayer rewrites the whole state. The
 * game's energy and gem tickers drive PassEnergyTicks and PassGemMineTicks, which each yield at
 * most one change event. Level-ups, spending and dungeon rewards also feed fixed achievement ids
 * in the metagame's achievement engine.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Config = SelviTor.Engine.Config;
using SelviTor.Engine.Messages;
using SelviTor.Utility;

namespace SelviTor.Engine.Impl
{
    internal class Player : IPlayer
    {
        private readonly SelviTorGame game;
        private readonly SelviTorConfig conf;

        /// <summary>
        /// Level-to-row table taken from the config and indexed by the current Level, so a level
        /// with no row makes every CurrentPlayerProgressionData read throw KeyNotFoundException.
        /// </summary>
        private Dictionary<int, Config.PlayerLevelProgressionData> playerLevelProgressionData;
        /// <summary>
        /// Parallel to equippedItemCounts: slot i holds the item in equippedItems[i] and its stack
        /// size in equippedItemCounts[i]; an empty slot holds ItemDataId.Empty with count 0.
        /// </summary>
        private ItemDataId[] equippedItems;
        private int[] equippedItemCounts;
        /// <summary>
        /// Seed source for runes and shards rebuilt during loading; each loaded rune or shard draws
        /// one value with Next().
        /// </summary>
        public IRandomState random;
        /// <summary>
        /// Save keys for runes, shards and items are their positions in these lists, so list order
        /// is part of the saved format.
        /// </summary>
        private List<IRune> runes = new List<IRune>();
        private List<IRuneShard> runeShards = new List<IRuneShard>();
        private List<ItemDataId> items = new List<ItemDataId>();

        /// <summary>
        /// Fields are set in an order that loading depends on: the equip arrays must exist before
        /// LoadItems writes into them, random before LoadRune and LoadRuneShard draw from it, and
        /// the progression table before any CurrentPlayerProgressionData read.
        /// InstanceSaveData.LoadAll runs before LoadPlayer.
        /// </summary>
        internal Player(SelviTorGame game, SelviTorConfig c, PlayerId id, INoiseVal noise)
        {
            this.Id = id;
            this.conf = c;
            this.game = game;
            this.playerLevelProgressionData = conf.playerLevelProgression;
            // Three slots, all empty at first; LoadItems fills them from save data.
            this.equippedItems = Enumerable.Repeat(ItemDataId.Empty, 3).ToArray();
            this.equippedItemCounts = Enumerable.Repeat(0, 3).ToArray();
            this.InstanceSaveData = new PlayerInstanceSaveData(this);
            this.random = noise.ToRng();
            this.HeroCollection = new HeroCollection(game, conf, this);

            InstanceSaveData.LoadAll();
            LoadPlayer();
        }

        IHeroCollection IPlayer.HeroCollection { get { return HeroCollection; } }

        public PlayerId Id { get; private set; }
        public string Name { get; private set; }
        public int Level { get; private set; }
        private IMetagame metagame { get { return this.game.Metagame; } }
        public Config.PlayerLevelProgressionData GetPlayerLevelProgressionData(int level) { return playerLevelProgressionData[level]; }
        public Config.PlayerLevelProgressionData CurrentPlayerProgressionData { get { return GetPlayerLevelProgressionData(this.Level); } }
        public int Experience { get; private set; }
        public int TotalExperience { get; private set; }
        public int Energy { get; private set; }
        public int Gold { get; private set; }
        public int Honor { get; private set; }
        public int Gems { get; private set; }
        public int FreeRareSummons { get; private set; }
        public int FreeSummons { get; private set; }
        public int GemMineCount { get; private set; }
        /// <summary>
        /// Three slots of capacity with one gem per tick, so three ticks fill an empty mine.
        /// </summary>
        public int GemMineMax { get { return 3; } }
        private int gemMineGain { get { return 1; } }
        /// <summary>
        /// Gap to the gem ticker's next tick as whole seconds, clamped at 0 so an overdue tick
        /// reads as 0 rather than negative.
        /// </summary>
        public int SecondsToNextGemMineGain { get { return Math.Max((int)(this.game.gemMineTicker.NextTickTime - Ticker.GetSecondsSinceEpoch()), 0); } }
        /// <summary>
        /// Counts the tick now running plus one full tick rate for each further gem still missing.
        /// With the mine at 1 of 3, a rate of 600 and 120 seconds to the next tick: (3-1-1)*600 +
        /// 120 = 720. At 3 of 3 the first term clamps to 0 and only the seconds to the next tick
        /// remain.
        /// </summary>
        public int SecondsToGemsFull { get { return Math.Max(0, (GemMineMax-this.GemMineCount-1)*this.game.GemMineTickRate) + SecondsToNextGemMineGain; } }

        /// <summary>
        /// Moves the whole stored mine count into Gems, empties the mine and returns the amount
        /// moved, which is 0 for an empty mine.
        /// </summary>
        internal int CollectGemMine()
        {
            int amttogive = GemMineCount;
            GiveGems(amttogive);
            GemMineCount = 0;
            // Only a collection from a full mine calls Reset on the gem ticker; a partial
            // collection leaves the ticker untouched.
            if (amttogive >= GemMineMax) { this.game.gemMineTicker.Reset(); }
            // The emptied count and the ticker's last tick time are saved together, because
            // LoadPlayer rebuilds the gem ticker from that saved time.
            SavePlayerData<int>("GemMineCount", GemMineCount);
            EngineUtils.SaveData<string>("GemMineTicker.SecondsAtLastTick", this.game.gemMineTicker.GetSecondsAtLastTick.ToString());
            return amttogive;
        }
        public int SecondsToNextEnergyGain { get { return Math.Max((int)(this.game.gameTicker.NextTickTime - Ticker.GetSecondsSinceEpoch()), 0); } }
        /// <summary>
        /// Remaining whole energies times SECONDS_PER_ENERGY plus the running tick. With MaxEnergy
        /// 30, Energy 27, 300 seconds per energy and 100 seconds to the next tick: 2*300 + 100 =
        /// 700. At or above MaxEnergy the first term clamps to 0.
        /// </summary>
        public int SecondsToEnergyFull { get { return Math.Max(0, (this.CurrentPlayerProgressionData.MaxEnergy - this.Energy - 1)) * SelviTorGame.SECONDS_PER_ENERGY + SecondsToNextEnergyGain; } }
        internal HeroCollection HeroCollection { get; private set; }
        internal PlayerInstanceSaveData InstanceSaveData { get; private set; }
        /// <summary>
        /// These return the backing list and arrays themselves rather than copies, so callers see
        /// later changes.
        /// </summary>
        public IEnumerable<IRune> Runes { get { return this.runes; } }
        public IEnumerable<IRuneShard> RuneShards { get { return this.runeShards; } }
        public IEnumerable<ItemDataId> Items { get { return this.items; } }
        public IEnumerable<ItemDataId> EquippedItems { get { return this.equippedItems; } }
        public IEnumerable<int> EquippedItemCounts { get { return this.equippedItemCounts; } }

        public bool TryGetInstanceSaveIntDataTodoIsThisReallySomethingForTheClient(string n, out int v) { return InstanceSaveData.TryGetIntData(n, out v); }

        /// <summary>
        /// Writes the starting save record for a new id before any Player object exists; the
        /// constructor's LoadPlayer then reads these keys. Energy starts full at level 1's
        /// MaxEnergy, and the id is also stored under the unprefixed key PlayerId.
        /// </summary>
        internal static void CreateNewPlayer(PlayerId id, SelviTorGame game, SelviTorConfig conf)
        {
            EngineUtils.SaveData<string>("PlayerId", (string)(SelvitorId)id);
            SavePlayerData(id, "Name", "Jack Black");
            SavePlayerData(id, "Level", 1);
            SavePlayerData(id, "Experience", 0);
            SavePlayerData(id, "TotalExperience", 0);
            SavePlayerData(id, "Energy", conf.playerLevelProgression[1].MaxEnergy);
            SavePlayerData(id, "Gold", 0);
            SavePlayerData(id, "Honor", 0);
            SavePlayerData(id, "Gems", 0);
            SavePlayerData(id, "FreeRareSummons", 0);
            SavePlayerData(id, "FreeSummons", 0);
            SavePlayerData(id, "GemMineCount", 0);
        }

        /// <summary>
        /// Adds one energy per tick, capped at MaxEnergy or at the current Energy if that is
        /// already higher, so an overfilled bar is kept but never grows. Example: MaxEnergy 30,
        /// Energy 28 and 5 ticks give min(33, 30) = 30 with an event reporting EnergyGiven 2; at
        /// Energy 35 it stays 35 and nothing is yielded. As an iterator, nothing changes until the
        /// caller enumerates it.
        /// </summary>
        internal IEnumerator<GameEvent> PassEnergyTicks(int ticks)
        {
            var oldenergy = Energy;
            this.Energy = Math.Min(this.Energy + ticks, Math.Max(this.Energy, CurrentPlayerProgressionData.MaxEnergy));
            if (this.Energy != oldenergy)
                yield return new PlayerEnergyChangedEvent()
                    {
                        NewEnergy = this.Energy,
                        EnergyGiven = this.Energy - oldenergy
                    };
        }

        /// <summary>
        /// Below the metagame's gem mine unlock rank the ticks are dropped and the count does not
        /// change. Otherwise it adds gemMineGain per tick up to GemMineMax: from 1 with 5 ticks,
        /// min(6, 3) = 3 and the event reports GemsGiven 2. Like PassEnergyTicks, it runs only when
        /// enumerated.
        /// </summary>
        internal IEnumerator<GameEvent> PassGemMineTicks(int ticks)
        {
            if (Level < metagame.GetGemMineUnlockRank()) { yield break; }
            var oldGemWellCount = this.GemMineCount;
            this.GemMineCount = Math.Min(this.GemMineCount + ticks*gemMineGain, GemMineMax);
            if (GemMineCount != oldGemWellCount)
                yield return new GemMineChangedEvent()
                    {
                        Gems = GemMineCount,
                        GemsGiven = GemMineCount - oldGemWellCount
                    };
        }

        /// <summary>
        /// Resets progress and currencies to a fresh level 1 with full energy and persists
        /// everything through SavePlayer. Name, GemMineCount and the inventory are not reset and
        /// are saved as they stand. Only the first Guardian achievement is set to the level here,
        /// whereas LoadPlayer sets all four.
        /// </summary>
        public void Initialize()
        {
            this.Level = 1;
            this.Experience = 0;
            this.TotalExperience = 0;
            // Read after Level is set, so MaxEnergy comes from the level 1 row.
            this.Energy = this.CurrentPlayerProgressionData.MaxEnergy;
            this.Gold = 0;
            this.Honor = 0;
            this.Gems = 0;
            this.FreeRareSummons = 0;
            this.FreeSummons = 0;

            SavePlayer();
            this.game.metagame.AchievementEngine.SetAchievementProgression((AchievementDataId)"Guardian01", this.Level);
        }

        public void Initialize(string name)
        {
            // The name is set first so the SavePlayer inside Initialize writes it.
            this.Name = name;
            Initialize();
        }

        public void ChangeName(string name)
        {
            this.Name = name;
            SavePlayerData<string>("Name", this.Name);
        }

        /// <summary>
        /// Full rewrite of the player's state: the scalar fields, a UTC timestamp, the hero
        /// collection, the instance data, the inventory, and the gem ticker's last tick time under
        /// an unprefixed key.
        /// </summary>
        public void SavePlayer()
        {
            SavePlayerData<string>("Name", this.Name);
            SavePlayerData<int>("Level", this.Level);
            SavePlayerData<int>("Experience", this.Experience);
            SavePlayerData<int>("TotalExperience", this.TotalExperience);
            SavePlayerData<int>("Energy", this.Energy);
            SavePlayerData<int>("Gold", this.Gold);
            SavePlayerData<int>("Honor", this.Honor);
            SavePlayerData<int>("Gems", this.Gems);
            SavePlayerData<int>("FreeRareSummons", this.FreeRareSummons);
            SavePlayerData<int>("FreeSummons", this.FreeSummons);
            SavePlayerData<int>("GemMineCount", this.GemMineCount);
            // Stored as text with DateTime.ToString and read back with DateTime.TryParse in
            // LoadPlayer, which skips the energy ticker by the time elapsed since this save.
            SavePlayerData<string>("DateTime", DateTime.UtcNow.ToString());

            this.HeroCollection.SaveHeroCollection();
            this.InstanceSaveData.SaveAll();
            SaveInventory();

            EngineUtils.SaveData<string>("GemMineTicker.SecondsAtLastTick", this.game.gemMineTicker.GetSecondsAtLastTick.ToString());

        }

        /// <summary>
        /// Every player value lives under "PlayerId" + id + "." + dataKey; for an id abc and
        /// dataKey Gold the key is PlayerIdabc.Gold. The LoadPlayerData helpers build the same
        /// prefix, so save and load must stay in step.
        /// </summary>
        internal static void SavePlayerData<T>(PlayerId id, string dataKey, T data) where T : IConvertible, IComparable
        {
            string key = "PlayerId" + (string)(SelvitorId)id + "." + dataKey;
            EngineUtils.SaveData<T>(key, data);
        }

        internal void SavePlayerData<T>(string dataKey, T data) where T : IConvertible, IComparable
        {
            // Forwards with this player's own Id, so instance callers only name the data key.
            SavePlayerData<T>((PlayerId)this.Id, dataKey, data);
        }

        /// <summary>
        /// Rebuilds in-memory state from save data, with 1 as the default Level and 0 for every
        /// counter, then restores both tickers and the Guardian achievements.
        /// </summary>
        public void LoadPlayer()
        {
            // An empty Id would make every key share one bare prefix, so loading is refused with
            // an exception.
            if (this.Id.IsEmpty()) { throw new InvalidOperationException("Can't load player with empty Id!"); }
            this.Name = LoadPlayerDataString("Name");
            this.Level = LoadPlayerDataInt("Level", 1);
            this.Experience = LoadPlayerDataInt("Experience", 0);
            this.TotalExperience = LoadPlayerDataInt("TotalExperience", 0);
            this.Energy = LoadPlayerDataInt("Energy", 0);
            this.Gold = LoadPlayerDataInt("Gold", 0);
            this.Honor = LoadPlayerDataInt("Honor", 0);
            this.Gems = LoadPlayerDataInt("Gems", 0);
            this.FreeRareSummons = LoadPlayerDataInt("FreeRareSummons", 0);
            this.FreeSummons = LoadPlayerDataInt("FreeSummons", 0);
            this.GemMineCount = LoadPlayerDataInt("GemMineCount", 0);

            // Fills runes, shards and items, and re-equips loaded runes to heroes found in the
            // metagame.
            LoadInventory();
            // The gem ticker is restored from its saved tick time, which already counts the time
            // offline, so the skip below moves only the energy ticker.
            var secLastTick = Str.ToLong(EngineUtils.LoadString("GemMineTicker.SecondsAtLastTick", "0"));
            // A missing tick time loads as 0 and is replaced by the current time, so a first load
            // starts the gem ticker from now rather than from the epoch.
            if (secLastTick == 0) { secLastTick = Ticker.GetSecondsSinceEpoch(); }
            this.game.gemMineTicker = new Ticker(secLastTick, this.game.GemMineTickRate);

            string datetimesTage = LoadPlayerDataString("DateTime");
            DateTime lastSavedTime;
            // An unparsable or missing timestamp is logged and treated as the current time, which
            // gives a zero skip.
            if (!DateTime.TryParse(datetimesTage, out lastSavedTime)) { SelviTorGame.LogWarning("Unable to parse saved DateTime " + datetimesTage + "!"); lastSavedTime = DateTime.UtcNow; }
            var timePassed = DateTime.UtcNow - lastSavedTime;
            // A save made two hours earlier gives Skip(7200); fractional seconds are dropped by
            // the cast to long.
            this.game.gameTicker.Skip((long)timePassed.TotalSeconds);

            // Progress is set to the absolute level on every load, while TryGainLevels adds the
            // number of levels gained as they happen.
            this.game.metagame.AchievementEngine.SetAchievementProgression((AchievementDataId)"Guardian01", this.Level);
            this.game.metagame.AchievementEngine.SetAchievementProgression((AchievementDataId)"Guardian02", this.Level);
            this.game.metagame.AchievementEngine.SetAchievementProgression((AchievementDataId)"Guardian03", this.Level);
            this.game.metagame.AchievementEngine.SetAchievementProgression((AchievementDataId)"Guardian04", this.Level);
        }

        private void LoadCollectedHeroes()
        {
            this.HeroCollection.LoadCollectedHeroes();
        }

        /// <summary>
        /// Each loader reads with the same "PlayerId" + id + "." prefix that SavePlayerData writes;
        /// the overloads with a default pass it through to EngineUtils.
        /// </summary>
        internal string LoadPlayerDataString(string dataKey) { return EngineUtils.LoadString("PlayerId" + (string)(SelvitorId)this.Id + "." + dataKey); }
        internal string LoadPlayerDataString(string dataKey, string defaultValue) { return EngineUtils.LoadString("PlayerId" + (string)(SelvitorId)this.Id + "." + dataKey, defaultValue); }
        internal int LoadPlayerDataInt(string dataKey) { return EngineUtils.LoadInt("PlayerId" + (string)(SelvitorId)this.Id + "." + dataKey); }
        internal int LoadPlayerDataInt(string dataKey, int defaultValue) { return EngineUtils.LoadInt("PlayerId" + (string)(SelvitorId)this.Id + "." + dataKey, defaultValue); }
        internal float LoadPlayerDataFloat(string dataKey) { return EngineUtils.LoadFloat("PlayerId" + (string)(SelvitorId)this.Id + "." + dataKey); }
        internal float LoadPlayerDataFloat(string dataKey, float defaultValue) { return EngineUtils.LoadFloat("PlayerId" + (string)(SelvitorId)this.Id + "." + dataKey, defaultValue); }

        /// <summary>
        /// Adds to both the per-level and lifetime counters and saves them, then runs as many
        /// level-ups as the new experience allows and returns how many happened, or 0.
        /// </summary>
        internal int GiveExperience(int exp)
        {
            this.TotalExperience += exp;
            this.Experience += exp;
            SavePlayerData<int>("Experience", this.Experience);
            SavePlayerData<int>("TotalExperience", this.TotalExperience);
            return TryGainLevels();
        }

        /// <summary>
        /// Loops TryGainLevel until it fails, so one large grant can cross several levels. It then
        /// adds that count to the four Guardian achievements, and does so even when the count is 0.
        /// </summary>
        private int TryGainLevels()
        {
            var i = 0;
            while (TryGainLevel()) { ++i; }
            game.metagame.AchievementEngine.IncreaseAchievementProgression((AchievementDataId)"Guardian01", i);
            game.metagame.AchievementEngine.IncreaseAchievementProgression((AchievementDataId)"Guardian02", i);
            game.metagame.AchievementEngine.IncreaseAchievementProgression((AchievementDataId)"Guardian03", i);
            game.metagame.AchievementEngine.IncreaseAchievementProgression((AchievementDataId)"Guardian04", i);
            return i;
        }

        /// <summary>
        /// The requirement comes from the row of the level being left. At level 1 with Experience
        /// 250, and 100 required at level 1 and 120 at level 2: the first call leaves Level 2 with
        /// 150, the second Level 3 with 30, and the third returns false.
        /// </summary>
        private bool TryGainLevel()
        {
            var newexp = this.Experience - this.CurrentPlayerProgressionData.ExperienceRequired;
            if (newexp >= 0)
            {
                this.Level += 1;
                this.Experience = Math.Max(newexp, 0);
                SavePlayerData<int>("Level", this.Level);
                SavePlayerData<int>("Experience", this.Experience);

                // Reads the row of the new level, since Level was already raised. The gain is
                // added without a cap, so Energy can exceed MaxEnergy, and PassEnergyTicks and
                // GiveEnergy then keep that higher value.
                this.Energy = this.CurrentPlayerProgressionData.LevelUpEnergyGain + this.Energy;
                SavePlayerData<int>("Energy", this.Energy);

                ((Metagame)metagame).EventEngine.RefreshDungeonLocks();
                // Only the level equal to the unlock rank resets the gem ticker; that is the level
                // from which PassGemMineTicks stops dropping ticks.
                if (Level == metagame.GetGemMineUnlockRank()) { game.gemMineTicker.Reset(); }
                return true;
            }
            return false;
        }

        internal void GiveEnergy(int energy)
        {
            // Same cap as PassEnergyTicks: min(Energy + energy, max(Energy, MaxEnergy)). With
            // MaxEnergy 30 and Energy 25, giving 10 yields 30.
            this.Energy = Math.Min(this.Energy + energy, Math.Max(this.Energy, this.CurrentPlayerProgressionData.MaxEnergy));
            SavePlayerData<int>("Energy", this.Energy);
        }

        internal bool TryConsumeEnergy(int amount)
        {
            // When Energy is short it returns false and leaves Energy alone; an amount equal to
            // Energy succeeds and leaves 0.
            if (this.Energy < amount) { return false; }
            this.Energy -= amount;
            return true;
        }

        internal void GiveHonor(int honor)
        {
            this.Honor += honor;
            SavePlayerData<int>("Honor", this.Honor);
        }

        internal void GiveGems(int gems)
        {
            this.Gems += gems;
            SavePlayerData<int>("Gems", this.Gems);
        }

        internal bool TryConsumeGems(int amount)
        {
            // Checked before anything changes, so a failed call has no side effects. On success
            // the amount spent feeds the DailySpender01 to 04 and GemSpender01 to 05 achievements.
            if (this.Gems < amount) { return false; }
            this.Gems -= amount;
            SavePlayerData<int>("Gems", this.Gems);

            game.metagame.AchievementEngine.IncreaseAchievementProgression((AchievementDataId)"DailySpender01", amount);
            game.metagame.AchievementEngine.IncreaseAchievementProgression((AchievementDataId)"DailySpender02", amount);
            game.metagame.AchievementEngine.IncreaseAchievementProgression((AchievementDataId)"DailySpender03", amount);
            game.metagame.AchievementEngine.IncreaseAchievementProgression((AchievementDataId)"DailySpender04", amount);
            game.metagame.AchievementEngine.IncreaseAchievementProgression((AchievementDataId)"GemSpender01", amount);
            game.metagame.AchievementEngine.IncreaseAchievementProgression((AchievementDataId)"GemSpender02", amount);
            game.metagame.AchievementEngine.IncreaseAchievementProgression((AchievementDataId)"GemSpender03", amount);
            game.metagame.AchievementEngine.IncreaseAchievementProgression((AchievementDataId)"GemSpender04", amount);
            game.metagame.AchievementEngine.IncreaseAchievementProgression((AchievementDataId)"GemSpender05", amount);

            return true;
        }

        internal void GiveGold(int gold)
        {
            this.Gold += gold;
            SavePlayerData<int>("Gold", this.Gold);
        }

        internal bool TryConsumeGold(int amount)
        {
            // A failed check changes nothing; on success the gold spent feeds Merchant01 to 03.
            if (this.Gold < amount) { return false; }
            this.Gold -= amount;
            SavePlayerData<int>("Gold", this.Gold);

            game.metagame.AchievementEngine.IncreaseAchievementProgression((AchievementDataId)"Merchant01", amount);
            game.metagame.AchievementEngine.IncreaseAchievementProgression((AchievementDataId)"Merchant02", amount);
            game.metagame.AchievementEngine.IncreaseAchievementProgression((AchievementDataId)"Merchant03", amount);

            return true;
        }

        internal bool TryConsumeGemsGoldHonor(int gems, int gold, int honor)
        {
            // All three balances are checked before any is touched, so either every cost is paid
            // or none is. Example: Gems 10, Gold 50, Honor 0 with costs 5, 60 and 0 fails on gold
            // and changes nothing. Honor spending feeds no achievement, and a zero gem or gold
            // cost skips its achievements.
            if (this.Gold < gold || this.Gems < gems || this.Honor < honor) { return false; }
            this.Gems -= gems;
            this.Gold -= gold;
            this.Honor -= honor;
            SavePlayerData<int>("Gold", this.Gold);
            SavePlayerData<int>("Honor", this.Honor);
            SavePlayerData<int>("Gems", this.Gems);

            if (gems > 0) {
                game.metagame.AchievementEngine.IncreaseAchievementProgression((AchievementDataId)"DailySpender01", gems);
                game.metagame.AchievementEngine.IncreaseAchievementProgression((AchievementDataId)"DailySpender02", gems);
                game.metagame.AchievementEngine.IncreaseAchievementProgression((AchievementDataId)"DailySpender03", gems);
                game.metagame.AchievementEngine.IncreaseAchievementProgression((AchievementDataId)"DailySpender04", gems);
                game.metagame.AchievementEngine.IncreaseAchievementProgression((AchievementDataId)"GemSpender01", gems);
                game.metagame.AchievementEngine.IncreaseAchievementProgression((AchievementDataId)"GemSpender02", gems);
                game.metagame.AchievementEngine.IncreaseAchievementProgression((AchievementDataId)"GemSpender03", gems);
                game.metagame.AchievementEngine.IncreaseAchievementProgression((AchievementDataId)"GemSpender04", gems);
                game.metagame.AchievementEngine.IncreaseAchievementProgression((AchievementDataId)"GemSpender05", gems);
            }
            if (gold > 0) {
                game.metagame.AchievementEngine.IncreaseAchievementProgression((AchievementDataId)"Merchant01", gold);
                game.metagame.AchievementEngine.IncreaseAchievementProgression((AchievementDataId)"Merchant02", gold);
                game.metagame.AchievementEngine.IncreaseAchievementProgression((AchievementDataId)"Merchant03", gold);
            }
            return true;
        }

        internal bool CollectHero(HeroId heroId, HeroSource source) { return this.HeroCollection.CollectHero(heroId, source); }

        /// <summary>
        /// Grants gold, heroes, items and runes from one dungeon result. The Collector achievements
        /// grow by the number of heroes listed in the rewards, regardless of what each CollectHero
        /// call returns. Each GiveItem and GiveRune call rewrites the whole item or rune list in
        /// save data.
        /// </summary>
        public void ClaimRewards(DungeonRewards dungeonRewards)
        {
            GiveGold(dungeonRewards.Gold);
            var heroCount = dungeonRewards.Heroes.Count;
            foreach (var h in dungeonRewards.Heroes) { CollectHero(h, HeroSource.Battle); }

            game.metagame.AchievementEngine.IncreaseAchievementProgression((AchievementDataId)"Collector01", heroCount);
            game.metagame.AchievementEngine.IncreaseAchievementProgression((AchievementDataId)"Collector02", heroCount);
            game.metagame.AchievementEngine.IncreaseAchievementProgression((AchievementDataId)"Collector03", heroCount);
            game.metagame.AchievementEngine.IncreaseAchievementProgression((AchievementDataId)"Collector04", heroCount);

            foreach (var itemId in dungeonRewards.Items) { GiveItem(itemId); }
            foreach (var rune in dungeonRewards.Runes) { GiveRune(rune); }
        }

        internal bool TryConsumeFreeSummon()
        {
            // The <= 0 test also turns down a negative count, which GiveFreeSummon produces when
            // given a negative argument.
            if (FreeSummons <= 0) { return false; }
            FreeSummons--;
            SavePlayerData<int>("FreeSummons", FreeSummons);
            return true;
        }

        internal void GiveFreeSummon(int summon)
        {
            FreeSummons += summon;
            SavePlayerData<int>("FreeSummons", FreeSummons);
        }

        internal bool TryConsumeFreeRareSummon()
        {
            // Same rule as TryConsumeFreeSummon, applied to the rare summon counter and its own
            // save key.
            if (FreeRareSummons <= 0) { return false; }
            FreeRareSummons--;
            SavePlayerData<int>("FreeRareSummons", FreeRareSummons);
            return true;
        }

        internal void GiveFreeRareSummon(int summon)
        {
            FreeRareSummons += summon;
            SavePlayerData<int>("FreeRareSummons", FreeRareSummons);
        }

        internal void GiveRune(IRune rune)
        {
            // Save keys follow list positions, so the whole rune list is rewritten after each
            // append.
            this.runes.Add(rune);
            SaveRunes();
        }

        internal void RemoveRune(IRune rune)
        {
            // Removing a rune shifts every later rune down one position, so all of them are
            // rewritten; RuneCount drops by one and the last old index is no longer read.
            this.runes.Remove(rune);
            SaveRunes();
        }

        public IRune GetCollectedRune(RuneId runeId)
        {
            foreach (var rune in Runes)
            {
                // Ids are compared through their SelvitorId form; the first match is returned, or
                // null when the player has no such rune.
                if ((SelvitorId)rune.Id == (SelvitorId)runeId) { return rune; }
            }
            return null;
        }

        internal void GiveRuneShard(IRuneShard shard, bool save = true)
        {
            this.runeShards.Add(shard);
            // LoadRuneShards passes false so that reading each shard does not rewrite the very
            // keys being read.
            if (save) { SaveRuneShards(); }
        }

        internal void RemoveRuneShard(IRuneShard shard)
        {
            this.runeShards.Remove(shard);
            SaveRuneShards();
        }

        internal void RemoveRuneShard(List<IRuneShard> shards)
        {
            // Each removal rewrites all shards, so removing n shards saves the list n times.
            foreach (var shard in shards)
            {
                RemoveRuneShard(shard);
            }
        }

        public int GetRuneShardCount(RuneShardType type)
        {
            var count = 0;
            foreach (var shard in RuneShards)
            {
                // Null entries are skipped rather than counted or dereferenced.
                if (shard != null && shard.Type == type) { ++count; }
            }
            return count;
        }

        internal void GiveItem(ItemDataId itemId)
        {
            // Items are a plain list of ids, so the same id can appear several times, one entry
            // per copy.
            this.items.Add(itemId);
            SaveItems();
        }

        internal void RemoveItem(ItemDataId itemId)
        {
            // First lowers the equipped count for this id by one, clearing its slot at zero, then
            // removes the first matching id; List.Remove does nothing if the id is absent.
            UnequipItem(itemId);
            this.items.Remove(itemId);
            SaveItems();
        }
        
        internal void EquipItem(ItemDataId itemId, int slot, int amount)
        {
            // A matching item in the slot adds to its stack; any other item is replaced and its
            // count is lost. Slot holding A×2: equipping A×1 gives A×3, while equipping B×1 gives
            // B×1.
            var existingCount = (SelvitorId)equippedItems[slot] == (SelvitorId)itemId ? equippedItemCounts[slot] : 0;
            this.equippedItems[slot] = itemId;
            this.equippedItemCounts[slot] = existingCount + amount;
        }

        internal void EquipItem(ItemDataId itemId, int amount)
        {
            // Stacks onto the first slot already holding this id; otherwise it takes the first
            // empty slot. If all three slots hold other items, nothing is equipped and no error is
            // reported.
            if (equippedItems.Contains(itemId))
            {
                var index = Array.IndexOf(equippedItems, itemId);
                equippedItemCounts[index] += amount;
                return;
            }
            
            for (var slot = 0; slot < equippedItems.Length; slot++)
            {
                ItemDataId existingItem = equippedItems[slot];
                if (existingItem.IsEmpty())
                {
                    this.equippedItems[slot] = itemId;
                    this.equippedItemCounts[slot] = amount;
                    break;
                }
            }
        }

        internal void UnequipItem(ItemDataId itemId)
        {
            // Takes one from the stack: a count of 3 becomes 2, and a count of 1 empties the slot.
            // An id that is not equipped is ignored.
            if (equippedItems.Contains(itemId))
            {
                var i = Array.IndexOf(equippedItems, itemId);
                var remainingCount = equippedItemCounts[i] - 1;
                if (remainingCount <= 0)
                {
                    equippedItems[i] = ItemDataId.Empty;
                    equippedItemCounts[i] = 0;
                    return;
                }
                equippedItemCounts[i] = remainingCount;
            }
        }

        internal void UnequipItemAll(ItemDataId itemId)
        {
            // Clears the whole stack in the first slot holding this id, whatever its count.
            if (equippedItems.Contains(itemId))
            {
                var i = Array.IndexOf(equippedItems, itemId);
                equippedItems[i] = ItemDataId.Empty;
                equippedItemCounts[i] = 0;
            }
        }
        
        /// <summary>
        /// Runes, shards and items are each saved under their own count key; SaveItems also writes
        /// the equip slots.
        /// </summary>
        public void SaveInventory() {
            SaveRunes();
            SaveRuneShards();
            SaveItems();
        }

        void LoadInventory() {
            LoadRunes();
            LoadRuneShards();
            LoadItems();
        }

        public void SaveRunes() {
            // The count is written first, then each rune under its list position as
            // Inventory.Rune{i}. Keys past the new count stay in storage, but LoadRunes reads only
            // up to the count.
            SavePlayerData("Inventory.RuneCount", Runes.Count());
            int i = 0;
            foreach (var rune in Runes) {
                SaveRune(i, rune);
                i++;
            }
        }

        /// <summary>
        /// Rewrites one rune in place at its current list position, found by reference.
        /// </summary>
        internal void SaveRune(IRune rune) {
            int index = GetRuneIndex(rune);
            SaveRune(index, rune);
        }

        void SaveRune(int index, IRune rune) {
            string runeKey = Str.Format("Inventory.Rune{0}", index);
            SavePlayerData<string>(Str.Format("{0}.RuneId", runeKey), (string)(SelvitorId)rune.Id);
            SavePlayerData<string>(Str.Format("{0}.RuneDataId", runeKey), Str.Format("{0}", rune.RuneDataId));
            SavePlayerData<int>(Str.Format("{0}.Level", runeKey), rune.Level);
            SavePlayerData<string>(Str.Format("{0}.Rarity", runeKey), Str.Format("{0}", rune.Rarity));
            SavePlayerData<int>(Str.Format("{0}.Slot", runeKey), rune.Slot);
            SavePlayerData<string>(Str.Format("{0}.RuneSetId", runeKey), Str.Format("{0}", rune.RuneSetId));
            // Written so LoadRune knows how many SecondaryEffect{j} entries to read back.
            SavePlayerData<int>(Str.Format("{0}.SecondaryEffectCount", runeKey), rune.SecondaryEffects.Count());
            int i = 0;
            foreach (var eff in rune.SecondaryEffects) {
                string effKey = Str.Format("{0}.SecondaryEffect{1}", runeKey, i);
                SavePlayerData<string>(Str.Format("{0}.RuneType", effKey), Str.Format("{0}", eff.Type));
                SavePlayerData<float>(Str.Format("{0}.Bonus", effKey), eff.Bonus);
                i++;
            }
            // Stored as the hero id's formatted text; LoadRune casts it back to HeroId and
            // LoadRunes uses it to re-equip the rune.
            SavePlayerData(Str.Format("{0}.EquippedHeroId", runeKey), Str.Format("{0}", rune.EquippedHeroId));
            // Stored as 1 or 0 because the flag goes through the integer save path.
            SavePlayerData(Str.Format("{0}.IsNew", runeKey),rune.IsNew ? 1 : 0);
        }

        /// <summary>
        /// Updates a single field of a saved rune, located by its current list position, without
        /// rewriting the rest of the rune.
        /// </summary>
        internal void SaveRuneData(IRune rune, string key, string data) {
            var index = GetRuneIndex(rune);
            var runeKey = Str.Format("Inventory.Rune{0}", index);
            SavePlayerData(Str.Format("{0}.{1}", runeKey, key), Str.Format("{0}", data));
        }

        private int GetRuneIndex(IRune rune) {
            int i = 0;
            foreach (var rune2 in Runes) {
                // == on an interface type compares references, so this finds the very object in
                // the list; the method returns -1 when the rune is absent.
                if (rune2 == rune) { return i; }
                i++;
            }
            return -1;
        }



        /// <summary>
        /// Rebuilds runes by index and hands each to GiveRune. For a rune carrying an equipped hero
        /// id, the hero is looked up in the metagame and asked to equip the rune in its saved slot;
        /// if no hero is found, a warning is logged and the rune's EquippedHero is cleared.
        /// </summary>
        void LoadRunes() {
            int runeCount = LoadPlayerDataInt("Inventory.RuneCount", 0);
            for (var i = 0; i < runeCount; ++i) {
                var rune = LoadRune(i);
                GiveRune(rune);

				if (!rune.EquippedHeroId.IsEmpty()) {
					Hero hero;
					if ((metagame as Metagame).TryGetHero(rune.EquippedHeroId, out hero)) {
                		hero.EquipRune(rune, rune.Slot);
					} else {
						SelviTorGame.LogWarning("Couldn't find hero corresponding to rune's EquippedHeroId '{0}'! Rune defaults to being unequipped", rune.EquippedHeroId);
						// LoadRune always builds a Rune, so this cast yields the object just
						// loaded.
						Rune _rune = rune as Rune;
						_rune.EquippedHero = null;
					}
				}
            }
        }

        /// <summary>
        /// Reads one rune's fields under Inventory.Rune{index}; Enum.Parse throws if the stored
        /// rarity or effect type text is not a member name. The equipped hero is resolved here and
        /// stays null when the id is empty or not found. Each call draws one random.Next() value
        /// for the new Rune, so load order decides which value each rune gets.
        /// </summary>
        IRune LoadRune(int index) {
            var key = Str.Format("Inventory.Rune{0}", index);
            var id = (RuneId) LoadPlayerDataString(Str.Format("{0}.RuneId", key));
            var runeDataId = (RuneDataId) LoadPlayerDataString(Str.Format("{0}.RuneDataId", key));
            var level = LoadPlayerDataInt(Str.Format("{0}.Level", key));
            var rarityStr = LoadPlayerDataString(Str.Format("{0}.Rarity", key));
            var rarity = (RuneRarity) Enum.Parse(typeof(RuneRarity), rarityStr);
            var slot = LoadPlayerDataInt(Str.Format("{0}.Slot", key));
            var runeSetId = (RuneSetDataId) LoadPlayerDataString(Str.Format("{0}.RuneSetId", key));
            var equippedHeroId = (HeroId) LoadPlayerDataString(Str.Format("{0}.EquippedHeroId", key));

			Hero equippedHero = null;
			if (!equippedHeroId.IsEmpty()) { 
            	(metagame as Metagame).TryGetHero(equippedHeroId, out equippedHero); 
			}

            var rune = new Rune(conf, id, runeDataId, rarity, runeSetId, level, slot, equippedHero, random.Next());
            // Defaults to 1, so a rune saved without the flag loads as new.
            rune.IsNew = (LoadPlayerDataInt(Str.Format("{0}.IsNew", key), 1) == 1) ? true : false;
            int secCount = LoadPlayerDataInt(Str.Format("{0}.SecondaryEffectCount", key), 0);

            for (var j = 0; j < secCount; ++j) {
                string effKey = Str.Format("{0}.SecondaryEffect{1}", key, j);
                var typeStr = LoadPlayerDataString(Str.Format("{0}.RuneType", effKey));
                var type = (RuneType) Enum.Parse(typeof(RuneType), typeStr);
                var bonus = LoadPlayerDataFloat(Str.Format("{0}.Bonus", effKey));
                rune.AddSecondaryEffect(type, bonus);
            }

            return rune;
        }

        void SaveRuneShards() {
            // The count is written first, then each shard under Inventory.RuneShard{i}.
            SavePlayerData("Inventory.RuneShardCount", this.RuneShards.Count());
            var i = 0;
            foreach (var shard in RuneShards) {
                SaveRuneShard(i, shard);
                i++;
            }
        }

        void SaveRuneShard(int index, IRuneShard shard) {
            var key = Str.Format("Inventory.RuneShard{0}", index);
            // The shard id goes under the bare index key and its type under the .ShardType
            // sub-key.
            SavePlayerData<string>(key, (string)(SelvitorId)shard.Id);
            SavePlayerData<string>(Str.Format("{0}.ShardType", key), Str.Format("{0}", shard.Type));
        }

        void LoadRuneShards() {
            int runeCount = LoadPlayerDataInt("Inventory.RuneShardCount", 0);
            for (var i = 0; i < runeCount; ++i) {
                var shard = LoadRuneShard(i);
                GiveRuneShard(shard, false);
            }
        }

        /// <summary>
        /// Only the type is read back, and the shard is rebuilt with a fresh random.Next() value.
        /// </summary>
        IRuneShard LoadRuneShard(int index) {
            var key = Str.Format("Inventory.RuneShard{0}", index);
            var typeStr = LoadPlayerDataString(Str.Format("{0}.ShardType", key));
            var type = (RuneShardType) Enum.Parse(typeof(RuneShardType), typeStr);

            var shard = new RuneShard(type, random.Next());
            return shard;
        }

        /// <summary>
        /// Writes the owned list and then all three equip slots with their counts, so every item
        /// change also persists the equip state.
        /// </summary>
        void SaveItems() {
            SavePlayerData("Inventory.ItemCount", this.Items.Count());
            var i = 0;
            foreach (var item in Items) {
                SaveItem(i, item);
                i++;
            }
            
            SavePlayerData("Inventory.EquippedItemCount", this.equippedItems.Length);
            for (var j = 0; j < equippedItems.Length; ++j) {
                SaveEquippedItem(j, equippedItems[j], equippedItemCounts[j]);
            }
        }

        void SaveItem(int index, ItemDataId itemDataId) {
            string key = Str.Format("Inventory.Item{0}", index);
            SavePlayerData<string>(Str.Format("{0}.ItemDataId", key), (string)(SelvitorId)itemDataId);
        }
        
        void SaveEquippedItem(int index, ItemDataId itemDataId, int count) {
            string key = Str.Format("Inventory.EquippedItem{0}", index);
            SavePlayerData<string>(Str.Format("{0}.ItemDataId", key), (string)(SelvitorId)itemDataId);
            SavePlayerData<int>(Str.Format("{0}.Count", key), count);
        }

        /// <summary>
        /// Equip slots are restored with the slot-specific EquipItem. Because the slots start empty
        /// with count 0 in the constructor, each slot gets exactly the saved item and count.
        /// </summary>
        void LoadItems() {
            int itemCount = LoadPlayerDataInt("Inventory.ItemCount", 0);
            for (var i = 0; i < itemCount; ++i) {
                var itemId = LoadItem(i);
                // Added directly rather than through GiveItem, so loading does not rewrite the
                // item keys.
                this.items.Add(itemId);
            }
            
            int equippedItemCount = LoadPlayerDataInt("Inventory.EquippedItemCount", 0);
            for (var j = 0; j < equippedItemCount; ++j) {
                string key = Str.Format("Inventory.EquippedItem{0}", j);
                var itemId = (ItemDataId) LoadPlayerDataString(Str.Format("{0}.ItemDataId", key));
                var count = LoadPlayerDataInt(Str.Format("{0}.Count", key));
                EquipItem(itemId, j, count);
            }
        }

        ItemDataId LoadItem(int index) {
            var key = Str.Format("Inventory.Item{0}", index);
            var itemDataId = (ItemDataId) LoadPlayerDataString(Str.Format("{0}.ItemDataId", key));
            return itemDataId;
        }

    }
}
