// Stand-in for the Photon game server: rooms, lobby, properties, relays and the room buffer, as line-delimited JSON over TCP on loopback.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

namespace PhotonServer
{
    public class Server
    {
        class Client
        {
            public TcpClient Tcp; public StreamWriter Writer; public string UserId;
            public Room Room; public int Actor; public string Nick = ""; public JsonArray Props = new JsonArray();
        }

        class Room
        {
            public string Name; public int Max; public string Level;
            public int NextActor = 1;
            public List<Client> Players = new List<Client>();
            // buffered instantiations and AllBuffered RPCs: sender, owner of the view, the event line
            public List<(int sender, int owner, string line)> Buffer = new List<(int, int, string)>();
        }

        readonly object gate = new object();
        readonly List<Client> clients = new List<Client>();
        readonly HashSet<Client> lobby = new HashSet<Client>();
        readonly Dictionary<string, Room> rooms = new Dictionary<string, Room>();
        TcpListener listener;
        int port;

        public Server(int port) { this.port = port; }

        public int Port => port;

        public void Start()
        {
            // Only TCP on the loopback address is opened, while a Photon server by default also
            // serves clients over UDP.
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(AcceptLoop) { IsBackground = true, Name = "PhotonServer accept" }.Start();
        }

        public void Stop()
        {
            listener?.Stop();
            lock (gate)
            {
                foreach (var c in clients.ToList()) c.Tcp.Close();
                clients.Clear(); lobby.Clear(); rooms.Clear();
            }
        }

        void AcceptLoop()
        {
            try
            {
                while (true)
                {
                    var tcp = listener.AcceptTcpClient();
                    tcp.NoDelay = true;
                    var c = new Client { Tcp = tcp, UserId = Guid.NewGuid().ToString("N") };
                    c.Writer = new StreamWriter(tcp.GetStream(), new UTF8Encoding(false)) { AutoFlush = true };
                    lock (gate)
                    {
                        clients.Add(c);
                        Send(c, new JsonObject { ["ev"] = "welcome", ["userId"] = c.UserId });
                    }
                    new Thread(() => ReadLoop(c)) { IsBackground = true, Name = "PhotonServer client" }.Start();
                }
            }
            catch (Exception) { } // listener stopped
        }

