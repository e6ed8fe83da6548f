// Stand-in for Unity's player loop and scene loading (EngineHost is the stand-in's own handle for the host), with SceneManager, Time and Application.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>What the host draws on: one drawn texture of OnGUI.</summary>
    public struct GuiDraw
    {
        public Rect rect;
    }

    /// <summary>The stand-in's own handle on the engine for the host program (not part of Unity).</summary>
    public static class EngineHost
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<(Object obj, double at)> pendingDestroys = new List<(Object, double)>();
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static string pendingScene;
        internal static string activeScene = "";
        internal static double now;
        internal static int buildingPrefabs;
        internal static bool loading;

        /// <summary>Raised at the start of every frame, on the frame loop's thread.</summary>
        public static event Action BeforeFrame;
        /// <summary>Set by Application.Quit.</summary>
        public static bool QuitRequested;
        /// <summary>What OnGUI drew during the last frame.</summary>
        public static List<GuiDraw> GuiDrawn = new List<GuiDraw>();

        public static IEnumerable<GameObject> SceneObjects => objects.Where(g => !g.destroyed).ToList();

        public static void RegisterScene(string name, Action build) => builders[name] = build;

        internal static void RequestScene(string name)
        {
            if (!builders.ContainsKey(name)) throw new ArgumentException("Scene '" + name + "' is not registered with the host");
            pendingScene = name;
        }

        sealed class PrefabScope : IDisposable
        {
            public void Dispose() => buildingPrefabs--;
        }

        /// <summary>While open, new GameObjects are prefabs: they never run and survive scene loads.</summary>
        public static IDisposable BuildingPrefabs()
        {
            buildingPrefabs++;
            return new PrefabScope();
        }

        static IEnumerable<T> Live<T>() where T : Component =>
            objects.Where(g => g.Running).SelectMany(g => g.components.OfType<T>()).ToList();

        static void Each<T>(Action<T> call) where T : Component
        {
            foreach (T c in Live<T>())
            {
                if (!c.owner.Running || (c is Behaviour b && !b.enabled) || c.destroyed) continue;
                try { call(c); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        /// <summary>One frame of 0.02 s: network, Start, FixedUpdate, physics, Update, coroutines, animators, OnGUI, then destroys and scene loads.</summary>
        public static void RunFrame()
        {
            try { BeforeFrame?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
            StartPending();
            Each<MonoBehaviour>(m => { if (m.started) Messages.Send(m, "FixedUpdate"); });
            Each<Rigidbody>(r => r.Step());
            StartPending();
            Each<MonoBehaviour>(m => { if (m.started) Messages.Send(m, "Update"); });
            foreach (MonoBehaviour m in Live<MonoBehaviour>())
                foreach (Coroutine co in m.coroutines.ToList())
                    if (m.coroutines.Contains(co) && m.owner.Running && co.Ready) co.Step();
            Each<Component>(c => c.EngineUpdate());
            GuiDrawn = new List<GuiDraw>();
            Each<MonoBehaviour>(m => { if (m.started) Messages.Send(m, "OnGUI"); });
            Input.EndFrame();
            EndFrame();
            now += Time.deltaTime;
        }

        /// <summary>Start for every behaviour that has not started, also those that the Starts make, before their first update.</summary>
        static void StartPending()
        {
            while (Live<MonoBehaviour>().Any(m => !m.started && m.enabled))
                Each<MonoBehaviour>(m =>
                {
                    if (m.started) return;
                    m.started = true;
                    Messages.Send(m, "Start");
                });
        }

        static void EndFrame()
        {
            foreach (var d in pendingDestroys.Where(d => d.at <= now + 1e-6).ToList())
            {
                pendingDestroys.Remove(d);
                DestroyNow(d.obj);
            }
            if (pendingScene != null)
            {
                string name = pendingScene;
                pendingScene = null;
                foreach (GameObject g in objects.Where(g => g.transform.parent == null && !g.keptOnLoad).ToList()) DestroyNow(g);
                activeScene = name;
                loading = true;
                try { builders[name](); }
                finally { loading = false; }
                List<GameObject> built = objects.Where(g => g.loading).ToList();
                foreach (GameObject g in built) g.loading = false;
                foreach (GameObject g in built)
                    if (g.Running) g.Wake();
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            if (obj is GameObject go)
            {
                List<GameObject> all = go.Subtree().ToList();
                foreach (GameObject g in all) if (g.Running) g.Sleep();
                foreach (Component c in all.SelectMany(g => g.components)) c.destroyed = true;
                foreach (GameObject g in all) { g.destroyed = true; objects.Remove(g); }
                go.transform.parent?.children.Remove(go.transform);
            }
            else if (obj is Component c && !(c is Transform))
            {
                if (c.owner.Running) c.Sleep();
                c.destroyed = true;
                c.owner.components.Remove(c);
            }
        }

        /// <summary>Destroys every object and clears the engine's state (for tests).</summary>
        public static void Reset()
        {
            foreach (GameObject g in objects.ToList()) DestroyNow(g);
            objects.Clear();
            pendingDestroys.Clear();
            pendingScene = null;
            activeScene = "";
            QuitRequested = false;
            GuiDrawn = new List<GuiDraw>();
            Input.Reset();
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
    }

    public static class Time
    {
        public static float deltaTime => 0.02f;
        public static float fixedDeltaTime => 0.02f;
        public static float time => (float)EngineHost.now;
    }

    public static class Application
    {
        public static void Quit() => EngineHost.QuitRequested = true;
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        /// <summary>Loads the scene at the end of the frame: the old scene's objects go, but those kept by DontDestroyOnLoad.</summary>
        public static void LoadScene(string sceneName) => EngineHost.RequestScene(sceneName);
        public static Scene GetActiveScene() => new Scene { name = EngineHost.activeScene };
        public static Scene GetSceneAt(int index)
        {
            if (index != 0) throw new ArgumentException("Invalid scene index " + index);
            return GetActiveScene();
        }
    }
}
