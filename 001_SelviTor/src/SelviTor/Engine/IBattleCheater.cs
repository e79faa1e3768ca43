/*
 * Battle cheat contract with two parameterless actions, Blackjack and WinRoom.
 */
namespace SelviTor.Engine
{
    public interface IBattleCheater
	{
		void Blackjack();
		void WinRoom();
    }
}
