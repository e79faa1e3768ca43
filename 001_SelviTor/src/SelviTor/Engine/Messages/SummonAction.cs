/*
 * Message carrying the SummonType to summon with.
 */
namespace SelviTor.Engine.Messages
{
    public class SummonAction : OOBAction
    {
        public SummonType SummonType;
    }
}
