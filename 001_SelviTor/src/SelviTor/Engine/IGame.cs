/*
 * Top-level game facade that serves config lookups for worlds, areas, rooms, items, notifications,
 * info, tips and skills, together with tutorial and hero collection queries. Callers drive the
 * game by passing GameAction values to SendAction and reading GameEvent values back through
 * PollEvent. Cheats are reached through the Cheater property.
 */
using System;
using System.Collections.Generic;
using SelviTor.Engine.Config;
using SelviTor.Engine.Messages;
using SelviTor.Engine.Impl;

namespace SelviTor.Engine
{
    public interface IGame
    {
        IMetagame Metagame { get; }

        INoiseVal Noise { get; }

        TutorialStage GetTutorialStage { get; }

        DungeonId GetTutorialDungeonId { get; }

        WorldDataId InitialWorldId { get; }

        WorldData GetWorld(WorldDataId worldId);

        AreaData GetAreaData(AreaDataId areaId);

        RoomData GetRoom(RoomDataId roomId);

        IEnumerable<ItemDataId> AvailableItems { get; }

        ItemData GetItemData(ItemDataId itemId);

        // Actions and Events
        void SendAction(GameAction act);

        /// <summary>
        /// SendAction returns nothing, so events come back only through this separate call.
        /// </summary>
        GameEvent PollEvent();

        // Cheat Methods
        ICheater Cheater { get; }

        //Hero Collection Queries
        HeroId TargetHeroId { get; }

        IEnumerable<HeroId> FusionHeroIds { get; }

        // Notifications
        NotificationData GetNotificationData(NotificationDataId notificationId);

        // Info queries
        bool TryGetInfoData(InfoDataId infoId, out InfoData infoData);

        TipData GetRandomTip();

        SkillData GetSkill(SkillDataId leaderSkill);

        int GemMineTickRate { get; }

        /// <summary>
        /// Returns a duration rather than a clock time: the span left until the daily refresh.
        /// </summary>
        TimeSpan GetTimeUntilDailyRefresh();
    }
}
