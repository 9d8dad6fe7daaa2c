/*
 * Drives the main menu by keeping one screen panel visible at a time, checking login and
 * registration input before passing it to WooCommerceAPI.instance, and then waiting on that
 * request to choose the next screen. Each frame it reads PhotonNetworkManager.instance and
 * DataFactoryManager.instance to gate the battle button and fill the matchmaking status and
 * countdown. Joining a room moves to the matchmaking screen through ev_OnJoinedRoom. While
 * loginRegisterProcessing is set, the login and register screens will not open, and
 * LoginRegisterThread waits until it clears.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Photon.Pun;

public class MainMenuManager : MonoBehaviour
{
    public enum MainMenuScreen
    {
        MainScreen,
        SettingsScreen,
        DeckSelectionScreen,
        DeckBuildScreen,
        MatchmakingScreen,
        LoginScreen,
        RegisterScreen
    }

    [System.Serializable]
    public class Screen
    {
        public MainMenuScreen name;
        public GameObject mainUI;
    }
    /// <summary>
    /// OpenScreen deactivates every entry's mainUI, so each entry must have one assigned; Find
    /// returns the first match, so each name should appear only once.
    /// </summary>
    public List<Screen> allScreens = new List<Screen>();

    public TMP_InputField IF_Login_Email;
    public TMP_InputField IF_Login_Pass;
    public TextMeshProUGUI loginErrorText;
    public Button loginButton;

    public TMP_InputField IF_Register_UserName;
    public TMP_InputField IF_Register_Email;
    public TMP_InputField IF_Register_Password;
    public TextMeshProUGUI registerErrorText;
    public Button registerButton;

    public Button startBattleButton;
    public GameObject noActiveDeckWarning;


    public TextMeshProUGUI matchmakingRoomStatusText;
    public TextMeshProUGUI matchStartTimerText;
    public GameObject cancelMatchmakingButton;

    /// <summary>
    /// SetTestEmail reads both lists at the same index, so an index valid for one must also be
    /// valid for the other.
    /// </summary>
    public List<string> testEmails = new List<string>();
    public List<string> testPasswords = new List<string>();

    public List<TextMeshProUGUI> activeDeckStatusTexts = new List<TextMeshProUGUI>();

    private void OnEnable()
    {
        // Removed again in OnDisable so a disabled menu gets no room-join callbacks;
        // PhotonNetworkManager.instance must already exist when the menu is enabled.
        PhotonNetworkManager.instance.ev_OnJoinedRoom += OpenMatchmakingScreen;
    }
    private void OnDisable()
    {
        PhotonNetworkManager.instance.ev_OnJoinedRoom -= OpenMatchmakingScreen;
    }

    // Start is called before the first frame update
    void Start()
    {
        // Clears the in-progress flag on entering the menu; a player who is already logged in,
        // such as one returning from a match, skips the login screen.
        PhotonNetworkManager.instance.gameOnProgress = false;

        if (!WooCommerceAPI.instance.loggedIn)
        {
            OpenLoginScreen();
        }
        else
        {
            OpenMainScreen();
        }
    }

    public DeckBuildingManager deckBuildManager;

    // Update is called once per frame
    void Update()
    {
        // battle button

        startBattleButton.interactable = PhotonNetwork.IsConnectedAndReady &&
                                 DataFactoryManager.instance.deckData.decks.Exists(x => x.active);

        // The battle button needs both a ready connection and at least one active deck, while this
        // warning depends on the active deck alone.
        noActiveDeckWarning.SetActive(!DataFactoryManager.instance.deckData.decks.Exists(x => x.active));

        // matchmaking screen
        cancelMatchmakingButton.SetActive(PhotonNetworkManager.instance.currentPlayerCountInRoom < PhotonNetworkManager.instance.minPlayersToStart);

        // If minPlayersToStart were 2, a room holding one player shows searching with Cancel, and
        // a room holding two hides Cancel and shows the found text.
        matchmakingRoomStatusText.text = (PhotonNetworkManager.instance.currentPlayerCountInRoom < PhotonNetworkManager.instance.minPlayersToStart) ? "Searching For Players..." :
                                                                         "Opponent Found\nStarting Battle...";
        if (PhotonNetworkManager.instance.isRoomStartTimerRunning)
        {
            // Rounded to the nearest whole second, so 2.6 shows as 3.
            matchStartTimerText.text = $"{Mathf.RoundToInt(PhotonNetworkManager.instance.roomStartTimer)}";
        }
        else
        {
            matchStartTimerText.text = "";
        }
    }

    public void OpenScreen(MainMenuScreen n)
    {
        // disable all screen objects

        for (int i = 0; i < allScreens.Count; i++)
        {
            // All panels are hidden first; an unknown name leaves every panel hidden and logs an
            // error.
            allScreens[i].mainUI.SetActive(false);
        }

        // enable specific screen objects

        if (allScreens.Exists(x => x.name == n))
        {
            allScreens.Find(x => x.name == n).mainUI.SetActive(true);
        }
        else
        {
            Debug.LogError($"Unable to find screen name");
        }
    }

    public void OpenLoginScreen()
    {
        // Does nothing while a request is pending, so the fields and button are not reset under
        // it; the instance check lets this run before the singleton exists.
        if (WooCommerceAPI.instance && WooCommerceAPI.instance.loginRegisterProcessing)
        {
            return;
        }

        OpenScreen(MainMenuScreen.LoginScreen);

        IF_Login_Email.text = "";
        IF_Login_Pass.text = "";
        loginErrorText.text = "";
        loginButton.interactable = true;
    }

    public void LoginAction()
    {
        bool error = false;

        // check email text entries

        if (string.IsNullOrEmpty(IF_Login_Email.text))
        {
            // Each failing check overwrites loginErrorText, so with both fields empty the password
            // message is the one shown.
            loginErrorText.text = "Please enter an Email";
            error = true;
        }
        else if (!IF_Login_Email.text.Contains("@"))
        {
            loginErrorText.text = "Please enter a valid Email";
            error = true;
        }
        else
        {
            loginErrorText.text = "";
        }

        // check password text entries

        if (string.IsNullOrEmpty(IF_Login_Pass.text))
        {
            loginErrorText.text = "Please enter a Password";
            error = true;
        }
        if (error) return;

        // Stays disabled until a screen is reopened, which blocks a second request from repeated
        // clicks.
        loginButton.interactable = false;

        WooCommerceAPI.instance.Login(IF_Login_Email.text, IF_Login_Pass.text);

        StartCoroutine(LoginRegisterThread());
    }

    public void SetTestEmail(int index)
    {
        IF_Login_Email.text = testEmails[index];
        IF_Login_Pass.text = testPasswords[index];
    }

    public void OpenRegisterScreen()
    {
        if (WooCommerceAPI.instance && WooCommerceAPI.instance.loginRegisterProcessing)
        {
            return;
        }

        OpenScreen(MainMenuScreen.RegisterScreen);

        IF_Register_UserName.text = "";
        IF_Register_Email.text = "";
        IF_Register_Password.text = "";
        registerErrorText.text = "";

        registerButton.interactable = true;
    }

    public void RegisterAction()
    {
        bool error = false;

        // check email text entries

        if (string.IsNullOrEmpty(IF_Register_Email.text))
        {
            registerErrorText.text = "Please enter an Email";
            error = true;
        }
        else if (!IF_Register_Email.text.Contains("@"))
        {
            registerErrorText.text = "Please enter a valid Email";
            error = true;
        }
        else
        {
            registerErrorText.text = "";
        }

        // check username and password text entries

        if (string.IsNullOrEmpty(IF_Register_UserName.text))
        {
            registerErrorText.text = "Please enter a Username";
            error = true;
        }

        // Like the email check, these overwrite registerErrorText, so the last failing field's
        // message is shown.
        if (string.IsNullOrEmpty(IF_Register_Password.text))
        {
            registerErrorText.text = "Please enter a Password";
            error = true;
        }
        if (error) return;

        // call register

        registerButton.interactable = false;

        WooCommerceAPI.instance.RegisterUser(IF_Register_Email.text, IF_Register_UserName.text, IF_Register_Password.text);

        StartCoroutine(LoginRegisterThread());
    }

    /// <summary>
    /// Shared by login and register: once the request flag clears and half a second passes, it
    /// opens the main screen on success, or otherwise reopens the visible form. Reopening clears
    /// the error text, so the error is written after the reopen call.
    /// </summary>
    private IEnumerator LoginRegisterThread()
    {

        yield return new WaitUntil(() => !WooCommerceAPI.instance.loginRegisterProcessing);

        yield return new WaitForSeconds(0.5f);

        if (WooCommerceAPI.instance.loggedIn)
        {
            // go to main screen

            OpenMainScreen();
        }
        else if (allScreens.Find(x => x.name == MainMenuScreen.LoginScreen).mainUI.activeInHierarchy)
        {
            OpenLoginScreen();
            loginErrorText.text = WooCommerceAPI.instance.errorMessage;
        }
        else if (allScreens.Find(x => x.name == MainMenuScreen.RegisterScreen).mainUI.activeInHierarchy)
        {
            OpenRegisterScreen();
            registerErrorText.text = WooCommerceAPI.instance.errorMessage;
        }
    }

    public void OpenMainScreen()
    {
        OpenScreen(MainMenuScreen.MainScreen);
    }

    public void StartMatchmaking()
    {
        PhotonNetworkManager.instance.JoinRandomRoom();
    }

    public void OpenSettingsScreen()
    {
        OpenScreen(MainMenuScreen.SettingsScreen);
    }

    public void OpenDeckSelectionMenu()
    {
        OpenScreen(MainMenuScreen.DeckSelectionScreen);

        for (int i = 0; i < activeDeckStatusTexts.Count; i++)
        {
            // Status text i shows deck i, so decks needs at least as many entries as
            // activeDeckStatusTexts.
            activeDeckStatusTexts[i].text = (DataFactoryManager.instance.deckData.decks[i].active) ? "Active Deck" : "";
        }
    }
    
    /// <summary>
    /// Stores the chosen index on deckBuildManager before opening the build screen and running its
    /// setup calls, and always starts at card set 0.
    /// </summary>
    public void SelectDeckIndex(int index)
    {
        deckBuildManager.currentDeckIndex = index;
        OpenScreen(MainMenuScreen.DeckBuildScreen);

        // setup card list

        deckBuildManager.SetupAddedCards();
        deckBuildManager.SelectCardSet(0);
        deckBuildManager.RefreshDeckView();
    }

    public void OpenMatchmakingScreen()
    {
        OpenScreen(MainMenuScreen.MatchmakingScreen);
    }

    public void CancelMatchmaking()
    {
        PhotonNetworkManager.instance.LeaveRoom();
        OpenMainScreen();
    }
}
