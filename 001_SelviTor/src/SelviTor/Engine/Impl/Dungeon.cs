/*
 * Tracks each dungeon's state and owning area, and stores states in Unity PlayerPrefs under the
 * dungeon id followed by "State". DungeonEngine.Init must run before any lookup: InitAreas builds
 * the area table, then InitDungeons builds the dungeons, links them to areas, completes tutorial
 * dungeons, reloads saved states and opens nightmare dungeons. GetCurrentAreaId and
 * GetCurrentDungeonId find the player's frontier, meaning the last unlocked entry that is directly
 * followed by a locked one. Dungeons lists every configured dungeon except tutorial ones.
 */
using System.Collections.Generic;
using System.Linq;
using SelviTor.Engine.Config;
using SelviTor.Utility;
using System;

namespace SelviTor.Engine.Impl
{
    /// <summary>
    /// Pairs one dungeon's config data with its mutable state and area; AreaId starts Empty and is
    /// set by DungeonEngine.InitDungeons for dungeons that an area lists.
    /// </summary>
    internal class Dungeon : IDungeon
    {
        public Dungeon(SelviTorConfig conf, DungeonId dId, DungeonState state)
        {
            this.DungeonData = conf.dungeons[dId];
            this.DungeonState = state;
            this.AreaId = AreaDataId.Empty;
        }

        public DungeonData DungeonData { get; private set; }
        public DungeonState DungeonState { get; internal set; }
        public AreaDataId AreaId { get; internal set; }
    }
    
    internal class DungeonEngine
    {
        Metagame metagame;
        readonly SelviTorConfig conf;
        IRandomState random;

        internal DungeonId currentDungeonId = DungeonId.Empty;


        public DungeonEngine(SelviTorConfig c, Metagame m, INoiseVal noise)
        {
            this.conf = c;
            this.metagame = m;
            this.random = noise.ToRng();
        }
        Player player { get { return this.metagame.Player; } }

        public void Init()
        {
            InitAreas();

            InitDungeons();
        }

        /// <summary>
        /// Keyed by area config id and filled by InitAreas; it is null before that runs.
        /// </summary>
        internal Dictionary<AreaDataId, Area> areas { get; private set; }
        public void InitAreas()
        {
            this.areas = new Dictionary<AreaDataId, Area>();
            foreach (var areaConf in conf.areas.Values)
            {
                areas.Add(areaConf.Id, new Area(areaConf, this));
            }
        }

        /// <summary>
        /// Indexes the dictionary directly, so an unknown id throws KeyNotFoundException, unlike
        /// GetDungeon, which returns null.
        /// </summary>
        public IArea GetArea(AreaDataId areaId)
        {
            return areas[areaId];
        }
                                
        internal Dictionary<DungeonId, Dungeon> dungeons { get; private set; }
        public IEnumerable<DungeonId> Dungeons
        {
            // Builds a new list on each read, in the order of conf.dungeons.Keys, with tutorial
            // dungeons filtered out.
            get { return new List<DungeonId>(conf.dungeons.Keys.Where(k => conf.tutorialGlobals.TutorialDungeonIds.Contains(k) == false)); }
        }

        public DungeonData CurrentDungeon
        {
            get { return conf.dungeons[currentDungeonId]; }
        }

        public void InitDungeons()
        {
            // Each configured dungeon starts Open if it is a tutorial dungeon and Locked
            // otherwise; saved states are applied further down.
            this.dungeons = new Dictionary<DungeonId, Dungeon>();
            foreach (DungeonData data in conf.dungeons.Values)
            {
                this.dungeons.Add(data.Id, new Dungeon(conf, data.Id,
                    conf.tutorialGlobals.TutorialDungeonIds.Contains(data.Id) ? DungeonState.Open : DungeonState.Locked));
            }

            // Links both normal and nightmare dungeons to the area that lists them; a dungeon
            // listed by two areas keeps the last area visited.
            foreach (var item in areas)
            {
                foreach (var dungeonId in item.Value.AreaData.DungeonIds)
                {
                    var d = GetDungeon(dungeonId) as Dungeon;
                    d.AreaId = item.Key;
                }
                
                foreach (var dungeonId in item.Value.AreaData.NightmareDungeonIds)
                {
                    var d = GetDungeon(dungeonId) as Dungeon;
                    d.AreaId = item.Key;
                }
            }

            // Each tutorial dungeon is forced to Completed and saved. Its next dungeon first takes
            // its saved state, and if that is still Locked it is opened and saved, so the dungeon
            // after a tutorial ends up at least Open.
            foreach (var dungeonId in conf.tutorialGlobals.TutorialDungeonIds)
            {
                this.SetDungeonState(dungeonId, DungeonState.Completed);
                var d = GetDungeon(dungeonId);

                var nd = d.DungeonData.NextDungeonId;
                if (nd.IsEmpty()==false)
                {                                                            
                    var dNext = GetDungeon(nd);

                    var el = dNext as Dungeon;
                    ReadDungeonProgression(el);
                    if (dNext.DungeonState == DungeonState.Locked)
                    {
                        SetDungeonState(nd, DungeonState.Open);

                        this.WriteDungeonProgression(dNext);
                    }
                }

                this.WriteDungeonProgression(d);
            }


            // Reloads every dungeon from PlayerPrefs and writes them all back, so the defaults set
            // above persist. Tutorial dungeons read back as Completed because they were just
            // saved.
            ReadDungeonProgression();                        
                                                
            // For each area whose state is Completed, only the first nightmare dungeon is opened,
            // and only if it is Locked; this change is kept in memory and not written back here.
            foreach (var kvp in areas)
            {
                var area = kvp.Value;
                if (area.GetAreaState == AreaState.Completed)
                {
                    var nightmareDungeons = area.AreaData.NightmareDungeonIds;
                    
                    if (nightmareDungeons.Length > 0)
                    {
                        var nightmareDungeonId = nightmareDungeons[0];
                        var nightmareDungeon = this.GetDungeon(nightmareDungeonId);

                        if (nightmareDungeon.DungeonState == DungeonState.Locked)
                        {
                            SetDungeonState(nightmareDungeonId, DungeonState.Open);
                        }
                    }
                }
            }              
        }
                

