
/*
 * Message type hierarchy for game actions. Every action derives from GameAction, and OOBAction
 * groups the start, HTTP response, player creation and name-check actions; HttpResponseAction
 * carries a url and the response text.
 */
namespace SelviTor.Engine.Messages {
    public class GameAction {
    }

    public class ReconnectAction : GameAction {
    }

    public class OOBAction : GameAction {
    }

    public class StartAction : OOBAction {
    }

    public class HttpResponseAction : OOBAction {

        public string url;
        public string text;
    }

    public class FriendListHttpResponseAction : HttpResponseAction {

    }

    public class CreatePlayerAction : OOBAction {

        public string Name;
    }

    public class CheckPlayerNameAction : OOBAction {

        public string Name;
    }
}
