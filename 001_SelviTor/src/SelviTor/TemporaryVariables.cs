/*
 * Serializable holder for a tunable monster turn delay, with a default of 0.5.
 */
namespace SelviTor {

    [System.Serializable]
    public class TemporaryVariables {

        public float MonsterTurnDelay = 0.5f;
    }
}
