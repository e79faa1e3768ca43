using DungeonMaster;
using UnityEngine;
using Xunit;

namespace SelviTor.Tests.DungeonMaster
{
  public class DungeonTests
  {
    const float Step = 0.05f;

    [Fact]
    public void TesterWalksTheCameraThroughEachRoomToTheEnd()
    {
      Host.Reset();
      // A tile prefab as the dungeon editor makes it: a node at each end, the far one a room.
      Host.CreatingAssets = true;
      var hall = new GameObject("Hall", typeof(Tile)).GetComponent<Tile>();
      hall.InitNodes();
      hall.Nodes[1].NodeType = NodeType.Room;
      new GameObject("Room").transform.SetParent(hall.Nodes[1].transform, false);
      Host.CreatingAssets = false;

      var camera = new GameObject("Camera", typeof(BezierCamera)).GetComponent<BezierCamera>();
      var dungeon = new GameObject("Dungeon", typeof(Dungeon)).GetComponent<Dungeon>();
      dungeon.Initialize("Crypt");
      dungeon.AddTile(hall);
      dungeon.AddTile(hall);
      var chest = new GameObject("Chest", typeof(DungeonObject));
      new GameObject("Tester", typeof(DungeonTester));

      Assert.Equal(2, dungeon.GetRoomCount());
      Assert.Equal(2, dungeon.BezierCurves.Count);
      Vector3 firstRoom = dungeon.GetRoomNode(0).transform.position;
      Vector3 lastRoom = dungeon.GetRoomNode(1).transform.position;
      Assert.Equal(new Vector3(0f, 3f, 79f), firstRoom);
      Assert.Equal(new Vector3(0f, 3f, 159f), lastRoom);

      // The camera rides the first curve and waits in the first room while the tester fights.
      Assert.True(Host.RunUntil(() => camera.currentBezierIndex == 1 && !camera.IsPlaying, 4000, Step));
      Assert.True(Vector3.Distance(firstRoom, camera.transform.position) < 0.01f);
      float arrived = Time.time;
      Assert.True(Host.RunUntil(() => camera.IsPlaying, 4000, Step));
      Assert.True(Time.time - arrived >= 4f);

      // After the last room the tester is told the dungeon ended and destroys it.
      Assert.True(Host.RunUntil(() => Dungeon.Current == null, 4000, Step));
      Assert.True(Vector3.Distance(lastRoom, camera.transform.position) < 0.01f);
      Assert.True(chest == null);
      Assert.Empty(Host.Exceptions);
    }
  }
}
