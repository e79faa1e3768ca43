/*
 * Payload-free battle message for skipping a turn.
 */
namespace SelviTor.Engine.Messages {
    public class SkipTurnAction : BattleAction {
    }
}
