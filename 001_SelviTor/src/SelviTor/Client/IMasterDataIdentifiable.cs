using SelviTor.Engine;

namespace SelviTor.Client
{
    /// <summary>
    /// A component whose instance is built from a hero's master data row; DataId names that row.
    /// </summary>
    public interface IMasterDataIdentifiable
    {
        HeroDataId DataId { get; }
    }
}
