// Test harness: the stand-in server in this process, this process as the first player through the
// example's Host, and a second player as a child process of the example fed the same typed commands.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Example;
using Photon.Pun;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Each test starts on a fresh LobbyScene with empty PlayerPrefs, against one shared server.</summary>
    public abstract class Harness : IDisposable
    {
        static PhotonServer.Server server;
        protected readonly string PrefsFile = Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid() + ".json");
        readonly List<Peer> peers = new List<Peer>();

        protected Harness()
        {
            if (server == null)
            {
                server = new PhotonServer.Server(0);
                server.Start();
            }
            Environment.SetEnvironmentVariable("PHOTON_SERVER", "localhost:" + server.Port);
            Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", PrefsFile);
            Restart();
        }

        /// <summary>Quits and starts this player's program again, keeping its PlayerPrefs.</summary>
        protected void Restart()
        {
            if (PhotonNetwork.IsConnected) PhotonNetwork.Disconnect();
            EngineHost.Reset();
            Host.Setup();
            Host.Start();
        }

        /// <summary>Runs typed commands as the player would, returning what they printed.</summary>
        protected string Do(params string[] commands)
        {
            var output = new StringWriter();
            foreach (string c in commands) Host.Execute(c, output);
            return output.ToString();
        }

        protected string Look(string obj = null) => Do(obj == null ? "look" : "look " + obj);

        /// <summary>Runs frames until the condition holds; fails after the given seconds of wall clock.</summary>
        protected void Until(Func<bool> condition, double seconds = 10, string what = "condition")
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                if (clock.Elapsed.TotalSeconds > seconds) Assert.Fail("timed out waiting for " + what);
                Host.Frames(1);
            }
        }

        protected void UntilShown(string text, double seconds = 10) => Until(() => Look().Contains(text), seconds, text);

        protected static GameObject Find(string name) =>
            EngineHost.SceneObjects.Where(g => g.name == name).OrderBy(g => g.activeInHierarchy ? 0 : 1).FirstOrDefault();

        /// <summary>This client's copy of its own player, or (mine false) of another player.</summary>
        protected static GameObject Player(bool mine = true) =>
            GameObject.FindGameObjectsWithTag("Player").FirstOrDefault(g => g.GetComponent<PhotonView>().IsMine == mine);

        protected Peer SecondPlayer(string nick = null)
        {
            var peer = new Peer(this);
            peers.Add(peer);
            if (nick != null) peer.Run("type PlayerNameInput " + nick, "click LoginButton", "wait 0.5");
            return peer;
        }

        public void Dispose()
        {
            foreach (Peer p in peers) p.Dispose();
            if (PhotonNetwork.IsConnected) PhotonNetwork.Disconnect();
            Host.Frames(2);
            EngineHost.Reset();
            File.Delete(PrefsFile);
        }

        /// <summary>Another player: the example program in a child process, with its own PlayerPrefs.</summary>
        protected sealed class Peer : IDisposable
        {
            readonly Process process;
            readonly BlockingCollection<string> lines = new BlockingCollection<string>();
            readonly string prefs = Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid() + ".json");
            int marks;

            internal Peer(Harness local)
            {
                var info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Example.dll"))
                {
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                };
                info.Environment["PHOTON_SERVER"] = Environment.GetEnvironmentVariable("PHOTON_SERVER");
                info.Environment["PLAYERPREFS_FILE"] = prefs;
                process = Process.Start(info);
                process.OutputDataReceived += (_, e) => { if (e.Data != null) lines.Add(e.Data); };
                process.ErrorDataReceived += (_, e) => { };
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
            }

            /// <summary>Sends the commands and waits until they ran, running this process's frames meanwhile; returns what they printed.</summary>
            public string Run(params string[] commands)
            {
                string mark = "mark" + ++marks;
                foreach (string c in commands.Append(mark)) process.StandardInput.WriteLine(c);
                var output = new List<string>();
                var clock = Stopwatch.StartNew();
                while (true)
                {
                    if (lines.TryTake(out string line, 5))
                    {
                        if (line.Contains("'" + mark + "'")) return string.Join("\n", output);
                        output.Add(line);
                    }
                    else Host.Frames(1);
                    if (clock.Elapsed.TotalSeconds > 60) Assert.Fail("the second player did not answer: " + string.Join(", ", commands));
                }
            }

            public string Look(string obj = null) => Run(obj == null ? "look" : "look " + obj);

            public void Dispose()
            {
                try
                {
                    process.StandardInput.WriteLine("quit");
                    if (!process.WaitForExit(5000)) process.Kill();
                }
                catch (Exception) { }
                File.Delete(prefs);
            }
        }
    }
}
