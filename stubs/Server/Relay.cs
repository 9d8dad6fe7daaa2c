// Stand-in for the Photon master and game servers: rooms, the lobby's room list, the master client, the server clock and
// the relay of RPCs, events, Instantiates and view updates between PUN stand-in clients (stubs/Photon).
// Protocol: one JSON object per line over TCP, its kind in "op". The server adds "from" (actor) and "ts" (ms) to relayed ones.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

public class Relay
{
    class Client
    {
        public StreamWriter Out;
        public string Nick = "", UserId = "";
        public bool InLobby;
        public Room Room;
        public int Actor = -1;
    }

    class Room
    {
        public string Name;
        public int MaxPlayers, MasterActor, NextActor = 1, Level = -1;
        public bool IsOpen, IsVisible, PublishUserId;
        public JsonObject Props = new JsonObject();
        public List<string> LobbyKeys = new List<string>();
        public List<Client> Players = new List<Client>();
        // Buffered RPCs and Instantiates in the order sent, with the sender's actor number
        public List<(int actor, string line)> Buffer = new List<(int, string)>();
    }

    readonly object gate = new object();
    readonly Dictionary<string, Room> rooms = new Dictionary<string, Room>();
    readonly List<Client> clients = new List<Client>();
    readonly Stopwatch clock = Stopwatch.StartNew();
    readonly TcpListener listener;

    public Relay(int port)
    {
        // Binds only the loopback address, unlike Photon's servers, so only clients on this
        // machine can connect.
        listener = new TcpListener(IPAddress.Loopback, port);
    }

    public void Start()
    {
        listener.Start();
        new Thread(() =>
        {
            while (true)
            {
                TcpClient tcp = listener.AcceptTcpClient();
                new Thread(() => Serve(tcp)) { IsBackground = true }.Start();
            }
        }) { IsBackground = true }.Start();
    }

    long Now => clock.ElapsedMilliseconds;

    void Serve(TcpClient tcp)
    {
        tcp.NoDelay = true;
        Client c = new Client { Out = new StreamWriter(tcp.GetStream(), new UTF8Encoding(false)) { AutoFlush = true } };
        lock (gate) clients.Add(c);
        try
        {
            StreamReader reader = new StreamReader(tcp.GetStream(), Encoding.UTF8);
            string line;
            while ((line = reader.ReadLine()) != null)
                lock (gate) Handle(c, JsonNode.Parse(line).AsObject());
        }
        catch (IOException) { }
        catch (Exception e) { Console.Error.WriteLine("Relay: dropping a client: " + e); }
        lock (gate)
        {
            // A dropped connection leaves the room at once, while Photon keeps an inactive player
            // for the room's PlayerTtl when one is set.
            LeaveRoom(c);
            clients.Remove(c);
        }
        tcp.Close();
    }

