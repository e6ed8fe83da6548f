// The start: the host builds LobbyScene and a typed login connects.
using Xunit;

namespace Tests
{
    /// <summary>
    /// The host starts in LobbyScene on the login panel; a typed name and a click connect it, and
    /// the status line names the localhost server.
    /// </summary>
    public class StartTests : Harness
    {
        [Fact]
        public void LoginThroughTypedCommandsShowsTheOptionsPanel()
        {
            Assert.Contains("panel Canvas/LoginPanel on", Look());
            Do("type PlayerNameInput alice", "click LoginButton", "wait 1");
            string screen = Look();
            Assert.Contains("text Canvas/ConnectionStatus \"Connected to localhost:", screen);
            Assert.Contains("panel Canvas/OptionsPanel on", screen);
        }

        [Fact]
        public void SecondPlayerRunsAsAChildProcess()
        {
            // bob's own screen shows the options panel, so his login has gone through by the time
            // SecondPlayer returns.
            Peer bob = SecondPlayer("bob");
            Assert.Contains("panel Canvas/OptionsPanel on", bob.Look());
        }
    }
}
