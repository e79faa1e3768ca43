/*
 * Reads typed values out of the string tree behind an IBattleState. Per-actor values live under
 * the path Actors, actor id, value name, with path parts joined by '=' as in keys such as
 * Actors=<id>=Status=<flag>. GetActorStrSet walks that path, and the string and int getters read
 * the value found there. Timed effects are stored as expiration turn numbers and compared with
 * TurnIndex, so a status or ability counts as active only while its stored turn is greater than
 * the current one. GetActorStatus keeps a one-entry, per-thread cache of its last result.
 */
using System;
using System.Collections.Generic;
using SelviTor.Engine.Config;
using SelviTor.Engine.Impl;
using SelviTor.Utility;

namespace SelviTor.Engine
{
    /// <summary>
    /// Extension methods for querying the battle state.
    /// </summary>
    public static class BattleStateExts
    {
        /// <summary>
        /// One-entry cache for GetActorStatus, made of the tree instance, the actor id and the
        /// computed flags; ThreadStatic gives each thread its own copy of all three, so threads
        /// never see each other's cached entry.
        /// </summary>
        [ThreadStatic]
        private static StrTree GetActorStatus_cachedtree;
        [ThreadStatic]
        private static BattleActorId GetActorStatus_cachedactorId;
        [ThreadStatic]
        private static ActorStatus GetActorStatus_cachedresult;

        /// <summary>
        /// The name may itself be an '='-joined path such as "BaseHero=HeroData=Id", which reaches
        /// values nested deeper under the actor; the final "=" step selects the value below that
        /// node.
        /// </summary>
        private static StrTree GetActorStrSet(IBattleState bs,
            BattleActorId id, string name)
        {
            return bs.Values.Subtree("Actors")
                .Subtree(id)
                .RawSubtree(name).RawSubtree("=");
        }

        private static string GetActorStr(IBattleState bs, BattleActorId id, string name)
        {
            return GetActorStrSet(bs, id, name).StringValue;
        }

        private static int GetActorInt(IBattleState bs, BattleActorId id, string name)
        {
            return GetActorStrSet(bs, id, name).IntValue;
        }

        /// <summary>
        /// Gets the current health of the given monster.
        /// </summary>
        public static int GetMonsterHealth(this IBattleState state,
            BattleMonsterId monsterId)
        {
            return GetActorInt(state, monsterId, "Health");
        }

        /// <summary>
        /// Gets the number of ticks left till the given monster attacks.
        /// </summary>
        /// <param name="monsterId">Monster ID.</param>
        /// <returns>Number of turns that must pass before the monster
        /// attacks.</returns>
        public static int GetMonsterTurnsUntilAttack(this IBattleState state,
            BattleMonsterId monsterId)
        {
            return GetActorInt(state, monsterId, "TurnsUntilAttack");
        }

        /// <summary>
        /// Gets the current status of the given monster.
        /// </summary>
        public static ActorStatus GetMonsterStatus(this IBattleState state,
            BattleMonsterId monsterId)
        {
            return state.GetActorStatus(monsterId);
        }

        /// <summary>
        /// Gets the number of tokens the given hero has.
        /// </summary>
        public static int GetHeroTokenCount(this IBattleState state,
            BattleHeroId heroId)
        {
            return GetActorInt(state, heroId, "TokenCount");
        }

        public static int GetActorFrozenTurnsLeft(this IBattleState state, BattleActorId actorId)
        {
            return GetActorInt(state, actorId, "FrozenTurnsLeft");
        }

        public static int GetActorCursedTurnsLeft(this IBattleState state, BattleActorId actorId)
        {
            return GetActorInt(state, actorId, "CursedTurnsLeft");
        }

        public static int GetActorPoisonedTurnsLeft(this IBattleState state, BattleActorId actorId)
        {
            return GetActorInt(state, actorId, "PoisonedTurnsLeft");
        }

        public static bool GetHeroCanAct(this IBattleState state, BattleHeroId heroId)
        {
            // CanAct is stored as an int, and any nonzero value means the hero can act.
            return GetActorInt(state, heroId, "CanAct") != 0;
        }

        public static int GetActorShield(this IBattleState state, BattleActorId actorId)
        {
            return GetActorInt(state, actorId, "Shield");
        }

        /// <summary>
        /// Current room index.
        /// </summary>
        public static int GetRoomIndex(this IBattleState state)
        {
            // The room and turn indices are stored as strings at top-level keys and parsed on
            // every call; both GetValue implementations throw InvalidOperationException naming the
            // key when it is missing.
            return Str.ToInt(state.GetValue("RoomIndex"));
        }

        /// <summary>
        /// Index of the current turn. For example, if the current state is
        /// that no-one has attacked, the index is 0.
        /// </summary>
        public static int GetTurnIndex(this IBattleState state)
        {
            return Str.ToInt(state.GetValue("TurnIndex"));
        }

        private static StrTree GetActorStatusExpirations(
            this IBattleState state, BattleActorId actorId)
        {
            return GetActorStrSet(state, actorId, "Status");
        }

        /// <summary>
        /// Maps each ActorStatus flag value to its name, which is the key under the actor's Status
        /// node. It is filled lazily on first use because a ThreadStatic field starts null on every
        /// thread, so an inline initializer would only take effect on one thread.
        /// </summary>
        [ThreadStatic]
        private static Dictionary<int, string> statusnames;

