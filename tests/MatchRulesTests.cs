using System;
using System.IO;
using System.Linq;
using FirestormIDSystem;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The rules of a match, run in one process: the host's boot and match scenes are built without a
// room, the local player is team 0 and on turn, cards are dealt straight into slots, and the player
// acts with the mouse as the host's drag and tap do.
public class MatchRulesTests
{
    readonly GameManager gm;

    public MatchRulesTests()
    {
        Environment.SetEnvironmentVariable("GAME_SAVE_DIR", Path.Combine(Path.GetTempPath(), "rules-" + Guid.NewGuid()));
        Engine.Reset();
        Scenes.Register();
        SceneManager.LoadScene(0);
        Engine.Frame(0.02f);
        SceneManager.LoadScene(2);
        Run(0.06f);
        gm = GameManager.instance;
        // Without a room GameManager.Start stops (and logs it) at creating the players, so the sides
        // are set here.
        gm.ownTeamIndex = gm.currentTurnTeamIndex = 0;
        gm.opponentTeamIndex = 1;
    }

    static void Run(float seconds)
    {
        for (float t = 0; t < seconds; t += 0.02f) Engine.Frame(0.02f);
    }

    SlotManager Slot(int team, string name) => gm.allTeams[team].slots.Find(s => s.name == name);

    int Points(CurrencyName name) => gm.allTeams[0].points.Find(p => p.name == name).amount;

    void SetPoints(int dz, int sp)
    {
        gm.allTeams[0].points.Find(p => p.name == CurrencyName.DZPoint).amount = dz;
        gm.allTeams[0].points.Find(p => p.name == CurrencyName.SummonPoint).amount = sp;
    }

    // A card from the set, put in a slot without playing it.
    CardManager Deal(int team, string card, string slot, params CardStatus[] statuses)
    {
        SlotManager s = Slot(team, slot);
        CardManager c = gm.CreateCardClone(Resources.Load<CardID>("Cards/" + card), team, gm.allTeams[team].slots[0]);
        c.MoveToSlot(s, false);
        c.transform.position = s.transform.position;
        c.statuses.AddRange(statuses);
        Run(0.04f);
        return c;
    }

    static Vector3 Screen(Component c) => Camera.main.WorldToScreenPoint(c.transform.position);

    static void Drag(Component from, Component to)
    {
        Input.SetMouse(Screen(from), true);
        Run(0.04f);
        Input.SetMouse(Screen(to), true);
        Run(0.04f);
        Input.SetMouse(Screen(to), false);
        // Cards moved by the release settle in their slots.
        Run(1f);
    }

    // Taps a card, which opens the card viewer, and returns the viewer's buttons by their texts.
    static (Button button, string text)[] Tap(CardManager card)
    {
        Input.SetMouse(Screen(card), true);
        Run(0.04f);
        Input.SetMouse(Screen(card), false);
        Run(0.04f);
        return CanvasCardViewer.instance.buttonHolder.GetComponentsInChildren<Button>().Select(b => (b, string.Join(" / ",
            Enumerable.Range(0, 2).Select(i => b.transform.GetChild(i).GetComponent<TextMeshProUGUI>().text).Where(t => t != "")))).ToArray();
    }

    // Clicks a card's ability button in the card viewer.
    static void Use(CardManager card, string ability)
    {
        Tap(card).First(b => b.text.StartsWith(ability)).button.onClick.Invoke();
        Run(0.04f);
    }

    string[] Choices() => gm.choiceSelectionButtons.Where(b => b.gameObject.activeSelf)
        .Select(b => b.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text).ToArray();

    [Fact]
    public void BasicAttacksNeedAVisibleEnemyInRangeAndATankInRangeFirst()
    {
        SetPoints(10, 0);
        CardManager knight = Deal(0, "Thrust_Knight", "Lane1.Guardian");
        CardManager squire = Deal(0, "Squire", "Lane2.Guardian");
        CardManager farTank = Deal(1, "Shield_Bearer", "Lane3.Guardian");
        CardManager ambusher = Deal(1, "Ambusher", "Lane2.Guardian", CardStatus.Stealth);
        StructureManager middle = gm.allTeams[1].structures[1];

        // Lane 3 is out of lane 1's reach, and a Guardian in Stealth cannot be picked.
        Drag(knight, farTank);
        Drag(knight, ambusher);
        Assert.Equal(new[] { 25f, 15f }, new[] { farTank.currentHealth, ambusher.currentHealth });
        Assert.Equal(10, Points(CurrencyName.DZPoint));
        // A hidden Guardian does not guard its lane's structure; the attack costs 1 DZ and exhausts.
        Drag(knight, middle);
        Assert.Equal(90, middle.currentHealth);
        Assert.Equal(9, Points(CurrencyName.DZPoint));
        Assert.True(knight.HasStatus(CardStatus.Exhausted));

        knight.ResolveStartOfTurn_OwnPlayer();
        ambusher.RemoveStatus(CardStatus.Stealth);
        Drag(knight, middle);
        Assert.Equal(90, middle.currentHealth);

        // A Tank in reach must be attacked first, though another Tank stands out of reach; a lane
        // swap with a friendly Guardian is no attack and still costs 1 DZ.
        CardManager tank = Deal(1, "Buntz", "Lane1.Guardian");
        Drag(knight, ambusher);
        Assert.Equal(15f, ambusher.currentHealth);
        Drag(knight, squire);
        Assert.Equal(new[] { "Lane2.Guardian", "Lane1.Guardian" }, new[] { knight.currentSlot.name, squire.currentSlot.name });
        Assert.Equal(8, Points(CurrencyName.DZPoint));
        knight.ResolveStartOfTurn_OwnPlayer();
        Drag(knight, tank);
        Assert.Equal(30f, tank.currentHealth);
    }

