// A player's commands: show, click NAME, type NAME TEXT, drag FROM TO, tap NAME, wait SECONDS, quit.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using FirestormIDSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds the pacing state shared by Tick and RunFor: clock measures real time from startup, and
/// last keeps the elapsed seconds at which the previous frame ran, starting at 0.
/// </summary>
public static class Commands
{
    static readonly Stopwatch clock = Stopwatch.StartNew();
    static double last;

    // One frame with the real time since the last one, paced to about 60 a second.
    public static void Tick()
    {
        // This is the time left before the next frame is due at 60 a second. If the last frame ran
        // at 2.000 s and it is now 2.010 s, about 0.0067 s remain and the thread sleeps that long.
        // When a frame is already late, wait is zero or negative and no sleep happens.
        double wait = last + 1 / 60.0 - clock.Elapsed.TotalSeconds;
        if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
        double now = clock.Elapsed.TotalSeconds;
        // The step handed to Engine.Frame is capped at 0.1 s, so after a long gap between calls
        // the game advances by 0.1 s instead of one large jump. With regular pacing the step is
        // about 0.0167 s.
        Engine.Frame((float)Math.Min(now - last, 0.1));
        // now is read before the frame runs, so the frame's own running time counts toward the
        // next wait.
        last = now;
    }

    /// <summary>
    /// Runs paced frames until the given real time has passed or Engine.Quit is set. A count of
    /// zero or less runs no frame, because the loop test already fails.
    /// </summary>
    static void RunFor(double seconds)
    {
        double end = clock.Elapsed.TotalSeconds + seconds;
        while (!Engine.Quit && clock.Elapsed.TotalSeconds < end) Tick();
    }

