using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SelviTor.Engine.Config;
using SelviTor.Engine.Messages;

namespace SelviTor.Engine.Impl
{
    /// <summary>
    /// Time-limited events: Globals.ActiveEvents names the running ones, each with its own
    /// dungeons. Event dungeons open once the player has reached EventsUnlockRank and has enough
    /// max energy for the dungeon's cost.
    /// </summary>
    internal class EventEngine
    {
        Metagame metagame;
        readonly SelviTorConfig conf;
        IRandomState random;

        protected readonly EventQueue Events;

        public EventEngine(EventQueue eq, SelviTorConfig c, Metagame m, INoiseVal noise)
        {
            Events = eq;
            conf = c;
            metagame = m;
            random = noise.ToRng();
        }

        Player player { get { return metagame.Player; } }

        /// <summary>
        /// An event action asks for the event dungeons to be checked again; each one it opens is
        /// reported.
        /// </summary>
        internal IEnumerator ProcessAction(EventAction action)
        {
            foreach (var dungeonId in UnlockEventDungeons())
                yield return new DungeonUnlockedEvent { DungeonId = dungeonId };
        }

        /// <summary>
        /// Only ids that have EventData count, so a listed event missing from the data is left out.
        /// </summary>
        public IEnumerable<EventDataId> GetActiveEvents
        {
            get
            {
                return conf.globals.ActiveEvents.Where(id => conf.events.ContainsKey(id)).ToArray();
            }
        }

        public bool EventsAvailable
        {
            get { return GetActiveEvents.Any(); }
        }

        internal EventData GetEventData(EventDataId eventDataId)
        {
            return conf.events[eventDataId];
        }

        /// <summary>
        /// Called when the player levels up: newly opened event dungeons are posted as
        /// DungeonUnlockedEvent.
        /// </summary>
        internal void RefreshDungeonLocks()
        {
            foreach (var dungeonId in UnlockEventDungeons())
                Events.Post(new DungeonUnlockedEvent { DungeonId = dungeonId });
        }

        /// <summary>
        /// Opens and saves every locked dungeon of an active event whose energy cost fits the
        /// player's max energy, and returns the ids it opened. Below EventsUnlockRank nothing opens.
        /// </summary>
        List<DungeonId> UnlockEventDungeons()
        {
            var unlocked = new List<DungeonId>();
            if (player.Level < conf.tutorialGlobals.EventsUnlockRank) return unlocked;

            var dungeonEngine = metagame.DungeonEngine;
            foreach (var eventId in GetActiveEvents)
            {
                foreach (var dungeonId in GetEventData(eventId).DungeonIds)
                {
                    var dungeon = dungeonEngine.GetDungeon(dungeonId);
                    if (dungeon.DungeonState != DungeonState.Locked) continue;
                    if (dungeon.DungeonData.EnergyCost > player.CurrentPlayerProgressionData.MaxEnergy) continue;

                    dungeonEngine.SetDungeonState(dungeonId, DungeonState.Open);
                    dungeonEngine.WriteDungeonProgression(dungeon);
                    unlocked.Add(dungeonId);
                }
            }
            return unlocked;
        }
    }
}
