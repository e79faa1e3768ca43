/*
 * Developer shortcuts that change game state directly: skipping time, granting gold, honor, runes,
 * shards, heroes and items, draining energy, opening dungeons and finishing achievements. Cheater
 * forwards each action to the Player, the game engine, or the metagame's dungeon and achievement
 * engines. Any randomness it needs comes from the player's random source. The BattleCheater
 * property stays null until InitBattleCheater is called with a battle engine. BattleCheater sends
 * its actions to the game engine, not to the battle engine it stores.
 */
using UnityEngine;
using SelviTor.Engine.Config;
using SelviTor.Utility;

namespace SelviTor.Engine.Impl
{
    internal class Cheater : ICheater
    {
        SelviTorGame gameEngine;
        Player player;

        readonly SelviTorConfig conf;
        /// <summary>
        /// Null until InitBattleCheater runs; each later call replaces the previous instance.
        /// </summary>
        BattleCheater battleCheater = null;

        internal Cheater(SelviTorGame gameEngine, Player player, SelviTorConfig conf)
        {
            this.gameEngine = gameEngine;
            this.player = player;
            this.conf = conf;
        }

        internal void InitBattleCheater(IBattle battleEngine)
        {
            this.battleCheater = new BattleCheater(this.gameEngine, battleEngine);
        }

        public void SkipTime(long seconds)
        {
            SelviTorGame.Log("Skipping " + seconds + " seconds", new object[0]);

            gameEngine.SkipTime(seconds);
        }

        public void GiveGold(int gold)
        {
            player.GiveGold(gold);
        }
        public void GiveHonor(int honor)
        {
            player.GiveHonor(honor);
        }
        public void SpendEnergy()
        {
            // Asks to consume the player's whole current Energy amount; the result of
            // TryConsumeEnergy is not checked.
            player.TryConsumeEnergy(player.Energy);
        }

        public void GiveRune()
        {
            player.GiveRune(this.GetRandomRune());
        }
                
        /// <summary>
        /// Draws three values from the player's random source in order: one for the rarity, one for
        /// a set number from Between(…, 1, 5) that is formatted as "rs" plus that number (for
        /// example rs3), and one that seeds the Rune.
        /// </summary>
        IRune GetRandomRune()
        {
            RuneRarity rarity = Rune.GetRandomRarity(player.random.Next());
            Rune rune = new Rune(conf, rarity, (RuneSetDataId)Str.Format("rs{0}", NoiseExts.Between(player.random.Next(), 1, 5)), player.random.Next());
            return rune;
        }

        public void GiveRuneShards()
        {
            // One shard value, seeded once, is given 50 times, so the fifty rune shards are
            // identical; the soul shards below follow the same pattern with their own seed.
            RuneShard runeShard = new RuneShard(RuneShardType.Rune, player.random.Next());
            for (int i = 0; i < 50; i++)
            {
                player.GiveRuneShard(runeShard, true);
            }

            RuneShard soulShard = new RuneShard(RuneShardType.Soul, player.random.Next());
            for (int i = 0; i < 50; i++)
            {
                player.GiveRuneShard(soulShard, true);
            }
        }
       

        /// <summary>
        /// Opens only the first still-Locked dungeon in the order Dungeons yields them, which
        /// leaves out tutorial dungeons. It then saves every dungeon's state; if none is Locked,
        /// nothing changes but the save still happens.
        /// </summary>
        public void UnlockNextDungeon()
        {
            var dungeonIds = gameEngine.metagame.DungeonEngine.Dungeons;

            foreach (var dungeonId in dungeonIds)
            {
                var d = this.gameEngine.metagame.GetDungeon(dungeonId);

                if (d.DungeonState == DungeonState.Locked)
                {
                    var nextDungeonId = dungeonId;
                    gameEngine.metagame.DungeonEngine.SetDungeonState(nextDungeonId, DungeonState.Open);
                    break;
                }
            }

            gameEngine.metagame.DungeonEngine.WriteDungeonProgression();
        }
        /// <summary>
        /// Opens every Locked non-tutorial dungeon. Unlike UnlockNextDungeon, it does not call
        /// WriteDungeonProgression, so nothing is written to PlayerPrefs here.
        /// </summary>
        public void UnlockAllDungeons()
        {
            var dEngine = gameEngine.metagame.DungeonEngine;
            foreach (var dungeonId in dEngine.Dungeons)
            {
                var d = this.gameEngine.metagame.GetDungeon(dungeonId);

                if (d.DungeonState == DungeonState.Locked)
                {
                    dEngine.SetDungeonState(dungeonId, DungeonState.Open);
                }
            }
        }

        public void ResetAchievements()
        {
            gameEngine.metagame.AchievementEngine.ResetProgression();
        }

        /// <summary>
        /// Ids come from the config's achievement table; only achievements currently InProgress
        /// move to Completed, and all others keep their stage.
        /// </summary>
        public void CompleteAllAchievements()
        {
            foreach (var achievement in this.conf.achievements)
            {
                var achievementId = achievement.Key;
                if (gameEngine.metagame.AchievementEngine.GetAchievementStage(achievementId) == AchievementStage.InProgress)
                {
                    gameEngine.metagame.AchievementEngine.SetAchievementStage(achievementId, AchievementStage.Completed);
                }
            }
        }

        public void GiveHero(HeroDataId heroId)
        {
            if (this.conf.heroes.ContainsKey(heroId) == false)
            {
                SelviTorGame.LogWarning("Trying to give invalid hero! Hero Id {0} couldn't be found!", heroId);
                return;
            }

            // The Hero is built here only to obtain its Id; the player collects that id with
            // HeroSource.Cheat, and the object is not stored.
            Hero hero = new Hero(this.conf, heroId, gameEngine.metagame, player.random.Next());

            gameEngine.metagame.Player.CollectHero(hero.Id, HeroSource.Cheat);
        }


        /// <summary>
        /// An id missing from the config is logged as a warning and ignored.
        /// </summary>
        public void GiveItem(ItemDataId itemId)
        {
            if (this.conf.items.ContainsKey(itemId) == false)
            {
                SelviTorGame.LogWarning("Trying to give invalid item! Item Id {0} couldn't be found!", itemId);
                return;
            }

            this.gameEngine.metagame.Player.GiveItem(itemId);
        }

        /// <summary>
        /// Returns null until InitBattleCheater has been called.
        /// </summary>
        public IBattleCheater BattleCheater
        {
            get
            {
                return this.battleCheater; 
            }
        }
    }

    /// <summary>
    /// Both actions call the game engine; the stored battle engine is not used by them.
    /// </summary>
    internal class BattleCheater : IBattleCheater
    {
        IGame gameEngine;
        IBattle battleEngine;

        internal BattleCheater(IGame gameEngine, IBattle battleEngine)
        {
            this.gameEngine = gameEngine;
            this.battleEngine = battleEngine;
        }


        public void Blackjack()
        {
            this.gameEngine.Blackjack();
        }

        public void WinRoom()
        {
            this.gameEngine.WinRoom();
        }

      
    }
       
}
