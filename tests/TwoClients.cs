// A match between two clients: the stand-in server on free ports and two host processes, each with
// its own temporary save folder holding an active deck, driven by typed commands.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

public sealed class TwoClients : IDisposable
{
    // A legal deck of every card type (10 Guardians, no Tank, Sneak or Shield, 2 copies at most)
    // with cheap Guardian abilities: Daze Dice on a click, Heal Target on a drag.
    public static readonly string[] Deck =
    {
        "Cheese_Collector", "Cheese_Collector", "Herbalist", "Herbalist", "Thrust_Knight", "Thrust_Knight",
        "Steadfast", "Steadfast", "High_Beam", "High_Beam",
        "Iron_Sword", "Iron_Sword", "Bandage", "Bandage", "Second_Wind",
        "Read_the_Manual", "Read_the_Manual", "SP_Token", "SP_Token", "Crab_Juice",
        "Salt_Mines", "Salt_Mines", "Hot_Springs", "Hot_Springs", "Guardian_Academy",
    };

    public static readonly string Root = FindRoot();
    public readonly Client A, B;
    readonly Process server;
    readonly string saves = Path.Combine(Path.GetTempPath(), "match-" + Guid.NewGuid().ToString("N"));

    public TwoClients(string[] deckA = null, string[] deckB = null)
    {
        int port = FreePort(), shop = FreePort();
        server = Client.Launch("Server.dll", $"--port {port} --shop-port {shop}", null, out BlockingCollection<string> lines);
        string line;
        while (lines.TryTake(out line, 20000) && !line.StartsWith("Server listening")) { }
        Assert.True(line != null && line.StartsWith("Server listening"), "the stand-in server did not start");
        A = new Client("alice", Path.Combine(saves, "alice"), deckA ?? Deck, port, shop);
        B = new Client("bob", Path.Combine(saves, "bob"), deckB ?? Deck, port, shop);
    }

    // Guest logins, A opens a room, B joins it, and the countdown takes both into the mulligan.
    public void EnterMatch()
    {
        foreach (Client c in new[] { A, B })
        {
            c.WaitFor("button GuestLoginButton");
            c.Show($"type GuestName {c.Name}", "click GuestLoginButton");
            c.WaitFor("Connected to");
        }
        A.Show("click JoinRoomButton");
        A.WaitFor("button LeaveRoomButton");
        B.Show("click JoinRoomButton");
        A.WaitFor("MulliganTimer: Time Left", 30);
        B.WaitFor("MulliganTimer: Time Left", 30);
    }

    // The two clients as (the one to play, the other), once a turn has begun: its End Turn button
    // is enabled, and a second later the card drawn for it has reached the hand (a card on its way
    // cannot be picked up).
    public (Client, Client) Turn()
    {
        for (int i = 0; i < 100; i++)
            foreach (Client c in new[] { A, B })
                if (Regex.IsMatch(c.Show("wait 0.1"), @"^button EndTurnButton \[End Turn\]$", RegexOptions.Multiline))
                {
                    c.Show("wait 1");
                    return (c, c == A ? B : A);
                }
        throw new Exception("no turn began");
    }

    public void Dispose()
    {
        foreach (Client c in new[] { A, B }) c?.Dispose();
        try { server.Kill(); } catch (InvalidOperationException) { }
        try { Directory.Delete(saves, true); } catch (IOException) { }
    }

    static int FreePort()
    {
        TcpListener l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    static string FindRoot()
    {
        string dir = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "Game.slnx"))) dir = Path.GetDirectoryName(dir);
        return dir;
    }
}

public sealed class Client : IDisposable
{
    public readonly string Name;
    readonly Process process;
    readonly BlockingCollection<string> lines;

    public Client(string name, string save, string[] deck, int port, int shop)
    {
        Name = name;
        restart = (save, deck, port, shop);
        // The active deck is saved where DataFactoryManager reads it (key "deckData", 3 decks).
        Directory.CreateDirectory(save);
        DeckDataBank bank = new DeckDataBank { key = "deckData" };
        for (int i = 0; i < Scenes.DeckCount; i++) bank.decks.Add(new Deck { active = i == 0 });
        bank.decks[0].cards.AddRange(deck);
        using (FileStream f = File.Create(Path.Combine(save, "deckData.dat")))
#pragma warning disable SYSLIB0011
            new BinaryFormatter().Serialize(f, bank);
#pragma warning restore SYSLIB0011
        process = Launch("Host.dll", $"--save {save} --server 127.0.0.1:{port} --shop 127.0.0.1:{shop}", Path.Combine(save, "log.txt"), out lines);
    }

