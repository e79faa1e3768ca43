/*
 * Element bit flags from Fire 0x1 to Chaos 0x20; All is 0x3F, which sets all six.
 */
using System;

namespace SelviTor.Engine
{
    [Flags]
    public enum Elements
    {
        None = 0x0,
        Fire = 0x1,
        Water = 0x2,
        Nature = 0x4,
        Light = 0x8,
        Dark = 0x10,
        Chaos = 0x20,
        All = 0x3F
    }
}
