// Issue 8's online jobs between two host processes against the stand-in server, through typed
// commands: matchmaking from the main menu, the PlayFab lobby's room, friends and invitations.
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public class LobbyTests
{
    const string Battle = @"^button BattleButton \[Battle\]$";

    // The names in the room's player list.
    static string[] Players(string screen) =>
        Regex.Matches(screen, @"^PlayerNickName: (\w+)$", RegexOptions.Multiline).Select(m => m.Groups[1].Value).ToArray();

    // The matchmaking countdown shown, or -1.
    static int Timer(string screen)
    {
        Match m = Regex.Match(screen, @"^MatchStartTimer: (\d+)$", RegexOptions.Multiline);
        return m.Success ? int.Parse(m.Groups[1].Value) : -1;
    }

    static void GuestLogin(Client c)
    {
        c.WaitFor("button GuestLoginButton");
        c.Show($"type GuestName {c.Name}", "click GuestLoginButton");
        string s = c.WaitFor("button JoinRoomButton");
        Assert.Contains($"PhotonNickName: Photon Nick Name : {c.Name}", s);
        Assert.Matches(@"PhotonUserId: Photon User ID : \w+ / Connected to : 127\.0\.0\.1:\d+", s);
    }

    // Clicks Join Room until the room screen shows: right after leaving a room the client is
    // back on the master server only once the server has answered.
    static string JoinRoom(Client c)
    {
        for (int i = 0; ; i++)
        {
            c.Show("click JoinRoomButton");
            try
            {
                return c.WaitFor("button LeaveRoomButton", 2);
            }
            catch (Xunit.Sdk.TrueException) when (i < 5) { }
        }
    }

    [Fact]
    public void MatchmakingFromTheMainMenu()
    {
        using TwoClients t = new TwoClients();
        // A shop account registered on each client, then a new start and a login with it.
        foreach (Client c in new[] { t.A, t.B })
        {
            c.WaitFor("button ToRegisterButton");
            c.Show("click ToRegisterButton", $"type RegisterUserName {c.Name}", $"type RegisterEmail {c.Name}@mail.example",
                "type RegisterPassword secret1", "click RegisterButton");
            c.WaitFor("MainScreenTitle: Main Menu");
        }
        using Client a = t.A.Restart();
        using Client b = t.B.Restart();
        foreach (Client c in new[] { a, b })
        {
            c.WaitFor("button LoginButton");
            c.Show($"type LoginEmail {c.Name}@mail.example", "type LoginPassword secret1", "click LoginButton");
            // Battle is clickable once connected, with the active deck.
            c.WaitFor(Battle);
        }

        // Searching, then cancel: back on the main screen, out of the room.
        a.Show("click BattleButton");
        a.WaitFor("MatchmakingStatus: Searching For Players...");
        a.Show("click CancelMatchmakingButton");
        a.WaitFor("MainScreenTitle: Main Menu");
        b.Show("click BattleButton");
        b.WaitFor("MatchmakingStatus: Searching For Players...");
        Assert.Contains("MatchmakingStatus: Searching For Players...", b.Show("wait 1"));

        // A's search finds B's room: both see the opponent and the countdown, then the match.
        a.WaitFor(Battle);
        a.Show("click BattleButton");
        foreach (Client c in new[] { a, b })
        {
            int first = Timer(c.WaitFor(@"^MatchmakingStatus: Opponent Found / Starting Battle...\nMatchStartTimer: [1-5]$"));
            c.WaitFor(s => Timer(s) < first, "the countdown going down");
        }
        a.WaitFor("== scene 2 ==", 10);
        b.WaitFor("== scene 2 ==", 10);
    }

    [Fact]
    public void OnlineLobby()
    {
        using TwoClients t = new TwoClients();
        Client a = t.A, b = t.B;
        GuestLogin(a);
        GuestLogin(b);

        string s = JoinRoom(a);
        Assert.Equal(new[] { "alice" }, Players(s));
        Assert.Contains("WaitingForPlayers: Waiting for more players", s);
        b.Show("click JoinRoomButton");
        s = a.WaitFor(x => Players(x).SequenceEqual(new[] { "alice", "bob" }), "both players on alice");
        Assert.Contains("button StartGameButton [Start Game]", s);
        s = b.WaitFor(x => Players(x).SequenceEqual(new[] { "alice", "bob" }), "both players on bob");
        Assert.DoesNotContain("StartGameButton", s);

        // B leaves: back on the welcome screen, and A's list has A alone.
        Assert.Contains("button JoinRoomButton", b.Show("click LeaveRoomButton"));
        s = a.WaitFor(x => Players(x).SequenceEqual(new[] { "alice" }) && x.Contains("WaitingForPlayers"), "alice alone");
        Assert.DoesNotContain("StartGameButton", s);

        // B comes back and the master starts the match for both, before the countdown does.
        JoinRoom(b);
        a.WaitFor("button StartGameButton");
        Assert.Contains("== scene 2 ==", a.Show("click StartGameButton", "wait 0.2"));
        b.WaitFor("== scene 2 ==", 10);
    }

    [Fact]
    public void FriendsAndInvitations()
    {
        using TwoClients t = new TwoClients();
        // A is first connected with a shop account; the guest login then connects as the guest.
        t.A.WaitFor("button ToRegisterButton");
        t.A.Show("click ToRegisterButton", "type RegisterUserName shopper", "type RegisterEmail shopper@mail.example",
            "type RegisterPassword secret1", "click RegisterButton");
        t.A.WaitFor(Battle);
        GuestLogin(t.A);
        GuestLogin(t.B);

        // In one room A asks B, who sees the request and accepts it.
        JoinRoom(t.A);
        t.B.Show("click JoinRoomButton");
        t.A.WaitFor("button AddFriendButton");
        t.A.Show("click AddFriendButton");
        t.B.WaitFor("FriendRequestText: alice sent you friend request");
        Assert.DoesNotContain("FriendRequestText", t.B.Show("click AcceptFriendButton"));
        // The acceptance reaches A and is saved before both quit.
        t.A.Show("wait 1");

        // After a restart (the guest login comes back by itself) each has the other as a friend.
        using Client a = t.A.Restart();
        using Client b = t.B.Restart();
        a.WaitFor("Connected to");
        b.WaitFor("Connected to");
        JoinRoom(b);
        Assert.Matches(@"button InviteFriendButton \[alice \| \w+\]", b.Show("click InviteButton"));
        b.Show("click LeaveRoomButton", "wait 0.5");

        // A invites B from A's room; B, outside any room, sees the invitation and joins with it.
        Assert.Equal(new[] { "alice" }, Players(JoinRoom(a)));
        Assert.Matches(@"button InviteFriendButton \[bob \| \w+\]", a.Show("click InviteButton"));
        Assert.Matches(@"button InviteFriendButton \[bob \(Invited\) \| \w+\]", a.Show("click InviteFriendButton"));
        b.WaitFor("button InvitationButton");
        b.Show("click InvitationButton");
        b.WaitFor(x => Players(x).SequenceEqual(new[] { "alice", "bob" }), "bob in alice's room");
        a.WaitFor(x => Players(x).SequenceEqual(new[] { "alice", "bob" }), "bob in alice's room");
    }
}
