/*
 * Single-method contract that a caller uses to trigger a death.
 */
namespace SelviTor.Client.Battle
{
    public interface IDeathTrigger
    {
        void TriggerDeath();
    }
}
