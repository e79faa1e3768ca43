namespace SelviTor.Engine.Impl.Battle
{
    /// <summary>
    /// Whose side of a battle round is running. Player actions are handed to the player turn only
    /// in the Player phase.
    /// </summary>
    internal enum Phase
    {
        None,
        Player,
        Opponent
    }
}
