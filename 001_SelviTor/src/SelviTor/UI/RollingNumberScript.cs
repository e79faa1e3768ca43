/*
 * Declares a callback that receives an array of object parameters.
 */
namespace SelviTor.UI
{
    public delegate void RollingNumberCallback(object[] parameters);
}
