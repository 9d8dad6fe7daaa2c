/*
 * Connects the game to PlayFab for guest or email sign-in, account recovery, per-user data and
 * leaderboards, and persists across scenes as a single shared instance. Each login path marks the
 * session as logged in, then asks for account info and user data. It saves the chosen login method
 * through DataFactoryManager so the next launch can sign in again. Results reach the rest of the
 * game only through the C# events and the public fields, since every PlayFab call answers
 * asynchronously. ev_OnRegisterOrLogin waits for the account info reply, so the display name and
 * PlayFabId are filled before listeners run.
 */
using System.Collections.Generic;
using UnityEngine;
using PlayFab;
using PlayFab.ClientModels;
using System;
using UnityEngine.SceneManagement;

public class PlayfabManager : MonoBehaviour
{

    /// <summary>
    /// Set by the first PlayfabManager to wake; PlayfabUI and others reach the PlayFab calls only
    /// through this reference.
    /// </summary>
    public static PlayfabManager instance;

    /// <summary>
    /// Set in the login success callbacks, before account info or data have arrived.
    /// PlayfabUI.Start reads it to skip the login screens when its scene loads again.
    /// </summary>
    public bool loggedIn;
    public string displayName;
    /// <summary>
    /// Filled with the PlayFabId from the account info reply; empty until that reply arrives.
    /// </summary>
    public string uniqueID;
    // Set when a name update succeeds after the account info was asked for, so the older name in
    // that reply does not replace it.
    bool displayNameSetSinceAccountInfo;

    [Header("Manually Set")]
    public string titleID;

    [HideInInspector]
    public string friendsListNickNameString;

    /// <summary>
    /// Local copy of the "FriendsList" user data key, kept the same way as the nickname string
    /// above.
    /// </summary>
    [HideInInspector]
    public string friendsListString;



    #region Custom Events
    /// <summary>
    /// Raised only from the account info reply, not at login, so listeners can rely on displayName
    /// and uniqueID.
    /// </summary>
    public event Action ev_OnRegisterOrLogin;

    public event Action ev_OnRegisterSuccess;
    public event Action<string> ev_OnRegisterError;

    public event Action ev_OnLoginSuccess;
    public event Action<string> ev_OnLoginError;

    public event Action ev_OnDisplayNameSetSuccess;
    public event Action<string> ev_OnDisplayNameSetError;

    public event Action ev_OnPasswordResetSuccess;
    public event Action<string> ev_OnPasswordResetError;
    #endregion

    private void Awake()
    {
        // The first instance survives scene loads, and any later copy (such as one in a reloaded
        // scene) destroys its own GameObject, leaving one manager.
        if (instance == null)
        {
            DontDestroyOnLoad(gameObject);
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }
    }

    void Start()
    {
    }

    public void loginAsGuest(string user)
    {
        // The device identifier is the login key, so the same device always maps to the same guest
        // account, and CreateAccount makes it on first use. The user argument plays no part in the
        // login itself.
        LoginWithCustomIDRequest request = new LoginWithCustomIDRequest()
        {
            CustomId = SystemInfo.deviceUniqueIdentifier,
            CreateAccount = true
        };

        PlayFabClientAPI.LoginWithCustomID(request, (LoginResult result) =>
        {
            loggedIn = true;

            // Order matters here: GetPlayfabAccountInfo clears displayNameSetSinceAccountInfo
            // right after this request goes out. If the name reply comes first, the flag keeps the
            // account reply from restoring the old name; if it comes last, it sets the new name
            // itself. Either way displayName ends as user.
            SetDisplayName(user);

            GetPlayfabAccountInfo();

            LoadAllData();

            ev_OnLoginSuccess?.Invoke();

            // Saving the guest name lets the next launch log in again without asking for it.
            DataFactoryManager.instance.loginData.selectedLoginType = LoginDataBank.LoginType.Guest;
            DataFactoryManager.instance.loginData.credential_1 = user;

            DataFactoryManager.instance.SaveLoginData();
            GameEvents.Trigger_OnSuccessfulLogin();
        }, (PlayFabError error) =>
        {
            ev_OnLoginError?.Invoke(error.GenerateErrorReport());
        });
    }

