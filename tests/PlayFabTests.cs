/*
 * Runs the game's PlayFab account flows through scene commands: guest and e-mail login,
 * registration errors, password reset, the daily reward streak and the leaderboard. Start boots on
 * a save folder and clears PlayFab's stored credentials, so a second Start with the same dir
 * carries over only what the game saved in that folder. The tests use this to check automatic
 * login and prefilled fields. Do runs frames between commands so service callbacks arrive before
 * the assertions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FirestormIDSystem;
using PlayFab;
using PlayFab.ClientModels;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// PlayFab accounts, driven through the host's scenes and commands as a player would.
public class PlayFabTests
{
    // A start of the game on a save folder: boot, then the menus.
    static string Start(string dir = null)
    {
        // A new temporary folder is used unless one is passed; passing the previous folder acts as
        // a restart of the game on the same save data.
        dir ??= Path.Combine(Path.GetTempPath(), "pf-" + Guid.NewGuid());
        Environment.SetEnvironmentVariable("GAME_SAVE_DIR", dir);
        Engine.Reset();
        // With the client credentials cleared, any login on the next start has to come from the
        // game's own saved login data.
        PlayFabClientAPI.ForgetAllCredentials();
        Scenes.Register();
        SceneManager.LoadScene(0);
        Run(1.5f);
        return dir;
    }

    /// <summary>
    /// Steps in 0.05-second frames until the total reaches seconds; for example, 1.5 gives about 30
    /// frames, and float rounding can add one more.
    /// </summary>
    static void Run(float seconds)
    {
        for (float t = 0; t < seconds; t += 0.05f) Engine.Frame(0.05f);
    }

    /// <summary>
    /// The 0.1 seconds after each command and 0.3 after the last let responses arrive and the
    /// interface update.
    /// </summary>
    static void Do(params string[] commands)
    {
        foreach (string c in commands)
        {
            Commands.Run(c, TextWriter.Null);
            Run(0.1f);
        }
        Run(0.3f);
    }

    static string TextOf(string name) => GameObject.Find(name).GetComponent<TextMeshProUGUI>().text;

    static LoginDataBank Login => DataFactoryManager.instance.loginData;

    static void RegisterAlice()
    {
        Do("click EmailRegisterScreenButton", "type PfRegisterUserName Alice", "type PfRegisterEmail alice@mail.example",
            "type PfRegisterPassword secret1", "type PfRegisterConfirmPassword secret1", "click PfRegisterButton");
    }

    [Fact]
    public void GuestLoginIsSavedAndUsedAgainOnTheNextStart()
    {
        string dir = Start();
        Do("type GuestName Tester", "click GuestLoginButton");
        // The welcome text has a newline between the greeting and the name.
        Assert.Equal("Welcome \nTester", TextOf("WelcomeText"));
        string id = PlayfabManager.instance.uniqueID;
        Assert.False(string.IsNullOrEmpty(id));
        Assert.Equal(LoginDataBank.LoginType.Guest, Login.selectedLoginType);
        Assert.Equal("Tester", Login.credential_1);
        PlayfabManager.instance.friendsListString = "F1";
        // Setting friendsListString just before saving lets the second start show that account
        // data is stored and loaded back.
        PlayfabManager.instance.SaveAllData();
        Run(0.2f);

        // The next start logs in from the saved guest name and loads the account's data.
        Start(dir);
        Run(0.5f);
        Assert.Equal("Welcome \nTester", TextOf("WelcomeText"));
        // The same uniqueID shows that the second start logged into the same account instead of
        // making a new guest.
        Assert.Equal(id, PlayfabManager.instance.uniqueID);
        Assert.Equal("F1", PlayfabManager.instance.friendsListString);
    }

    [Fact]
    public void EmailRegisterAndLoginShowTheirMessages()
    {
        string dir = Start();
        // Each click reaches the next check in order: missing fields, password length, password
        // match, then the service's e-mail format check. Fixing one field at a time steps through
        // them, with "123" too short and "secret1" accepted.
        Do("click EmailRegisterScreenButton", "type PfRegisterEmail alice@mail.example", "click PfRegisterButton");
        Assert.Equal("Some Info Are Missing", TextOf("ErrorText"));
        Do("type PfRegisterUserName Alice", "type PfRegisterPassword 123", "click PfRegisterButton");
        Assert.Equal("Password Too Short", TextOf("ErrorText"));
        Do("type PfRegisterPassword secret1", "type PfRegisterConfirmPassword secret2", "click PfRegisterButton");
        Assert.Equal("Password didn't match", TextOf("ErrorText"));
        Do("type PfRegisterEmail alice", "type PfRegisterConfirmPassword secret1", "click PfRegisterButton");
        // Contains is used instead of Equal because the message comes from the service and may
        // carry a prefix.
        Assert.Contains("Email: This is not an e-mail address.", TextOf("ErrorText"));
        Do("type PfRegisterEmail alice@mail.example", "click PfRegisterButton");
        Assert.Equal("Welcome \nAlice", TextOf("WelcomeText"));
        Assert.Equal(LoginDataBank.LoginType.Email, Login.selectedLoginType);
        // The saved login holds the password in credential_2 and the e-mail login type in
        // selectedLoginType.
        Assert.Equal("secret1", Login.credential_2);

        // The next start opens the login screen filled from the saved e-mail login.
        Start(dir);
        Assert.Equal("alice@mail.example", GameObject.Find("PfLoginEmail").GetComponent<TMP_InputField>().text);
        Do("type PfLoginPassword wrong12", "click PfLoginButton");
        // Service errors are shown as the API path, a colon and the service's message.
        Assert.Equal("/Client/LoginWithEmailAddress: The e-mail address or the password is wrong", TextOf("ErrorText"));
        Do("type PfLoginEmail bob@mail.example", "click PfLoginButton");
        Assert.Equal("/Client/LoginWithEmailAddress: No such player", TextOf("ErrorText"));
        Do("click PfLoginBackButton", "click EmailRegisterScreenButton", "type PfRegisterUserName Alice2", "type PfRegisterEmail alice@mail.example",
            "type PfRegisterPassword secret1", "type PfRegisterConfirmPassword secret1", "click PfRegisterButton");
        // Registering another user name with an e-mail that is already registered fails on the
        // e-mail alone.
        Assert.Equal("/Client/RegisterPlayFabUser: This e-mail address is already registered", TextOf("ErrorText"));
        Do("click PfRegisterBackButton", "click EmailLoginScreenButton", "type PfLoginEmail alice@mail.example", "type PfLoginPassword secret1", "click PfLoginButton");
        Assert.Equal("Welcome \nAlice", TextOf("WelcomeText"));
    }

    [Fact]
    public void PasswordResetMailGoesOnlyToAKnownAddress()
    {
        string dir = Start();
        RegisterAlice();
        Start(dir);
        Do("click ForgotPasswordButton", "type ResetEmail nobody@mail.example", "click ResetPasswordButton");
        // An unknown address gets the service's error; a known address shows the notice, and the
        // reset button is then gone from the scene.
        Assert.Equal("/Client/SendAccountRecoveryEmail: No such player", TextOf("ErrorText"));
        Do("type ResetEmail alice@mail.example", "click ResetPasswordButton");
        Assert.Equal("PLEASE CHECK YOUR EMAIL!", TextOf("ResetNotification"));
        Assert.Null(GameObject.Find("ResetPasswordButton"));
    }

    [Fact]
    public void DailyRewardIsClaimedKeptNextDayAndResetAfterAGap()
    {
        string dir = Start();
        try
        {
            Do("type GuestName Tester", "click GuestLoginButton");
            // The extra time lets the daily reward panel appear after login.
            Run(2.5f);
            Assert.NotNull(GameObject.Find("DailyRewardPanel"));
            Assert.True(GameObject.Find("Day1ClaimButton").GetComponent<Button>().interactable);
            Do("click Day1ClaimButton");
            // Claiming day 1 grants 100 DZPoint and moves dailyRewardIndex from 0 to 1.
            Assert.Equal(100, DataFactoryManager.instance.GetCurrencyAmount(CurrencyName.DZPoint).amount);
            Assert.Equal(1, DataFactoryManager.instance.dataBank.dailyRewardIndex);
            Run(2f);
            Assert.Null(GameObject.Find("DailyRewardPanel"));

            // The same day has nothing more; the next day continues the streak; after a gap it starts over.
            Start(dir);
            Run(3f);
            Assert.Null(GameObject.Find("DailyRewardPanel"));
            Assert.Equal(100, DataFactoryManager.instance.GetCurrencyAmount(CurrencyName.DZPoint).amount);
            // PLAYFAB_TIME_OFFSET_DAYS shifts the date the reward check sees. One day later the
            // streak goes on to Day2; three days later the index goes back to 0 and Day1 opens
            // again.
            Environment.SetEnvironmentVariable("PLAYFAB_TIME_OFFSET_DAYS", "1");
            Start(dir);
            Run(3f);
            Assert.True(GameObject.Find("Day2ClaimButton").GetComponent<Button>().interactable);
            Environment.SetEnvironmentVariable("PLAYFAB_TIME_OFFSET_DAYS", "3");
            Start(dir);
            Run(3f);
            Assert.Equal(0, DataFactoryManager.instance.dataBank.dailyRewardIndex);
            Assert.True(GameObject.Find("Day1ClaimButton").GetComponent<Button>().interactable);
        }
        finally
        {
            // Clearing the offset in finally means later tests see the real date even when an
            // assert here fails.
            Environment.SetEnvironmentVariable("PLAYFAB_TIME_OFFSET_DAYS", null);
        }
    }

    [Fact]
    public void LeaderboardIsSetAndRead()
    {
        Start();
        Do("type GuestName Tester", "click GuestLoginButton");
        // Only standard error is captured, which is where the manager logs its leaderboard success
        // and failure messages.
        string log = Logs.During(() =>
        {
            PlayfabManager.instance.SetLeaderBoard("Wins", 12);
            Run(0.2f);
            PlayfabManager.instance.GetLeaderBoard("Wins", 0, 10);
            Run(0.2f);
        });
        Assert.Contains("Successfully Leaderboard Updated", log);
        Assert.DoesNotContain("Failed Leaderboard Error", log);

        List<PlayerLeaderboardEntry> board = null;
        // Reads the board straight from the client API as a second check of what SetLeaderBoard
        // stored; the Run after it lets the callback fill board.
        PlayFabClientAPI.GetLeaderboard(new GetLeaderboardRequest { StatisticName = "Wins", MaxResultsCount = 10 }, r => board = r.Leaderboard, null);
        Run(0.1f);
        Assert.Equal("Tester", board[0].DisplayName);
        Assert.Equal(12, board[0].StatValue);
    }
}