        /// <summary>
        /// Logs an error and returns null for an unknown id rather than throwing.
        /// </summary>
        public IDungeon GetDungeon(DungeonId dungeonId)
        {
            Dungeon result;


            if (this.dungeons.TryGetValue(dungeonId, out result))
                return result;

            SelviTorGame.LogError("Couldn't find dungeon '{0}'!", dungeonId);

            return null;
        }

        /// <summary>
        /// Changes only the in-memory state; callers write it through WriteDungeonProgression. An
        /// unknown id throws KeyNotFoundException.
        /// </summary>
        internal void SetDungeonState(DungeonId dungeonId, DungeonState state)
        {
            dungeons[dungeonId].DungeonState = state;
        }

        void ReadDungeonProgression()
        {
            foreach (Dungeon d in dungeons.Values)
            { 
                ReadDungeonProgression(d);
            }

            WriteDungeonProgression();
        }

        /// <summary>
        /// A missing or empty saved string means no save, and the dungeon falls back to the same
        /// Open or Locked default as InitDungeons. Enum.Parse throws on text that is not a
        /// DungeonState name or number.
        /// </summary>
        void ReadDungeonProgression(Dungeon dungeon)
        {
            string state = EngineUtils.LoadString((string)(SelvitorId)dungeon.DungeonData.Id + "State");

            if (string.IsNullOrEmpty(state))
            {
                dungeon.DungeonState = conf.tutorialGlobals.TutorialDungeonIds.Contains(dungeon.DungeonData.Id) ? DungeonState.Open : DungeonState.Locked;
            }
            else
            {
                DungeonState dState = (DungeonState)Enum.Parse(typeof(DungeonState), state);
                dungeon.DungeonState = dState;
            }
        }

        /// <summary>
        /// Writes each state as its enum name, the form that ReadDungeonProgression parses.
        /// PlayerPrefs.Save is not called here.
        /// </summary>
        public void WriteDungeonProgression()
        {
            foreach (Dungeon d in dungeons.Values)
            {
                string state = d.DungeonState.ToString();
                UnityEngine.PlayerPrefs.SetString(Str.Format("{0}State", d.DungeonData.Id), state);
            }
        }
        public void WriteDungeonProgression(IDungeon dungeon)
        {
            string state = dungeon.DungeonState.ToString();
            UnityEngine.PlayerPrefs.SetString(Str.Format("{0}State", dungeon.DungeonData.Id), state);
        }

        public AreaDataId GetCurrentAreaId()
        {
            return GetCurrentAreaId(this.metagame.game.InitialWorldId);
        }

        /// <summary>
        /// Scans the world's areas in order and returns the first unlocked area that is directly
        /// followed by a Locked one. Example: states Completed, Open, Locked return the second
        /// area. If every area is unlocked, or no unlocked area precedes a locked one, the result
        /// is Empty.
        /// </summary>
        public AreaDataId GetCurrentAreaId(WorldDataId worldId)
        {
            var world = this.metagame.game.GetWorld(worldId);
            
            for (int i = 0; i < world.AreaIds.Length; i++)
            {
                AreaDataId id = world.AreaIds[i];
                var area = this.GetArea(id);
                if (area.GetAreaState == AreaState.Locked && i > 0)
                {
                    var currentAreaId = world.AreaIds[i - 1];
                    var currentArea = this.GetArea(currentAreaId);

                    if (currentArea.GetAreaState != AreaState.Locked)
                    {
                        return currentAreaId;
                    }
                }
            }
            return AreaDataId.Empty;
        }

        public DungeonId GetCurrentDungeonId()
        {
            var currentAreaId = this.GetCurrentAreaId(this.metagame.game.InitialWorldId);
            return GetCurrentDungeonId(currentAreaId);
        }

        /// <summary>
        /// Applies the same rule to the area's normal dungeon list, so states Completed, Completed,
        /// Open, Locked return the third dungeon. Nightmare dungeons are not considered, and an
        /// Empty area id returns Empty at once.
        /// </summary>
        public DungeonId GetCurrentDungeonId(AreaDataId areaId)
        {
            if (areaId.IsEmpty())
            {
                return DungeonId.Empty;
            }
                        
            var area = this.GetArea(areaId);

            for (int i = 0; i < area.AreaData.DungeonIds.Length; i++)
            {
                DungeonId id = area.AreaData.DungeonIds[i];
                var dungeon = this.GetDungeon(id);

                if (dungeon.DungeonState == DungeonState.Locked && i > 0)
                {
                    var currentDungeonId = area.AreaData.DungeonIds[i - 1];
                    var currentDungeon = this.GetDungeon(currentDungeonId);

                    if (currentDungeon.DungeonState != DungeonState.Locked)
                    {
                        return currentDungeonId;
                    }
                }
            }                        

            return DungeonId.Empty;
        }
    }
}
