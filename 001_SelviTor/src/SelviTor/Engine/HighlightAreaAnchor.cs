/*
 * Highlight anchors: LeaderHero is 0, NewHero is 1.
 */
namespace SelviTor.Engine
{
    public enum HighlightAreaAnchor
    {
        LeaderHero = 0, 
        NewHero
    }
}
