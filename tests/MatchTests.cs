// Matches between two host processes against the stand-in server, played through typed commands.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static Client;

public class MatchTests
{
    // An own board Guardian: lane, name, ATK, HP and the rest (statuses, equipment).
    static readonly Regex guardian = new Regex(@"Own\.Lane(\d)\.Guardian: (\w+) ""[^""]*"" Guardian \w+, cost \d+ SP, (\d+) ATK \| (\d+) HP(.*)");

    // The abilities used: Daze Dice (2 DZ) runs on its button, Heal Target (1 DZ) on a drag to a target.
    static readonly Dictionary<string, int> abilities = new() { ["Cheese_Collector"] = 2, ["Herbalist"] = 1 };

    static List<(string slot, string name, int atk, string rest)> Guardians(string screen) =>
        guardian.Matches(screen).Select(m => ($"Own.Lane{m.Groups[1].Value}.Guardian", m.Groups[2].Value, int.Parse(m.Groups[3].Value), m.Groups[5].Value)).ToList();

    // A Guardian that can act: not Exhausted, Paralyzed or Confused.
    static bool Ready((string slot, string name, int atk, string rest) g) => !Regex.IsMatch(g.rest, "Exhausted|Paralyzed|Confusion");

    // The same slot or structure as the other player names it.
    static string Mirror(string name) => (name.StartsWith("Own.") ? "Opp." : "Own.") + name.Substring(4);

    static int Count(string text, string card) => Regex.Matches(text ?? "", card + " \"").Count;

    // Plays each affordable hand card where it goes; the other side must see it on the board, or in
    // the discard pile for a card that resolves at once. Returns the types played.
    static List<string> PlayCards(Client me, Client other, Func<string, bool> wanted)
    {
        List<string> played = new List<string>();
        foreach (var c in Hand(me.Show()).Where(c => wanted(c.card)))
        {
            string s = me.Show();
            if (c.cost > Points(s, "Own", c.currency)) continue;
            string Free(string slot) => Line(s, slot) == "-" ? slot : null;
            string to = c.type switch
            {
                "Guardian" => Enumerable.Range(1, 3).Select(l => Free($"Own.Lane{l}.Guardian")).FirstOrDefault(x => x != null),
                "Equipment" => Guardians(s).Select(g => Free(g.slot.Replace("Guardian", "Equipment"))).FirstOrDefault(x => x != null),
                _ => Free("Own." + c.type),
            };
            if (to == null) continue;
            int discarded = Count(Line(other.Show(), "Opp.Discard"), c.card);
            s = me.Show($"drag {c.slot} {to}");
            Assert.True(Line(s, c.slot) == "-", $"{c.card} was not played on {to}:\n{s}");
            other.WaitFor(o => Line(o, Mirror(to)).StartsWith(c.card) || Count(Line(o, "Opp.Discard"), c.card) > discarded, $"{c.card} on {to}");
            played.Add(c.type);
        }
        return played;
    }

    // Attacks with each ready Guardian: the one in the same lane, or the structure behind it when the
    // lane is empty. The other side must see the target's HP change.
    static int Attack(Client me, Client other, string structure = null, int most = 3)
    {
        int attacks = 0;
        foreach (var g in Guardians(me.Show()).Where(g => g.atk > 0 && Ready(g)).Take(most))
        {
            string s = me.Show(), lane = g.slot.Substring(0, 9);
            if (Points(s, "Own", "DZ") < 1 || s.Contains("GameOverResult")) break;
            string target = structure ?? (Line(s, "Opp" + lane.Substring(3) + ".Guardian") == "-" ? "Opp.Structure" + lane[^1] : "Opp" + lane.Substring(3) + ".Guardian");
            string before = Line(other.Show(), Mirror(target));
            me.Show($"drag {g.slot} {target}");
            other.WaitFor(o => Line(o, Mirror(target)) != before, $"a change of {Mirror(target)} from {before}");
            attacks++;
        }
        return attacks;
    }

    // Uses the ability of a ready Guardian that has one: the viewer shows Basic Attack and the
    // ability with its cost; it costs DZ and exhausts the Guardian, which the other side sees.
    static bool UseAbility(Client me, Client other)
    {
        string s = me.Show();
        foreach (var g in Guardians(s).Where(g => abilities.ContainsKey(g.name) && Ready(g)))
        {
            int dz = Points(s, "Own", "DZ");
            if (dz < abilities[g.name]) continue;
            string v = me.Show($"tap {g.slot}");
            Assert.Contains("button AbilityButton [Basic Attack]", v);
            Assert.Contains($"button AbilityButton#2 [", v);
            Assert.Contains($"DZ : {abilities[g.name]}]", v);
            me.Show("click AbilityButton#2");
            // Heal Target waits for a target: the Guardian itself.
            if (g.name == "Herbalist") me.Show($"drag {g.slot} {g.slot}");
            s = me.WaitFor(x => Line(x, g.slot).Contains("Exhausted"), $"{g.name} exhausted", 10);
            Assert.Equal(dz - abilities[g.name], Points(s, "Own", "DZ"));
            other.WaitFor(o => Line(o, Mirror(g.slot)).Contains("Exhausted"), $"{g.name} exhausted");
            // Daze Dice against a Guardian in the lane rolls a die for each for 2 seconds; both sides
            // show the roll.
            if (g.name == "Cheese_Collector" && Line(s, "Opp" + g.slot.Substring(3)) != "-")
            {
                other.WaitFor(o => Regex.IsMatch(Line(o, Mirror(g.slot)), "Dice[1-6]"), "the die");
                me.Show("wait 4");
            }
            return true;
        }
        return false;
    }

