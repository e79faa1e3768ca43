/*
 * Plain record of a world's id, its text and the ids of its areas.
 */
namespace SelviTor.Engine.Config
{
	public class WorldData
	{
		public WorldDataId Id;
		public string Name;
		public string Description;
		public AreaDataId[] AreaIds;
	}
}
