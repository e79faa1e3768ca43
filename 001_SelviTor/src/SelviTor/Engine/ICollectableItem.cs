/*
 * A collectable item carries an IsNew flag that can be read and set.
 */
namespace SelviTor.Engine
{
    public interface ICollectableItem
    {
        bool IsNew { get; set; }
    }
}
