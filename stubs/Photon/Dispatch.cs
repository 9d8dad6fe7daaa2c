// Stand-in for PUN 2's message dispatch (PhotonHandler): on the main thread, from Engine.PreUpdate, the server's messages
// are handled in the order sent: callbacks, RPCs, Instantiates, view updates and events; and the owner's views are sent.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Photon.Pun
{
    public static partial class PhotonNetwork
    {
        /// <summary>
        /// Messages queued by the connection's reader thread are handled one at a time each frame,
        /// in arrival order. Those for the current room go through HandleInRoom. RPCs whose view is
        /// missing wait in pending until the view appears. Owners then write their views at a fixed
        /// rate.
        /// </summary>
        static readonly List<object> targets = new List<object>();
        static readonly Dictionary<int, PhotonView> views = new Dictionary<int, PhotonView>();
        // RPCs for views that do not exist yet (a scene still loading, an object not yet instantiated), in order
        static readonly List<JsonObject> pending = new List<JsonObject>();
        static int skipFrames;
        static long lastSerialize;
        // Owners write their observed views this many times a second
        const int SerializationRate = 10;

        static void Dispatch()
        {
            // The frame after a level load lets the new scene's behaviours Start before messages reach them
            if (skipFrames > 0)
            {
                skipFrames--;
                return;
            }
            DeliverPending();
            while (skipFrames == 0 && inbox.TryDequeue(out (Connection from, JsonObject m) item))
                if (item.from == conn) Guard(() => Handle(item.m));
            if (skipFrames == 0 && InRoom && CurrentRoom.PlayerCount > 1) SerializeViews();
        }

        static void LoadScene(int level)
        {
            skipFrames = 1;
            SceneManager.LoadScene(level);
        }

        static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogError((e is TargetInvocationException ? e.InnerException : e).ToString());
            }
        }

        static void Call(Action<MonoBehaviourPunCallbacks> callback)
        {
            foreach (object t in targets.ToArray())
                if (t is MonoBehaviourPunCallbacks cb && targets.Contains(t)) Guard(() => callback(cb));
        }

        static void Handle(JsonObject m)
        {
            switch ((string)m["op"])
            {
                case "welcome":
                    AuthValues = AuthValues ?? new AuthenticationValues();
                    AuthValues.UserId = LocalPlayer.UserId = (string)m["uid"];
                    // PUN's CloudRegion holds a region code; here it holds the server's host:port
                    // string.
                    CloudRegion = conn.Address;
                    state = State.OnMaster;
                    Call(t => t.OnConnectedToMaster());
                    break;
                case "closed":
                    conn = null;
                    bool wasInRoom = CurrentRoom != null;
                    ClearRoom();
                    state = State.Disconnected;
                    if (wasInRoom) Call(t => t.OnLeftRoom());
                    DisconnectCause cause = Enum.Parse<DisconnectCause>((string)m["cause"]);
                    Call(t => t.OnDisconnected(cause));
                    break;
                case "lobby":
                    state = State.InLobby;
                    Call(t => t.OnJoinedLobby());
                    break;
                case "rooms":
                    List<RoomInfo> list = m["list"].AsArray().Select(r => ReadRoom(new RoomInfo(), r)).ToList();
                    Call(t => t.OnRoomListUpdate(list));
                    break;
                case "joined":
                    Joined(m);
                    break;
                case "failed":
                    state = lobbyBeforeJoin ? State.InLobby : State.OnMaster;
                    short code = (short)(int)m["code"];
                    string message = (string)m["msg"];
                    string kind = (string)m["kind"];
                    if (kind == "create") Call(t => t.OnCreateRoomFailed(code, message));
                    else if (kind == "join") Call(t => t.OnJoinRoomFailed(code, message));
                    else Call(t => t.OnJoinRandomFailed(code, message));
                    break;
                case "left":
                    // As PUN: back on the master server after leaving, so OnConnectedToMaster comes again
                    ClearRoom();
                    state = State.OnMaster;
                    Call(t => t.OnLeftRoom());
                    Call(t => t.OnConnectedToMaster());
                    break;
                default:
                    if (InRoom) HandleInRoom(m);
                    break;
            }
        }

        static void HandleInRoom(JsonObject m)
        {
            Room room = CurrentRoom;
            switch ((string)m["op"])
            {
                case "entered":
                    Player entered = ReadPlayer(m["player"]);
                    room.Players[entered.ActorNumber] = entered;
                    Call(t => t.OnPlayerEnteredRoom(entered));
                    break;
                case "leftp":
                    int actor = (int)m["actor"];
                    Player gone = room.GetPlayer(actor);
                    room.Players.Remove(actor);
                    // As PUN's CleanupCacheOnLeave: the leaver's networked objects go with them
                    DestroyInstantiated(v => v.OwnerActorNr == actor);
                    bool switched = room.MasterClientId != (int)m["master"];
                    room.MasterClientId = (int)m["master"];
                    if (gone != null) Call(t => t.OnPlayerLeftRoom(gone));
                    if (switched) Call(t => t.OnMasterClientSwitched(MasterClient));
                    break;
                case "roomProps":
                    // Unlike PUN, no OnRoomPropertiesUpdate callback follows, so scripts see the
                    // new values only by reading CustomProperties.
                    Wire.MergeProps(room.CustomProperties, m["props"]);
                    break;
                case "roomState":
                    room.isOpen = (bool)m["open"];
                    room.isVisible = (bool)m["visible"];
                    break;
                case "nick":
                    room.GetPlayer((int)m["actor"])?.SetNick((string)m["nick"]);
                    break;
                case "level":
                    int level = (int)m["level"];
                    if (AutomaticallySyncScene && level != SceneManager.GetActiveScene().buildIndex) LoadScene(level);
                    break;
                case "inst":
                    Spawn(m, (int)m["from"]);
                    break;
                case "rpc":
                    int id = (int)m["view"];
                    PhotonView view = FindView(id);
                    // PUN drops an RPC whose view does not exist and logs it; here it waits in
                    // pending instead. Later RPCs for the same view queue behind it, so their
                    // order is kept.
                    if (view == null || pending.Exists(p => (int)p["view"] == id)) pending.Add(m);
                    else ExecuteRpc(view, m);
                    break;
                case "ser":
                    PhotonView observed = FindView((int)m["view"]);
                    if (observed == null || observed.IsMine) break;
                    PhotonStream stream = new PhotonStream(false, ((object[])Wire.Decode(m["data"])).ToList());
                    PhotonMessageInfo info = new PhotonMessageInfo(room.GetPlayer((int)m["from"]), (long)m["ts"] / 1000.0, observed);
                    foreach (IPunObservable o in Observables(observed)) o.OnPhotonSerializeView(stream, info);
                    break;
                case "ev":
                    EventData e = new EventData { Code = (byte)(int)m["code"], CustomData = Wire.Decode(m["data"]), Sender = (int)m["from"] };
                    Guard(() => NetworkingClient.RaiseEventReceived(e));
                    foreach (object t in targets.ToArray())
                        if (t is IOnEventCallback cb && targets.Contains(t)) Guard(() => cb.OnEvent(e));
                    break;
            }
        }

        static void Joined(JsonObject m)
        {
            JsonNode r = m["room"];
            Room room = ReadRoom(new Room(), r);
            room.MasterClientId = (int)r["master"];
            LocalPlayer.ActorNumber = (int)m["actor"];
            foreach (JsonNode p in m["players"].AsArray())
            {
                Player player = (int)p["actor"] == LocalPlayer.ActorNumber ? LocalPlayer : ReadPlayer(p);
                room.Players[player.ActorNumber] = player;
            }
            CurrentRoom = room;
            state = State.InRoom;
            lastViewNumber = 0;
            pending.Clear();
            Call(t => t.OnJoinedRoom());
            int level = (int)r["level"];
            if (AutomaticallySyncScene && level >= 0 && level != SceneManager.GetActiveScene().buildIndex) LoadScene(level);
        }

        // Leaving a room (or the connection) destroys what PhotonNetwork.Instantiate made
        static void ClearRoom()
        {
            DestroyInstantiated(v => true);
            CurrentRoom = null;
            LocalPlayer.ActorNumber = -1;
            pending.Clear();
        }

        static T ReadRoom<T>(T info, JsonNode r) where T : RoomInfo
        {
            info.name = (string)r["name"];
            info.playerCount = (int)r["count"];
            info.maxPlayers = (int)r["max"];
            info.isOpen = (bool)r["open"];
            info.isVisible = (bool)r["visible"];
            info.RemovedFromList = (bool)r["removed"];
            Wire.MergeProps(info.CustomProperties, r["props"]);
            return info;
        }

        static Player ReadPlayer(JsonNode p) => new Player((int)p["actor"], (string)p["nick"], (string)p["uid"], false);

        internal static void RegisterView(PhotonView view, int oldId, int newId)
        {
            if (oldId != 0 && views.TryGetValue(oldId, out PhotonView old) && ReferenceEquals(old, view)) views.Remove(oldId);
            if (newId == 0) return;
            Hook();
            if (views.TryGetValue(newId, out PhotonView other) && other != null && !ReferenceEquals(other, view))
                Debug.LogError($"View id {newId} of {view} is already used by {other}");
            views[newId] = view;
        }

        static PhotonView FindView(int id) => views.TryGetValue(id, out PhotonView v) && v != null ? v : null;

        static void DestroyInstantiated(Func<PhotonView, bool> which)
        {
            foreach (PhotonView v in views.Values.Where(v => v != null && v.instantiated && which(v)).ToList())
            {
                // Unlisted at once: a new copy with the same ID may come before the end-of-frame destroy
                views.Remove(v.ViewID);
                UnityEngine.Object.Destroy(v.gameObject);
            }
        }

        static GameObject Spawn(JsonObject m, int owner)
        {
            GameObject prefab = Resources.Load<GameObject>((string)m["prefab"]);
            if (prefab == null)
            {
                Debug.LogError("Cannot create " + (string)m["prefab"] + ": no such prefab among the resources");
                return null;
            }
            // As PUN's default pool: the copy starts inactive, so its views have their IDs and owner before Awake
            bool active = prefab.activeSelf;
            prefab.SetActive(false);
            GameObject go = UnityEngine.Object.Instantiate(prefab, (Vector3)Wire.Decode(m["pos"]), (Quaternion)Wire.Decode(m["rot"]));
            prefab.SetActive(active);
            PhotonView[] found = go.GetComponentsInChildren<PhotonView>(true);
            JsonArray ids = m["ids"].AsArray();
            for (int i = 0; i < found.Length && i < ids.Count; i++)
            {
                found[i].OwnerActorNr = owner;
                found[i].instantiated = true;
                found[i].ViewID = (int)ids[i];
            }
            // Unlike PUN, no IPunInstantiateMagicCallback.OnPhotonInstantiate is called on the new
            // object, and no instantiation data is passed to it.
            go.SetActive(active);
            return go;
        }

        static void DeliverPending()
        {
            for (int i = 0; i < pending.Count && skipFrames == 0; i++)
            {
                JsonObject m = pending[i];
                PhotonView view = FindView((int)m["view"]);
                if (view == null) continue;
                pending.RemoveAt(i--);
                Guard(() => ExecuteRpc(view, m));
            }
        }

        static void ExecuteRpc(PhotonView view, JsonObject m)
        {
            Invoke(view, (string)m["name"], (object[])Wire.Decode(m["args"]));
        }

        // Calls the [PunRPC] methods of that name (private ones too) on the view's object
        static void Invoke(PhotonView view, string name, object[] args)
        {
            bool found = false;
            foreach (MonoBehaviour mb in view.GetComponents<MonoBehaviour>())
                foreach (MethodInfo mi in mb.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (mi.Name != name || !mi.IsDefined(typeof(PunRPC), true)) continue;
                    // PUN fills in a trailing PhotonMessageInfo parameter, but here such a
                    // [PunRPC] method has one parameter too many and is skipped.
                    if (mi.GetParameters().Length != args.Length) continue;
                    found = true;
                    Guard(() => mi.Invoke(mb, args));
                }
            if (!found) Debug.LogError($"PhotonView with ID {view.ViewID} has no [PunRPC] method \"{name}\" taking {args.Length} argument(s).");
        }

        static IEnumerable<IPunObservable> Observables(PhotonView view) => view.ObservedComponents != null && view.ObservedComponents.Count > 0
            ? view.ObservedComponents.OfType<IPunObservable>() : view.GetComponents<MonoBehaviour>().OfType<IPunObservable>();

        // The owner of an observed view writes it SerializationRate times a second for the others to read
        static void SerializeViews()
        {
            long now = clock.ElapsedMilliseconds;
            if (now - lastSerialize < 1000 / SerializationRate) return;
            lastSerialize = now;
            foreach (PhotonView view in views.Values.ToList())
            {
                if (view == null || !view.IsMine || !view.gameObject.activeInHierarchy) continue;
                PhotonStream stream = new PhotonStream(true, null);
                foreach (IPunObservable o in Observables(view))
                    Guard(() => o.OnPhotonSerializeView(stream, new PhotonMessageInfo(LocalPlayer, Time, view)));
                if (stream.Count > 0)
                    Send(new JsonObject { ["op"] = "ser", ["view"] = view.ViewID, ["data"] = Wire.Encode(stream.Data.ToArray()), ["to"] = "others" });
            }
        }
    }
}