    void Handle(Client c, JsonObject m)
    {
        string op = (string)m["op"];
        Room r = c.Room;
        switch (op)
        {
            case "hello":
                c.Nick = (string)m["nick"] ?? "";
                c.UserId = string.IsNullOrEmpty((string)m["uid"]) ? Guid.NewGuid().ToString() : (string)m["uid"];
                Send(c, new JsonObject { ["op"] = "welcome", ["uid"] = c.UserId, ["time"] = Now, ["t0"] = m["t0"]?.DeepClone() });
                return;
            case "nick":
                c.Nick = (string)m["nick"] ?? "";
                if (r != null) ToRoom(r, new JsonObject { ["op"] = "nick", ["actor"] = c.Actor, ["nick"] = c.Nick }, c);
                return;
            case "lobby":
                c.InLobby = true;
                Send(c, new JsonObject { ["op"] = "lobby" });
                Send(c, RoomList(rooms.Values.Where(x => x.IsVisible)));
                return;
            case "create":
                Create(c, m);
                return;
            case "join":
                rooms.TryGetValue((string)m["name"] ?? "", out r);
                if (r == null) Fail(c, "join", 32758, "No room has that name");
                else if (!r.IsOpen) Fail(c, "join", 32764, "That room is not open");
                else if (IsFull(r)) Fail(c, "join", 32765, "That room has no free place");
                else Join(c, r);
                return;
            case "random":
                // Takes the first room that is open, visible and not full, in the dictionary's
                // order. Photon's random join can also filter on expected room properties and a
                // matchmaking mode, and the message carries neither.
                r = rooms.Values.FirstOrDefault(x => x.IsOpen && x.IsVisible && !IsFull(x));
                if (r == null) Fail(c, "random", 32760, "No open room to join");
                else Join(c, r);
                return;
        }
        // The rest are room operations
        if (r == null) return;
        switch (op)
        {
            case "leave":
                LeaveRoom(c);
                Send(c, new JsonObject { ["op"] = "left" });
                break;
            case "roomProps":
                Merge(r.Props, m["props"].AsObject());
                ToRoom(r, new JsonObject { ["op"] = "roomProps", ["props"] = m["props"].DeepClone() }, null);
                if (m["props"].AsObject().Any(p => r.LobbyKeys.Contains(p.Key))) ListChanged(r);
                break;
            case "roomState":
                if (m["open"] != null) r.IsOpen = (bool)m["open"];
                if (m["visible"] != null) r.IsVisible = (bool)m["visible"];
                ToRoom(r, new JsonObject { ["op"] = "roomState", ["open"] = r.IsOpen, ["visible"] = r.IsVisible }, c);
                ListChanged(r);
                break;
            case "level":
                // The scene the master loaded: the others load it, and so does a later joiner
                r.Level = (int)m["level"];
                ToRoom(r, new JsonObject { ["op"] = "level", ["level"] = r.Level }, c);
                break;
            case "rpc":
            case "inst":
            case "ser":
            case "ev":
                Forward(c, r, m);
                break;
        }
    }

    // Relays to "to" (all, others, master) or to the actors in "targets"; "buf" keeps it for later joiners
    void Forward(Client c, Room r, JsonObject m)
    {
        m["from"] = c.Actor;
        m["ts"] = Now;
        string to = (string)m["to"];
        JsonArray targets = m["targets"] as JsonArray;
        string line = m.ToJsonString();
        // A buffered line goes away only when its sender leaves, because no op here removes it
        // early, unlike Photon's room cache, which clients can clear.
        if ((bool?)m["buf"] == true) r.Buffer.Add((c.Actor, line));
        foreach (Client p in r.Players.ToList())
        {
            bool send = targets != null ? targets.Any(t => (int)t == p.Actor)
                : to == "all" || (to == "others" && p != c) || (to == "master" && p.Actor == r.MasterActor);
            if (send) SendLine(p, line);
        }
    }

    void Create(Client c, JsonObject m)
    {
        string name = (string)m["name"];
        if (string.IsNullOrEmpty(name)) name = Guid.NewGuid().ToString();
        if (rooms.ContainsKey(name))
        {
            Fail(c, "create", 32766, "A room with that name is already there.");
            return;
        }
        Room r = new Room
        {
            Name = name, MaxPlayers = (int)m["max"], IsOpen = (bool)m["open"], IsVisible = (bool)m["visible"],
            PublishUserId = (bool)m["publishUserId"], Props = m["props"].DeepClone().AsObject(),
            LobbyKeys = m["lobbyKeys"].AsArray().Select(k => (string)k).ToList()
        };
        rooms[name] = r;
        Join(c, r);
    }

