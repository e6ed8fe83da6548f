// The host program: sets the scenes and prefabs up, loads LobbyScene, and turns typed commands
// into the player's input, one command a line, running frames as Unity's loop would.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Photon.Pun;
using Object = UnityEngine.Object;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Host.Setup();
            Host.Start();
            string line;
            while (!EngineHost.QuitRequested && (line = Console.ReadLine()) != null)
            {
                if (!Host.Execute(line, Console.Out)) break;
            }
            if (PhotonNetwork.IsConnected) PhotonNetwork.Disconnect();
            return 0;
        }
    }

    /// <summary>What Unity does around the scripts: scenes, prefabs, frames and input. Tests call it too.</summary>
    public static class Host
    {
        public const float FrameSeconds = 0.02f;

        /// <summary>Registers the scene builders, builds the prefabs, gives PUN its prefabs by name.</summary>
        public static void Setup()
        {
            if (!Scenes.PlayerPrefab)
            {
                using (EngineHost.BuildingPrefabs()) Scenes.BuildPrefabs();
            }
            EngineHost.RegisterScene("LobbyScene", Scenes.BuildLobby);
            EngineHost.RegisterScene("GameScene", Scenes.BuildGame);
            EngineHost.RegisterScene("WinnerScene", Scenes.BuildWinner);
            var pool = (DefaultPool)PhotonNetwork.PrefabPool;
            pool.ResourceCache[Scenes.PlayerPrefab.name] = Scenes.PlayerPrefab;
            pool.ResourceCache[Scenes.WinnerPrefab.name] = Scenes.WinnerPrefab;
        }

        /// <summary>Loads LobbyScene and runs its first frames (built at the end of the first, started in the second).</summary>
        public static void Start()
        {
            SceneManager.LoadScene("LobbyScene");
            Frames(2);
        }

        /// <summary>Runs n frames of 0.02 s, each followed by a short pause so network messages arrive.</summary>
        public static void Frames(int n)
        {
            for (int i = 0; i < n && !EngineHost.QuitRequested; i++)
            {
                EngineHost.RunFrame();
                Thread.Sleep(5);
            }
        }

        static int FramesFor(float seconds) => Math.Max(1, (int)Math.Round(seconds / FrameSeconds));

        /// <summary>Runs one typed command; false when it was `quit`.</summary>
        public static bool Execute(string commandLine, TextWriter output)
        {
            string[] words = commandLine.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return true;
            string command = words[0].ToLowerInvariant();
            if (command == "quit") return false;
            int frames = 1;
            try
            {
                frames = Run(command, words, commandLine, output);
            }
            catch (IndexOutOfRangeException)
            {
                output.WriteLine($"error: {commandLine.Trim()}: missing argument");
            }
            catch (Exception e)
            {
                output.WriteLine($"error: {commandLine.Trim()}: {e.Message}");
            }
            Frames(frames);
            return true;
        }

        /// <summary>Does the command's input and returns how many frames still to run (at least one).</summary>
        static int Run(string command, string[] words, string line, TextWriter output)
        {
            switch (command)
            {
                case "type":
                {
                    GameObject go = Need(words[1], output);
                    if (go != null) Type(go, Rest(line, 2), output);
                    return 1;
                }
                case "click":
                {
                    GameObject go = Need(words[1], output);
                    if (go != null)
                    {
                        Vector2 at = words.Length >= 4 ? new Vector2(Number(words[2]), Number(words[3]))
                            : new Vector2(Screen.width / 2f, Screen.height / 2f);
                        Click(go, at, output);
                    }
                    return 1;
                }
                case "choose":
                {
                    GameObject go = Need(words[1], output);
                    if (go == null) return 1;
                    Dropdown dropdown = go.GetComponent<Dropdown>();
                    if (dropdown == null) output.WriteLine($"error: {words[1]} has no Dropdown");
                    else dropdown.value = int.Parse(words[2], CultureInfo.InvariantCulture);
                    return 1;
                }
                case "key":
                {
                    KeyCode key = Key(words[1]);
                    Input.SetKey(key, true);
                    Frames(1);
                    Input.SetKey(key, false);
                    return 0;
                }
                case "hold":
                {
                    KeyCode key = Key(words[1]);
                    Input.SetKey(key, true);
                    Frames(FramesFor(Number(words[2])));
                    Input.SetKey(key, false);
                    return 0;
                }
                case "axis":
                {
                    Input.SetAxis(words[1], Number(words[2]));
                    return 1;
                }
                case "mouse":
                {
                    Input.SetAxis("Mouse X", Number(words[1]));
                    Input.SetAxis("Mouse Y", Number(words[2]));
                    Frames(1);
                    Input.SetAxis("Mouse X", 0);
                    Input.SetAxis("Mouse Y", 0);
                    return 0;
                }
                case "wait":
                    return FramesFor(Number(words[1]));
                case "look":
                    if (words.Length < 2) Look.Screen(output);
                    else
                    {
                        GameObject go = Need(Rest(line, 1), output);
                        if (go != null) Look.Tree(go, output);
                    }
                    return 1;
                default:
                    output.WriteLine($"error: unknown command '{words[0]}' (type, click, choose, key, hold, axis, mouse, wait, look, quit)");
                    return 1;
            }
        }

        static float Number(string s) => float.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);

        static KeyCode Key(string name)
        {
            if (Enum.TryParse(name, true, out KeyCode key) && Enum.IsDefined(typeof(KeyCode), key) && !char.IsDigit(name[0]))
                return key;
            throw new ArgumentException($"unknown key '{name}'");
        }

        /// <summary>The line after its first n words, spaces kept.</summary>
        static string Rest(string line, int n)
        {
            int i = 0;
            for (int w = 0; w < n; w++)
            {
                while (i < line.Length && char.IsWhiteSpace(line[i])) i++;
                while (i < line.Length && !char.IsWhiteSpace(line[i])) i++;
            }
            if (i < line.Length && char.IsWhiteSpace(line[i])) i++;
            return i < line.Length ? line.Substring(i).TrimEnd('\r', '\n') : "";
        }

        // ---------------------------------------------------------------- objects and UI input

        /// <summary>
        /// Finds OBJECT, a name or a path a/b/c, in the loaded scenes: the first object named a whose
        /// children lead down b/c. An active match is taken before an inactive one.
        /// </summary>
        public static GameObject Find(string path)
        {
            string[] parts = path.Split('/');
            GameObject inactive = null;
            foreach (GameObject go in EngineHost.SceneObjects.ToList())
            {
                if (!go || go.name != parts[0]) continue;
                foreach (GameObject match in Walk(go, parts, 1))
                {
                    if (match.activeInHierarchy) return match;
                    if (inactive == null) inactive = match;
                }
            }
            return inactive;
        }

        static IEnumerable<GameObject> Walk(GameObject go, string[] parts, int i)
        {
            if (i == parts.Length)
            {
                yield return go;
                yield break;
            }
            foreach (Transform child in go.transform)
                if (child.name == parts[i])
                    foreach (GameObject match in Walk(child.gameObject, parts, i + 1)) yield return match;
        }

        static GameObject Need(string path, TextWriter output)
        {
            GameObject go = Find(path);
            if (go == null) output.WriteLine($"error: no object '{path}'");
            return go;
        }

        /// <summary>Types into an InputField (its textComponent, the child "Text", shows it).</summary>
        static void Type(GameObject go, string text, TextWriter output)
        {
            InputField field = go.GetComponent<InputField>();
            if (field != null) field.text = text;
            else output.WriteLine($"error: {go.name} has no InputField");
        }

        /// <summary>
        /// A pointer click: an interactable Button's onClick, then every other enabled
        /// IPointerClickHandler on the object gets OnPointerClick at (X, Y). Hidden objects can't be clicked.
        /// </summary>
        static void Click(GameObject go, Vector2 at, TextWriter output)
        {
            if (!go.activeInHierarchy)
            {
                output.WriteLine($"error: {go.name} is not shown");
                return;
            }
            bool handled = false;
            Button button = go.GetComponent<Button>();
            if (button != null && button.enabled)
            {
                handled = true;
                if (button.IsInteractable()) button.onClick.Invoke();
                else output.WriteLine($"error: {go.name} is not interactable");
            }
            var data = new PointerEventData(Object.FindObjectOfType<EventSystem>()) { position = at };
            foreach (Component c in go.GetComponents<Component>())
            {
                if (c is Button || !(c is IPointerClickHandler handler)) continue;
                if (c is Behaviour b && !b.enabled) continue;
                handled = true;
                handler.OnPointerClick(data);
            }
            if (!handled) output.WriteLine($"error: {go.name} takes no clicks");
        }
    }
}
