namespace SelviTor.Engine
{
    /// <summary>
    /// Item types
    /// - Single: Item has impact on one targeted hero
    /// - Area: Impact for area individuals
    /// </summary>
    public enum ItemType
    {
        /// <summary>
        /// Single is 0, so a default ItemType reads as Single.
        /// </summary>
        Single,
        Area
    }
}
