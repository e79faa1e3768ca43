/*
 * Event button corner positions: TopLeft is 0, TopRight is 1.
 */
namespace SelviTor.Engine {
    public enum EventButtonLayout {
      TopLeft = 0,
      TopRight = 1
    }
}
