/*
 * Holds the live battle state and the list of posted events. BattleState keeps a string tree that
 * each event transforms through its own UpdateState. BattleEventQueue applies each posted event to
 * that tree straight away and then lets EventQueue record it, until GetEvents hands over the
 * recorded batch and empties the list.
 */
using System;
using System.Collections.Generic;
using SelviTor.Engine.Config;
using SelviTor.Engine.Messages;
using SelviTor.Utility;
using System.Linq;
using SelviTor.Engine.Impl;

namespace SelviTor.Engine.Impl
{
    internal class BattleState : IBattleState
    {
        internal StrTree rawState = StrTree.Empty;

        public BattleState()
        {
        }

        public StrTree Values { get { return rawState; } }

        public IBattleState Snapshot
        {
            // A snapshot wraps the tree reference held right now. Later events replace LiveState's
            // reference, so the snapshot keeps reading the tree it was given.
            get { return new StateShot(rawState); }
        }

        /// <summary>
        /// Keys are '='-joined paths, and the value is the first entry under the key followed by
        /// '='. LINQ First throws InvalidOperationException on an empty sequence, and that is
        /// rethrown with the key in the message.
        /// </summary>
        public string GetValue(string key1)
        {
            try
            {
                return rawState.RawSubtree(key1 + "=").First();
            }
            catch (InvalidOperationException)
            {
                throw new InvalidOperationException(Str.Format(
                    "value not found for key {0}", key1));
            }
        }

        internal int GetIntValue(string key)
        {
            return Str.ToInt(GetValue(key));
        }

        private class StateShot : IBattleState
        {
            private StrTree rawState = StrTree.Empty;

            public StateShot(StrTree stat)
            {
                rawState = stat;
            }

            public string GetValue(string key1)
            {
                try
                {
                    return rawState.RawSubtree(key1 + "=").First();
                }
                catch (InvalidOperationException)
                {
                    throw new InvalidOperationException(Str.Format(
                        "value not found for key {0}", key1));
                }
            }

            public StrTree Values { get { return rawState; } }
        }

        public void UpdateState(GameEvent e)
        {
            using (Prof.P("updatestate"))
            {
                // The event returns the new tree, which replaces the one held here.
                rawState = e.UpdateState(rawState);
            }
        }
    }

    internal class EventQueue
    {
        List<GameEvent> events = new List<GameEvent>();

        public EventQueue() { }

        public virtual void Post(GameEvent e, bool silent = false)
        {
            if (!silent)
                events.Add(e);
        }

        public GameEvent[] GetEvents()
        {
            // The recorded events are copied out and the list is emptied, so each event is
            // returned by exactly one call.
            GameEvent[] evs = events.ToArray();
            events.Clear();
            return evs;
        }
    }

    /// <summary>
    /// Adds some helpers to allow access to the BattleState within
    /// the queue itself.
    /// </summary>
    internal class BattleEventQueue : EventQueue
    {
        public readonly BattleState LiveState = new BattleState();

        public BattleEventQueue()
        {
        }

        public IBattleState State
        {
            get
            {
                return LiveState.Snapshot;
            }
        }

        public override void Post(GameEvent e, bool silent = false)
        {
            // State is updated before the silent check, so a silent event still changes LiveState
            // but is not recorded for GetEvents.
            LiveState.UpdateState(e);

            base.Post(e, silent);
        }
    }
}