    void Join(Client c, Room r)
    {
        c.Room = r;
        c.InLobby = false;
        c.Actor = r.NextActor++;
        if (r.Players.Count == 0) r.MasterActor = c.Actor;
        r.Players.Add(c);
        Send(c, new JsonObject
        {
            ["op"] = "joined", ["actor"] = c.Actor, ["room"] = RoomJson(r, false),
            ["players"] = new JsonArray(r.Players.Select(p => (JsonNode)PlayerJson(r, p, c)).ToArray())
        });
        foreach (Client p in r.Players.Where(p => p != c))
            Send(p, new JsonObject { ["op"] = "entered", ["player"] = PlayerJson(r, c, p) });
        foreach ((int actor, string line) in r.Buffer) SendLine(c, line);
        ListChanged(r);
    }

    void LeaveRoom(Client c)
    {
        Room r = c.Room;
        if (r == null) return;
        int actor = c.Actor;
        r.Players.Remove(c);
        c.Room = null;
        c.Actor = -1;
        // As PUN's CleanupCacheOnLeave: what the leaver buffered goes with them
        r.Buffer.RemoveAll(b => b.actor == actor);
        if (r.Players.Count == 0) rooms.Remove(r.Name);
        else
        {
            if (r.MasterActor == actor) r.MasterActor = r.Players.Min(p => p.Actor);
            ToRoom(r, new JsonObject { ["op"] = "leftp", ["actor"] = actor, ["master"] = r.MasterActor }, null);
        }
        ListChanged(r);
    }

    static bool IsFull(Room r) => r.MaxPlayers > 0 && r.Players.Count >= r.MaxPlayers;

    static void Merge(JsonObject target, JsonObject changes)
    {
        foreach (KeyValuePair<string, JsonNode> p in changes)
        {
            if (p.Value == null) target.Remove(p.Key);
            else target[p.Key] = p.Value.DeepClone();
        }
    }

    JsonObject RoomJson(Room r, bool forLobby)
    {
        JsonObject props = new JsonObject();
        foreach (KeyValuePair<string, JsonNode> p in r.Props)
            if (!forLobby || r.LobbyKeys.Contains(p.Key)) props[p.Key] = p.Value?.DeepClone();
        JsonObject o = new JsonObject
        {
            ["name"] = r.Name, ["count"] = r.Players.Count, ["max"] = r.MaxPlayers, ["open"] = r.IsOpen, ["visible"] = r.IsVisible,
            ["props"] = props, ["removed"] = !rooms.ContainsKey(r.Name) || !r.IsVisible
        };
        if (!forLobby)
        {
            o["master"] = r.MasterActor;
            o["level"] = r.Level;
        }
        return o;
    }

    // A player as seen by "viewer": the user id only if the room publishes it (or it is the viewer's own)
    static JsonObject PlayerJson(Room r, Client p, Client viewer) => new JsonObject
    {
        ["actor"] = p.Actor, ["nick"] = p.Nick, ["uid"] = r.PublishUserId || p == viewer ? p.UserId : null
    };

    JsonObject RoomList(IEnumerable<Room> list) =>
        new JsonObject { ["op"] = "rooms", ["list"] = new JsonArray(list.Select(x => (JsonNode)RoomJson(x, true)).ToArray()) };

    // Tells the lobby's clients about a room that changed or went away
    void ListChanged(Room r)
    {
        foreach (Client c in clients.Where(x => x.InLobby && x.Room == null))
            Send(c, RoomList(new[] { r }));
    }

    static void Fail(Client c, string kind, int code, string message) =>
        Send(c, new JsonObject { ["op"] = "failed", ["kind"] = kind, ["code"] = code, ["msg"] = message });

    void ToRoom(Room r, JsonObject m, Client except)
    {
        string line = m.ToJsonString();
        foreach (Client p in r.Players.Where(p => p != except)) SendLine(p, line);
    }

    static void Send(Client c, JsonObject m) => SendLine(c, m.ToJsonString());

    static void SendLine(Client c, string line)
    {
        try
        {
            c.Out.WriteLine(line);
        }
        catch (IOException) { }
        catch (ObjectDisposedException) { }
    }
}