    [Fact]
    public void PlayingCostsSummonOrDzPointsLessWithLordsBannerAndRythguardCitadel()
    {
        SetPoints(3, 1);
        Deal(0, "Squire", "Lane1.Guardian");
        CardManager hoshi = Deal(0, "Sad_Hoshi", "Hand1");
        CardManager banner = Deal(0, "Lords_Banner", "Hand2");
        CardManager knight = Deal(0, "Thrust_Knight", "Hand3");

        // Too few points: the card goes back to hand and nothing is paid.
        Drag(hoshi, Slot(0, "Lane2.Guardian"));
        Assert.Equal(BoardSlotType.Hand, hoshi.boardPos);
        Assert.Equal(1, Points(CurrencyName.SummonPoint));
        Drag(banner, Slot(0, "Lane1.Equipment"));
        Assert.Equal(0, Points(CurrencyName.DZPoint));
        // With the banner on a Guardian, an Epic Guardian costs 2 SP less (4 to 2), others 1 less.
        SetPoints(0, 2);
        Drag(hoshi, Slot(0, "Lane2.Guardian"));
        Drag(knight, Slot(0, "Lane3.Guardian"));
        Assert.Equal(new[] { BoardSlotType.Board, BoardSlotType.Board }, new[] { hoshi.boardPos, knight.boardPos });
        Assert.Equal(0, Points(CurrencyName.SummonPoint));

        // Rythguard Citadel can be played only after two Field cards expired in the match.
        SetPoints(10, 0);
        CardManager citadel = Deal(0, "Rythguard_Citadel", "Hand1");
        Drag(citadel, Slot(0, "Field"));
        Assert.Equal(BoardSlotType.Hand, citadel.boardPos);
        gm.MoveCardToDiscardPile(Deal(1, "Salt_Mines", "Field"));
        gm.MoveCardToDiscardPile(Deal(1, "Hot_Springs", "Field"));
        Drag(citadel, Slot(0, "Field"));
        Assert.Equal(6, Points(CurrencyName.DZPoint));
        // While it stands, DZ costs are halved, rounded up: a 3 DZ Equipment costs 2, and a 6 DZ
        // ability used without a target costs 3.
        CardManager rune = Deal(0, "Rage_Magic_Rune", "Hand2");
        Drag(rune, Slot(0, "Lane2.Equipment"));
        Assert.Equal(4, Points(CurrencyName.DZPoint));
        hoshi.ResolveStartOfTurn_OwnPlayer();
        Use(hoshi, "Doomed");
        Assert.Equal(1, Points(CurrencyName.DZPoint));
    }

    [Fact]
    public void WindwalkLiftsTheReachAndOnSevenOrMoreTheGuardOfAStructure()
    {
        SetPoints(10, 0);
        CardManager sentinel = Deal(0, "Baolan_Sentinel", "Lane1.Guardian", CardStatus.Fury);
        CardManager guard = Deal(1, "Squire", "Lane3.Guardian");
        StructureManager far = gm.allTeams[1].structures[2];
        // Fury leaves the Sentinel a second action after Windwalk; the two dice decide.
        for (int tries = 0; far.currentHealth == 100; tries++)
        {
            Assert.True(tries < 20);
            sentinel.ResolveStartOfTurn_OwnPlayer();
            Use(sentinel, "Windwalk");
            Run(2.1f);
            int total = sentinel.currentDiceNumber + sentinel.currentDiceNumber_2;
            Drag(sentinel, far);
            Assert.Equal(total >= 7 ? 85 : 100, far.currentHealth);
        }
        Assert.Equal(15f, guard.currentHealth);
    }

