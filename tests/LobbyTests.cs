// The lobby: login, saved nickname, rooms, room list, join, leave, start, disconnect, regions.
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Com.Talmenex.MobileMultiplayerFps;
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Each test plays alice through Do and Look here and, where needed, bob as a Peer; assertions
    /// match lines of the look output such as 'panel &lt;path&gt; on'.
    /// </summary>
    public class LobbyTests : Harness
    {
        /// <summary>
        /// Types the nickname, clicks login and waits for the OptionsPanel, which these tests take
        /// as the sign that the client is connected.
        /// </summary>
        void Login(string nick)
        {
            Do("type PlayerNameInput " + nick, "click LoginButton");
            UntilShown("panel Canvas/OptionsPanel on");
        }

        /// <summary>
        /// Returns the commands rather than running them, so Do and Peer.Run can share them. The
        /// size is a dropdown index one below the room's maximum: index 4 gives 1/5, 7 gives 1/8
        /// and 1 gives 1/2.
        /// </summary>
        static string[] Create(string room, int size = 4) => new[] { "click CreateRoomPanelButton",
            "choose RoomSizeDropdown " + size, "type RoomNameInput " + room, "click CreateRoomButton" };

        /// <summary>
        /// Waits for the peer's InsideRoomPanel, so the caller can rely on the room existing on the
        /// server.
        /// </summary>
        static void Create(Peer p, string room, int size = 4)
        {
            p.Run(Create(room, size));
            Wait(p, "panel Canvas/InsideRoomPanel on");
        }

        static void Leave(Peer p)
        {
            p.Run("click LeaveButton");
            Wait(p, "panel Canvas/OptionsPanel on");
        }

        /// <summary>Runs the peer's frames until its screen (or OBJECT's subtree) shows the text.</summary>
        static string Wait(Peer p, string text, string obj = null)
        {
            // Up to 40 looks with 0.2 s of the peer's game time between them, about 8 s in all,
            // before the test fails.
            for (int i = 0; i < 40; i++)
            {
                string s = p.Look(obj);
                if (s.Contains(text)) return s;
                p.Run("wait 0.2");
            }
            // Assert.Fail throws, so this return is never reached; it is there because the method
            // must return a value on every path.
            Assert.Fail("the second player never showed " + text);
            return null;
        }

        static void JoinFromList(Peer p)
        {
            p.Run("click ShowRoomListButton");
            Wait(p, "RoomRow(Clone)/JoinRoomButton");
            p.Run("click JoinRoomButton");
            Wait(p, "panel Canvas/InsideRoomPanel on");
        }

        /// <summary>alice creates the room and bob joins it from his list; both are in it.</summary>
        Peer BobJoinsAlicesRoom(string room)
        {
            Login("alice");
            Do(Create(room));
            UntilShown("panel Canvas/InsideRoomPanel on");
            Peer bob = SecondPlayer("bob");
            JoinFromList(bob);
            UntilShown("PlayerNameText \"bob\"");
            return bob;
        }

        /// <summary>
        /// The name line must be followed directly by its PlayerIndicator line, since .* does not
        /// cross a newline; with mine true the indicator under text="alice" must read [active].
        /// </summary>
        static bool Marked(string tree, string nick, bool mine) =>
            Regex.IsMatch(tree, $"text=\"{nick}\" .*\n *PlayerIndicator \\[{(mine ? "active" : "inactive")}\\]");

        /// <summary>
        /// Counts active and inactive objects alike, so pooled rows count; the g test leaves out
        /// objects Unity reports as destroyed.
        /// </summary>
        static int Rows(string name) => EngineHost.SceneObjects.Count(g => g && g.name == name);

        [Fact]
        public void LoginSavesTheTypedNicknameAndConnects()
        {
            // With the name input empty, login does nothing: the status stays "--", the login
            // panel stays and no connection starts.
            string screen = Do("click LoginButton", "wait 0.5", "look");
            Assert.Contains("text Canvas/ConnectionStatus \"--\"", screen);
            Assert.Contains("panel Canvas/LoginPanel on", screen);
            Assert.False(PhotonNetwork.IsConnected);

            Do("type PlayerNameInput alice");
            // Invoking onClick directly lets the next line read the status straight after the
            // handler, while it still says Connecting.
            Find("LoginButton").GetComponent<Button>().onClick.Invoke();
            Assert.Contains("text Canvas/ConnectionStatus \"Connecting to internet..\"", Look());
            UntilShown("text Canvas/ConnectionStatus \"Connected to localhost:");
            Assert.Contains("panel Canvas/OptionsPanel on", Look());
            Assert.Equal("alice", PlayerPrefs.GetString(SavedValues.playerprefNickName));
            Assert.Equal("alice", PhotonNetwork.NickName);
        }

        [Fact]
        public void SavedNicknameIsWelcomedAndUsedOnTheNextStart()
        {
            Login("alice");
            // Restart keeps PrefsFile, so the saved nickname is read back: the welcome shows and
            // the name input is not shown.
            Restart();
            string screen = Look();
            Assert.Contains("text Canvas/LoginPanel/Welcome \"Welcome alice\"", screen);
            Assert.DoesNotContain("PlayerNameInput", screen);
            Do("click LoginButton");
            UntilShown("panel Canvas/OptionsPanel on");
            Assert.Equal("alice", PhotonNetwork.NickName);
        }

        [Fact]
        public void PickedRoomSizeIsTheNextRoomsMaximum()
        {
            Login("alice");
            Assert.Contains("dropdown Canvas/CreateRoomPanel/RoomSizeDropdown 4 \"5\"", Do("click CreateRoomPanelButton", "look"));
            Do("choose RoomSizeDropdown 7", "type RoomNameInput big", "click CreateRoomButton");
            UntilShown("RoomInfoText \"Room: 'big' visible,open 1/8 players.\"");
        }

        [Fact]
        public void CreateRoomWithTypedOrNumberedName()
        {
            Login("alice");
            Do(Create("arena"));
            UntilShown("panel Canvas/InsideRoomPanel on");
            string screen = Look();
            Assert.Contains("RoomInfoText \"Room: 'arena' visible,open 1/5 players.\"", screen);
            Assert.Contains("PlayerRow(Clone)/PlayerNameText \"alice\"", screen);
            Assert.Contains("StartButton/Text \"Start\"", screen);
            Assert.True(Find("PlayerIndicator").activeInHierarchy);

            Do("click LeaveButton");
            UntilShown("panel Canvas/OptionsPanel on");
            // The name input is empty after leaving, so the next create gets 'Room : ' and one to
            // four digits.
            Assert.Contains("input Canvas/CreateRoomPanel/RoomNameInput \"\"", Do("click CreateRoomPanelButton", "look"));
            Do("click CreateRoomButton");
            Until(() => Regex.IsMatch(Look(), "RoomInfoText \"Room: 'Room : \\d{1,4}' visible,open 1/5"), what: "a numbered room");
        }

        [Fact]
        public void RoomListFollowsRoomsAndReusesHiddenRows()
        {
            Login("alice");
            Do("click ShowRoomListButton");
            UntilShown("panel Canvas/RoomListPanel on");
            Peer bob = SecondPlayer("bob");
            Create(bob, "b1");
            UntilShown("RoomRow(Clone)/RoomPlayersText \"1/5\"");
            Assert.Contains("RoomRow(Clone)/RoomNameText \"b1\"", Look());

            Leave(bob);
            // A room that bob left is dropped from alice's list; its row stops showing in the look
            // output.
            Until(() => !Look().Contains("RoomRow(Clone)"), what: "the removed room's row hidden");
            Create(bob, "b2");
            UntilShown("RoomRow(Clone)/RoomNameText \"b2\"");
            // Still one row object in the scene: the row hidden for b1 was reused for b2.
            Assert.Equal(1, Rows("RoomRow(Clone)"));

            Do("click BackButton");
            Assert.Contains("panel Canvas/OptionsPanel on", Look());
            Leave(bob);
            Create(bob, "b2", 1);
            Do("click ShowRoomListButton");
            UntilShown("RoomRow(Clone)/RoomPlayersText \"1/2\"");
            Assert.Equal(1, Rows("RoomRow(Clone)"));

            // a room that went while alice was out of the lobby is not listed when she comes back
            Do("click BackButton", "wait 0.2");
            Leave(bob);
            Do("click ShowRoomListButton");
            UntilShown("panel Canvas/RoomListPanel on");
            Assert.DoesNotContain("RoomRow(Clone)", Look());
        }

        [Fact]
        public void JoinFromARowListsBothPlayersEachMarkingItsOwn()
        {
            Peer bob = SecondPlayer("bob");
            Create(bob, "duel");
            Login("alice");
            Do("click ShowRoomListButton");
            UntilShown("RoomRow(Clone)/RoomNameText \"duel\"");
            Do("click JoinRoomButton");
            UntilShown("PlayerNameText \"bob\"");
            string mine = Look("PlayerList");
            // On alice's screen her indicator is active and bob's inactive; on failure the message
            // shows the whole tree.
            Assert.True(Marked(mine, "alice", true) && Marked(mine, "bob", false), mine);
            // bob made the room, so only he has the StartButton.
            Assert.DoesNotContain("StartButton", Look());

            // Looks only at bob's PlayerList subtree, where the marks are the other way round.
            string his = Wait(bob, "text=\"alice\"", "PlayerList");
            Assert.True(Marked(his, "bob", true) && Marked(his, "alice", false), his);
        }

        [Fact]
        public void JoinRandomCreatesARoomWhenNoneIsOpenElseJoinsOne()
        {
            Login("alice");
            Do("click JoinRandomButton");
            UntilShown("panel Canvas/InsideRoomPanel on");
            // With no open room, join random makes a numbered room of default size 5; its name is
            // captured to check bob's join.
            Match room = Regex.Match(Look(), "RoomInfoText \"Room: '(Room : \\d+)' visible,open 1/5");
            Assert.True(room.Success);
            Peer bob = SecondPlayer("bob");
            bob.Run("click JoinRandomButton");
            Wait(bob, $"RoomInfoText \"Room: '{room.Groups[1].Value}' visible,open 2/5");
        }

        [Fact]
        public void LeavePoolsRowsAndHandsTheStartButtonOn()
        {
            Peer bob = BobJoinsAlicesRoom("hall");

            Do("click LeaveButton");
            UntilShown("panel Canvas/OptionsPanel on");
            // Both player rows stay in the scene but none is active: leaving pools them instead of
            // destroying them.
            Assert.Equal(2, Rows("PlayerRow(Clone)"));
            Assert.DoesNotContain(EngineHost.SceneObjects, g => g && g.name == "PlayerRow(Clone)" && g.activeSelf);
            // Left alone, bob becomes master and gets Start; alice is gone from his list and the
            // count drops to 1/5.
            string his = Wait(bob, "StartButton/Text \"Start\"");
            Assert.DoesNotContain("\"alice\"", his);
            Assert.Contains("visible,open 1/5", his);

            // bob's row of the room he joined is pooled on leaving, so the gone room is not listed
            Leave(bob);
            bob.Run("click ShowRoomListButton");
            Assert.DoesNotContain("RoomRow(Clone)", Wait(bob, "panel Canvas/RoomListPanel on"));
        }

        [Fact]
        public void MastersStartLoadsTheGameSceneOnBothClients()
        {
            Peer bob = BobJoinsAlicesRoom("match");
            Do("click StartButton");
            UntilShown("scene GameScene");
            Wait(bob, "scene GameScene");
        }

        [Fact]
        public void ServerGoingAwayIsShownAndQuitEnds()
        {
            // A server just for this test, so stopping it leaves the shared server to the other
            // tests.
            var gone = new PhotonServer.Server(0);
            gone.Start();
            string server = Environment.GetEnvironmentVariable("PHOTON_SERVER");
            try
            {
                // Set before Login so that this connection goes to the server about to be stopped.
                Environment.SetEnvironmentVariable("PHOTON_SERVER", "localhost:" + gone.Port);
                Login("alice");
                gone.Stop();
                UntilShown("text Canvas/ConnectionStatus \"Disconnected : ");
            }
            finally { Environment.SetEnvironmentVariable("PHOTON_SERVER", server); }
            Do("click QuitButton");
            Assert.True(EngineHost.QuitRequested);
        }

        [Fact]
        public void RegionDropdownListsThirteenRegionsAndGivesTheShownCode()
        {
            // 13 regions, starting on "Best Location" with code "best"; index 12 shows "USA, West"
            // and gives "usw", so the code follows the shown option.
            Assert.Contains("Dropdown value=0 shown=\"Best Location\" options=13", Look("RegionDropdown"));
            ServersRegoins regions = Find("RegionDropdown").GetComponent<ServersRegoins>();
            Assert.Equal("best", regions.GetCurrentServerCode());
            Assert.Contains("dropdown Canvas/LoginPanel/RegionDropdown 12 \"USA, West\"", Do("choose RegionDropdown 12", "look"));
            Assert.Equal("usw", regions.GetCurrentServerCode());
        }
    }
}
