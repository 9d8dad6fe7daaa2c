// Stand-in for Photon Realtime (Photon.Realtime): players, rooms, room and event options, callbacks' types.
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Photon.Pun;

namespace Photon.Realtime
{
    public class Player
    {
        string nickName;

        internal Player(int actorNumber, string nickName, string userId, bool isLocal)
        {
            ActorNumber = actorNumber;
            this.nickName = nickName;
            UserId = userId;
            IsLocal = isLocal;
        }

        public int ActorNumber { get; internal set; }
        public bool IsLocal { get; }
        public string UserId { get; internal set; }
        public bool IsMasterClient => PhotonNetwork.CurrentRoom != null && PhotonNetwork.CurrentRoom.MasterClientId == ActorNumber;

        // Only the local player's name is sent to the others
        public string NickName
        {
            get { return nickName; }
            set
            {
                if (nickName == value) return;
                nickName = value;
                if (IsLocal) PhotonNetwork.SendNickName(value);
            }
        }

        internal void SetNick(string value) => nickName = value;

        public override bool Equals(object obj) => obj is Player p && p.ActorNumber == ActorNumber;
        public override int GetHashCode() => ActorNumber;
    }

    public class RoomInfo
    {
        internal string name;
        internal int playerCount, maxPlayers;
        internal bool isOpen = true, isVisible = true;

        public bool RemovedFromList { get; internal set; }
        public string Name => name;
        public int PlayerCount => playerCount;
        public int MaxPlayers => maxPlayers;
        public bool IsOpen => isOpen;
        public bool IsVisible => isVisible;
        public Hashtable CustomProperties { get; } = new Hashtable();
    }

    public class Room : RoomInfo
    {
        public Dictionary<int, Player> Players { get; } = new Dictionary<int, Player>();
        public int MasterClientId { get; internal set; }
        public new int PlayerCount => Players.Count;

        // As PUN's: these change at once here and are sent to the server and the others
        public new bool IsOpen
        {
            get { return isOpen; }
            set { isOpen = value; PhotonNetwork.SendRoomState("open", value); }
        }

        public new bool IsVisible
        {
            get { return isVisible; }
            set { isVisible = value; PhotonNetwork.SendRoomState("visible", value); }
        }

        public Player GetPlayer(int id) => Players.TryGetValue(id, out Player p) ? p : null;

        // The properties change here when the server sends them back (OnRoomPropertiesUpdate)
        public bool SetCustomProperties(Hashtable propertiesToSet) => PhotonNetwork.SetRoomProperties(propertiesToSet);
    }

    /// <summary>
    /// Holds only these options, while Photon's RoomOptions also has PlayerTtl, EmptyRoomTtl,
    /// CleanupCacheOnLeave and more.
    /// </summary>
    public class RoomOptions
    {
        public int MaxPlayers;
        public bool IsOpen = true;
        public bool IsVisible = true;
        public bool PublishUserId;
        public Hashtable CustomRoomProperties;
        public string[] CustomRoomPropertiesForLobby = new string[0];
    }

    /// <summary>
    /// Carries only UserId, while Photon's AuthenticationValues also has AuthType and
    /// authentication parameters.
    /// </summary>
    public class AuthenticationValues
    {
        public AuthenticationValues() { }
        public AuthenticationValues(string userId) { UserId = userId; }
        public string UserId { get; set; }
    }

    public enum ReceiverGroup : byte { Others = 0, All = 1, MasterClient = 2 }

    /// <summary>
    /// Only Receivers and TargetActors are here, while Photon's RaiseEventOptions also has
    /// CachingOption, InterestGroup and Flags.
    /// </summary>
    public class RaiseEventOptions
    {
        public static readonly RaiseEventOptions Default = new RaiseEventOptions();
        public ReceiverGroup Receivers;
        public int[] TargetActors;
    }

    /// <summary>
    /// Only some of Photon's causes are here, and the real enum also has InvalidAuthentication,
    /// MaxCcuReached and others.
    /// </summary>
    public enum DisconnectCause
    {
        None, ExceptionOnConnect, Exception, ServerTimeout, ClientTimeout, DisconnectByServerLogic, DisconnectByClientLogic
    }

    public interface IOnEventCallback
    {
        void OnEvent(EventData photonEvent);
    }

    // PhotonNetwork.NetworkingClient: raises the events of the room
    public class LoadBalancingClient
    {
        public event Action<EventData> EventReceived;

        internal void RaiseEventReceived(EventData e) => EventReceived?.Invoke(e);
    }
}