    public void RegisterWithEmail(string user, string email, string pass)
    {
        // The typed user name becomes the display name, which the welcome screen shows.
        RegisterPlayFabUserRequest request = new RegisterPlayFabUserRequest()
        {
            DisplayName = user,
            Email = email,
            Password = pass
        };

        // No second login call follows; OnEmailLogin runs straight after registration succeeds.
        PlayFabClientAPI.RegisterPlayFabUser(request, (RegisterPlayFabUserResult result) =>
        {
            ev_OnRegisterSuccess?.Invoke();
            OnEmailLogin(email, pass);
        }, (PlayFabError error) =>
        {
            ev_OnRegisterError?.Invoke(error.GenerateErrorReport());
        });
    }

    public void LoginWithEmail(string email, string pass)
    {
        LoginWithEmailAddressRequest request = new LoginWithEmailAddressRequest()
        {
            Email = email,
            Password = pass
        };

        PlayFabClientAPI.LoginWithEmailAddress(request, (LoginResult result) =>
        {
            // Here ev_OnLoginSuccess fires before the shared follow-up steps, while the guest path
            // fires it after starting them.
            ev_OnLoginSuccess?.Invoke();
            OnEmailLogin(email, pass);
        }, (PlayFabError error) =>
        {
            ev_OnLoginError?.Invoke(error.GenerateErrorReport());
        });
    }

    // A registered account is signed in at once, so register and login share what follows a login.
    void OnEmailLogin(string email, string pass)
    {
        loggedIn = true;
        GetPlayfabAccountInfo();
        LoadAllData();

        DataFactoryManager.instance.loginData.selectedLoginType = LoginDataBank.LoginType.Email;
        DataFactoryManager.instance.loginData.credential_1 = email;
        // The password is stored with the email so the login screen can be filled in automatically
        // next time.
        DataFactoryManager.instance.loginData.credential_2 = pass;
        DataFactoryManager.instance.SaveLoginData();
        GameEvents.Trigger_OnSuccessfulLogin();
    }





    // -------------------------------- PLAYFAB CLOUD ---------------------------- //

    public void SetDisplayName(string n)
    {
        var request = new UpdateUserTitleDisplayNameRequest
        {
            DisplayName = n
        };

        PlayFabClientAPI.UpdateUserTitleDisplayName(request, (UpdateUserTitleDisplayNameResult result) =>
        {
            // The local name changes only once the server accepts it, so a rejected name leaves
            // the old value.
            displayName = n;
            displayNameSetSinceAccountInfo = true;
            ev_OnDisplayNameSetSuccess?.Invoke();
        }, (PlayFabError error) =>
        {
            ev_OnDisplayNameSetError?.Invoke(error.GenerateErrorReport());
        });
    }

    void GetPlayfabAccountInfo()
    {
        // Cleared before the request goes out so only a name update that succeeds after this point
        // blocks the reply below.
        displayNameSetSinceAccountInfo = false;
        PlayFabClientAPI.GetAccountInfo(new GetAccountInfoRequest(), (GetAccountInfoResult result) =>
        {
            Debug.Log(string.Format("You got the account info: {0}", result));
            Debug.Log("Display Name: " + result.AccountInfo.TitleInfo.DisplayName);
            Debug.Log("PlayfabID: " + result.AccountInfo.PlayFabId);

            if (!displayNameSetSinceAccountInfo) displayName = result.AccountInfo.TitleInfo.DisplayName;
            // The PlayFabId always replaces uniqueID, unlike the display name.
            uniqueID = result.AccountInfo.PlayFabId;

            ActionsAfterPlayfabIsDone();

        }, (PlayFabError error) =>
        {
            Debug.Log("There was an error getting the account info: " + error.GenerateErrorReport());
        });
    }

