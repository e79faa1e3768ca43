/*
 * Collects what a dungeon run yields: gold, experience, levels gained, items, runes, heroes and
 * reward chests. Values are filled through the internal Add methods and read through public
 * properties. Each chest holds its own gold, items and runes, and the Gold, Items and Runes
 * getters add every chest to the directly added amounts on each read, so a chest's contents count
 * as soon as it is added. Items and Runes return fresh copies, while Heroes and Chests return
 * read-only views over the live lists. RewardChest numbers itself from a static counter shared by
 * all chests.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SelviTor.Utility;

namespace SelviTor.Engine {    
    public class DungeonRewards {
        private List<ItemDataId> items;
        private List<IRune> runes;
        private List<HeroId> heroes;
        private int gold;
		
        internal bool CanCaptureMonster;
        /// <summary>
        /// Also exposed as this public field, and the Chests property wraps the same list.
        /// </summary>
        public List<RewardChest> chests;
		
        /// <summary>
        /// Every list starts empty and every total starts at zero, so the getters work before
        /// anything is added.
        /// </summary>
        public DungeonRewards(string dungeonName) {
            DungeonName = dungeonName;
            Gold = 0;
			Experience = 0;
			LevelsGained = 0;
            items = new List<ItemDataId>();
            heroes = new List<HeroId>();
            runes = new List<IRune>();
            chests = new List<RewardChest>();
        }
		
        internal void AddItem(ItemDataId itemId) {
            items.Add(itemId);
        }
		
        internal void AddRune(IRune runeId) {
            runes.Add(runeId);
        }
		
        internal void AddHero(HeroId heroId) {
            heroes.Add(heroId);
        }
		
        internal void AddChest(RewardChest chest) {
            chests.Add(chest);
        }

        public string DungeonName { get; private set; }
        /// <summary>
        /// Sum of the directly set gold and every chest's gold, recomputed on each read. For
        /// example, 50 set directly plus chests of 20 and 30 reads as 100.
        /// </summary>
        public int Gold {
            get {
                int gold = this.gold;
				
                foreach(RewardChest chest in Chests) gold += chest.Gold;
				return gold;
            }
            // Sets only the direct part. After setting 50, a read still adds the chest gold on
            // top.
            internal set { gold = value; }
        }
        public int Experience { get; internal set; }
		public int LevelsGained { get; internal set; }
		
        /// <summary>
        /// Builds a new list on every read: direct items first, then each chest's items in chest
        /// order, with duplicates kept. Later additions do not change a list already returned.
        /// </summary>
        public ReadOnlyCollection<ItemDataId> Items {
            get {
                List<ItemDataId> lst = new List<ItemDataId>();
				
                foreach(ItemDataId id in items) lst.Add(id);
                foreach(RewardChest chest in Chests) { foreach(ItemDataId id in chest.Items) lst.Add(id); }
				return lst.AsReadOnly();
            }
		}
		
        /// <summary>
        /// Same order and copying as Items: direct runes first, then the chest runes.
        /// </summary>
        public ReadOnlyCollection<IRune> Runes {
            get {
                List<IRune> loot = new List<IRune>();
				
                foreach(IRune id in runes) loot.Add(id);
                foreach(RewardChest chest in Chests) { foreach(IRune id in chest.Runes) loot.Add(id); }
				return loot.AsReadOnly();
            }
        }
		
        /// <summary>
        /// A read-only wrapper over the live list rather than a copy, so heroes added later show
        /// through it.
        /// </summary>
        public ReadOnlyCollection<HeroId> Heroes {
            get { return heroes.AsReadOnly(); }
        }
		
        /// <summary>
        /// Also a live wrapper, and Gold, Items and Runes read through it each time.
        /// </summary>
        public ReadOnlyCollection<RewardChest> Chests {
            get { return chests.AsReadOnly(); }
        }
    }
	
    public class RewardChest {
        /// <summary>
        /// Counter shared by every RewardChest. It starts at 0, and nothing here resets it.
        /// </summary>
        static int id = 0;
        /// <summary>
        /// Returns the current number and then increments, so each read hands out a new value: the
        /// first chest gets "0" and the next gets "1".
        /// </summary>
        public static int NextId {
            get { return id++; }
        }
		
        public RewardChest() {
            Id = NextId.ToString();
            Items = new List<ItemDataId>();
            Runes = new List<IRune>();
        }
		
        public string Id { get; private set; }      
        public int Gold { get; internal set; }
        /// <summary>
        /// Mutable lists with internal setters. DungeonRewards reads them through Items and Runes,
        /// so contents added after the chest is attached still count.
        /// </summary>
        public List<ItemDataId> Items { get; internal set; }
        public List<IRune> Runes { get; internal set; }
		
        /// <summary>
        /// Reports the counts of items and runes, not their contents.
        /// </summary>
        public override string ToString() {
            return Str.Format("[RewardChest '{3}': Gold={0}, Items={1}, Runes={2}]",
			Gold, Items.Count, Runes.Count, Id);
        }
    }
}
