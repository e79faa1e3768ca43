/*
 * State-change events that set or remove one '='-path key in the battle state tree. They neither
 * yield nor reset actions, and each applies its change before passing the tree on to the base
 * GameEvent.UpdateState.
 */
using SelviTor.Utility;
using SelviTor.Engine.Messages;

namespace SelviTor.Engine.Impl
{
    internal class BattleStateChangeEvent : GameEvent
    {
        public override bool Yield { get { return false; } }
        public override bool ResetActions { get { return false; } }
    }

    internal class BattleStateSetValueEvent : BattleStateChangeEvent
    {
        public string Key;
        public string Value;

        public override StrTree UpdateState(StrTree state)
        {
            SetValue(ref state, Key, Value);

            return base.UpdateState(state);
        }
    }

    internal class BattleStateRemoveKeyEvent : BattleStateChangeEvent
    {
        public string Key;

        public override StrTree UpdateState(StrTree state)
        {
            RemoveKey(ref state, Key);

            return base.UpdateState(state);
        }
    }
}
