/*
 * Cheat contract over game state: skipping time, granting gold and honor, spending energy, giving
 * runes, unlocking dungeons, resetting or completing achievements, and granting heroes or items;
 * battle cheats sit behind BattleCheater.
 */
namespace SelviTor.Engine
{
    public interface ICheater
    {
        IBattleCheater BattleCheater { get; }
        
        void SkipTime(long seconds);

        void GiveGold(int amount);

        void GiveHonor(int amount);

        void SpendEnergy();

        void GiveRune();

        void GiveRuneShards();

        void UnlockNextDungeon();

        void UnlockAllDungeons();

        void ResetAchievements();

        void CompleteAllAchievements();

        void GiveHero(HeroDataId heroId);

        void GiveItem(ItemDataId itemId);
    }
}
