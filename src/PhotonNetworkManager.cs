using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;
using ExitGames.Client.Photon;
using Hashtable = ExitGames.Client.Photon.Hashtable;

/// <summary>
/// Persistent singleton over Photon: connects after login, matchmaking with a start countdown, the
/// room's player list, friend requests between players in a room and invitations through the lobby.
/// </summary>
public class PhotonNetworkManager : MonoBehaviourPunCallbacks, IOnEventCallback
{
    public static PhotonNetworkManager instance;

    public bool gameOnProgress;
    public int currentPlayerCountInRoom;
    public int minPlayersToStart = 2;

    [Header("Match Start")]
    public int matchSceneIndex = 2;
    public float roomStartDelay = 5.0f;
    public bool isRoomStartTimerRunning;
    public float roomStartTimer;

    public List<string> allInvitedFriends = new List<string>();

    [Serializable]
    public class Friend
    {
        public string NickName;
        public string UserID;
    }

    const byte FriendRequestEvent = 1;
    const byte FriendAcceptEvent = 2;
    const string InvitedKey = "inv";
    const string InviterKey = "inviter";

    // The NickName and UserID of the player whose friend request waits for an answer.
    string[] friendRequestSender;

    public event Action ev_OnConnectedToMaster;
    public event Action ev_OnJoinedRoom;
    public event Action<string> ev_OnFriendRequestReceived;
    public event Action<Player[]> ev_OnPlayerListUpdatedInRoom;
    public event Action<string, string> ev_OnInvitationListUpdated;

    private void Awake()
    {
        if (instance == null)
        {
            DontDestroyOnLoad(gameObject);
            instance = this;
            GameEvents.OnSuccessfulLogin += ConnectToServer;
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            GameEvents.OnSuccessfulLogin -= ConnectToServer;
        }
    }

    /// <summary>
    /// The friends are read from PlayfabManager's two comma-separated strings (ids and nicknames in
    /// the same order), so they follow whatever the last PlayFab data load brought.
    /// </summary>
    public List<Friend> friendsList
    {
        get
        {
            List<Friend> list = new List<Friend>();
            if (string.IsNullOrEmpty(PlayfabManager.instance.friendsListString))
            {
                return list;
            }

            string[] ids = PlayfabManager.instance.friendsListString.Split(',');
            string[] names = (PlayfabManager.instance.friendsListNickNameString ?? "").Split(',');
            for (int i = 0; i < ids.Length; i++)
            {
                list.Add(new Friend { UserID = ids[i], NickName = i < names.Length ? names[i] : ids[i] });
            }
            return list;
        }
    }

    void ConnectToServer()
    {
        StartCoroutine(ConnectThread());
    }

    IEnumerator ConnectThread()
    {
        string userID;
        if (PlayfabManager.instance.loggedIn)
        {
            // PlayFab's login callback comes before the account info that brings the name and id.
            yield return new WaitUntil(() => !string.IsNullOrEmpty(PlayfabManager.instance.uniqueID));
            PhotonNetwork.NickName = PlayfabManager.instance.displayName;
            userID = PlayfabManager.instance.uniqueID;
        }
        else
        {
            // A shop login keeps no name, so the e-mail typed on the menu's active screen names the player.
            MainMenuManager menu = FindObjectOfType<MainMenuManager>();
            userID = menu.IF_Register_Email.gameObject.activeInHierarchy ? menu.IF_Register_Email.text : menu.IF_Login_Email.text;
            PhotonNetwork.NickName = userID.Split('@')[0];
        }

        // The user id is fixed for a connection, so a second login reconnects as the new account
        // and OnConnectedToMaster comes again.
        if (PhotonNetwork.IsConnected)
        {
            PhotonNetwork.Disconnect();
            yield return new WaitUntil(() => !PhotonNetwork.IsConnected);
        }
        PhotonNetwork.AuthValues = new AuthenticationValues(userID);
        PhotonNetwork.AutomaticallySyncScene = true;
        PhotonNetwork.ConnectUsingSettings();
    }

    public override void OnConnectedToMaster()
    {
        // The lobby's room list carries the invitations; it is joined again after every room.
        PhotonNetwork.JoinLobby();

        ev_OnConnectedToMaster?.Invoke();
        GameEvents.Trigger_OnPhotonConnectedToMaster();
    }

    void Update()
    {
        currentPlayerCountInRoom = PhotonNetwork.InRoom ? PhotonNetwork.CurrentRoom.PlayerCount : 0;

        // The countdown runs while a room in the menus has enough players and stops when one leaves.
        if (gameOnProgress || currentPlayerCountInRoom < minPlayersToStart)
        {
            isRoomStartTimerRunning = false;
            return;
        }
        if (!isRoomStartTimerRunning)
        {
            isRoomStartTimerRunning = true;
            roomStartTimer = roomStartDelay;
        }

        roomStartTimer = Mathf.Max(0.0f, roomStartTimer - Time.deltaTime);
        // At zero only the master starts (StartGame checks); the others follow the synced scene.
        if (roomStartTimer <= 0.0f)
        {
            StartGame();
        }
    }

    #region Rooms
    public void JoinRandomRoom()
    {
        if (PhotonNetwork.IsConnectedAndReady && !PhotonNetwork.InRoom)
        {
            PhotonNetwork.JoinRandomRoom();
        }
    }

    public override void OnJoinRandomFailed(short returnCode, string message)
    {
        // A room for the two sides; the user ids are published for the friend buttons, and the
        // invitation properties are shown to the lobby.
        RoomOptions options = new RoomOptions
        {
            MaxPlayers = 2,
            PublishUserId = true,
            CustomRoomPropertiesForLobby = new string[] { InvitedKey, InviterKey }
        };
        PhotonNetwork.CreateRoom(null, options);
    }

