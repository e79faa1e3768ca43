/*
 * Pairs a Defence value with a float DamageTaken figure, as a plain record.
 */
namespace SelviTor.Engine.Config
{
	public class PlayerDefenceData
	{
		public int Defence;
		public float DamageTaken;
	}
}