    public static void Run(string line, TextWriter o)
    {
        // The line is split into at most three words, so for "type NAME TEXT" the third element
        // keeps the rest of the line, spaces included. Empty entries are dropped, so extra spaces
        // between words add no empty arguments.
        string[] w = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0) return;
        // A missing argument becomes the empty string, so the guarded cases below never see null.
        string arg = w.Length > 1 ? w[1] : "";
        // Cases are tried in order. A click, type, drag or tap whose when-guard fails drops
        // through to the shared "nothing to" case, not to the help text.
        switch (w[0])
        {
            case "show":
                Show(o);
                break;
            // Only a listed control with a Button counts. A button that is not interactable is
            // reported instead of invoked.
            case "click" when Named(arg) is GameObject g && g.GetComponent<Button>() is Button b:
                if (b.interactable) b.onClick.Invoke();
                else o.WriteLine($"{arg} cannot be clicked");
                break;
            case "type" when Named(arg) is GameObject g && g.GetComponent<TMP_InputField>() is TMP_InputField f:
                // This replaces the field's whole text. With no TEXT the field is cleared.
                f.text = w.Length > 2 ? w[2] : "";
                break;
            // Both names must resolve. The source is looked up as a press, which gives a slot's
            // top card, and the target as a drop point, which gives the slot itself.
            case "drag" when w.Length > 2 && Point(arg, true) is Vector3 from && Point(w[2], false) is Vector3 to:
                // Held longer than a tap, moved in steps, released over the target.
                Input.SetMouse(from, true);
                // The full gesture is a 0.1 s hold, four moves of 0.05 s each, another 0.1 s hold,
                // the release, then 0.1 s more, about 0.5 s of frames in all.
                RunFor(0.1);
                for (int i = 1; i <= 4; i++)
                {
                    // Each step moves a quarter of the way: 0.25, 0.5, 0.75, then exactly the
                    // target at i = 4, so the pointer rests on the drop point before release.
                    Input.SetMouse(Vector3.Lerp(from, to, i / 4f), true);
                    RunFor(0.05);
                }
                RunFor(0.1);
                Input.SetMouse(to, false);
                RunFor(0.1);
                break;
            // A tap holds the button for exactly two frames, then releases it and runs 0.05 s of
            // frames.
            case "tap" when Point(arg, true) is Vector3 at:
                Input.SetMouse(at, true);
                Tick();
                Tick();
                Input.SetMouse(at, false);
                RunFor(0.05);
                break;
            // InvariantCulture makes "0.5" parse the same under every locale. Text that fails to
            // parse falls to the help text.
            case "wait" when double.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out double s):
                RunFor(s);
                break;
            case "quit":
                Application.Quit();
                break;
            case "click" or "type" or "drag" or "tap":
                // A drag needs two names and arg holds only the first, so everything after the
                // leading "drag " is echoed. A one-name drag such as "drag x" lands here because
                // its guard needs w.Length > 2.
                o.WriteLine($"nothing to {w[0]} named {(w[0] == "drag" ? line.Trim().Substring(5) : arg)}");
                break;
            default:
                o.WriteLine("commands: show, click NAME, type NAME TEXT, drag FROM TO, tap NAME, wait SECONDS, quit");
                break;
        }
        // Every command ends with a flush, including one that printed nothing.
        o.Flush();
    }

    #region What a player sees
    // Active objects in hierarchy order; cards are left to the board listing.
    static IEnumerable<GameObject> Visible()
    {
        IEnumerable<GameObject> Walk(Transform t)
        {
            // activeSelf is checked at each level, so an inactive object hides its whole subtree.
            // An object with a CardManager is skipped together with its children, because Board
            // describes cards.
            if (!t.gameObject.activeSelf || t.GetComponent<CardManager>() != null) yield break;
            yield return t.gameObject;
            for (int i = 0; i < t.childCount; i++)
                foreach (GameObject g in Walk(t.GetChild(i))) yield return g;
        }
        // The walk starts only from root objects, so each object is reached once, through its
        // parents. ToList evaluates it now, so callers get a snapshot instead of a lazy walk.
        return Engine.AllObjects.Where(g => g.transform.parent == null).SelectMany(g => Walk(g.transform)).ToList();
    }

    // Buttons and input fields by name; a repeated name gets "#2", "#3" in the order shown.
    static List<(string name, GameObject go)> Controls()
    {
        Dictionary<string, int> seen = new Dictionary<string, int>();
        List<(string, GameObject)> list = new List<(string, GameObject)>();
        foreach (GameObject g in Visible().Where(g => g.GetComponent<Button>() != null || g.GetComponent<TMP_InputField>() != null))
        {
            // Names are counted in hierarchy order: the first "Ok" stays "Ok", the second becomes
            // "Ok#2", the third "Ok#3".
            int n = seen[g.name] = seen.GetValueOrDefault(g.name) + 1;
            list.Add((n == 1 ? g.name : $"{g.name}#{n}", g));
        }
        return list;
    }

    /// <summary>
    /// The list is rebuilt on every lookup. An unknown name yields the default tuple, whose go is
    /// null, and the callers' "is GameObject" tests reject it.
    /// </summary>
    static GameObject Named(string name) => Controls().FirstOrDefault(c => c.name == name).go;

    /// <summary>
    /// Multi-line text is printed on one line, with " / " where each break was.
    /// </summary>
    static string Flat(string s) => s.Replace("\n", " / ");

    static void Show(TextWriter o)
    {
        o.WriteLine($"== scene {Engine.ActiveScene} ==");
        // The dictionary is keyed by object, so the walk below can tell controls from other
        // objects and print each control under its numbered name.
        Dictionary<GameObject, string> controls = Controls().ToDictionary(c => c.go, c => c.name);
        foreach (GameObject g in Visible())
        {
            if (controls.TryGetValue(g, out string name))
            {
                if (g.GetComponent<TMP_InputField>() is TMP_InputField f)
                {
                    o.WriteLine($"input {name}: \"{f.text}\"");
                    continue;
                }
                // A button reads as its labels, or as its picture when it has none.
                List<string> labels = Enumerable.Range(0, g.transform.childCount).Select(i => g.transform.GetChild(i).gameObject)
                    .Where(c => c.activeSelf).Select(c => c.GetComponent<TextMeshProUGUI>()?.text).Where(s => !string.IsNullOrEmpty(s)).ToList();
                // The sprite name stands in only when no active child has non-empty text.
                if (labels.Count == 0 && g.GetComponent<Image>().sprite is Sprite sp) labels.Add(sp.name);
                // Example output is "button EndTurnButton [End Turn]", with " (disabled)" added
                // when the button is not interactable. Several labels are joined with " | " before
                // line breaks are flattened.
                o.WriteLine($"button {name}" + (labels.Count > 0 ? $" [{Flat(string.Join(" | ", labels))}]" : "") + (g.GetComponent<Button>().interactable ? "" : " (disabled)"));
            }
            else if (g.transform.parent?.GetComponent<Button>() != null)
            {
                // A button's children are already folded into its label, so they are not printed
                // again.
                continue;
            }
            else if (g.GetComponent<TextMeshProUGUI>() is TextMeshProUGUI t && t.text != "")
            {
                // Objects with neither non-empty text nor a sprite print nothing.
                o.WriteLine($"{g.name}: {Flat(t.text)}");
            }
            else if (g.GetComponent<Image>() is Image img && img.sprite != null)
            {
                o.WriteLine($"{g.name}: [{img.sprite.name}]");
            }
        }
        // The board is listed only in scene 2, and only while ownTeamIndex is zero or more.
        if (Engine.ActiveScene == 2 && GameManager.instance != null && GameManager.instance.ownTeamIndex >= 0) Board(o, GameManager.instance);
        o.WriteLine("==");
    }

    /// <summary>
    /// The own team comes first. 1 - index maps team 0 to 1 and team 1 to 0.
    /// </summary>
    static int[] Sides(GameManager gm) => new[] { gm.ownTeamIndex, 1 - gm.ownTeamIndex };

    static string Side(GameManager gm, int team) => team == gm.ownTeamIndex ? "Own" : "Opp";

    static void Board(TextWriter o, GameManager gm)
    {
        foreach (int t in Sides(gm))
        {
            GameManager.Team team = gm.allTeams[t];
            string side = Side(gm, t);
            // Example output is "Own (Blue, to play): DZ 3, SP 1". Any currency other than DZPoint
            // is printed as SP.
            o.WriteLine($"{side} ({team.name}{(gm.currentTurnTeamIndex == t ? ", to play" : "")}): "
                + string.Join(", ", team.points.Select(p => $"{(p.name == CurrencyName.DZPoint ? "DZ" : "SP")} {p.amount}")));
            foreach (SlotManager s in team.slots)
            {
                // The deck shows only its count, so its order is never printed. An empty slot
                // prints "-".
                string cards = s.slotType == BoardSlotType.Deck ? $"{s.inSlotCards.Count} cards"
                    : s.inSlotCards.Count == 0 ? "-" : string.Join("; ", s.inSlotCards.Select(Describe));
                o.WriteLine($"  {side}.{s.name}: {cards}");
            }
            foreach (StructureManager st in team.structures)
                o.WriteLine($"  {side}.{st.name}: {st.currentHealth}/{st.maxHealth} HP" + (st.structureIndex == 1 ? " (main)" : ""));
        }
    }

    /// <summary>
    /// Builds one comma-separated line for a card. Parts appear only when they apply: stats for
    /// Guardians, grouped statuses, use, remaining turns, links, and the sprite names of the dice
    /// and coin images.
    /// </summary>
    static string Describe(CardManager c)
    {
        // Face-down cards stay hidden: the opponent's hand, and any card turned over.
        if (!c.faceShown) return "face-down card";
        CardID id = c.card;
        List<string> parts = new List<string> { $"{id.name} \"{id.visualName}\" {id.type} {id.rarity}, cost {id.playCost.amount} {(id.playCost.name == CurrencyName.DZPoint ? "DZ" : "SP")}" };
        if (id.type == CardType.Guardian) parts.Add($"{c.currentAttack} ATK | {c.currentHealth} HP");
        // Repeated statuses are grouped. A card with Poison three times and Stealth once prints
        // "Poison x3 Stealth".
        if (c.statuses.Count > 0) parts.Add(string.Join(" ", c.statuses.GroupBy(s => s).Select(s => s.Count() > 1 ? $"{s.Key} x{s.Count()}" : s.Key.ToString())));
        // The current use count is shown only when the card's definition has use > 0.
        if (id.use > 0) parts.Add($"use {c.currentUse}");
        if (c.effectTurnsRemaining > 0) parts.Add($"{c.effectTurnsRemaining} turns left");
        if (c.fieldTurnsRemaining > 0) parts.Add($"{c.fieldTurnsRemaining} rounds left");
        if (c.linkedEquipmentOfGuardian != null) parts.Add($"equipped {c.linkedEquipmentOfGuardian.card.name}");
        if (c.linkedGuardianOfEquipment != null) parts.Add($"on {c.linkedGuardianOfEquipment.card.name}");
        if (c.HPLinkedGuardian != null) parts.Add($"HP linked {c.HPLinkedGuardian.card.name}");
        // Each dice or coin image that currently has a sprite adds that sprite's name.
        foreach (Image i in new[] { c.diceImage, c.diceImage_2, c.coinImage })
            if (i.sprite != null) parts.Add(i.sprite.name);
        return string.Join(", ", parts);
    }
    #endregion

    #region Where to press
    // A slot (Own.Hand1) or structure (Opp.Structure2) by its shown name, a card by its name (own
    // first), or any shown object; pressing on a slot presses on its top card.
    static Vector3? Point(string name, bool press)
    {
        Transform at = null;
        GameManager gm = Engine.ActiveScene == 2 ? GameManager.instance : null;
        // Slot, structure and card names are tried only in a match with a team assigned. Otherwise
        // only the search of visible objects at the end applies.
        if (gm != null && gm.ownTeamIndex >= 0)
        {
            foreach (int t in Sides(gm))
            {
                string prefix = Side(gm, t) + ".";
                // A name is read as a slot or structure only when it starts with "Own." or "Opp.",
                // and the rest is matched against that team's names.
                if (!name.StartsWith(prefix)) continue;
                string rest = name.Substring(prefix.Length);
                SlotManager s = gm.allTeams[t].slots.Find(x => x.name == rest);
                // A press aims at the last card in the slot ([^1], the top of the stack), so "tap
                // Own.Hand1" presses the card in that hand slot. A drop, or a press on an empty
                // slot, uses the slot itself.
                if (s != null) at = press && s.inSlotCards.Count > 0 ? s.inSlotCards[^1].transform : s.transform;
                // A structure is tried only when no slot of that name was found.
                at ??= gm.allTeams[t].structures.Find(x => x.name == rest)?.transform;
            }
            // Next comes a face-up card matched by object name, own side first because Sides lists
            // it first. Face-down cards are never matched by name.
            at ??= Sides(gm).SelectMany(t => gm.allTeams[t].slots).SelectMany(s => s.inSlotCards)
                .FirstOrDefault(c => c.faceShown && c.name == name)?.transform;
        }
        at ??= Visible().FirstOrDefault(g => g.name == name)?.transform;
        // With no target or no main camera the result is null, and Run then prints "nothing to
        // ...".
        if (at == null || Camera.main == null) return null;
        // With the top-down camera, world x and z become screen x and y.
        return Camera.main.WorldToScreenPoint(at.position);
    }
    #endregion
}
