/*
 * Drives WooCommerceAPI's login, registration and account look-up through the menus, against a
 * local shop server started once for the test process. HOST_MAP sends the shop's host name to that
 * server's port, and each Start boots on a new save folder. Do waits in real time while
 * loginRegisterProcessing is set, because the shop's answer depends on wall-clock time and not on
 * frame count. E-mails and user names are random, so accounts made by earlier tests never clash.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// Shop accounts through the host's menus, against the stand-in shop on this machine.
public class ShopTests
{
    /// <summary>
    /// The static initializer runs StartShop once, before port is first used.
    /// </summary>
    static readonly int port = StartShop();

    // One shop for the test process, on a free port, with the key and secret WooCommerceAPI sends.
    static int StartShop()
    {
        // Binding to port 0 lets the system choose a free port, and the listener is stopped so the
        // shop can bind that same port.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int p = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Shop.Start($"http://127.0.0.1:{p}/", "YOUR_CONSUMER_KEY", "YOUR_CONSUMER_SECRET");
        return p;
    }

    // A start of the game: boot, then the menus, with the shop's name served by the stand-in.
    static void Start()
    {
        // Maps the shop's host name to the local server's port before the engine is reset and the
        // scenes load.
        Environment.SetEnvironmentVariable("HOST_MAP", $"shop.example=127.0.0.1:{port}");
        Environment.SetEnvironmentVariable("GAME_SAVE_DIR", Path.Combine(Path.GetTempPath(), "shop-" + Guid.NewGuid()));
        Engine.Reset();
        Scenes.Register();
        SceneManager.LoadScene(0);
        Run(1.5f);
    }

    static void Run(float seconds)
    {
        for (float t = 0; t < seconds; t += 0.05f) Engine.Frame(0.05f);
    }

    // Commands as a player types them; frames run until the shop has answered, in real time.
    static void Do(params string[] commands)
    {
        foreach (string c in commands) Commands.Run(c, TextWriter.Null);
        Stopwatch clock = Stopwatch.StartNew();
        // Waits at most 10 real seconds while frames keep running, so request callbacks are
        // processed. The 5 ms sleep keeps the loop from spinning, and one more simulated second
        // then lets the interface update.
        while (WooCommerceAPI.instance.loginRegisterProcessing && clock.Elapsed.TotalSeconds < 10)
        {
            Engine.Frame(0.05f);
            Thread.Sleep(5);
        }
        Run(1f);
    }

    static string TextOf(string name) => GameObject.Find(name).GetComponent<TextMeshProUGUI>().text;

    static bool Shown(string name) => GameObject.Find(name) != null;

    /// <summary>
    /// The GUID in N format (32 hex digits without dashes) makes each address unique and
    /// lower-case.
    /// </summary>
    static string NewEmail() => $"p{Guid.NewGuid():N}@mail.example";

    static void Register(string email, string name, string password)
    {
        Do("click ToRegisterButton", $"type RegisterEmail {email}", $"type RegisterUserName {name}", $"type RegisterPassword {password}", "click RegisterButton");
    }

    [Fact]
    public void LoginChecksItsFieldsAndShowsTheShopsAnswer()
    {
        string email = NewEmail();
        Start();
        Register(email, "U" + Guid.NewGuid().ToString("N"), "pw1234");
        Start();
        Assert.True(Shown("LoginScreen"));
        Do("type LoginPassword pw1234", "click LoginButton");
        // The checks come in order: empty e-mail, e-mail form and empty password, then the shop's
        // answers for a wrong password and an unknown address.
        Assert.Equal("Please enter an Email", TextOf("LoginError"));
        Do("type LoginEmail nobody", "click LoginButton");
        Assert.Equal("Please enter a valid Email", TextOf("LoginError"));
        // "type LoginPassword" with no text clears the field.
        Do($"type LoginEmail {email}", "type LoginPassword", "click LoginButton");
        Assert.Equal("Please enter a Password", TextOf("LoginError"));
        Do("type LoginPassword wrong", "click LoginButton");
        Assert.Equal($"Wrong password for {email}.", TextOf("LoginError"));
        Do("type LoginEmail nobody@mail.example", "type LoginPassword pw1234", "click LoginButton");
        Assert.Equal("No account uses this e-mail address.", TextOf("LoginError"));
        Do("click TestEmailButton");
        // The test button fills the e-mail field with a fixed test address.
        Assert.Equal("test@shop.example", GameObject.Find("LoginEmail").GetComponent<TMP_InputField>().text);
        Do($"type LoginEmail {email}", "type LoginPassword pw1234", "click LoginButton");
        Assert.True(Shown("MainScreen"));
        Assert.False(Shown("LoginScreen"));

        // The non-connect login needs no shop.
        Start();
        // HOST_MAP is pointed at port 1 after boot, where nothing listens, and the non-connect
        // login still reaches the main screen.
        Environment.SetEnvironmentVariable("HOST_MAP", "shop.example=127.0.0.1:1");
        WooCommerceAPI.instance.nonConnectLogin = true;
        Do("type LoginEmail any@mail.example", "type LoginPassword x", "click LoginButton");
        Assert.True(Shown("MainScreen"));
    }

    [Fact]
    public void RegisterChecksItsFieldsRefusesATakenEmailAndTheNewAccountLogsIn()
    {
        string email = NewEmail(), name = "U" + Guid.NewGuid().ToString("N");
        Start();
        Do("click ToRegisterButton", "type RegisterUserName " + name, "type RegisterPassword pw1234", "click RegisterButton");
        Assert.Equal("Please enter an Email", TextOf("RegisterError"));
        Do("type RegisterEmail nobody", "click RegisterButton");
        Assert.Equal("Please enter a valid Email", TextOf("RegisterError"));
        Do($"type RegisterEmail {email}", "type RegisterUserName", "click RegisterButton");
        Assert.Equal("Please enter a Username", TextOf("RegisterError"));
        Do($"type RegisterUserName {name}", "type RegisterPassword", "click RegisterButton");
        Assert.Equal("Please enter a Password", TextOf("RegisterError"));
        Do("type RegisterPassword pw1234", "click RegisterButton");
        Assert.True(Shown("MainScreen"));

        Start();
        Register(email, name + "b", "other");
        // A taken e-mail is refused even with a different user name and password.
        Assert.Equal("This e-mail address already has an account; log in with it instead.", TextOf("RegisterError"));
        Do("click ToLoginButton", $"type LoginEmail {email}", "type LoginPassword pw1234", "click LoginButton");
        Assert.True(Shown("MainScreen"));
    }

    [Fact]
    public void GetUserAccountFindsTheAccount()
    {
        string email = NewEmail(), name = "U" + Guid.NewGuid().ToString("N");
        Start();
        // A look-up that finds no account logs nobody in.
        WooCommerceAPI.instance.GetUserAccount(NewEmail());
        // Do with no commands only waits for the look-up to finish.
        Do();
        Assert.False(WooCommerceAPI.instance.loggedIn);
        Register(email, name, "pw1234");
        // The look-up's answer is only logged.
        string log = Logs.During(() =>
        {
            // Upper-casing the address checks that the look-up ignores case; the logged data still
            // carries the lower-case address as registered.
            WooCommerceAPI.instance.GetUserAccount(email.ToUpperInvariant());
            Do();
            WooCommerceAPI.instance.GetUserAccount(NewEmail());
            Do();
        });
        // Splitting on newlines and dropping empty entries checks each log line on its own; the
        // look-up of an unknown address logs an empty array.
        string[] lines = log.Split('\n', StringSplitOptions.RemoveEmptyEntries);
        Assert.Contains(lines, l => l.StartsWith("Account Data: [{") && l.Contains($"\"email\":\"{email}\"") && l.Contains($"\"username\":\"{name}\""));
        Assert.Contains(lines, l => l.Trim() == "Account Data: []");
    }
}