    // What the constructor was given, for Restart.
    readonly (string save, string[] deck, int port, int shop) restart;

    // Quits the game and waits for its process to end, so all it saved is on disk.
    public void Quit()
    {
        process.StandardInput.WriteLine("quit");
        Assert.True(process.WaitForExit(20000), $"{Name} did not quit");
    }

    // Quits, then starts the game again on the same save folder (its deck file written again).
    public Client Restart()
    {
        Quit();
        return new Client(Name, restart.save, restart.deck, restart.port, restart.shop);
    }

    public static Process Launch(string dll, string args, string log, out BlockingCollection<string> lines)
    {
        ProcessStartInfo info = new ProcessStartInfo("dotnet", $"exec \"{Path.Combine(AppContext.BaseDirectory, dll)}\" {args}")
        {
            WorkingDirectory = TwoClients.Root,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
        };
        Process p = Process.Start(info);
        BlockingCollection<string> output = lines = new BlockingCollection<string>();
        p.OutputDataReceived += (_, e) => { if (e.Data != null) output.Add(e.Data); };
        // The game's log goes to a file in the save folder, where a failing run can be looked at.
        StreamWriter errors = log == null ? null : new StreamWriter(log) { AutoFlush = true };
        p.ErrorDataReceived += (_, e) => { if (e.Data != null) lock (p) errors?.WriteLine(e.Data); };
        p.BeginOutputReadLine();
        p.BeginErrorReadLine();
        return p;
    }

    // Runs the commands, then `show`; returns what they printed.
    public string Show(params string[] commands)
    {
        foreach (string c in commands.Append("show")) process.StandardInput.WriteLine(c);
        StringBuilder s = new StringBuilder();
        for (int shows = 0; shows < 1;)
        {
            Assert.True(lines.TryTake(out string line, 30000), $"{Name}: no answer to {string.Join("; ", commands)}");
            s.AppendLine(line);
            if (line == "==") shows++;
        }
        return s.ToString();
    }

    // Lets the game run until the screen shows the pattern (a regular expression), or passes the test.
    public string WaitFor(string pattern, double seconds = 20) =>
        WaitFor(s => Regex.IsMatch(s, pattern, RegexOptions.Multiline), pattern, seconds);

    public string WaitFor(Func<string, bool> test, string what, double seconds = 20)
    {
        Stopwatch clock = Stopwatch.StartNew();
        string screen = Show();
        while (!test(screen))
        {
            Assert.True(clock.Elapsed.TotalSeconds < seconds, $"{Name}: no {what} in\n{screen}");
            screen = Show("wait 0.25");
        }
        return screen;
    }

    // A shown line's text after "NAME: ", e.g. Line(screen, "Own.Lane1.Guardian").
    public static string Line(string screen, string name) =>
        screen.Split('\n').Select(l => l.Trim()).FirstOrDefault(l => l.StartsWith(name + ": "))?.Substring(name.Length + 2);

    // The hand: slot, card name, type and cost ("DZ" or "SP").
    public static List<(string slot, string card, string type, int cost, string currency)> Hand(string screen) =>
        Regex.Matches(screen, @"(Own\.Hand\d): (\w+) ""[^""]*"" (\w+) \w+, cost (\d+) (DZ|SP)")
            .Select(m => (m.Groups[1].Value, m.Groups[2].Value, m.Groups[3].Value, int.Parse(m.Groups[4].Value), m.Groups[5].Value)).ToList();

    // A side's points, e.g. Points(screen, "Own", "DZ").
    public static int Points(string screen, string side, string currency) =>
        int.Parse(Regex.Match(screen, $@"^{side} \([^)]*\):.*{currency} (\d+)", RegexOptions.Multiline).Groups[1].Value);

    public void Dispose()
    {
        try { process.Kill(); } catch (InvalidOperationException) { }
    }
}
