/*
 * Noise lookups indexed by string or int; each value is itself indexable, allowing chained
 * lookups.
 */
namespace SelviTor.Engine.Impl
{
    public interface INoiseGen
    {
        INoiseVal this[string s] { get; }
        INoiseVal this[int i] { get; }
    }

    public interface INoiseVal : INoiseGen
    {
        uint Value { get; }
    }

    public interface IRandomState
    {
        INoiseVal Next();
    }
}
