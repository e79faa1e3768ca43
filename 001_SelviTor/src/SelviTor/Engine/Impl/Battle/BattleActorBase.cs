/*
 * Shared base for battle participants. It holds the engine, config, event queue and an id, and
 * gives each actor its own random stream from the supplied noise. It reads the actor's values from
 * the queue's live state under keys of the form Actors={Id}={name}. PostInit posts a value of "0"
 * for each status that StatusExts.Enumerate yields for ActorStatus.All.
 */
using SelviTor.Engine.Messages;
using SelviTor.Utility;

namespace SelviTor.Engine.Impl.Battle
{
    internal abstract class BattleActorBase
    {
        protected readonly BattleEngine battleEngine;
        protected readonly Impl.SelviTorConfig conf;
        public readonly BattleActorId Id;
        public IRandomState random;
        protected readonly BattleEventQueue Events;

        /// <summary>
        /// PostInit is virtual and would run here before any derived constructor body. Passing
        /// false lets a subclass call it later, once its own fields are set.
        /// </summary>
        protected BattleActorBase(BattleEventQueue eq, Impl.SelviTorConfig c, BattleEngine d, BattleActorId id, INoiseVal noise, bool postInit)
        {
            Events = eq;
            battleEngine = d;
            conf = c;
            Id = id;
            random = noise.ToRng();
            if (postInit) PostInit();
        }

        protected Metagame metagame
        {
            get { return battleEngine.game.metagame; }
        }

        internal virtual void PostInit()
        {
            foreach (var st in StatusExts.Enumerate(ActorStatus.All))
            {
                Events.Post(new BattleStateSetValueEvent { Key = Str.Format("Actors={0}=Status={1}", Id, st), Value = "0" });
            }
        }

        string MakeKey(string name)
        {
            return Str.Format("Actors={0}={1}", Id, name);
        }

        protected int GetIntValue(string name)
        {
            return Events.LiveState.GetIntValue(MakeKey(name));
        }
    }
}
