using SelviTor.Engine;

namespace SelviTor.Client
{
    /// <summary>
    /// A component that stands for one instance, such as a collected hero, and carries its id.
    /// </summary>
    public interface IIdentifiable
    {
        SelvitorId Id { get; }
    }
}
