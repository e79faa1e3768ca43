/*
 * Builds a friend whose name, rank and leader hero come from saved values under keys prefixed with
 * its id. When no saved value exists, it falls back to random choices from its own noise-seeded
 * generator. The constructor sets config, game and generator before calling Load, which needs all
 * three. Save writes the same keys back, taking the leader's data id, level and experience from
 * the metagame by LeaderHeroId.
 */
using System;
using System.Collections.Generic;
using SelviTor.Engine.Config;

namespace SelviTor.Engine.Impl
{
    internal class Friend
    {
        private readonly SelviTorConfig conf;
        private readonly SelviTorGame game;

        public IRandomState random;

        public FriendId Id;
        public string Name;
        public int Rank;
        public HeroId LeaderHeroId;

        internal Friend(FriendId id, SelviTorGame game, SelviTorConfig c, INoiseVal noise)
        {
            conf = c;
            this.game = game;
            this.random = noise.ToRng();
            Id = id;
            Load();
        }

        internal void Load()
        {
            // Each random default is evaluated before the load call, so a name and a rank are
            // drawn from the generator even when saved values exist.
            Name = LoadFriendDataString("Name", GetRandomName());
            Rank = LoadFriendDataInt("Rank", GetRandomRank());
            Hero hero = LoadLeaderHero();
            LeaderHeroId = hero.Id;
        }

        private string GetSaveKey(string dataKey)
        {
            // For example, key "Rank" becomes "FriendId-" followed by the id and ".Rank". Every
            // load and save below goes through this key.
            return Utility.Str.Format("FriendId-{0}.{1}", Id, dataKey);
        }

        internal string LoadFriendDataString(string dataKey)
        {
            return EngineUtils.LoadString(GetSaveKey(dataKey));
        }
        internal string LoadFriendDataString(string dataKey, string defaultValue)
        {
            return EngineUtils.LoadString(GetSaveKey(dataKey), defaultValue);
        }

        internal int LoadFriendDataInt(string dataKey)
        {
            return EngineUtils.LoadInt(GetSaveKey(dataKey));
        }
        internal int LoadFriendDataInt(string dataKey, int defaultValue)
        {
            return EngineUtils.LoadInt(GetSaveKey(dataKey), defaultValue);
        }

        internal float LoadFriendDataFloat(string dataKey)
        {
            return EngineUtils.LoadFloat(GetSaveKey(dataKey));
        }
        internal float LoadFriendDataFloat(string dataKey, float defaultValue)
        {
            return EngineUtils.LoadFloat(GetSaveKey(dataKey), defaultValue);
        }

        private Hero LoadLeaderHero()
        {
            // An empty saved id means no leader has been stored yet, so one is drawn instead.
            HeroDataId leaderHeroDataId = (HeroDataId)LoadFriendDataString("LeaderHero.HeroDataId", (string)(SelvitorId)HeroDataId.Empty);
            if (leaderHeroDataId.IsEmpty())
            {
                SummonDataId[] reinforcementSummonIds = new[] { conf.globals.ReinforcementSummonId };
                List<HeroDataId> possibleStage1HeroIds = new List<HeroDataId>();
                foreach (SummonDataId summonId in reinforcementSummonIds)
                {
                    if (conf.summon.TryGetValue(summonId, out SummonData summonData))
                    {
                        // One pool of the reinforcement summon is chosen by its PoolChances, and
                        // the heroes of that pool become the candidates. A missing summon or pool
                        // adds no candidates.
                        int summonPoolBucket = random.Next().GetBucket(100, summonData.PoolChances);
                        SummonPoolDataId summonPoolDataId = summonData.Pools[summonPoolBucket];
                        if (conf.summonPools.TryGetValue(summonPoolDataId, out SummonPoolData summonPoolData))
                        {
                            possibleStage1HeroIds.AddRange(summonPoolData.HeroIds);
                        }
                    }
                }
                leaderHeroDataId = random.Next().PickOne(possibleStage1HeroIds);
            }

            // The leader's level and experience load separately from its data id, so a newly drawn
            // leader still gets saved or random level values.
            HeroSaveData heroSaveData = LoadHeroSaveData();
            return new Hero(conf, leaderHeroDataId, heroSaveData, game.metagame, random.Next());
        }

        private HeroSaveData LoadHeroSaveData()
        {
            HeroSaveData heroSaveData = new HeroSaveData();
            heroSaveData.Level = LoadFriendDataInt("LeaderHero.Level", random.Next().Between(1, 10));
            // Raises a stored level of zero or below to 1.
            if (heroSaveData.Level <= 0) heroSaveData.Level = 1;
            heroSaveData.Experience = LoadFriendDataInt("LeaderHero.Experience", 0);
            return heroSaveData;
        }

        public void Save()
        {
            SaveFriendData("Name", Name);
            SaveFriendData("Rank", Rank);
            SaveLeaderHero();
        }

        /// <summary>
        /// The constraint limits saved values to convertible, comparable types, such as the string
        /// and int values that Save passes.
        /// </summary>
        internal void SaveFriendData<T>(string dataKey, T data) where T : IConvertible, IComparable
        {
            EngineUtils.SaveData(GetSaveKey(dataKey), data);
        }
        private void SaveLeaderHero()
        {
            SaveFriendData("LeaderHero.HeroDataId", (string)(SelvitorId)game.metagame.GetHeroDataId(LeaderHeroId));
            SaveFriendData("LeaderHero.Level", game.metagame.GetHeroLevel(LeaderHeroId));
            SaveFriendData("LeaderHero.Experience", game.metagame.GetHeroExperience(LeaderHeroId));
        }

        private string GetRandomName()
        {
            // Draws from the configured friend names that pass IsNameUnique, and returns a fixed
            // placeholder name when none pass.
            string[] allNames = conf.globals.RandomFriendNames;
            List<string> possibleNames = new List<string>();
            foreach (string name in allNames)
            {
                if (IsNameUnique(name))
                    possibleNames.Add(name);
            }
            if (possibleNames.Count == 0)
                return "NoUniqueNameFound";
            return random.Next().PickOne(possibleNames);
        }

        private bool IsNameUnique(string name)
        {
            return true;
        }

        private int GetRandomRank()
        {
            return random.Next().Between(1, 150);
        }

        private IRune GetRandomRune()
        {
            RuneRarity rarity = Rune.GetRandomRarity(random.Next());
            Rune rune = new Rune(conf, rarity, (RuneSetDataId)Utility.Str.Format("rs{0}", random.Next().Between(1, 5)), random.Next());
            return rune;
        }
    }
}