        /// <summary>
        /// Gets the given actor's current status.
        /// </summary>
        public static ActorStatus GetActorStatus(this IBattleState state,
            BattleActorId actorId)
        {
            // The cache is hit only when the very same tree instance and actor id are asked for
            // again; after an event whose UpdateState hands back a different tree, the next call
            // recomputes.
            if (GetActorStatus_cachedtree != state.Values ||
                GetActorStatus_cachedactorId != actorId)
            {
                using (Prof.P("uncached actorstatus"))
                {
                    if (statusnames == null)
                    {
                        statusnames = new Dictionary<int, string>();
                        foreach (ActorStatus s in ActorStatus.All.Enumerate())
                        {
                            statusnames.Add((int)s, s.ToString());
                        }
                    }

                    int cur = state.GetTurnIndex();
                    ActorStatus expirations = 0;

                    StrTree actorExpirations = state.GetActorStatusExpirations(actorId);

                    // A flag is set when its stored expiration turn is greater than the current
                    // turn. Example: at turn 5, Frozen stored as 7 is active on turns 5 and 6 and
                    // gone at 7, while an expiration of 0, which BattleMonster writes to clear a
                    // flag, is never active once the turn index is zero or more.
                    foreach (ActorStatus s in ActorStatus.All.Enumerate())
                    {
                        if (actorExpirations.GetIntValue(statusnames[(int)s]) > cur)
                            expirations |= s;
                    }
                    // The cache is written only after the full scan, so an exception midway leaves
                    // the previous entry in place.
                    GetActorStatus_cachedtree = state.Values;
                    GetActorStatus_cachedactorId = actorId;
                    GetActorStatus_cachedresult = expirations;
                }
            }

            return GetActorStatus_cachedresult;
        }

        /// <summary>
        /// Gets the turn on which the given ability will expire for the
        /// given actor.
        /// </summary>
        public static int GetAbilityExpiration(this IBattleState state,
            BattleActorId actorId, ActorStatus st)
        {
            // Reads the value at Status=<flag name>, the same key BattleMonster.SetStatus writes,
            // which is the first turn on which that flag no longer counts as active.
            return GetActorInt(state, actorId, Str.Format("Status={0}", st));
        }

        // Turn in which it is no longer active...
        public static IEnumerable<AbilityDataId> GetActiveAbilities(
            this IBattleState state, BattleActorId actorId)
        {
            // Each child of ActiveAbilities is read as "abilityId=endTurn", split at the first
            // '='. Only abilities whose end turn is still greater than the current turn are
            // yielded, so expired entries stay in the tree but are skipped. Example: at turn 3,
            // "a1=3" is skipped and "a1=4" is returned. Being an iterator, the turn index is read
            // when enumeration starts, not when the method is called.
            int turnind = state.GetTurnIndex();
            foreach (string keyval in
                 state.Values.Subtree("Actors")
                 .Subtree(actorId)
                 .Subtree("ActiveAbilities"))
            {
                int ind = keyval.IndexOf("=");
                AbilityDataId id = (AbilityDataId)keyval.Substring(0, ind);
                int endturn = Str.ToInt(keyval.Substring(ind + 1));
                if (endturn > turnind)
                    yield return id;
            }
        }

        public static string GetHeroHitEffectId(
            this IBattleState state, BattleHeroId heroId)
        {
            return GetActorStr(state, heroId, "BaseHero=HeroData=HitEffectId");
        }

        public static HeroDataId GetHeroDataId(
            this IBattleState state, BattleHeroId heroId)
        {
            return (HeroDataId)GetActorStr(state, heroId, "BaseHero=HeroData=Id");
        }

        public static AttackType GetHeroAttackType(
            this IBattleState state, BattleHeroId heroId)
        {
            // The stored int is cast straight to the enum, with no check that it names a defined
            // value.
            return (AttackType)GetActorInt(state, heroId, "BaseHero=HeroData=AttackType");
        }

        public static IEnumerable<AbilityDataId> GetHeroComboAbilities(
            this IBattleState state, BattleHeroId heroId)
        {
            // Each entry is split on '=' and its second part is taken as the ability id; nothing
            // is read until the result is enumerated.
            foreach (string aId in GetActorStrSet(state, heroId, "BaseHero=HeroData=ComboAbilities"))
            {
                yield return (AbilityDataId)aId.Split('=')[1];
            }
        }

        public static int GetHeroArmorPenetration(
            this IBattleState state, BattleHeroId heroId)
        {
            return GetActorInt(state, heroId, "BaseHero=ArmorPenetration");
        }

        public static Elements GetHeroElements(
            this IBattleState state, BattleHeroId heroId)
        {
            return (Elements)GetActorInt(state, heroId, "BaseHero=Elements");
        }

        public static int GetHeroMaxHealth(
            this IBattleState state, BattleHeroId heroId)
        {
            return GetActorInt(state, heroId, "BaseHero=Health");
        }

        public static int GetHeroBaseDefence(
            this IBattleState state, BattleHeroId heroId)
        {
            return GetActorInt(state, heroId, "BaseHero=Defence");
        }

        public static int GetHeroBaseRecovery(
            this IBattleState state, BattleHeroId heroId)
        {
            return GetActorInt(state, heroId, "BaseHero=Recovery");
        }

        public static int GetHeroBaseAttack(
            this IBattleState state, BattleHeroId heroId)
        {
            return GetActorInt(state, heroId, "BaseHero=Attack");
        }

        public static HeroId GetBaseHeroId(
            this IBattleState state, BattleHeroId heroId)
        {
            return (HeroId)GetActorStr(state, heroId, "BaseHero=Id");
        }

        public static string GetHeroName(
            this IBattleState state, BattleHeroId heroId)
        {
            return GetActorStr(state, heroId, "BaseHero=Name");
        }
    }
}
