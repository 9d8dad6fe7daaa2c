/*
 * Drives the menu screens for login, registration, password reset, the logged-in lobby and the
 * multiplayer room. It forwards button presses to PlayfabManager and PhotonNetworkManager and
 * redraws panels when their events fire. Start either shows the logged-in screen at once, if the
 * persistent PlayfabManager is already logged in, or picks a login screen from the saved login
 * data. OnDisable removes the same event handlers that Start adds. Lists of spawned UI objects are
 * rebuilt on each update, so only the latest player, friend and invitation data is shown.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine.SceneManagement;

public class PlayfabUI : MonoBehaviour
{
    public bool loggedIn;
    /// <summary>
    /// True from a guest login press until an error comes back; while set, Update keeps the guest
    /// login button disabled.
    /// </summary>
    bool guestLoginPending;

    public GameObject mainScreen; //screen 0
    public GameObject registerWithEmailScreen; // screen 1
    public GameObject loginWithEmailScreen; // screen 2
    public GameObject loggedInScreen; // screen 4
    public GameObject forgotPassScreen; // screen 3
    public GameObject inRoomScreen; //screen 5

    /// <summary>
    /// OpenScreen treats each index into this list as a screen number. The code opens 0, 2, 4 and 5
    /// expecting the main, email login, logged-in and in-room screens, so the inspector order must
    /// match.
    /// </summary>
    public List<GameObject> allScreens = new List<GameObject>();

    public TextMeshProUGUI notificationMessage;
    public TextMeshProUGUI errorText;

    [Header("Login as Guest")]
    public LoginAsGuestUI loginAsGuestUI;
    public string savedUserName;

    [Header("Email Login/Register")]
    public TMP_InputField register_userNameIF;
    public TMP_InputField register_emailIF;
    public TMP_InputField register_passIF;
    public TMP_InputField register_conPassIF;
    public Button registerButton;
    public Button backFromRegisterMenuButton;

    [Space]
    public TMP_InputField login_emailIF;
    public TMP_InputField login_passIF;
    public Button loginButton;
    public Button backFromLoginMenuButton;

    [Space]
    public TMP_InputField resetpassword_emailIF;
    public TextMeshProUGUI resetpassword_notif;
    public GameObject resetpassword_nextButton;
    public GameObject resetpassword_backButton;

    [Space]
    public TextMeshProUGUI welcomePlayerUserNameText;
    public TextMeshProUGUI photonNickName;
    public TextMeshProUGUI photonUserID;

    public GameObject joinRoomButton;

    public TextMeshProUGUI connectionStatusText;

    [Space]
    public GameObject topBar;

    public TextMeshProUGUI totalCoinText;
    public TextMeshProUGUI totalGemText;
    public TextMeshProUGUI totalGachaCoinText;

    /// <summary>
    /// Read in parallel by FillUpLoginFields: the email and password at the same index belong
    /// together.
    /// </summary>
    [Space] public List<string> autoLoginEmails = new List<string>();
    public List<string> autoLoginPasses = new List<string>();

    [Header ("In Room UI")]
    public TextMeshProUGUI roomNameText;
    public Transform inRoomPlayerUIParent;
    public GameObject inRoomPlayerUIPrefab;
    public GameObject inRoomLocalPlayerUIPrefab;
    /// <summary>
    /// Rows spawned for the current room, destroyed and rebuilt on each player list update.
    /// </summary>
    List<GameObject> inRoomPlayerUIInstances = new List<GameObject> ();

    public GameObject startGameButton;
    public GameObject waitingForMorePlayerNotif;

    [Space]
    public GameObject friendRequestPanel;
    public TextMeshProUGUI friendRequestMessageText;

    [Space]
    public GameObject invitePanel;
    public Transform inviteFriendsUIParent;
    public GameObject inviteFriendsUIPrefab;
    /// <summary>
    /// Friend rows in the invite panel, rebuilt each time the panel opens.
    /// </summary>
    List<GameObject> currentInviteFriendUIInstances = new List<GameObject>();

    [Space]
    public Transform invitationUIParent;
    public GameObject invitationUIPrefab;
    /// <summary>
    /// One row per room with a pending invitation; RefreshInvitationPanel checks these by room name
    /// to skip duplicates.
    /// </summary>
    List<GameObject> invitationUIInstances = new List<GameObject>();


    [Space]
    public float autoStartMatchTimer = 10.0f;

    public DailyRewardManager dailyReward;

    public GameObject shopCanvas;

    [System.Serializable]
    public class LoginAsGuestUI 
    {
        public GameObject mainUIPanel;
        public TMP_InputField userNameIF;
        public Button loginBTN;
    }

    private void OnEnable()
    {
    }

    void Awake()
    {
        // Buttons may have been left disabled while a request was pending, so each load starts
        // with them usable and both popups hidden.
        registerButton.interactable = true;
        backFromRegisterMenuButton.interactable = true;
        loginButton.interactable = true;
        backFromLoginMenuButton.interactable = true;

        friendRequestPanel.SetActive(false);
        invitePanel.SetActive(false);
    }

    private void OnDisable()
    {
        // PlayfabManager survives scene loads, so handlers left on its events would keep calling
        // this UI after it is gone.
        PlayfabManager.instance.ev_OnRegisterOrLogin -= OnRegisterOrLogin;
        PlayfabManager.instance.ev_OnRegisterError -= ShowErrorMessage;
        PlayfabManager.instance.ev_OnLoginError -= ShowErrorMessage;
        PlayfabManager.instance.ev_OnPasswordResetSuccess -= OnPasswordReset;
        PlayfabManager.instance.ev_OnPasswordResetError -= ShowErrorMessage;
        PlayfabManager.instance.ev_OnDisplayNameSetSuccess -= UserNameUpdated;

        PhotonNetworkManager.instance.ev_OnConnectedToMaster -= UpdateLocalPlayerUI;
        PhotonNetworkManager.instance.ev_OnJoinedRoom -= ShowInRoomUI;
        PhotonNetworkManager.instance.ev_OnFriendRequestReceived -= ShowFriendRequestPanel;
        PhotonNetworkManager.instance.ev_OnPlayerListUpdatedInRoom -= UpdateInRoomPlayerUI;

        PhotonNetworkManager.instance.ev_OnInvitationListUpdated -= RefreshInvitationPanel;
    }

    public void Start()
    {
        if (PlayfabManager.instance.loggedIn)
        {
            // Reached when the scene loads again after a login. Both updates are called directly
            // because the events that would trigger them have already fired.
            OnRegisterOrLogin();
            UpdateLocalPlayerUI();
        }
        else
        {
            CheckLoginStatusFromData();
        }

        // Subscribed after the status check, so the direct calls above do not also run through the
        // events.
        PlayfabManager.instance.ev_OnRegisterOrLogin += OnRegisterOrLogin;
        PlayfabManager.instance.ev_OnRegisterError += ShowErrorMessage;
        PlayfabManager.instance.ev_OnLoginError += ShowErrorMessage;
        PlayfabManager.instance.ev_OnPasswordResetSuccess += OnPasswordReset;
        PlayfabManager.instance.ev_OnPasswordResetError += ShowErrorMessage;
        PlayfabManager.instance.ev_OnDisplayNameSetSuccess += UserNameUpdated;

        PhotonNetworkManager.instance.ev_OnConnectedToMaster += UpdateLocalPlayerUI;
        PhotonNetworkManager.instance.ev_OnJoinedRoom += ShowInRoomUI;
        PhotonNetworkManager.instance.ev_OnFriendRequestReceived += ShowFriendRequestPanel;
        PhotonNetworkManager.instance.ev_OnPlayerListUpdatedInRoom += UpdateInRoomPlayerUI;

        PhotonNetworkManager.instance.ev_OnInvitationListUpdated += RefreshInvitationPanel;
    }


    void CheckLoginStatusFromData()
    {
        if (DataFactoryManager.instance.loginData.selectedLoginType == LoginDataBank.LoginType.None)
        {
            OpenScreen(0);
        }
        else if (DataFactoryManager.instance.loginData.selectedLoginType == LoginDataBank.LoginType.Guest)
        {
            // A saved guest login logs in again with no input from the player.
            OpenScreen(0);
            // Hiding the name field makes LoginAsGuest use the saved name and stops Update from
            // re-enabling the button.
            loginAsGuestUI.userNameIF.gameObject.SetActive(false);
            LoginAsGuest();
        }
        else if (DataFactoryManager.instance.loginData.selectedLoginType == LoginDataBank.LoginType.Email)
        {
            // Email logins are not sent automatically; the fields are filled and the player still
            // presses login.
            OpenScreen(2);
            //auto fill the email and password fields
            login_emailIF.text = DataFactoryManager.instance.loginData.credential_1;
            login_passIF.text = DataFactoryManager.instance.loginData.credential_2;
        }
    }

    void Update()
    {
        // The guest login button stays disabled while the visible name field is empty or a guest
        // login is waiting for its answer.
        if (loginAsGuestUI.mainUIPanel.activeInHierarchy
            && loginAsGuestUI.userNameIF.gameObject.activeInHierarchy)
        {
            // Example: with text "Sam" and no pending login the button is enabled; after a press
            // it stays disabled until ShowErrorMessage clears guestLoginPending.
            loginAsGuestUI.loginBTN.interactable = loginAsGuestUI.userNameIF.text != string.Empty && !guestLoginPending;
        }
    }

    //Screen objects are the individual panels that we want to show
    public void OpenScreen(int num)
    {
        //This will loop through all the objects in the screens list
        for (int i = 0; i < allScreens.Count; i++)
        {
            //If the current iteration of the loop is the one we want to show...
            if(i == num)
            {
                //Then set it active (show it on the screen)
                allScreens[i].SetActive(true);
            }
            //Otherwise...
            else
            {
                //Set it inactive (hide it from the screen)
                allScreens[i].SetActive(false);
            }
        }

        // Any message from the previous screen is cleared.
        notificationMessage.text = "";
        errorText.text = "";

        // A number outside the list hides every screen, since no index matches.
        if (num == 5)
        {
            autoStartMatchTimer = 10.0f;
        }
    }

    public void Register()
    {
        //Check that there are no missing required fields
        if (register_userNameIF.text == string.Empty)
        {
            ShowErrorMessage("Some Info Are Missing");
            return;
        }

        if (register_emailIF.text == string.Empty)
        {
            ShowErrorMessage("Some Info Are Missing");
            return;
        }

        // This length check runs before the empty-password check, so an empty password shows
        // "Password Too Short".
        if (register_passIF.text.Length < 6)
        {
            ShowErrorMessage("Password Too Short");
            return;
        }

        if (register_passIF.text == string.Empty)
        {
            ShowErrorMessage("Some Info Are Missing");
            return;
        }

        if (register_conPassIF.text == string.Empty)
        {
            ShowErrorMessage("Some Info Are Missing");
            return;
        }

        if (register_conPassIF.text != register_passIF.text)
        {
            ShowErrorMessage("Password didn't match");
            return;
        }

        // These stay disabled until ShowErrorMessage turns them back on; on success the screen
        // changes instead.
        registerButton.interactable = false;
        backFromRegisterMenuButton.interactable = false;

        notificationMessage.text = "Registering new user\nplease wait";
        PlayfabManager.instance.RegisterWithEmail(register_userNameIF.text, register_emailIF.text, register_passIF.text);
    }


    public void LoginAsGuest()
    {
        loginAsGuestUI.loginBTN.interactable = false;
        guestLoginPending = true;
        notificationMessage.text = "Logging in\nplease wait";

        // A visible field means the player typed a name; a hidden one means an automatic login
        // using the name saved by the previous guest login.
        if (loginAsGuestUI.userNameIF.gameObject.activeInHierarchy)
        {
            PlayfabManager.instance.loginAsGuest(loginAsGuestUI.userNameIF.text);
        }
        else
        {
            PlayfabManager.instance.loginAsGuest(DataFactoryManager.instance.loginData.credential_1);
        }
    }

    public void Login()
    {
        // Login returns with no message if either field is empty.
        if (login_emailIF.text == string.Empty)
        {
            return;
        }
        if (login_passIF.text == string.Empty)
        {
            return;
        }

        loginButton.interactable = false;
        backFromLoginMenuButton.interactable = false;
        notificationMessage.text = "Logging in\nplease wait";
        PlayfabManager.instance.LoginWithEmail(login_emailIF.text, login_passIF.text);
    }

    void OnRegisterOrLogin()
    {
        // The join button stays hidden until UpdateLocalPlayerUI runs on the connected-to-master
        // event.
        OpenScreen(4);
        StartCoroutine(AfterMainMenuShowThread());

        welcomePlayerUserNameText.text = "Welcome \n" + PlayfabManager.instance.displayName;
        joinRoomButton.SetActive(false);

        connectionStatusText.text = "Connecting to server\nPlease Wait";
    }

    /// <summary>
    /// Waits 2 seconds after the logged-in screen opens, then shows the daily reward if one is
    /// available and waits until the player closes it, then 1 more second.
    /// </summary>
    IEnumerator AfterMainMenuShowThread()
    {
        //wait 2 seconds
        yield return new WaitForSeconds(2.0f);

        //then check for daily reward
        if (dailyReward.dailyRewardAvailable)
        {
            dailyReward.mainUI.SetActive(true);
            yield return new WaitUntil(() => !dailyReward.mainUI.activeInHierarchy);

            yield return new WaitForSeconds(1.0f);
        }
    }

    void UserNameUpdated()
    {
        welcomePlayerUserNameText.text = "Welcome \n" + PlayfabManager.instance.displayName;
    }

    public void ResetPassword()
    {
        if (resetpassword_emailIF.text == string.Empty)
        {
            return;
        }
        PlayfabManager.instance.ResetPassword(resetpassword_emailIF.text);
    }

    public void OnPasswordReset()
    {
        resetpassword_notif.text = "PLEASE CHECK YOUR EMAIL!";
        resetpassword_nextButton.SetActive(false);
        resetpassword_backButton.SetActive(true);
    }

    public void ShowErrorMessage(string message)
    {
        // Shared by the local checks and by the register, login and password reset errors, so it
        // re-enables every login control and ends any pending guest login.
        loginAsGuestUI.loginBTN.interactable = true;
        guestLoginPending = false;

        errorText.text = message;

        registerButton.interactable = true;
        backFromRegisterMenuButton.interactable = true;
        loginButton.interactable = true;
        backFromLoginMenuButton.interactable = true;
    }

    void UpdateLocalPlayerUI()
    {
        photonNickName.text = "Photon Nick Name : " + PhotonNetwork.NickName;
        // Shows the Photon user ID and the region this client is connected to.
        photonUserID.text = "Photon User ID : " + PhotonNetwork.AuthValues.UserId + "\nConnected to : " + PhotonNetwork.CloudRegion;

        // The join button appears and the status text clears only once the server connection is
        // up.
        joinRoomButton.SetActive(true);
        connectionStatusText.text = "";
    }

    public void JoinRandomRoom()
    {
        PhotonNetworkManager.instance.JoinRandomRoom();
    }

    void ShowInRoomUI()
    {
        OpenScreen(5);
    }

    public void UpdateInRoomPlayerUI(Player[] playerList)
    {
        ClearInRoomPlayerUIInstances();

        //show all the players on the list
        for (int i = 0; i < playerList.Length; i++)
        {
            // The local player gets its own prefab, so its row can look different from the others.
            GameObject g = Instantiate((playerList[i] == PhotonNetwork.LocalPlayer) ? inRoomLocalPlayerUIPrefab : inRoomPlayerUIPrefab,
                inRoomPlayerUIParent);
            g.GetComponent<InRoomPlayerUI>().SetPlayer(playerList[i]);

            inRoomPlayerUIInstances.Add(g);
        }

        startGameButton.SetActive(PhotonNetworkManager.instance.IsAllowedToStartGame());
        // The notice reads the button's activeInHierarchy, so it shows whenever the start button
        // is not visible.
        waitingForMorePlayerNotif.SetActive(!startGameButton.activeInHierarchy);
    }

    void ClearInRoomPlayerUIInstances()
    {
        for (int i = 0; i < inRoomPlayerUIInstances.Count; i++)
        {
            Destroy(inRoomPlayerUIInstances[i]);
        }
        
        inRoomPlayerUIInstances.Clear();
    }

    public void LeaveRoom()
    {
        // Rows are destroyed before leaving, so the room screen holds none when it next opens.
        ClearInRoomPlayerUIInstances();
        PhotonNetworkManager.instance.LeaveRoom();

        OpenScreen(4);
        invitePanel.SetActive(false);
    }

    public void StartGame()
    {
        PhotonNetworkManager.instance.StartGame();
    }

    public void PlaySolo()
    {
        SoundManager.instance.PlaySoundEffect(SoundManager.SoundTag.ButtonPress);
        // Solo play clears the multiplayer flag before loading the scene at build index 1.
        MessengerControl.messenger.multiplayer = false;
        SceneManager.LoadScene(1);
    }

    public void PlayChallenge()
    {
        // With no ready connection the press does nothing, not even the sound.
        if (PhotonNetwork.IsConnectedAndReady)
        {
            SoundManager.instance.PlaySoundEffect(SoundManager.SoundTag.ButtonPress);
            JoinRandomRoom();
        }
    }

    public void OpenShopCanvas() 
    {
        shopCanvas.SetActive(true);
    }

    public void ShowFriendRequestPanel(string senderNickName)
    {
        friendRequestMessageText.text = senderNickName + " sent you friend request";
        friendRequestPanel.SetActive(true);
    }

    public void SendFriendRequestAnswer(bool accept)
    {
        PhotonNetworkManager.instance.FriendRequestAnswer(accept);
        friendRequestPanel.SetActive(false);
    }

    public void ShowInvitePanel()
    {
        // Only the master client can open the invite panel; other players get no response.
        if(!PhotonNetwork.IsMasterClient)
        {
            return;
        }

        invitePanel.SetActive(true);

        //destroy the current instances
        for (int i = 0; i < currentInviteFriendUIInstances.Count; i++)
        {
            Destroy(currentInviteFriendUIInstances[i]);
        }
        currentInviteFriendUIInstances.Clear();

        //make new ones
        for (int i = 0; i < PhotonNetworkManager.instance.friendsList.Count; i++)
        {
            GameObject g = Instantiate(inviteFriendsUIPrefab, inviteFriendsUIParent);
            // Example: a friend "Ann" whose UserID is already in allInvitedFriends is listed as
            // "Ann (Invited)", and the UserID goes to the row as the invite target.
            g.GetComponent <InviteFriendUI>().Set(PhotonNetworkManager.instance.friendsList[i].NickName + 
                (PhotonNetworkManager.instance.allInvitedFriends.IndexOf(PhotonNetworkManager.instance.friendsList[i].UserID) >= 0 ? " (Invited)" : ""),
                PhotonNetworkManager.instance.friendsList[i].UserID);

            currentInviteFriendUIInstances.Add(g);
        }
    }

    public void RefreshInvitationPanel(string inviterName, string roomName)
    {
        // Example: invites to room "R1" from two friends show one row, which keeps the first
        // inviter's name.
        if (invitationUIInstances.FindIndex(x => x.GetComponent<InvitationUI>().roomName == roomName) >= 0)
        {
            return;
        }

        GameObject g = Instantiate(invitationUIPrefab, invitationUIParent);
        g.GetComponent<InvitationUI>().Set(inviterName, roomName);

        invitationUIInstances.Add(g);
    }

    public void FillUpLoginFields(int num)
    {
        // num must be a valid index in both lists; a larger value makes the List indexer throw.
        login_emailIF.text = autoLoginEmails[num];
        login_passIF.text = autoLoginPasses[num];
    }

    public void CloseGame()
    {
        Application.Quit();
    }

}