    void ActionsAfterPlayfabIsDone()
    {
        ev_OnRegisterOrLogin?.Invoke();
    }

    void LoadAllData()
    {
        // An empty request returns all of this player's user data keys.
        PlayFabClientAPI.GetUserData(new GetUserDataRequest()
        {
        }, OnDataLoadSuccess, OnDataLoadError);
    }

    void OnDataLoadSuccess(GetUserDataResult result)
    {
        Debug.Log("Data Successfully Loaded");

        // A key missing from the reply leaves the matching field as it was.
        if (result.Data != null)
        {
            if (result.Data.ContainsKey("FriendsListNickName"))
            {
                friendsListNickNameString = result.Data["FriendsListNickName"].Value;
            }
            if (result.Data.ContainsKey("FriendsList"))
            {
                friendsListString = result.Data["FriendsList"].Value;
            }

        }
        else
        {
            // With no data at all, the current local strings are written as the player's first
            // record.
            SaveAllData();
        }
    }

    void OnDataLoadError(PlayFabError error)
    {
        Debug.LogWarning("Data Load Failed");
    }

    public void SaveAllData()
    {
        // Both keys are always written together, with whatever the two strings hold at the time of
        // the call.
        UpdateUserDataRequest request = new UpdateUserDataRequest()
        {
            Data = new Dictionary<string, string>()
            {
                {"FriendsListNickName", friendsListNickNameString },
                {"FriendsList", friendsListString },
            }
        };

        PlayFabClientAPI.UpdateUserData(request, OnDataSaveSuccess, OnDataSaveError);
    }

    void OnDataSaveSuccess(UpdateUserDataResult result)
    {
        Debug.Log("Data Successfully Saved");
    }

    void OnDataSaveError(PlayFabError error)
    {
        Debug.LogWarning("Data Save Failed");
    }



    public void ResetPassword(string email)
    {
        var request = new SendAccountRecoveryEmailRequest
        {
            Email = email,
            TitleId = titleID
        };
        // The result and error go to the two handlers below, which only forward them to the
        // password reset events.
        PlayFabClientAPI.SendAccountRecoveryEmail(request, OnPasswordResetSuccess, OnPasswordResetError);
    }

    void OnPasswordResetSuccess(SendAccountRecoveryEmailResult result)
    {
        ev_OnPasswordResetSuccess?.Invoke();
    }

    void OnPasswordResetError(PlayFabError error)
    {
        ev_OnPasswordResetError?.Invoke(error.GenerateErrorReport());
    }

    public void SetLeaderBoard(string name, int maxPoints)
    {
        Debug.Log("Setting Leaderboard");
        // One statistic per call: the entry named name is updated with maxPoints.
        var request = new UpdatePlayerStatisticsRequest
        {
            Statistics = new List<StatisticUpdate>
            {
                new StatisticUpdate
                {
                    StatisticName = name,
                    Value = maxPoints
                }
            }
        };
        PlayFabClientAPI.UpdatePlayerStatistics(request, OnLeaderboardUpdate, OnLeaderboardError);
    }

    void OnLeaderboardUpdate(UpdatePlayerStatisticsResult result)
    {
        Debug.Log("Successfully Leaderboard Updated");
    }

    void OnLeaderboardError(PlayFabError error)
    {
        Debug.LogError("Failed Leaderboard Error");
    }

    public void GetLeaderBoard(string name, int startPos, int max)
    {
        var request = new GetLeaderboardRequest
        {
            StatisticName = name,
            StartPosition = startPos,
            MaxResultsCount = max
        };
        // A failed read logs through the same handler as a failed update.
        PlayFabClientAPI.GetLeaderboard(request, OnLeaderboardGet, OnLeaderboardError);
    }

    void OnLeaderboardGet(GetLeaderboardResult result)
    {
        // The reply is only acted on while an object named "MainMenu" exists in the loaded scene.
        if (GameObject.Find("MainMenu") != null)
        {
            foreach (var item in result.Leaderboard)
            {
            }
        }
    }

}
