// Stand-in for PUN 2's serialization: values as typed JSON so they keep their .NET type across the wire to the stand-in server.
using System;
using System.Linq;
using System.Text.Json.Nodes;
using Photon.Realtime;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace Photon.Pun
{
    internal static class Wire
    {
        /// <summary>
        /// Only null and these eight kinds of value can be sent in this stub; anything else throws,
        /// whereas PUN's own serialization also carries types such as byte, long, double, arrays
        /// and Hashtables.
        /// </summary>
        public static JsonNode Encode(object value) => value switch
        {
            null => null,
            int i => new JsonObject { ["i"] = i },
            float f => new JsonObject { ["f"] = f },
            bool b => new JsonObject { ["b"] = b },
            string s => new JsonObject { ["s"] = s },
            Vector3 v => new JsonObject { ["v3"] = new JsonArray(v.x, v.y, v.z) },
            Quaternion q => new JsonObject { ["q"] = new JsonArray(q.x, q.y, q.z, q.w) },
            Player p => new JsonObject { ["p"] = p.ActorNumber },
            _ => throw new ArgumentException("The stand-in cannot send a value of type " + value.GetType())
        };

        public static object Decode(JsonNode node)
        {
            if (node == null) return null;
            var (kind, v) = node.AsObject().First();
            switch (kind)
            {
                case "i": return (int)v;
                case "f": return (float)v;
                case "b": return (bool)v;
                case "s": return (string)v;
                case "v3": return new Vector3((float)v[0], (float)v[1], (float)v[2]);
                case "q": return new Quaternion((float)v[0], (float)v[1], (float)v[2], (float)v[3]);
                case "p": return PhotonNetwork.FindPlayer((int)v);
                default: throw new ArgumentException("Unknown value kind " + kind);
            }
        }

        public static JsonArray EncodeAll(object[] values) => new JsonArray(values.Select(Encode).ToArray());
        public static object[] DecodeAll(JsonNode array) => array.AsArray().Select(Decode).ToArray();

        public static JsonArray EncodeProps(Hashtable props) =>
            new JsonArray(props.Select(p => (JsonNode)new JsonArray(Encode(p.Key), Encode(p.Value))).ToArray());

        public static void MergeProps(Hashtable into, JsonNode props)
        {
            foreach (var pair in props.AsArray()) into[Decode(pair[0])] = Decode(pair[1]);
        }
    }
}
