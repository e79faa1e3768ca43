namespace SelviTor.Client
{
    /// <summary>
    /// Values for the sortingOrder argument of ClientUtils.InstantiatePortrait. Medium is 5, the
    /// order the other portrait callers pass.
    /// </summary>
    public static class PortraitSize
    {
        public const int Medium = 5;
    }
}