    [Fact]
    public void AMatchPlaysThroughMulliganCoinTossEachCardTypeAnAttackAnAbilityAndTurns()
    {
        using TwoClients m = new TwoClients();
        m.EnterMatch();

        // Starting hands of 3; A redraws once, then both confirm.
        Assert.Equal(3, Hand(m.B.Show()).Count);
        string a = m.A.Show("click RedrawButton");
        Assert.DoesNotContain("RedrawButton", a);
        Assert.Equal(3, Hand(a).Count);
        Assert.Equal("22 cards", Line(a, "Own.Deck"));
        Assert.Equal("22 cards", Line(m.B.Show(), "Opp.Deck"));
        m.A.Show("click ConfirmButton");
        Assert.DoesNotContain("ConfirmButton", m.B.Show("click ConfirmButton"));

        // The coin toss names the first player, who gets 1 DZ, 1 SP and a card; the other 2 DZ, 1 SP.
        m.B.WaitFor("^CoinTossText: Coin Toss : [12]$", 10);
        var (first, second) = m.Turn();
        string s = first.Show();
        Assert.Equal("Round : 1", Line(s, "RoundText"));
        Assert.Equal((1, 1, 2, 1), (Points(s, "Own", "DZ"), Points(s, "Own", "SP"), Points(s, "Opp", "DZ"), Points(s, "Opp", "SP")));
        Assert.Equal(4, Hand(s).Count);

        HashSet<string> done = new HashSet<string>();
        Dictionary<Client, int> deck = new Dictionary<Client, int> { [first] = 22, [second] = 22 };
        for (int turn = 0; turn < 30 && done.Count < 6; turn++)
        {
            // Each turn draws a card; a new round sets DZ to its number and the turn timer runs.
            var (me, other) = m.Turn();
            s = me.WaitFor(x => Line(x, "Own.Deck") == $"{deck[me] - 1} cards", "the draw", 5);
            deck[me]--;
            int round = int.Parse(Line(s, "RoundText").Split(':')[1]);
            if (me == first && round > 1) Assert.Equal(Math.Min(round, 10), Points(s, "Own", "DZ"));
            Assert.Matches(@"^Time Left: \d+s$", Line(s, "TurnTimer"));

            if (!done.Contains("ability") && UseAbility(me, other)) done.Add("ability");
            if (!done.Contains("attack") && Attack(me, other, null, 1) > 0) done.Add("attack");
            done.UnionWith(PlayCards(me, other, _ => true));

            // The button is disabled at once, and hidden when the turn passes.
            Assert.DoesNotMatch(@"(?m)^button EndTurnButton \[End Turn\]$", me.Show("click EndTurnButton"));
        }
        Assert.Equal(new[] { "Effect", "Equipment", "Field", "Guardian", "ability", "attack" }, done.OrderBy(x => x, StringComparer.Ordinal));
    }

    [Fact]
    public void AMainStructureAtZeroShowsWinnerAndLostAndLeadsBackToTheMenu()
    {
        using TwoClients m = new TwoClients();
        m.EnterMatch();
        m.A.Show("click ConfirmButton");
        m.B.Show("click ConfirmButton");

        // The first player plays Guardians and points and attacks the main structure (Structure2,
        // in reach of every lane); the other only ends its turns.
        var (attacker, defender) = m.Turn();
        string[] useful = { "Thrust_Knight", "Steadfast", "High_Beam", "Cheese_Collector", "Herbalist", "Iron_Sword", "Second_Wind", "Read_the_Manual", "SP_Token" };
        for (int turn = 0; turn < 60; turn++)
        {
            var (me, other) = m.Turn();
            if (me == attacker)
            {
                PlayCards(me, other, c => useful.Contains(c));
                Attack(me, other, "Opp.Structure2");
                if (me.Show().Contains("GameOverResult")) break;
            }
            me.Show("click EndTurnButton");
        }

        string won = attacker.WaitFor("^GameOverResult: WINNER$", 5);
        string lost = defender.WaitFor("^GameOverResult: LOST$", 5);
        Assert.Equal("0/100 HP (main)", Line(won, "Opp.Structure2"));
        Assert.Equal("0/100 HP (main)", Line(lost, "Own.Structure2"));
        Assert.Equal("0 HP", Line(lost, "OwnStructure2HP"));
        // Play has stopped: neither side has a turn to end.
        Assert.DoesNotContain("EndTurnButton", attacker.Show("wait 1"));
        Assert.DoesNotContain("EndTurnButton", defender.Show());
        // The defender never played: its hand filled up and later draws went to the discard pile.
        Assert.Equal(5, Hand(lost).Count);
        Assert.NotEqual("-", Line(lost, "Own.Discard"));

        // The in-game player list shows both players.
        string list = defender.Show("click PlayersButton");
        Assert.Equal(2, Regex.Matches(list, "^PlayerName: (alice|bob)$", RegexOptions.Multiline).Count);

        // Back to the menu: through the game-over panel, and through Leave Match (by way of the boot).
        attacker.Show("click BackToMenuButton");
        defender.Show("click LeaveMatchButton");
        foreach (Client c in new[] { attacker, defender })
            c.WaitFor("^== scene 1 ==$", 10);
    }

