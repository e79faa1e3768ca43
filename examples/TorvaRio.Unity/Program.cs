using System.Threading;
using TorvaRio.Debug;
using TorvaRio.Unity;
using UnityEngine;

// TorvaRio.Unity as a caller uses it: DbgUnity's logger from a worker thread and the main thread,
// and a card flying into place with MoveTowards, run by the engine stand-in's frame loop.
static class Program
{
  class FlyToSlot : MonoBehaviour
  {
    public Vector2 slot;

    void Update()
    {
      ((RectTransform)transform).MoveTowards(slot, new Vector3(0, 0, 15), 0.6f);
    }
  }

  static int Main()
  {
    DbgUnity.InitUnityProfiler();
    DbgUnity.InitUnityLogger();
    var log = Dbg.GetLogger("example");

    // Logged from another thread: kept until the main thread logs next.
    var worker = new Thread(() => log.Info("loaded the deck on a worker thread")) { Name = "loader" };
    worker.Start();
    worker.Join();
    log.Info("main thread: building the board");

    var canvas = new GameObject("Canvas", typeof(RectTransform)).GetComponent<RectTransform>();
    canvas.sizeDelta = new Vector2(800, 600);
    var card = new GameObject("Card", typeof(RectTransform)).GetComponent<RectTransform>();
    card.SetParent(canvas, false);
    card.anchoredPosition = new Vector2(-300, -200);
    card.gameObject.AddComponent<FlyToSlot>().slot = new Vector2(100, 50);

    for (int frame = 1; frame <= 30; frame++)
    {
      Host.RunFrame(1f / 30);
      if (frame % 5 == 0)
        log.Info($"frame {frame}: card at {card.position}, scale {card.localScale.x:F2}, rotation z {card.rotation.eulerAngles.z:F0}");
    }
    return 0;
  }
}
