/*
 * Plain record of a trait's id, name, description and icon id.
 */
namespace SelviTor.Engine.Config
{
	public class TraitData
	{
		public TraitDataId Id;
		public string Name;
		public string Description;
		public string IconId;
	}
}