        void ReadLoop(Client c)
        {
            try
            {
                var reader = new StreamReader(c.Tcp.GetStream(), new UTF8Encoding(false));
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Length == 0) continue;
                    var msg = JsonNode.Parse(line).AsObject();
                    lock (gate) Handle(c, msg);
                }
            }
            catch (Exception e) { if (!(e is IOException || e is ObjectDisposedException)) Console.Error.WriteLine("PhotonServer: " + e); }
            lock (gate)
            {
                if (!clients.Remove(c)) return;
                lobby.Remove(c);
                if (c.Room != null) LeaveRoom(c);
                c.Tcp.Close();
            }
        }

        void Send(Client c, JsonObject msg) => SendLine(c, msg.ToJsonString());

        void SendLine(Client c, string line)
        {
            try { c.Writer.Write(line + "\n"); }
            catch (Exception) { c.Tcp.Close(); } // the reader thread notices and cleans up
        }

        void Handle(Client c, JsonObject m)
        {
            string op = (string)m["op"];
            switch (op)
            {
                case "joinLobby":
                    lobby.Add(c);
                    Send(c, new JsonObject { ["ev"] = "joinedLobby" });
                    Send(c, new JsonObject { ["ev"] = "roomList", ["rooms"] = new JsonArray(rooms.Values.Select(r => RoomInfo(r, false)).ToArray()) });
                    break;
                case "leaveLobby":
                    lobby.Remove(c);
                    Send(c, new JsonObject { ["ev"] = "leftLobby" });
                    break;
                case "create":
                {
                    string name = (string)m["room"];
                    if (c.Room != null) { Fail(c, "createFailed", 32767, "Already in a room."); break; }
                    if (rooms.ContainsKey(name)) { Fail(c, "createFailed", 32766, "A game with the specified id already exist."); break; }
                    var r = new Room { Name = name, Max = (int)m["max"] };
                    rooms[name] = r;
                    Join(c, r, m, true);
                    break;
                }
                case "join":
                {
                    rooms.TryGetValue((string)m["room"], out var r);
                    if (c.Room != null) Fail(c, "joinFailed", 32767, "Already in a room.");
                    else if (r == null) Fail(c, "joinFailed", 32758, "Game does not exist");
                    else if (r.Max > 0 && r.Players.Count >= r.Max) Fail(c, "joinFailed", 32765, "Game full");
                    else Join(c, r, m, false);
                    break;
                }
                case "joinRandom":
                {
                    var r = rooms.Values.FirstOrDefault(x => x.Max == 0 || x.Players.Count < x.Max);
                    if (c.Room != null) Fail(c, "joinRandomFailed", 32767, "Already in a room.");
                    else if (r == null) Fail(c, "joinRandomFailed", 32760, "No match found");
                    else Join(c, r, m, false);
                    break;
                }
                case "leave":
                    if (c.Room != null) LeaveRoom(c);
                    Send(c, new JsonObject { ["ev"] = "left" });
                    break;
                // Only player properties are kept and relayed, while a Photon room also stores its
                // own room properties.
                case "props":
                {
                    var target = c.Room?.Players.FirstOrDefault(p => p.Actor == (int)m["player"]);
                    if (target == null) break;
                    Merge(target.Props, m["props"].AsArray());
                    Relay(c, m, "props", null);
                    break;
                }
                case "rpc":
                {
                    if (c.Room == null) break;
                    string target = (string)m["target"];
                    bool buffered = target == "AllBuffered";
                    m.Remove("target");
                    Relay(c, m, "rpc", buffered ? (int)m["view"] / 1000 : (int?)null);
                    break;
                }
                case "instantiate":
                    if (c.Room != null) Relay(c, m, "instantiate", c.Actor);
                    break;
                case "loadLevel":
                    if (c.Room == null) break;
                    c.Room.Level = (string)m["level"];
                    Relay(c, m, "loadLevel", null);
                    break;
                case "sync":
                    if (c.Room != null) Relay(c, m, "sync", null);
                    break;
            }
        }

        void Fail(Client c, string ev, int code, string message) =>
            Send(c, new JsonObject { ["ev"] = ev, ["code"] = code, ["msg"] = message });

        // Sends the message to the others in the sender's room as event `ev`; with bufferOwner it is kept for later joiners.
        void Relay(Client c, JsonObject m, string ev, int? bufferOwner)
        {
            m.Remove("op");
            m["ev"] = ev;
            m["actor"] = c.Actor;
            string line = m.ToJsonString();
            if (bufferOwner != null) c.Room.Buffer.Add((c.Actor, bufferOwner.Value, line));
            foreach (var p in c.Room.Players) if (p != c) SendLine(p, line);
        }

        static void Merge(JsonArray props, JsonArray changes)
        {
            foreach (var change in changes)
            {
                string key = change[0]?.ToJsonString();
                var old = props.FirstOrDefault(p => p[0]?.ToJsonString() == key);
                if (old != null) props.Remove(old);
                props.Add(change.DeepClone());
            }
        }

        static JsonObject PlayerInfo(Client p) => new JsonObject
        {
            ["actor"] = p.Actor, ["nick"] = p.Nick, ["userId"] = p.UserId, ["props"] = p.Props.DeepClone()
        };

        static JsonObject RoomInfo(Room r, bool removed) => new JsonObject
        {
            ["name"] = r.Name, ["count"] = r.Players.Count, ["max"] = r.Max, ["removed"] = removed
        };

        void Join(Client c, Room r, JsonObject m, bool created)
        {
            lobby.Remove(c);
            c.Room = r;
            c.Actor = r.NextActor++;
            c.Nick = (string)m["nick"] ?? "";
            c.Props = m["props"]?.DeepClone().AsArray() ?? new JsonArray();
            r.Players.Add(c);
            // The reply names no master client, while a Photon server assigns one in each room and
            // passes the role on when that player leaves.
            Send(c, new JsonObject
            {
                ["ev"] = "joined", ["created"] = created, ["actor"] = c.Actor, ["level"] = r.Level,
                ["room"] = RoomInfo(r, false), ["players"] = new JsonArray(r.Players.Select(PlayerInfo).ToArray())
            });
            foreach (var b in r.Buffer) SendLine(c, b.line);
            var entered = new JsonObject { ["ev"] = "playerEntered", ["player"] = PlayerInfo(c) }.ToJsonString();
            foreach (var p in r.Players) if (p != c) SendLine(p, entered);
            RoomChanged(r, false);
        }

        void LeaveRoom(Client c)
        {
            var r = c.Room;
            r.Players.Remove(c);
            c.Room = null;
            if (r.Players.Count == 0)
            {
                rooms.Remove(r.Name);
                RoomChanged(r, true);
                return;
            }
            r.Buffer.RemoveAll(b => b.sender == c.Actor || b.owner == c.Actor);
            var left = new JsonObject { ["ev"] = "playerLeft", ["actor"] = c.Actor }.ToJsonString();
            foreach (var p in r.Players) SendLine(p, left);
            RoomChanged(r, false);
        }

        void RoomChanged(Room r, bool removed)
        {
            var line = new JsonObject { ["ev"] = "roomList", ["rooms"] = new JsonArray(RoomInfo(r, removed)) }.ToJsonString();
            foreach (var c in lobby) SendLine(c, line);
        }
    }
}
