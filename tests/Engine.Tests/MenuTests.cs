using Xunit;

namespace Engine.Tests
{
    public class MenuTests
    {
        [Fact]
        public void MainMenuCursorMovesDown()
        {
            GameHost.Start();
            Assert.Contains("New Game #FFFF00", GameHost.Screen);
            GameHost.Press("DPadDown");
            Assert.True(GameHost.WaitFor(() => GameHost.Screen.Contains("Options #FFFF00")), GameHost.Screen);
            GameHost.Press("DPadUp");
            Assert.True(GameHost.WaitFor(() => GameHost.Screen.Contains("New Game #FFFF00")), GameHost.Screen);
        }
    }
}
