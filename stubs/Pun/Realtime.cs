// Stand-in for PUN 2's Photon.Realtime types (Player, RoomInfo, Room, RoomOptions, DisconnectCause) and ExitGames' Hashtable.
using System.Collections.Generic;
using Photon.Pun;

namespace ExitGames.Client.Photon
{
    /// <summary>Photon's Hashtable: a dictionary whose indexer gives null for a missing key.</summary>
    public class Hashtable : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get => TryGetValue(key, out object value) ? value : null;
            set => base[key] = value;
        }
    }
}

namespace Photon.Realtime
{
    using Hashtable = ExitGames.Client.Photon.Hashtable;

    public enum DisconnectCause
    {
        ExceptionInitConnect, DisconnectByServerLogic, DisconnectByClientLogic
    }

    public class Player
    {
        public int ActorNumber { get; internal set; }
        public string NickName { get; set; } = "";
        public string UserId { get; internal set; }
        public bool IsLocal { get; }
        public Hashtable CustomProperties { get; internal set; } = new Hashtable();

        internal Player(int actorNumber, string nickName, bool isLocal)
        {
            ActorNumber = actorNumber;
            NickName = nickName ?? "";
            IsLocal = isLocal;
        }

        /// <summary>True for the player with the lowest actor number in the current room.</summary>
        public bool IsMasterClient => PhotonNetwork.IsMasterActor(this);

        /// <summary>Merges the properties into this player at once and sends them to every other client in the room.</summary>
        public bool SetCustomProperties(Hashtable propertiesToSet)
        {
            if (propertiesToSet == null) return false;
            foreach (var pair in propertiesToSet) CustomProperties[pair.Key] = pair.Value;
            PhotonNetwork.SendProperties(this, propertiesToSet);
            return true;
        }

        public override bool Equals(object obj) => obj is Player other && other.ActorNumber == ActorNumber;
        public override int GetHashCode() => ActorNumber;
        public override string ToString() => $"#{ActorNumber:00} '{NickName}'";
    }

    public class RoomInfo
    {
        public string Name { get; internal set; }
        /// <summary>No script closes or hides a room, so every room is open and visible.</summary>
        public bool IsOpen => true;
        public bool IsVisible => true;
        public bool RemovedFromList { get; internal set; }
        public int PlayerCount { get; internal set; }
        public byte MaxPlayers { get; internal set; }

        public override string ToString() =>
            $"Room: '{Name}' {(IsVisible ? "visible" : "hidden")},{(IsOpen ? "open" : "closed")} {PlayerCount}/{MaxPlayers} players.";
    }

    public class Room : RoomInfo
    {
        internal readonly Dictionary<int, Player> Players = new Dictionary<int, Player>();
        internal string Level;

        internal void AddPlayer(Player p) { Players[p.ActorNumber] = p; PlayerCount = Players.Count; }
        internal void RemovePlayer(int actor) { Players.Remove(actor); PlayerCount = Players.Count; }
    }

    public class RoomOptions
    {
        public byte MaxPlayers;
    }
}
