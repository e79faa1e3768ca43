/*
 * Dialogue character size and expression values; the expression None is 4, not 0.
 */
namespace SelviTor.Engine
{
    public enum DialogueCharacter
    {
        None = 0,
        Small,
        Large // 2
    }

    public enum DialogueCharacterExpression
    {
        Default = 0,
        Grim,
        Happy,
        Worried, // 3
        None
    }
}