    [Fact]
    public void FieldCardsBuffOnSummonAndDreamersRealmTakesBackOnlyItsOwnBuff()
    {
        SetPoints(10, 0);
        CardManager turt = Deal(0, "Shieldmaster_Turt", "Lane1.Guardian");
        CardManager squire = Deal(0, "Squire", "Lane2.Guardian");
        CardManager knight = Deal(0, "Thrust_Knight", "Lane3.Guardian");
        squire.currentAttack = 0;
        knight.currentAttack = 20;

        // Dreamers Realm raises the 0 ATK Guardians; when it expires they lose it, and a Guardian
        // raised by something else keeps its ATK.
        CardManager realm = Deal(0, "Dreamers_Realm", "Hand1");
        Drag(realm, Slot(0, "Field"));
        Assert.Equal(new[] { 10f, 10f, 20f }, new[] { turt.currentAttack, squire.currentAttack, knight.currentAttack });
        for (int round = 0; round < 2; round++)
            typeof(GameManager).GetMethod("RPC_OnNewRound", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(gm, null);
        Assert.Equal(BoardSlotType.Discard, realm.boardPos);
        Assert.Equal(new[] { 0f, 0f, 20f }, new[] { turt.currentAttack, squire.currentAttack, knight.currentAttack });

        // Guardian Academy fully heals Uncommon or lower Guardians, up to the +10 max HP it gives.
        Run(1f);
        squire.currentHealth = 5;
        Drag(Deal(0, "Guardian_Academy", "Hand1"), Slot(0, "Field"));
        Assert.Equal(25f, squire.currentHealth);
    }

    [Fact]
    public void StatusesStackToTheirLimitsAndTickAtTheOwnersTurnStart()
    {
        CardManager emperor = Deal(0, "Emperor", "Lane1.Guardian");
        CardManager steadfast = Deal(0, "Steadfast", "Lane2.Guardian", CardStatus.Paralyzed);
        Deal(0, "Hot_Springs", "Field");
        foreach (CardStatus s in new[] { CardStatus.Poison, CardStatus.Burned, CardStatus.Exhausted })
            for (int i = 0; i < 4; i++) emperor.AddStatus(s);
        // Poison and Burned stack to 3, Exhausted to 2; Hot Springs keeps Burned off.
        Assert.Equal(new[] { 3, 0, 2 }, new[] { CardStatus.Poison, CardStatus.Burned, CardStatus.Exhausted }.Select(emperor.GetStatusStack));

        // Each own turn start: 5 damage a Poison stack, one Exhausted stack off, and Paralyzed
        // off at the fifth.
        for (int turn = 1; turn <= 5; turn++)
        {
            emperor.ResolveStartOfTurn_OwnPlayer();
            steadfast.ResolveStartOfTurn_OwnPlayer();
            Assert.Equal(turn < 5, steadfast.HasStatus(CardStatus.Paralyzed));
            if (turn == 1) Assert.Equal(new[] { 35f, 1f }, new[] { emperor.currentHealth, emperor.GetStatusStack(CardStatus.Exhausted) });
        }
        Assert.Equal(new[] { BoardSlotType.Discard, BoardSlotType.Board }, new[] { emperor.boardPos, steadfast.boardPos });
    }

    [Fact]
    public void ShieldFuryAndConfusionChangeWhatABasicAttackDoes()
    {
        SetPoints(10, 0);
        CardManager knight = Deal(0, "Thrust_Knight", "Lane1.Guardian", CardStatus.Fury);
        CardManager lurker = Deal(0, "Lurker", "Lane2.Guardian", CardStatus.Confusion);
        CardManager target = Deal(1, "Steadfast", "Lane2.Guardian", CardStatus.Shield);

        // Shield takes the first hit; Fury allows a second attack, then the card is exhausted.
        Drag(knight, target);
        Assert.Equal(new[] { 30f, 0f }, new[] { target.currentHealth, target.GetStatusStack(CardStatus.Shield) });
        Assert.False(knight.HasStatus(CardStatus.Exhausted));
        Drag(knight, target);
        Drag(knight, target);
        Assert.Equal(20f, target.currentHealth);
        Assert.Equal(new[] { 0, 1 }, new[] { knight.GetStatusStack(CardStatus.Fury), knight.GetStatusStack(CardStatus.Exhausted) });

        // A Confused attacker rolls first: even frees it and attacks, odd hurts itself for 5.
        Drag(lurker, target);
        Assert.True(gm.isActionBlocked);
        Run(2.1f);
        bool even = lurker.currentDiceNumber % 2 == 0;
        Assert.Equal("Dice" + lurker.currentDiceNumber, lurker.diceImage.sprite.name);
        Assert.Equal(even ? new[] { 5f, 20f } : new[] { 20f, 15f }, new[] { target.currentHealth, lurker.currentHealth });
        Assert.Equal(!even, lurker.HasStatus(CardStatus.Confusion));
        Assert.True(lurker.HasStatus(CardStatus.Exhausted));
        Assert.False(gm.isActionBlocked);
    }

    [Fact]
    public void AbilitiesRunFromTheCardViewerAndTheirChoicesReachThem()
    {
        SetPoints(10, 0);
        CardManager turt = Deal(0, "Shieldmaster_Turt", "Lane1.Guardian");
        CardManager squire = Deal(0, "Squire", "Lane2.Guardian");
        CardManager medic = Deal(0, "Field_Medic", "Lane3.Guardian");
        CardManager enemy = Deal(1, "Shieldmaster_Turt", "Lane3.Guardian");
        squire.currentHealth = 3;

        // An enemy card shows its stats only; an own board Guardian its attack and abilities.
        Assert.Empty(Tap(enemy));
        Assert.Equal("0 ATK | 40 HP", CanvasCardViewer.instance.healthText.text);
        Assert.Equal(new[] { "Basic Attack", "Shield Wall / DZ : 2" }, Tap(turt).Select(b => b.text));

        // An untargeted ability runs on the click and asks its own player to choose.
        Use(turt, "Shield Wall");
        Assert.Equal(new[] { "Shieldmaster Turt", "Squire", "Field Medic" }, Choices());
        Assert.True(gm.isActionBlocked);
        gm.choiceSelectionButtons[1].onClick.Invoke();
        Run(0.04f);
        Assert.True(squire.HasStatus(CardStatus.Shield));
        Assert.False(gm.isActionBlocked || gm.choiceSelectUI.activeSelf);
        Assert.True(turt.HasStatus(CardStatus.Exhausted));

        // A targeted one runs on a drag to its target.
        Use(medic, "Heal Ally");
        Drag(medic, squire);
        Assert.Equal(13f, squire.currentHealth);
        Assert.Equal(7, Points(CurrencyName.DZPoint));

        // A hit enemy Turt's prompt goes to its own player, and the answer coming back shields.
        Drag(squire, enemy);
        Assert.Empty(Choices());
        Assert.True(gm.isActionBlocked);
        gm.RPC_ReceiveChoiceResult(0);
        Run(0.04f);
        Assert.True(enemy.HasStatus(CardStatus.Shield));
        Assert.False(gm.isActionBlocked);

        // Selecting a targeted ability whose check reads its target logs no error; the drag pays.
        gm.MoveCardToDiscardPile(medic);
        CardManager sneeze = Deal(0, "Cast_Sneeze", "Lane3.Guardian");
        Assert.DoesNotContain("Exception", Logs.During(() => Use(sneeze, "Cast Sneeze")));
        Drag(sneeze, enemy);
        Assert.Equal(4, Points(CurrencyName.DZPoint));

        // A hit on the shielded enemy Turt takes the Shield and deals no damage, so no prompt comes.
        Run(2.1f);
        gm.MoveCardToDiscardPile(sneeze);
        CardManager herbalist = Deal(0, "Herbalist", "Lane3.Guardian");
        Drag(herbalist, enemy);
        Assert.False(enemy.HasStatus(CardStatus.Shield) || gm.isActionBlocked);

        // Heal Target stops at the ally's max HP.
        herbalist.ResolveStartOfTurn_OwnPlayer();
        Use(herbalist, "Heal Target");
        Drag(herbalist, squire);
        Assert.Equal(15f, squire.currentHealth);
    }

    [Fact]
    public void AnEquipmentAbilityIsUsedOnceATurnUntilItsUsesRunOut()
    {
        SetPoints(10, 0);
        CardManager hammer = Deal(0, "Repair_Hammer", "Lane1.Equipment");
        StructureManager main = gm.allTeams[0].structures[1];
        main.TakeDamage(30);

        // Each use costs 1 DZ more than the last and repairs a chosen damaged structure by 10.
        foreach ((string button, int dz) in new[] { ("DZ : 2 | USE : 3", 8), ("DZ : 3 | USE : 2", 5), ("DZ : 4 | USE : 1", 1) })
        {
            Assert.Equal(new[] { "Repair Hammer / " + button }, Tap(hammer).Select(b => b.text));
            Use(hammer, "Repair Hammer");
            gm.choiceSelectionButtons[0].onClick.Invoke();
            Run(0.04f);
            Assert.Equal(dz, Points(CurrencyName.DZPoint));
            // Exhausted, it waits for its owner's next turn.
            Assert.True(hammer.HasStatus(CardStatus.Exhausted));
            hammer.ResolveStartOfTurn_OwnPlayer();
        }
        Assert.Equal(100, main.currentHealth);
        Assert.Equal(BoardSlotType.Discard, hammer.boardPos);
    }
}
