// The lobby's background and the small UI helpers.
using System;
using System.Linq;
using Com.Talmenex.MobileMultiplayerFps;
using Example;
using Photon.Chat.UtilityScripts;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Tests in the lobby's wandering node background, and on helpers added to the scene at run
    /// time, then driven by clicks.
    /// </summary>
    public class UiHelperTests : Harness
    {
        /// <summary>
        /// Only the direct children of Background, that is, the nodes.
        /// </summary>
        static Transform[] Nodes() => Find("Background").transform.Cast<Transform>().ToArray();

        /// <summary>
        /// Inclusive on every bound, so a node resting exactly on an edge still counts as inside.
        /// </summary>
        static bool Inside(Vector3 p) =>
            p.x >= SmallWorldBackground.minXValue && p.x <= SmallWorldBackground.maxXValue &&
            p.y >= SmallWorldBackground.minYValue && p.y <= SmallWorldBackground.maxYValue &&
            p.z >= SmallWorldBackground.minZValue && p.z <= SmallWorldBackground.maxZValue;

        /// <summary>A helper where a scene would hold it: an object with the component, fields set before it wakes.</summary>
        static GameObject Spawn<T>(string name, params object[] fields) where T : Component
        {
            var go = new GameObject(name);
            // Unity runs Awake only when the object becomes active, so keeping it inactive lets
            // Scenes.Fill set the fields first.
            go.SetActive(false);
            T c = go.AddComponent<T>();
            Scenes.Fill(c, fields);
            go.SetActive(true);
            return go;
        }

        [Fact]
        public void BackgroundFillsToItsCountWandersStaysInBoundsAndLinesFollowDistance()
        {
            Do("wait 1");
            Assert.Equal(20, Look("Background").Split("Node(Clone) [active]").Length - 1);
            // 190 lines is 20 * 19 / 2, one line for each pair of the 20 nodes.
            Assert.Equal(190, Look("Lines").Split("line [active]").Length - 1);
            Transform[] nodes = Nodes();
            Assert.All(nodes, n => Assert.True(Inside(n.localPosition)));

            Vector3[] before = nodes.Select(n => n.localPosition).ToArray();
            Do("wait 0.02");
            float[] moved = nodes.Select((n, i) => Vector3.Distance(n.localPosition, before[i])).ToArray();
            // In one 0.02 s step every node moves more than 0.05, and at least 19 of the 20 move
            // less than 0.18.
            Assert.All(moved, d => Assert.True(d > 0.05f));
            Assert.True(moved.Count(d => d < 0.18f) >= 19);

            Transform a = nodes[3], b = nodes[7];
            // A node pushed 500 past the x limit is back inside after a single step.
            a.localPosition = new Vector3(SmallWorldBackground.maxXValue + 500, 0, 0);
            Do("wait 0.02");
            Assert.True(Inside(a.localPosition));

            // b is placed 20 units from a, towards the centre, so exactly one line joins them.
            b.localPosition = a.localPosition + new Vector3(a.localPosition.x > 0 ? -20 : 20, 0, 0);
            Do("wait 0.02");
            LineRenderer[] lines = Find("Lines").GetComponentsInChildren<LineRenderer>();
            bool Joins(LineRenderer l, Transform p, Transform q) =>
                Vector3.Distance(l.GetPosition(0), p.position) < 0.5f && Vector3.Distance(l.GetPosition(1), q.position) < 0.5f;
            LineRenderer near = lines.Single(l => Joins(l, a, b) || Joins(l, b, a));
            Assert.InRange(near.startWidth, 0.97f, 1.03f); // lineWidth 2 * on-screen distance 20 / lineRange 40
            // Lines spanning more than 45 on screen, ignoring depth, are drawn at the minimum
            // width of 0.2.
            Assert.All(lines.Where(l => ((Vector2)(l.GetPosition(0) - l.GetPosition(1))).magnitude > 45), l => Assert.Equal(0.2f, l.startWidth, 3));
        }

        [Fact]
        public void ClickOnTheTouchingPanelMovesANodeToThePoint()
        {
            // The screen centre is 640, 360, so this click is 100 px right of and above it.
            Do("wait 0.5", "click TouchingPanel 740 460");
            float at = (float)Math.Tan(Math.PI / 6) * 10 * 100 / 360; // 100 px off centre, camera 10 in front, 60 degrees
            Assert.Contains(Nodes(), n => Vector3.Distance(n.localPosition, new Vector3(at, at, 0)) < 0.3f);
        }

        [Fact]
        public void CameraSwitchShowsTheNextObjectWrappingAroundAndNamesIt()
        {
            GameObject[] cams = { new GameObject("CamA"), new GameObject("CamB"), new GameObject("CamC") };
            cams[1].SetActive(false);
            cams[2].SetActive(false);
            Text label = new GameObject("CamLabel").AddComponent<Text>();
            GameObject go = Spawn<CameraSwitch>("Switch", "objects", cams, "text", label);
            // A Button is added so that the typed click reaches NextCamera.
            go.AddComponent<Button>().onClick.AddListener(go.GetComponent<CameraSwitch>().NextCamera);
            Assert.Contains("text CamLabel \"CamA\"", Look());
            Do("click Switch");
            Assert.Contains("text CamLabel \"CamB\"", Look());
            Assert.Equal(new[] { false, true, false }, cams.Select(c => c.activeSelf));
            // Two more clicks go on to CamC and then wrap to CamA.
            Do("click Switch", "click Switch");
            Assert.Contains("text CamLabel \"CamA\"", Look());
            Assert.Equal(new[] { true, false, false }, cams.Select(c => c.activeSelf));
        }

        [Fact]
        public void LevelResetClickReloadsTheFirstScene()
        {
            Do("type PlayerNameInput zed");
            Spawn<LevelReset>("Reset");
            // The reload drops both the spawned Reset object and the typed name.
            Do("click Reset", "wait 0.1");
            Assert.Null(Find("Reset"));
            string screen = Look();
            Assert.Contains("scene LobbyScene", screen);
            Assert.Contains("input Canvas/LoginPanel/PlayerNameInput \"\"", screen);
        }

        [Fact]
        public void EventSystemSpawnerAddsOneOnlyWhenNoneExists()
        {
            Assert.Contains("StandaloneInputModule", Look("EventSystem"));
            // One EventSystem already exists, so the extra spawner must not add another.
            Spawn<EventSystemSpawner>("SecondSpawner");
            Do("wait 0.1");
            Assert.Single(UnityEngine.Object.FindObjectsOfType<EventSystem>());
        }

        [Fact]
        public void OnStartDeleteAndCrownSetActiveFalseRemoveTheirObjects()
        {
            Spawn<OnStartDelete>("Temporary");
            Assert.NotNull(Find("Temporary"));
            // OnStartDelete's object is still there when spawned and is gone one frame later.
            Do("wait 0.02");
            Assert.Null(Find("Temporary"));

            GameObject crown = Spawn<CrownUI>("Crown");
            // Under the Canvas the crown is listed as a panel; the added Button lets a click reach
            // SetActiveFalse.
            crown.transform.SetParent(Find("Canvas").transform);
            crown.AddComponent<Button>().onClick.AddListener(crown.GetComponent<CrownUI>().SetActiveFalse);
            Assert.Contains("panel Canvas/Crown on", Look());
            Do("click Crown");
            Assert.Contains("panel Canvas/Crown off", Look());
        }

        [Fact]
        public void TextButtonTransitionHoversUnlessNotInteractableAndResetsWhenShownOrHidden()
        {
            Do("type PlayerNameInput alice", "click LoginButton");
            UntilShown("panel Canvas/OptionsPanel on");
            GameObject go = Find("CreateRoomPanelButton").transform.Find("Text").gameObject;
            var hover = go.GetComponent<TextButtonTransition>();
            var pointer = new PointerEventData(UnityEngine.Object.FindObjectOfType<EventSystem>());
            string Color() => Look("CreateRoomPanelButton/Text");
            const string white = "color=(1, 1, 1, 1)", black = "color=(0, 0, 0, 1)";

            // Entering turns the text black and leaving turns it white; while the button is not
            // interactable, entering leaves it white.
            hover.OnPointerEnter(pointer);
            Assert.Contains(black, Color());
            hover.OnPointerExit(pointer);
            Assert.Contains(white, Color());
            Find("CreateRoomPanelButton").GetComponent<Button>().interactable = false;
            hover.OnPointerEnter(pointer);
            Assert.Contains(white, Color());
            Find("CreateRoomPanelButton").GetComponent<Button>().interactable = true;

            // Text that is hovered when its panel closes is reset to white.
            hover.OnPointerEnter(pointer);
            Do("click CreateRoomPanelButton");
            Assert.Contains(white, Color());
            // Hover colour is forced here, so showing the options panel again must reset it to
            // white.
            go.GetComponent<Text>().color = hover.HoverColor;
            Do("click CreateRoomBackButton");
            Assert.Contains("panel Canvas/OptionsPanel on", Look());
            Assert.Contains(white, Color());
        }

        [Fact]
        public void ClearAllSavedValuesMakesTheNextLobbyAskForANameAgain()
        {
            Do("type PlayerNameInput alice", "click LoginButton");
            UntilShown("panel Canvas/OptionsPanel on");
            // After a login, the next lobby greets the saved name; clearing every saved value
            // empties the name box again.
            Restart();
            Assert.Contains("text Canvas/LoginPanel/Welcome \"Welcome alice\"", Look());
            SavedValues.ClearAllSavedValues();
            Restart();
            string screen = Look();
            Assert.Contains("input Canvas/LoginPanel/PlayerNameInput \"\"", screen);
            Assert.DoesNotContain("Welcome alice", screen);
        }
    }
}