    public override void OnJoinedRoom()
    {
        allInvitedFriends.Clear();
        ev_OnJoinedRoom?.Invoke();
        ev_OnPlayerListUpdatedInRoom?.Invoke(PhotonNetwork.PlayerList);
    }

    public override void OnPlayerEnteredRoom(Player newPlayer)
    {
        ev_OnPlayerListUpdatedInRoom?.Invoke(PhotonNetwork.PlayerList);
    }

    public override void OnPlayerLeftRoom(Player otherPlayer)
    {
        ev_OnPlayerListUpdatedInRoom?.Invoke(PhotonNetwork.PlayerList);
    }

    public void LeaveRoom()
    {
        isRoomStartTimerRunning = false;
        allInvitedFriends.Clear();
        if (PhotonNetwork.InRoom)
        {
            PhotonNetwork.LeaveRoom();
        }
    }

    public bool IsAllowedToStartGame()
    {
        // A closed room has already started its match.
        return PhotonNetwork.InRoom && PhotonNetwork.IsMasterClient && PhotonNetwork.CurrentRoom.IsOpen
            && PhotonNetwork.CurrentRoom.PlayerCount >= minPlayersToStart;
    }

    public void StartGame()
    {
        if (!IsAllowedToStartGame())
        {
            return;
        }

        isRoomStartTimerRunning = false;
        PhotonNetwork.CurrentRoom.IsOpen = false;
        PhotonNetwork.CurrentRoom.IsVisible = false;
        // AutomaticallySyncScene makes every client in the room load the master's level.
        PhotonNetwork.LoadLevel(matchSceneIndex);
    }

    /// <summary>
    /// The team index of that player's side: PlayerList is ordered by actor number, so both clients
    /// give each player the same index.
    /// </summary>
    public int GetPlayerIndex(Player player)
    {
        return Array.FindIndex(PhotonNetwork.PlayerList, p => p.ActorNumber == player.ActorNumber);
    }
    #endregion

    #region Friends
    public void AddFriendUserID(string userID)
    {
        SendToUser(FriendRequestEvent, userID);
    }

    public void FriendRequestAnswer(bool accept)
    {
        if (accept && friendRequestSender != null)
        {
            AddFriend(friendRequestSender[0], friendRequestSender[1]);
            SendToUser(FriendAcceptEvent, friendRequestSender[1]);
        }
        friendRequestSender = null;
    }

    // Sends this player's NickName and UserID to the player in the room with that user id.
    void SendToUser(byte eventCode, string userID)
    {
        if (!PhotonNetwork.InRoom)
        {
            return;
        }

        Player target = Array.Find(PhotonNetwork.PlayerList, p => p.UserId == userID && !p.IsLocal);
        if (target != null)
        {
            PhotonNetwork.RaiseEvent(eventCode, new string[] { PhotonNetwork.NickName, PhotonNetwork.AuthValues.UserId },
                new RaiseEventOptions { TargetActors = new int[] { target.ActorNumber } }, SendOptions.SendReliable);
        }
    }

    public void OnEvent(EventData photonEvent)
    {
        if (photonEvent.Code == FriendRequestEvent)
        {
            friendRequestSender = (string[])photonEvent.CustomData;
            ev_OnFriendRequestReceived?.Invoke(friendRequestSender[0]);
        }
        else if (photonEvent.Code == FriendAcceptEvent)
        {
            string[] friend = (string[])photonEvent.CustomData;
            AddFriend(friend[0], friend[1]);
        }
    }

    void AddFriend(string nickName, string userID)
    {
        if (friendsList.Exists(x => x.UserID == userID))
        {
            return;
        }

        PlayfabManager pm = PlayfabManager.instance;
        bool first = string.IsNullOrEmpty(pm.friendsListString);
        pm.friendsListString = (first ? "" : pm.friendsListString + ",") + userID;
        // Commas separate the entries, so a nickname keeps none.
        pm.friendsListNickNameString = (first ? "" : pm.friendsListNickNameString + ",") + nickName.Replace(",", " ");
        pm.SaveAllData();
    }
    #endregion

    #region Invitations
    public bool InviteFriendUserID(string userID)
    {
        // Only the master of an open room with a free place invites, each friend once.
        if (!PhotonNetwork.InRoom || !PhotonNetwork.IsMasterClient || !PhotonNetwork.CurrentRoom.IsOpen
            || PhotonNetwork.CurrentRoom.PlayerCount >= PhotonNetwork.CurrentRoom.MaxPlayers || allInvitedFriends.Contains(userID))
        {
            return false;
        }

        allInvitedFriends.Add(userID);
        // The lobby lists these room properties, so the friend outside the room sees the invitation.
        PhotonNetwork.CurrentRoom.SetCustomProperties(new Hashtable
        {
            { InvitedKey, string.Join(",", allInvitedFriends) },
            { InviterKey, PhotonNetwork.NickName }
        });
        return true;
    }

    public override void OnRoomListUpdate(List<RoomInfo> roomList)
    {
        foreach (RoomInfo room in roomList)
        {
            if (room.RemovedFromList || !room.IsOpen || !room.CustomProperties.ContainsKey(InvitedKey))
            {
                continue;
            }

            string[] invited = ((string)room.CustomProperties[InvitedKey]).Split(',');
            if (Array.IndexOf(invited, PhotonNetwork.AuthValues.UserId) >= 0)
            {
                ev_OnInvitationListUpdated?.Invoke((string)room.CustomProperties[InviterKey], room.Name);
            }
        }
    }
    #endregion
}
