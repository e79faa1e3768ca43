/*
 * Empty base type that Globals and HeroGlobalData derive from.
 */
namespace SelviTor.Engine.Config {
	public class GlobalData {
	}
}
