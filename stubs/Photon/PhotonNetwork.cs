// Stand-in for PUN 2's PhotonNetwork: the client API. Requests go to the stand-in game server (stubs/Server) at the
// setting PHOTON_SERVER (host:port, default 127.0.0.1:5055); what it sends back is handled on the frame loop (Dispatch.cs).
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Photon.Pun
{
    public static partial class PhotonNetwork
    {
        // View IDs of Instantiate: actor number * MaxViewIds + n; scene views use 1..MaxViewIds-1
        public const int MaxViewIds = 1000;

        /// <summary>
        /// Requests check the local state, move it to a waiting state and send one JSON object. The
        /// reply, handled in Dispatch, sets the final state and fires the callbacks.
        /// </summary>
        static readonly ConcurrentQueue<(Connection, JsonObject)> inbox = new ConcurrentQueue<(Connection, JsonObject)>();
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static long clockOffset;
        static Connection conn;
        static bool lobbyBeforeJoin;
        static int lastViewNumber;

        enum State { Disconnected, Connecting, OnMaster, JoiningLobby, InLobby, Joining, InRoom, Leaving, Disconnecting }
        static State state;

        static PhotonNetwork()
        {
            Hook();
        }

        // Engine.Reset clears PreUpdate, so connecting and new views subscribe again
        internal static void Hook()
        {
            Engine.PreUpdate -= Dispatch;
            Engine.PreUpdate += Dispatch;
        }

        public static AuthenticationValues AuthValues { get; set; }
        public static bool AutomaticallySyncScene { get; set; }
        public static LoadBalancingClient NetworkingClient { get; } = new LoadBalancingClient();
        public static Player LocalPlayer { get; } = new Player(-1, "", null, true);
        public static Room CurrentRoom { get; private set; }
        public static string CloudRegion { get; private set; }

        public static string NickName
        {
            get { return LocalPlayer.NickName; }
            set { LocalPlayer.NickName = value; }
        }

        public static bool IsConnected => conn != null && state != State.Connecting;
        public static bool IsConnectedAndReady => state == State.OnMaster || state == State.InLobby || state == State.InRoom;
        public static bool InLobby => state == State.InLobby;
        public static bool InRoom => state == State.InRoom;
        public static bool IsMasterClient => CurrentRoom != null && CurrentRoom.MasterClientId == LocalPlayer.ActorNumber;
        public static Player MasterClient => CurrentRoom?.GetPlayer(CurrentRoom.MasterClientId);
        public static Player[] PlayerList =>
            CurrentRoom == null ? new Player[0] : CurrentRoom.Players.Values.OrderBy(p => p.ActorNumber).ToArray();
        public static Player[] PlayerListOthers => PlayerList.Where(p => !p.IsLocal).ToArray();

        // The server's clock in seconds, the same on every client
        public static double Time => (clock.ElapsedMilliseconds + Interlocked.Read(ref clockOffset)) / 1000.0;

        internal static void SyncClock(long serverTime, long sentAt)
        {
            long now = clock.ElapsedMilliseconds;
            Interlocked.Exchange(ref clockOffset, serverTime + (now - sentAt) / 2 - now);
        }

        /// <summary>
        /// The project's PhotonServerSettings, app id and region are not read; only PHOTON_SERVER
        /// chooses the server.
        /// </summary>
        public static bool ConnectUsingSettings()
        {
            if (conn != null)
            {
                Debug.LogWarning("Connect skipped: a connection is already there (" + state + ")");
                return false;
            }
            Hook();
            string address = Environment.GetEnvironmentVariable("PHOTON_SERVER");
            state = State.Connecting;
            JsonObject hello = new JsonObject { ["op"] = "hello", ["nick"] = NickName, ["uid"] = AuthValues?.UserId, ["t0"] = clock.ElapsedMilliseconds };
            conn = new Connection(string.IsNullOrEmpty(address) ? "127.0.0.1:5055" : address, hello, inbox);
            return true;
        }

        public static void Disconnect()
        {
            if (conn == null) return;
            state = State.Disconnecting;
            conn.Close("DisconnectByClientLogic");
        }

        public static bool JoinLobby()
        {
            if (state != State.OnMaster)
            {
                Debug.LogWarning("Lobby not joined: not on the master server (" + state + ")");
                return false;
            }
            state = State.JoiningLobby;
            return Send(new JsonObject { ["op"] = "lobby" });
        }

        public static bool CreateRoom(string roomName, RoomOptions roomOptions = null)
        {
            RoomOptions o = roomOptions ?? new RoomOptions();
            return Matchmaking("CreateRoom", new JsonObject
            {
                ["op"] = "create", ["name"] = roomName, ["max"] = o.MaxPlayers, ["open"] = o.IsOpen, ["visible"] = o.IsVisible,
                ["publishUserId"] = o.PublishUserId, ["props"] = Wire.EncodeProps(o.CustomRoomProperties ?? new Hashtable()),
                ["lobbyKeys"] = new JsonArray((o.CustomRoomPropertiesForLobby ?? new string[0]).Select(k => (JsonNode)k).ToArray())
            });
        }

        public static bool JoinRoom(string roomName) => Matchmaking("JoinRoom", new JsonObject { ["op"] = "join", ["name"] = roomName });

        // Joins the oldest visible open room with a free place, or fails (OnJoinRandomFailed)
        public static bool JoinRandomRoom() => Matchmaking("JoinRandomRoom", new JsonObject { ["op"] = "random" });

        static bool Matchmaking(string what, JsonObject request)
        {
            if (state != State.OnMaster && state != State.InLobby)
            {
                Debug.LogWarning(what + " skipped: not on the master server or still busy (" + state + ")");
                return false;
            }
            lobbyBeforeJoin = InLobby;
            state = State.Joining;
            return Send(request);
        }

        // becomeInactive keeps a slot for rejoining in PUN; rooms here keep no inactive players
        public static bool LeaveRoom(bool becomeInactive = true)
        {
            if (!InRoom)
            {
                Debug.LogWarning("Leave skipped: not in a room (" + state + ")");
                return false;
            }
            state = State.Leaving;
            return Send(new JsonObject { ["op"] = "leave" });
        }

        // With AutomaticallySyncScene the master's level is loaded by everyone in the room, later joiners too
        public static void LoadLevel(int levelNumber)
        {
            if (AutomaticallySyncScene && IsMasterClient) Send(new JsonObject { ["op"] = "level", ["level"] = levelNumber });
            LoadScene(levelNumber);
        }

        public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation)
        {
            if (!InRoom)
            {
                Debug.LogError("Cannot create " + prefabName + " outside a room (" + state + ")");
                return null;
            }
            GameObject prefab = Resources.Load<GameObject>(prefabName);
            if (prefab == null)
            {
                Debug.LogError("Cannot create " + prefabName + ": no such prefab among the resources");
                return null;
            }
            JsonArray ids = new JsonArray();
            foreach (PhotonView v in prefab.GetComponentsInChildren<PhotonView>(true)) ids.Add(LocalPlayer.ActorNumber * MaxViewIds + ++lastViewNumber);
            JsonObject m = new JsonObject
            {
                ["op"] = "inst", ["prefab"] = prefabName, ["pos"] = Wire.Encode(position), ["rot"] = Wire.Encode(rotation),
                ["ids"] = ids, ["to"] = "others", ["buf"] = true
            };
            Send(m);
            return Spawn(m, LocalPlayer.ActorNumber);
        }

        public static bool RaiseEvent(byte eventCode, object eventContent, RaiseEventOptions raiseEventOptions, SendOptions sendOptions)
        {
            if (!InRoom || eventCode >= 200)
            {
                Debug.LogWarning("Event " + eventCode + " not sent: events need a room and a code under 200");
                return false;
            }
            // Unlike PUN, sendOptions and the caching option in raiseEventOptions are ignored:
            // every event goes reliably over the one stream, and none is cached for later joiners.
            RaiseEventOptions o = raiseEventOptions ?? RaiseEventOptions.Default;
            JsonObject m = new JsonObject
            {
                ["op"] = "ev", ["code"] = eventCode, ["data"] = Wire.Encode(eventContent),
                ["to"] = o.Receivers == ReceiverGroup.All ? "all" : o.Receivers == ReceiverGroup.MasterClient ? "master" : "others"
            };
            if (o.TargetActors != null) m["targets"] = new JsonArray(o.TargetActors.Select(a => (JsonNode)a).ToArray());
            return Send(m);
        }

        public static void AddCallbackTarget(object target)
        {
            if (!targets.Contains(target)) targets.Add(target);
        }

        public static void RemoveCallbackTarget(object target)
        {
            targets.Remove(target);
        }

        internal static void SendRpc(PhotonView view, string name, RpcTarget target, object[] args)
        {
            if (!InRoom)
            {
                Debug.LogWarning("RPC \"" + name + "\" is not sent: not in a room");
                return;
            }
            bool viaServer = target == RpcTarget.AllViaServer || target == RpcTarget.AllBufferedViaServer;
            bool local = target == RpcTarget.All || target == RpcTarget.AllBuffered || (target == RpcTarget.MasterClient && IsMasterClient);
            JsonObject m = new JsonObject
            {
                ["op"] = "rpc", ["view"] = view.ViewID, ["name"] = name, ["args"] = Wire.Encode(args ?? new object[0]),
                ["to"] = viaServer ? "all" : target == RpcTarget.MasterClient ? "master" : "others",
                ["buf"] = target == RpcTarget.AllBuffered || target == RpcTarget.OthersBuffered || target == RpcTarget.AllBufferedViaServer
            };
            // Sent first, so that RPCs the local call sends arrive after this one
            if (!(target == RpcTarget.MasterClient && IsMasterClient)) Send(m);
            if (local) Invoke(view, name, args ?? new object[0]);
        }

        internal static void SendNickName(string nick)
        {
            if (conn != null) Send(new JsonObject { ["op"] = "nick", ["nick"] = nick });
        }

        internal static void SendRoomState(string key, JsonNode value)
        {
            if (InRoom) Send(new JsonObject { ["op"] = "roomState", [key] = value });
        }

        internal static bool SetRoomProperties(Hashtable props)
        {
            return InRoom && Send(new JsonObject { ["op"] = "roomProps", ["props"] = Wire.EncodeProps(props) });
        }

        static bool Send(JsonObject m)
        {
            if (conn == null) return false;
            conn.Send(m);
            return true;
        }
    }
}
