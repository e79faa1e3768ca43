namespace SelviTor.Engine
{
    /// <summary>
    /// Values are explicit, and Unknown is 10, after the ten real types; CriticalRate came later
    /// and is 11.
    /// </summary>
    public enum RuneType
    {
        Health = 0,
        Attack = 1,
        Defence = 2,
        Recovery = 3,
        ArmorPenetration = 4,
        DrainLife = 5,
        Resistance = 6,
        CounterDamage = 7,
        Gold = 8,
        Berserk = 9,
        Unknown = 10,
        CriticalRate = 11
    }
}
