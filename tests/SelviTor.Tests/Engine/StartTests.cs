using SelviTor.Engine;
using SelviTor.Engine.Messages;
using Xunit;

namespace SelviTor.Tests.Engine
{
  public class StartTests
  {
    [Fact]
    public void NewPlayerIsCreatedOnTheServerAndLogsIn()
    {
      using (var h = new GameHarness())
      {
        var started = (GameStartedEvent)h.Start();
        Assert.True(started.NewPlayer);
        Assert.Equal("player1", (string)started.PlayerId);
        Assert.Equal(TutorialStage.PlayerCreation, started.TutorialStage);
      }
    }
  }
}
