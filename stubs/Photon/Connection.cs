// Stand-in for Photon's PhotonPeer and its serialization: a TCP connection to the stand-in game server (stubs/Server),
// one JSON object per line; a reader thread queues what arrives for PhotonNetwork to handle on the main thread.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using ExitGames.Client.Photon;
using UnityEngine;

namespace Photon.Pun
{
    /// <summary>
    /// Unlike Photon's peer, which by default speaks its own binary protocol over UDP, everything
    /// here is one line of JSON on a single TCP stream, so there are no unreliable or sequenced
    /// channels.
    /// </summary>
    internal class Connection
    {
        public readonly string Address;
        public volatile string CloseCause;
        readonly ConcurrentQueue<(Connection, JsonObject)> inbox;
        readonly object sendLock = new object();
        TcpClient tcp;
        StreamWriter writer;

        public Connection(string address, JsonObject hello, ConcurrentQueue<(Connection, JsonObject)> inbox)
        {
            Address = address;
            this.inbox = inbox;
            new Thread(() => Run(hello)) { IsBackground = true }.Start();
        }

        void Run(JsonObject hello)
        {
            string cause = "ExceptionOnConnect";
            try
            {
                int colon = Address.LastIndexOf(':');
                tcp = new TcpClient { NoDelay = true };
                tcp.Connect(Address.Substring(0, colon), int.Parse(Address.Substring(colon + 1)));
                lock (sendLock) writer = new StreamWriter(tcp.GetStream(), new UTF8Encoding(false)) { AutoFlush = true };
                if (CloseCause != null) throw new IOException("closed while connecting");
                cause = "Exception";
                Send(hello);
                StreamReader reader = new StreamReader(tcp.GetStream(), Encoding.UTF8);
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    JsonObject m = JsonNode.Parse(line).AsObject();
                    // The clock is synchronised on arrival, not when the frame loop gets to the message
                    if ((string)m["op"] == "welcome") PhotonNetwork.SyncClock((long)m["time"], (long)m["t0"]);
                    inbox.Enqueue((this, m));
                }
                cause = "DisconnectByServerLogic";
            }
            catch (Exception) { }
            tcp?.Close();
            inbox.Enqueue((this, new JsonObject { ["op"] = "closed", ["cause"] = CloseCause ?? cause }));
        }

        public void Send(JsonObject m)
        {
            string line = m.ToJsonString();
            lock (sendLock)
            {
                try
                {
                    writer?.WriteLine(line);
                }
                catch (IOException) { }
                catch (ObjectDisposedException) { }
            }
        }

        public void Close(string cause)
        {
            CloseCause = cause;
            tcp?.Close();
        }
    }

    // The types sent here, each tagged with a code: {"i":5}, {"s":"x"}, arrays {"a":"i","v":[...]}
    internal static class Wire
    {
        /// <summary>
        /// Photon's own serializer also takes byte, short, long, Hashtable, dictionaries and byte
        /// arrays, and PUN adds Vector2 and Player; here any type outside this table, such as a
        /// long or a Vector2, makes Encode throw ArgumentException.
        /// </summary>
        static readonly (string code, Type type)[] types =
        {
            ("b", typeof(bool)), ("i", typeof(int)), ("f", typeof(float)), ("d", typeof(double)), ("s", typeof(string)),
            ("o", typeof(object)), ("v", typeof(Vector3)), ("q", typeof(Quaternion))
        };

        static string CodeOf(Type t)
        {
            foreach ((string code, Type type) in types)
                if (type == t) return code;
            throw new ArgumentException("Photon cannot serialize type " + t);
        }

        static JsonObject Tag(string code, JsonNode v) => new JsonObject { [code] = v };

        public static JsonNode Encode(object o)
        {
            switch (o)
            {
                case null: return null;
                case bool x: return Tag("b", x);
                case int x: return Tag("i", x);
                case float x: return Tag("f", x);
                case double x: return Tag("d", x);
                case string x: return Tag("s", x);
                case Vector3 v: return Tag("v", new JsonArray(v.x, v.y, v.z));
                case Quaternion q: return Tag("q", new JsonArray(q.x, q.y, q.z, q.w));
                case Array a:
                    return new JsonObject { ["a"] = CodeOf(a.GetType().GetElementType()), ["v"] = new JsonArray(a.Cast<object>().Select(Encode).ToArray()) };
            }
            throw new ArgumentException("Photon cannot serialize type " + o.GetType());
        }

        public static object Decode(JsonNode n)
        {
            if (n == null) return null;
            JsonObject o = n.AsObject();
            string code = o.First().Key;
            JsonNode v = o.First().Value;
            switch (code)
            {
                case "b": return (bool)v;
                case "i": return (int)v;
                case "f": return (float)v;
                case "d": return (double)v;
                case "s": return (string)v;
                case "v": return new Vector3((float)v[0], (float)v[1], (float)v[2]);
                case "q": return new Quaternion((float)v[0], (float)v[1], (float)v[2], (float)v[3]);
            }
            JsonArray items = o["v"].AsArray();
            Array arr = Array.CreateInstance(types.First(t => t.code == (string)v).type, items.Count);
            for (int i = 0; i < items.Count; i++) arr.SetValue(Decode(items[i]), i);
            return arr;
        }

        public static JsonObject EncodeProps(Hashtable props)
        {
            JsonObject o = new JsonObject();
            foreach (var p in props)
                if (p.Key is string key) o[key] = Encode(p.Value);
            return o;
        }

        // Merges changed properties into a Hashtable; a null value removes the key
        public static void MergeProps(Hashtable target, JsonNode changes)
        {
            foreach (var p in changes.AsObject())
            {
                if (p.Value == null) target.Remove(p.Key);
                else target[p.Key] = Decode(p.Value);
            }
        }
    }
}
