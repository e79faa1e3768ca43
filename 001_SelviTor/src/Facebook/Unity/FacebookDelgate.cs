/*
 * Declares the generic callback type that receives one IResult-derived result.
 */
namespace Facebook.Unity
{
    public delegate void FacebookDelegate<T>(T result) where T : IResult;
}
