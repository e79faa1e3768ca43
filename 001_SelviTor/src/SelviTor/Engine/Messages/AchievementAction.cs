/*
 * Achievement messages under OOBAction: collecting one achievement by id, and refreshing dailies
 * with no payload.
 */
namespace SelviTor.Engine.Messages {
    public class AchievementAction : OOBAction {
	}

	public class CollectAchievementAction : AchievementAction {
        public AchievementDataId AchievementDataId;
	}

	public class RefreshDailiesAction : AchievementAction {
	}
}
