// Stand-in for PUN 2's PhotonNetwork: the connection to the stand-in server, rooms, lobby, RPCs, network instantiation and scene sync, with every callback dispatched in the frame loop.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace Photon.Pun
{
    /// <summary>The prefabs PhotonNetwork.Instantiate finds by name; the host fills ResourceCache.</summary>
    public class DefaultPool
    {
        public readonly Dictionary<string, GameObject> ResourceCache = new Dictionary<string, GameObject>();
    }

    public static class PhotonNetwork
    {
        /// <summary>One TCP connection; its reader thread only queues what arrives.</summary>
        sealed class Connection
        {
            readonly TcpClient tcp;
            readonly StreamWriter writer;

            public Connection(TcpClient tcp)
            {
                this.tcp = tcp;
                writer = new StreamWriter(tcp.GetStream(), new UTF8Encoding(false)) { AutoFlush = true };
                new Thread(Read) { IsBackground = true, Name = "PUN stand-in reader" }.Start();
            }

            void Read()
            {
                try
                {
                    var reader = new StreamReader(tcp.GetStream(), new UTF8Encoding(false));
                    string line;
                    while ((line = reader.ReadLine()) != null)
                        if (line.Length > 0) incoming.Enqueue((this, JsonNode.Parse(line).AsObject()));
                }
                catch (Exception) { }
                incoming.Enqueue((this, new JsonObject { ["ev"] = "_closed" }));
            }

            public void Send(JsonObject message)
            {
                try { writer.Write(message.ToJsonString() + "\n"); }
                catch (Exception) { tcp.Close(); } // the reader reports the loss
            }

            public void Close() => tcp.Close();
        }

        static readonly ConcurrentQueue<(Connection from, JsonObject message)> incoming = new ConcurrentQueue<(Connection, JsonObject)>();
        static readonly List<MonoBehaviourPunCallbacks> targets = new List<MonoBehaviourPunCallbacks>();
        static readonly Dictionary<int, PhotonView> views = new Dictionary<int, PhotonView>();
        static readonly List<(GameObject root, int actor)> instantiated = new List<(GameObject, int)>();
        static readonly Dictionary<(Type, string), MethodInfo[]> rpcMethods = new Dictionary<(Type, string), MethodInfo[]>();
        static Connection connection;
        static Room room;
        static bool leaving, pausedForLevelLoad;
        static int lastViewNumber;

        static PhotonNetwork() => EngineHost.BeforeFrame += OnBeforeFrame;

        public static DefaultPool PrefabPool { get; set; } = new DefaultPool();
        public static bool AutomaticallySyncScene { get; set; }
        public static Player LocalPlayer { get; } = new Player(-1, "", true);
        public static string NickName { get => LocalPlayer.NickName; set => LocalPlayer.NickName = value; }
        public static string ServerAddress { get; private set; } = "";
        public static bool IsConnected => connection != null;
        public static bool InLobby { get; private set; }
        public static bool InRoom => room != null && !leaving;
        public static Room CurrentRoom => room;
        public static bool IsMasterClient => InRoom && IsMasterActor(LocalPlayer);
        public static Player[] PlayerList => room == null ? new Player[0] : room.Players.Values.OrderBy(p => p.ActorNumber).ToArray();

        // ---- operations ----

        /// <summary>Connects to PHOTON_SERVER (host:port, default localhost:5055); OnConnected and OnConnectedToMaster follow.</summary>
        public static bool ConnectUsingSettings()
        {
            if (connection != null) { Debug.LogWarning("ConnectUsingSettings() failed. Can only connect while disconnected."); return false; }
            // The address comes from the PHOTON_SERVER environment variable, and the link is a
            // single TCP connection carrying one JSON object per line. PUN instead reads its
            // PhotonServerSettings asset and speaks Photon's own protocol.
            string address = Environment.GetEnvironmentVariable("PHOTON_SERVER");
            if (string.IsNullOrEmpty(address)) address = "localhost:5055";
            try
            {
                int colon = address.LastIndexOf(':');
                string host = address.Substring(0, colon);
                int port = int.Parse(address.Substring(colon + 1));
                foreach (IPAddress ip in Dns.GetHostAddresses(host).OrderBy(a => a.AddressFamily == AddressFamily.InterNetwork ? 0 : 1))
                {
                    var tcp = new TcpClient(ip.AddressFamily) { NoDelay = true };
                    try
                    {
                        if (tcp.ConnectAsync(ip, port).Wait(3000))
                        {
                            connection = new Connection(tcp);
                            ServerAddress = address;
                            return true;
                        }
                    }
                    catch (Exception) { }
                    tcp.Dispose();
                }
            }
            catch (Exception e) { Debug.LogWarning("Connecting to " + address + " failed: " + e.Message); }
            LocalEvent(DisconnectCause.ExceptionInitConnect);
            return false;
        }

        /// <summary>Ends the connection; afterwards everything is as at start. OnDisconnected follows.</summary>
        public static void Disconnect()
        {
            bool wasConnected = connection != null;
            ConnectionLost();
            // Clearing the nickname and switching AutomaticallySyncScene off go beyond PUN, whose
            // Disconnect leaves both as they were for the next connection.
            LocalPlayer.NickName = "";
            LocalPlayer.UserId = null;
            LocalPlayer.CustomProperties = new Hashtable();
            AutomaticallySyncScene = false;
            pausedForLevelLoad = false;
            lastViewNumber = 0;
            while (incoming.TryDequeue(out _)) { }
            if (wasConnected) LocalEvent(DisconnectCause.DisconnectByClientLogic);
        }

        // While a LeaveRoom is under way these are allowed too: the server handles them after the leave.
        public static bool JoinLobby() => Op(IsConnected && !InRoom, "JoinLobby", new JsonObject { ["op"] = "joinLobby" });
        public static bool LeaveLobby() => Op(InLobby, "LeaveLobby", new JsonObject { ["op"] = "leaveLobby" });

        public static bool CreateRoom(string roomName, RoomOptions roomOptions = null)
        {
            roomOptions = roomOptions ?? new RoomOptions();
            // Only MaxPlayers of the options reaches the server. IsVisible, IsOpen, custom room
            // properties and the other RoomOptions are ignored here, unlike in PUN.
            return Op(IsConnected && !InRoom, "CreateRoom", JoinOp("create", roomName ?? Guid.NewGuid().ToString(),
                m => m["max"] = (int)roomOptions.MaxPlayers));
        }

        public static bool JoinRoom(string roomName) => Op(IsConnected && !InRoom, "JoinRoom", JoinOp("join", roomName, null));
        public static bool JoinRandomRoom() => Op(IsConnected && !InRoom, "JoinRandomRoom", JoinOp("joinRandom", null, null));

        /// <summary>OnLeftRoom then OnConnectedToMaster follow; the network objects are destroyed here then.</summary>
        public static bool LeaveRoom()
        {
            if (!Op(InRoom, "LeaveRoom", new JsonObject { ["op"] = "leave" })) return false;
            leaving = true;
            return true;
        }

        /// <summary>Loads the scene here; the master client with AutomaticallySyncScene makes the room's other clients load it too.</summary>
        public static void LoadLevel(string levelName)
        {
            if (AutomaticallySyncScene && IsMasterClient)
            {
                room.Level = levelName;
                Send(new JsonObject { ["op"] = "loadLevel", ["level"] = levelName });
            }
            pausedForLevelLoad = true;
            // The scene loads synchronously with LoadScene, whereas PUN's LoadLevel uses
            // LoadSceneAsync. The pause flag holds back queued messages until the next frame loop,
            // much as PUN stops its message queue during the load.
            SceneManager.LoadScene(levelName);
        }

        /// <summary>Instantiates the pool's prefab here, owned by the local player, and on every other client of the room.</summary>
        public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation)
        {
            if (!InRoom) { Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Client should be in a room."); return null; }
            GameObject prefab = Prefab(prefabName);
            if (prefab == null)
            {
                Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". It is not in PhotonNetwork.PrefabPool.ResourceCache.");
                return null;
            }
            int[] ids = prefab.GetComponentsInChildren<PhotonView>(true).Select(_ => AllocateViewId()).ToArray();
            Send(new JsonObject
            {
                ["op"] = "instantiate", ["prefab"] = prefabName, ["views"] = new JsonArray(ids.Select(i => (JsonNode)i).ToArray()),
                ["pos"] = Wire.Encode(position), ["rot"] = Wire.Encode(rotation)
            });
            return Spawn(prefab, position, rotation, LocalPlayer, ids);
        }

        // ---- used by the other stand-in types ----

        internal static void AddCallbackTarget(MonoBehaviourPunCallbacks target) { if (!targets.Contains(target)) targets.Add(target); }
        internal static void RemoveCallbackTarget(MonoBehaviourPunCallbacks target) => targets.Remove(target);

        /// <summary>
        /// The master is whoever has the lowest actor number present. PUN instead follows the
        /// master client ID that the server sends, which SetMasterClient can change.
        /// </summary>
        internal static bool IsMasterActor(Player player) =>
            room != null && room.Players.TryGetValue(player.ActorNumber, out Player p) && p == player && room.Players.Keys.Min() == player.ActorNumber;

        internal static Player FindPlayer(int actor) => room != null && room.Players.TryGetValue(actor, out Player p) ? p : null;

        internal static void SendProperties(Player player, Hashtable props)
        {
            if (room != null && FindPlayer(player.ActorNumber) == player)
                Send(new JsonObject { ["op"] = "props", ["player"] = player.ActorNumber, ["props"] = Wire.EncodeProps(props) });
        }

        internal static void Rpc(PhotonView view, string methodName, RpcTarget target, object[] parameters)
        {
            if (!InRoom) Debug.LogWarning("RPCs can only be sent in rooms. Call of \"" + methodName + "\" gets executed locally only, if at all.");
            else Send(new JsonObject
            {
                ["op"] = "rpc", ["view"] = view.ViewID, ["method"] = methodName, ["target"] = target.ToString(), ["args"] = Wire.EncodeAll(parameters)
            });
            ExecuteRpc(view, methodName, parameters);
        }

        // ---- internals ----

        static void Send(JsonObject message) => connection?.Send(message);

        /// <summary>
        /// Only ResourceCache is searched, while PUN's DefaultPool falls back to Resources.Load for
        /// names missing from it.
        /// </summary>
        static GameObject Prefab(string name) => PrefabPool.ResourceCache.TryGetValue(name, out GameObject prefab) ? prefab : null;

        static bool Op(bool allowed, string name, JsonObject message)
        {
            if (!allowed) { Debug.LogError(name + " failed: not possible in this client state."); return false; }
            Send(message);
            return true;
        }

        static JsonObject JoinOp(string op, string roomName, Action<JsonObject> extra)
        {
            var m = new JsonObject { ["op"] = op, ["room"] = roomName, ["nick"] = LocalPlayer.NickName, ["props"] = Wire.EncodeProps(LocalPlayer.CustomProperties) };
            extra?.Invoke(m);
            return m;
        }

        static void LocalEvent(DisconnectCause cause) =>
            incoming.Enqueue((null, new JsonObject { ["ev"] = "_disconnected", ["cause"] = cause.ToString() }));

        static void ConnectionLost()
        {
            connection?.Close();
            connection = null;
            ServerAddress = "";
            InLobby = false;
            if (room != null) LeftRoomCleanup();
        }

        static void LeftRoomCleanup()
        {
            foreach (var (root, _) in instantiated) if (root != null) UnityEngine.Object.Destroy(root);
            instantiated.Clear();
            views.Clear();
            room = null;
            leaving = false;
            LocalPlayer.ActorNumber = -1;
        }

        static void Callback(Action<MonoBehaviourPunCallbacks> call)
        {
            targets.RemoveAll(t => t == null);
            foreach (MonoBehaviourPunCallbacks t in targets.ToList())
            {
                if (t == null || !t.isActiveAndEnabled) continue;
                try { call(t); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        static int AllocateViewId()
        {
            for (int tries = 0; tries < 999; tries++)
            {
                lastViewNumber = lastViewNumber % 999 + 1;
                int id = LocalPlayer.ActorNumber * 1000 + lastViewNumber;
                if (!views.TryGetValue(id, out PhotonView v) || v == null) return id;
            }
            throw new InvalidOperationException("No free view ID left for actor " + LocalPlayer.ActorNumber);
        }

        /// <summary>As PUN: the prefab is deactivated while copied, the copy's views get their IDs and owner, then the copy is activated.</summary>
        static GameObject Spawn(GameObject prefab, Vector3 position, Quaternion rotation, Player owner, int[] ids)
        {
            bool wasActive = prefab.activeSelf;
            prefab.SetActive(false);
            GameObject go;
            try { go = UnityEngine.Object.Instantiate(prefab, position, rotation); }
            finally { prefab.SetActive(wasActive); }
            PhotonView[] pvs = go.GetComponentsInChildren<PhotonView>(true);
            for (int i = 0; i < pvs.Length && i < ids.Length; i++)
            {
                pvs[i].ViewID = ids[i];
                pvs[i].Owner = owner;
                views[ids[i]] = pvs[i];
            }
            foreach (var tv in go.GetComponentsInChildren<PhotonTransformView>(true))
                if (tv.photonView != null) tv.photonView.transformView = tv;
            foreach (var av in go.GetComponentsInChildren<PhotonAnimatorView>(true))
                if (av.photonView != null) av.photonView.animatorView = av;
            instantiated.Add((go, owner.ActorNumber));
            go.SetActive(true);
            return go;
        }

        static void ExecuteRpc(PhotonView view, string methodName, object[] args)
        {
            if (view == null) return;
            bool found = false;
            foreach (MonoBehaviour mb in view.gameObject.GetComponents<MonoBehaviour>())
            {
                // Methods are matched by name and argument count only. PUN also checks argument
                // types and accepts a trailing PhotonMessageInfo parameter, which nothing here
                // fills.
                MethodInfo method = RpcMethods(mb.GetType(), methodName).FirstOrDefault(m => m.GetParameters().Length == args.Length);
                if (method == null) continue;
                found = true;
                try { method.Invoke(mb, args); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
                catch (ArgumentException e) { Debug.LogError("RPC " + methodName + " got wrong arguments: " + e.Message); }
            }
            if (!found)
                Debug.LogError("PhotonView with ID " + view.ViewID + " has no method \"" + methodName + "\" marked with [PunRPC] that takes " + args.Length + " argument(s).");
        }

        static MethodInfo[] RpcMethods(Type type, string name)
        {
            if (rpcMethods.TryGetValue((type, name), out MethodInfo[] found)) return found;
            var list = new List<MethodInfo>();
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                list.AddRange(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(m => m.Name == name && m.IsDefined(typeof(PunRPC), true)));
            return rpcMethods[(type, name)] = list.ToArray();
        }

        static void LoadLevelIfSynced()
        {
            if (!AutomaticallySyncScene || room?.Level == null || SceneManager.GetActiveScene().name == room.Level) return;
            pausedForLevelLoad = true;
            SceneManager.LoadScene(room.Level);
        }

        static Player ReadPlayer(JsonNode p) =>
            new Player((int)p["actor"], (string)p["nick"], false) { UserId = (string)p["userId"] };

        static T ReadRoomInfo<T>(JsonNode r) where T : RoomInfo, new() => new T
        {
            Name = (string)r["name"], PlayerCount = (int)r["count"], MaxPlayers = (byte)(int)r["max"], RemovedFromList = (bool)r["removed"]
        };

        // ---- the frame loop side ----

        static void OnBeforeFrame()
        {
            pausedForLevelLoad = false;
            while (!pausedForLevelLoad && incoming.TryDequeue(out var item))
            {
                if (item.from != null && item.from != connection) continue; // from a connection already closed
                try { Handle(item.message); }
                catch (Exception e) { Debug.LogException(e); }
            }
            try { SyncViews(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        static void Handle(JsonObject m)
        {
            switch ((string)m["ev"])
            {
                case "welcome":
                    LocalPlayer.UserId = (string)m["userId"];
                    Callback(t => t.OnConnected());
                    Callback(t => t.OnConnectedToMaster());
                    return;
                case "_closed":
                    ConnectionLost();
                    Callback(t => t.OnDisconnected(DisconnectCause.DisconnectByServerLogic));
                    return;
                case "_disconnected":
                    var cause = Enum.Parse<DisconnectCause>((string)m["cause"]);
                    Callback(t => t.OnDisconnected(cause));
                    return;
                case "joinedLobby":
                    InLobby = true;
                    Callback(t => t.OnJoinedLobby());
                    return;
                case "leftLobby":
                    InLobby = false;
                    Callback(t => t.OnLeftLobby());
                    return;
                case "roomList":
                    if (!InLobby) return;
                    var list = m["rooms"].AsArray().Select(ReadRoomInfo<RoomInfo>).ToList();
                    Callback(t => t.OnRoomListUpdate(list));
                    return;
                case "createFailed":
                    Callback(t => t.OnCreateRoomFailed((short)(int)m["code"], (string)m["msg"]));
                    return;
                case "joinFailed":
                    Callback(t => t.OnJoinRoomFailed((short)(int)m["code"], (string)m["msg"]));
                    return;
                case "joinRandomFailed":
                    Callback(t => t.OnJoinRandomFailed((short)(int)m["code"], (string)m["msg"]));
                    return;
                case "joined":
                    Joined(m);
                    return;
            }
            if (room == null) return; // the rest is about the room
            switch ((string)m["ev"])
            {
                case "left":
                    LeftRoomCleanup();
                    Callback(t => t.OnLeftRoom());
                    Callback(t => t.OnConnectedToMaster());
                    return;
                case "playerEntered":
                {
                    Player p = ReadPlayer(m["player"]);
                    room.AddPlayer(p);
                    Wire.MergeProps(p.CustomProperties, m["player"]["props"]);
                    foreach (PhotonView v in views.Values.Where(v => v != null))
                    {
                        if (v.transformView != null) v.transformView.lastSent = null; // the newcomer gets the current state
                        if (v.animatorView != null) v.animatorView.lastSent = null;
                    }
                    Callback(t => t.OnPlayerEnteredRoom(p));
                    return;
                }
                case "playerLeft":
                {
                    int actor = (int)m["actor"];
                    foreach (var (root, _) in instantiated.Where(e => e.actor == actor).ToList())
                        if (root != null) UnityEngine.Object.Destroy(root);
                    instantiated.RemoveAll(e => e.actor == actor);
                    foreach (int id in views.Keys.Where(id => id / 1000 == actor).ToList()) views.Remove(id);
                    Player p = FindPlayer(actor);
                    // No OnMasterClientSwitched follows, even when the leaving player held the
                    // lowest actor number and so was master. PUN calls that callback whenever the
                    // master changes.
                    room.RemovePlayer(actor);
                    if (p != null) Callback(t => t.OnPlayerLeftRoom(p));
                    return;
                }
                case "props":
                    Player target = FindPlayer((int)m["player"]);
                    // The properties are merged silently. PUN would call OnPlayerPropertiesUpdate
                    // here, but the callback targets have no such method.
                    if (target != null) Wire.MergeProps(target.CustomProperties, m["props"]);
                    return;
                case "rpc":
                {
                    int id = (int)m["view"];
                    if (views.TryGetValue(id, out PhotonView view) && view != null)
                        ExecuteRpc(view, (string)m["method"], Wire.DecodeAll(m["args"]));
                    else
                        Debug.LogWarning("Received RPC \"" + (string)m["method"] + "\" for view ID " + id + " but this PhotonView does not exist.");
                    return;
                }
                case "instantiate":
                {
                    string name = (string)m["prefab"];
                    Player owner = FindPlayer((int)m["actor"]);
                    GameObject prefab = Prefab(name);
                    if (prefab == null || owner == null)
                    {
                        Debug.LogError("Cannot instantiate '" + name + "' for actor " + (int)m["actor"] + ": no such prefab or player.");
                        return;
                    }
                    Spawn(prefab, (Vector3)Wire.Decode(m["pos"]), (Quaternion)Wire.Decode(m["rot"]), owner,
                        m["views"].AsArray().Select(n => (int)n).ToArray());
                    return;
                }
                case "loadLevel":
                    room.Level = (string)m["level"];
                    LoadLevelIfSynced();
                    return;
                case "sync":
                {
                    if (!views.TryGetValue((int)m["view"], out PhotonView view) || view == null) return;
                    if (m["pos"] != null && view.transformView != null)
                    {
                        PhotonTransformView tv = view.transformView;
                        tv.networkPosition = (Vector3)Wire.Decode(m["pos"]);
                        tv.networkRotation = (Quaternion)Wire.Decode(m["rot"]);
                        tv.hasNetwork = true; // SyncViews puts the copy there
                    }
                    if (m["params"] != null && view.animatorView != null && view.animatorView.Animator != null)
                    {
                        Animator animator = view.animatorView.Animator;
                        foreach (JsonNode pair in m["params"].AsArray())
                        {
                            string name = (string)pair[0];
                            switch (Wire.Decode(pair[1]))
                            {
                                case bool b: animator.SetBool(name, b); break;
                                case float f: animator.SetFloat(name, f); break;
                                case int i: animator.SetInteger(name, i); break;
                            }
                        }
                    }
                    return;
                }
            }
        }

        static void Joined(JsonObject m)
        {
            room = ReadRoomInfo<Room>(m["room"]);
            room.Level = (string)m["level"];
            leaving = false;
            InLobby = false;
            LocalPlayer.ActorNumber = (int)m["actor"];
            var others = new List<(Player, JsonNode)>();
            foreach (JsonNode p in m["players"].AsArray())
            {
                if ((int)p["actor"] == LocalPlayer.ActorNumber) { room.AddPlayer(LocalPlayer); continue; }
                Player player = ReadPlayer(p);
                room.AddPlayer(player);
                others.Add((player, p["props"]));
            }
            foreach (var (player, props) in others) Wire.MergeProps(player.CustomProperties, props);
            if ((bool)m["created"]) Callback(t => t.OnCreatedRoom());
            Callback(t => t.OnJoinedRoom());
            LoadLevelIfSynced();
        }

        /// <summary>PhotonTransformView and PhotonAnimatorView: owners send what changed, other clients keep their copies at the owner's values.</summary>
        static void SyncViews()
        {
            if (room == null || connection == null) return;
            foreach (PhotonView view in views.Values.ToList())
            {
                if (view == null) continue;
                PhotonTransformView tv = view.transformView;
                PhotonAnimatorView av = view.animatorView;
                if (!view.IsMine)
                {
                    if (tv != null && tv.hasNetwork)
                    {
                        // Copies jump straight to the owner's latest values, whereas PUN's
                        // PhotonTransformView moves them toward those values over several frames.
                        tv.transform.position = tv.networkPosition;
                        tv.transform.rotation = tv.networkRotation;
                    }
                    continue;
                }
                // State is sent in every frame where it changed, rather than at PUN's
                // SerializationRate through OnPhotonSerializeView.
                if (tv != null)
                    SendIfChanged(new JsonObject { ["op"] = "sync", ["view"] = view.ViewID, ["pos"] = Wire.Encode(tv.transform.position), ["rot"] = Wire.Encode(tv.transform.rotation) }, ref tv.lastSent);
                if (av != null && av.Animator != null)
                {
                    Animator animator = av.Animator;
                    var values = new JsonArray();
                    foreach (AnimatorControllerParameter p in animator.parameters)
                    {
                        // Every bool, float and int parameter is sent, but triggers and layer
                        // weights never are. PUN's PhotonAnimatorView sends just the parameters
                        // and layers set to synchronize, triggers included.
                        object value = p.type == AnimatorControllerParameterType.Bool ? animator.GetBool(p.name)
                            : p.type == AnimatorControllerParameterType.Float ? animator.GetFloat(p.name)
                            : p.type == AnimatorControllerParameterType.Int ? (object)animator.GetInteger(p.name) : null;
                        if (value != null) values.Add(new JsonArray(p.name, Wire.Encode(value)));
                    }
                    SendIfChanged(new JsonObject { ["op"] = "sync", ["view"] = view.ViewID, ["params"] = values }, ref av.lastSent);
                }
            }
        }

        static void SendIfChanged(JsonObject message, ref string lastSent)
        {
            string state = message.ToJsonString();
            if (state != lastSent) { lastSent = state; Send(message); }
        }
    }
}