    [Fact]
    public void AnEquippedGuardianDefeatedByTheOpponentTakesItsEquipmentToTheDiscardPileOnBothSides()
    {
        // Alice's Guardians are weak (15 to 20 HP), Bob's hit for 10 to 30. Neither deck has Burn,
        // Poison, Shield, Stealth or Tank, so only an attack on Bob's client defeats a Guardian.
        string[] alice =
        {
            "Squire", "Squire", "Squire", "Scurry", "Scurry", "Scurry", "High_Beam", "High_Beam", "Cast_Sneeze", "Cast_Sneeze",
            "Iron_Sword", "Iron_Sword", "Iron_Sword", "Second_Wind", "Second_Wind", "Repair_Hammer", "Repair_Hammer",
            "Read_the_Manual", "Read_the_Manual", "Read_the_Manual", "SP_Token", "SP_Token", "SP_Token", "Salt_Mines", "Salt_Mines",
        };
        string[] bob =
        {
            "Thrust_Knight", "Thrust_Knight", "Thrust_Knight", "Squire", "Squire", "Squire", "Steadfast", "Steadfast",
            "Loose_Formation", "Loose_Formation", "Baolan_Sentinel", "Bloody_Fury", "Who", "Apex_Predator", "Emperor",
            "Iron_Sword", "Iron_Sword", "Iron_Sword",
            "Read_the_Manual", "Read_the_Manual", "Read_the_Manual", "SP_Token", "SP_Token", "SP_Token", "Salt_Mines",
        };
        using TwoClients m = new TwoClients(alice, bob);
        m.EnterMatch();
        m.A.Show("click ConfirmButton");
        m.B.Show("click ConfirmButton");

        // Bob's Guardians attack an equipped Guardian of Alice's in reach (one lane aside) until it falls.
        string lane = null, equipment = null;
        int discarded = 0;
        for (int turn = 0; turn < 20 && equipment == null; turn++)
        {
            var (me, other) = m.Turn();
            string s = me.Show();
            foreach (var g in Guardians(s).Where(g => me == m.B && Ready(g)))
            {
                s = me.Show();
                lane = Enumerable.Range(1, 3).Select(l => $"Lane{l}").FirstOrDefault(l => Math.Abs(l[4] - g.slot[8]) <= 1
                    && Line(s, $"Opp.{l}.Guardian") != "-" && Line(s, $"Opp.{l}.Equipment") != "-");
                if (Points(s, "Own", "DZ") < 1 || lane == null) continue;
                string before = Line(other.Show(), $"Own.{lane}.Guardian"), equipped = Line(s, $"Opp.{lane}.Equipment").Split(' ')[0];
                discarded = Count(Line(s, "Opp.Discard"), equipped);
                me.Show($"drag {g.slot} Opp.{lane}.Guardian");
                other.WaitFor(o => Line(o, $"Own.{lane}.Guardian") != before, "the attack");
                if (Line(me.Show(), $"Opp.{lane}.Guardian") == "-") { equipment = equipped; break; }
            }
            // Both play every card they can (Alice's Equipment goes on a Guardian of hers), so no hand fills up.
            if (equipment == null) PlayCards(me, other, _ => true);
            me.Show("click EndTurnButton");
        }

        // On both sides the Equipment has left its lane for Alice's discard pile.
        Assert.True(equipment != null, $"no equipped Guardian fell:\n{m.A.Show()}");
        foreach (var (c, side) in new[] { (m.B, "Opp"), (m.A, "Own") })
        {
            string s = c.WaitFor(x => Line(x, $"{side}.{lane}.Equipment") == "-", $"{equipment} gone from {side}.{lane}.Equipment", 5);
            Assert.Equal(discarded + 1, Count(Line(s, side + ".Discard"), equipment));
        }
    }
}
