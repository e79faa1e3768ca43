/*
 * Hero origin values, from Internal at 0 through Cheat at 5.
 */
namespace SelviTor.Engine
{
    public enum HeroSource
    {
        Internal = 0,
        Initial,
        Summon,
        Battle,
        Quest,
        Cheat
    }
}
