/*
 * Keeps a player's list of collected hero ids and stores it in the player's key-value save data,
 * under keys prefixed "HeroCollection." with one group of entries per hero, keyed by list index.
 * The constructor first works out the capacity from config plus a saved count of limit increases.
 * It then reloads each saved hero by index and re-adds it with the Internal source, which skips
 * both the capacity check and analytics. Collecting, removing and adding default heroes each
 * rewrite the saved count and every per-hero entry from index 0 in current list order.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using SelviTor.Utility;

namespace SelviTor.Engine.Impl {
    public class HeroCollection : IHeroCollection {
        private Player player;
        private readonly SelviTorConfig conf;
        private readonly SelviTorGame game;
        private List<HeroId> collectedHeroes;
        private int collectionLimit;

        /// <summary>
        /// The list must exist before LoadCollectedHeroes runs, because reloading goes through
        /// CollectHero, which adds to it.
        /// </summary>
        internal HeroCollection(SelviTorGame g, SelviTorConfig c, Player player) {
            game = g;
            conf = c;
            this.player = player;
            LoadCollectionLimit();

            collectedHeroes = new List<HeroId>();
            LoadCollectedHeroes();
        }

        private IMetagame metagame {
            get { return game.Metagame; }
        }

        public IEnumerable<HeroId> CollectedHeroes {
            get { return collectedHeroes; }
        }
        public int CollectedHeroCount {
            get { return collectedHeroes.Count; }
        }
        public int CollectionLimit {
            get { return collectionLimit; }
        }

        public void RecalculateCapacity() {
            LoadCollectionLimit();
        }

        /*---------------------
         *       Actions
         * -------------------*/

        internal void LoadCollectionLimit() {
            // The limit is the configured base plus one step per purchased increase; for example,
            // base 20, step 5 and 2 increases give 30.
            int limitIncreaseCount = LoadCollectionDataInt("LimitIncreases", 0);
            collectionLimit = conf.globals.CollectedHeroLimit +
                (limitIncreaseCount * conf.globals.CollectionLimitIncrease);
        }

        internal void IncreaseCollectionLimit() {
            // Only the increase count is persisted, never the computed limit, so changed base or
            // step values in config take effect on the next recalculation.
            int limitIncreaseCount = LoadCollectionDataInt("LimitIncreases", 0);
            limitIncreaseCount += 1;
            SaveCollectionData("LimitIncreases", limitIncreaseCount);
            LoadCollectionLimit();
        }

        /// <summary>
        /// Collects the specified hero if our metagame has the capacity for it.
        /// </summary>
        internal bool CollectHero(HeroId heroId, HeroSource source) {
            // Battle and Internal sources ignore capacity, so the count can go past the limit;
            // with a limit of 30 and 30 heroes, a Battle hero is still added while other sources
            // return false.
            if (CollectedHeroCount < CollectionLimit || source == HeroSource.Battle || source == HeroSource.Internal) {
                // Reloads use Internal, so heroes restored from saved data are not reported as
                // newly acquired.
                if (source != HeroSource.Internal) {
                    Client.Tracking.Analytics.Instance.TrackHero(heroId, source, metagame.Player);
                }
                collectedHeroes.Add(heroId);
                // The whole collection is rewritten after every single addition.
                SaveHeroes();
                return true;
            }
            return false;
        }

        internal void RemoveHero(HeroId heroId) {
            Metagame m = metagame as Metagame;
            Hero Hero = m.GetHero(heroId);
            IEnumerable<IRune> HeroRunes = metagame.GetHeroRunes(heroId);

            // Runes are unequipped and saved before the id leaves the list; once it is removed,
            // the heroes after it shift down one index in the saved data.
            foreach (IRune r in HeroRunes)
            {
                if (r != null)
                {
                	Hero.UnequipRune(r.Slot);
                }
            }

            player.SaveRunes();
            collectedHeroes.Remove(heroId);
            SaveHeroes();
        }

        public void SaveHeroCollection() {
            SaveHeroes();
        }

        /// <summary>
        /// Loads any heroes saved from a previous session.
        /// </summary>
        public void LoadCollectedHeroes() {
            // The count is read once into a local before the loop. Each CollectHero call rewrites
            // HeroCollectionSize with the partial list size as it grows.
            int heroCount = player.LoadPlayerDataInt("HeroCollectionSize", 0);
            for (int i = 0; i < heroCount; i++) {
                Hero hero = LoadHero(i);
                CollectHero(hero.Id, HeroSource.Internal);
            }
        }

        internal void LoadDefaultHeroes() {
            // At least one hero must already be collected, since the first entry's element is the
            // reference. With a first hero of element A and initial heroes of elements A, B and B,
            // only the two B heroes are added.
            HeroId firstHeroId = CollectedHeroes.ToArray()[0];
            Elements heroElement = metagame.GetHeroElements(firstHeroId);

            foreach (HeroDataId heroDataId in conf.globals.InitialCollectedHeroes) {
                Elements defaultHeroElement = metagame.GetHeroElements(heroDataId);
                if (defaultHeroElement != heroElement) {
                    Hero hero = new Hero(conf, heroDataId, game.metagame, player.random.Next());
                    // Starting heroes are marked as not new before being collected with the
                    // Initial source.
                    hero.IsNew = false;
                    CollectHero(hero.Id, HeroSource.Initial);
                }
            }

            SaveHeroes();
        }

        private Hero LoadHero(int index) {
            HeroId heroId = (HeroId) LoadHeroDataString(index, "HeroId");
            HeroDataId heroDataId = (HeroDataId) LoadHeroDataString(index, "BaseHeroId");
            HeroSaveData data = LoadHeroSaveData(index);
            // The new hero is given a fresh value from the player's random generator, so each load
            // draws from that generator in index order.
            Hero hero = new Hero(conf, heroId, heroDataId, data, game.metagame, player.random.Next()) {
                IsNew = data.IsNew
            };
            return hero;
        }

        private HeroSaveData LoadHeroSaveData(int index) {
            HeroSaveData data = new HeroSaveData();
            // A missing Level defaults to 1, and any stored level of 0 or below is also forced to
            // 1.
            data.Level = LoadHeroDataInt(index, "Level", 1);
            if (data.Level <= 0)
            {
                data.Level = 1;
            }
            data.Experience = LoadHeroDataInt(index, "Experience");
            data.AlignmentId = (HeroAlignmentDataId) LoadHeroDataString(index, "AlignmentId");
            // A missing IsNew key reads as 1, so heroes with no flag saved load as new.
            data.IsNew = (LoadHeroDataInt(index, "IsNew", 1) == 1 ? true : false);
            return data;
        }


        /*---------------------
         *    SaveData I/O
         * -------------------*/

        private int LoadCollectionDataInt(string key) {
            int data = player.LoadPlayerDataInt(Str.Format("HeroCollection.{0}", key));
            return data;
        }

        private int LoadCollectionDataInt(string key, int defaultValue) {
            int data = player.LoadPlayerDataInt(Str.Format("HeroCollection.{0}", key), defaultValue);
            return data;
        }

        private string LoadCollectionDataString(string key) {
            string data = player.LoadPlayerDataString(Str.Format("HeroCollection.{0}", key));
            return data;
        }

        private void SaveCollectionData<T>(string key, T data) where T : IConvertible, IComparable {
            player.SavePlayerData(Str.Format("HeroCollection.{0}", key), data);
        }

        private int LoadHeroDataInt(int index, string key) {
            // Per-hero keys join index and name; for example, index 3 and "Level" become
            // "HeroCollection.3.Level".
            int data = LoadCollectionDataInt(index + "." + key);
            return data;
        }

        private int LoadHeroDataInt(int index, string key, int defaultValue) {
            int data = LoadCollectionDataInt(index + "." + key, defaultValue);
            return data;
        }

        private string LoadHeroDataString(int index, string key) {
            string data = LoadCollectionDataString(index + "." + key);
            return data;
        }

        /*---------------------
         *    SaveData Utils
         * -------------------*/

        private void SaveHero(HeroId heroId, int index) {
            SaveHeroData(index, "HeroId", (string)heroId);
            SaveHeroData(index, "BaseHeroId", (string)metagame.GetHeroDataId(heroId));
            SaveHeroData(index, "Level", metagame.GetHeroLevel(heroId));
            SaveHeroData(index, "Experience", metagame.GetHeroExperience(heroId));
            SaveHeroData(index, "AlignmentId", (string)metagame.GetHeroAlignmentDataId(heroId));
            // The bool is stored as 1 or 0 to match the int read in LoadHeroSaveData.
            SaveHeroData(index, "IsNew", (metagame.HeroIsNew(heroId) ? 1 : 0));
        }

        private void SaveHeroData<T>(int index, string key, T data) where T : IConvertible, IComparable {
            SaveCollectionData(index + "." + key, data);
        }

        private void SaveHeroes() {
            // The size is written first, then entries 0 to Count-1 in list order, matching the
            // loop in LoadCollectedHeroes.
            player.SavePlayerData("HeroCollectionSize", collectedHeroes.Count());
            int heroIndex = 0;
            foreach (HeroId heroId in collectedHeroes) {
                SaveHero(heroId, heroIndex);
                heroIndex++;
            }
        }
    }
}
