/*
 * Internal saved state of one hero: an alignment id that defaults to Empty, a level, experience
 * and a new flag.
 */
using SelviTor.Engine.Config;

namespace SelviTor.Engine {
    internal class HeroSaveData {
        internal HeroAlignmentDataId AlignmentId = HeroAlignmentDataId.Empty;
        internal int Level;
        internal int Experience;
        internal bool IsNew;
    }
}
