// Scene 2, the match: two teams' boards, the game's canvas, the card viewer, and the prefabs the
// match instantiates (the generic card and "PhotonPrefabs/Player").
using System.Collections.Generic;
using System.Linq;
using FirestormIDSystem;
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    // The board lies on the XZ plane in screen-like units: the top-down camera shows world (x, z)
    // as screen (x, y) of a 1920 x 1080 view, team 0 in the lower half and team 1 mirrored above.
    static readonly float[] LaneX = { 560, 960, 1360 };
    /// <summary>
    /// This is the depth of the board along z. Team 1's positions are mirrored as Height - z.
    /// </summary>
    const float Height = 1080;

    static void BuildMatch()
    {
        // The root stays inactive until Wake at the end, so every reference below is set before
        // any component wakes.
        Transform root = Root("Match");
        GameObject cam = Obj("Main Camera", root);
        // The tag makes this camera Camera.main.
        cam.tag = "MainCamera";
        cam.AddComponent<Camera>();
        // The camera sits 1000 above the board's centre (960, 540) and looks straight down (90°
        // about x), so world x maps to screen x and world z to screen y.
        cam.transform.position = new Vector3(960, 1000, Height / 2);
        cam.transform.rotation = Quaternion.Euler(90, 0, 0);

        GameManager gm = Obj("GameManager", root).AddComponent<GameManager>();
        PhotonView view = gm.gameObject.AddComponent<PhotonView>();
        // Each client that builds this scene gives the GameManager's view the same fixed ID of 1,
        // and the view lists the GameManager as its observed component.
        view.ViewID = 1;
        view.ObservedComponents = new List<Component> { gm };
        gm.camTransform = cam.transform;
        gm.genericCardPrefab = CardPrefab();
        GameObject player = Prefab("Player", typeof(PhotonView), typeof(PlayerManager));
        // The reference is set on the prefab itself, so each instance made from it starts with PV
        // set.
        player.GetComponent<PlayerManager>().PV = player.GetComponent<PhotonView>();
        Resources.Register("PhotonPrefabs/Player", player);

        Transform canvas = Obj("GameCanvas", root).transform;
        // These casts hold because Obj always creates a RectTransform.
        gm.boardSlots = (RectTransform)Obj("BoardSlots", canvas).transform;
        gm.handSlots = (RectTransform)Obj("HandSlots", canvas).transform;
        // Teams are added in index order, so allTeams[t] is team t.
        for (int t = 0; t < 2; t++) gm.allTeams.Add(Team(t, root, gm, cam.transform));

        gm.gameplayMessageText = Text("GameMessage", canvas);
        // The assignment inside the expression stores the panel on the GameManager and yields its
        // transform for the children below.
        Transform mul = (gm.mulligunUI = Obj("MulliganPanel", canvas)).transform;
        Text("MulliganTitle", mul, "Starting hand: redraw it once or confirm it");
        gm.mulliganTimerText = Text("MulliganTimer", mul);
        gm.redrawButton = Button("RedrawButton", mul, "Redraw", gm.ReDrawStartingHand).gameObject;
        gm.confirmButton = Button("ConfirmButton", mul, "Confirm", gm.ConfirmTeam).gameObject;
        gm.preGameUI = Obj("PreGamePanel", canvas);
        gm.coinTossText = Text("CoinTossText", gm.preGameUI.transform);

        InGamePlayerListCanvas list = Obj("PlayerList", canvas).AddComponent<InGamePlayerListCanvas>();
        list.playerUIParent = list.transform;
        list.otherPlayerUIPrefab = PlayerEntry("PlayerEntry");
        list.localPlayerUIPrefab = PlayerEntry("LocalPlayerEntry");
        // The Players button calls Refresh on the list.
        Button("PlayersButton", list.transform, "Players", list.Refresh);
        DemoGameManager demo = Obj("DemoGameManager", root).AddComponent<DemoGameManager>();
        Button("LeaveMatchButton", canvas, "Leave Match", demo.DisconnectFromGame);

        Transform play = (gm.gamePlayUI = Obj("GamePlayPanel", canvas)).transform;
        gm.roundText = Text("RoundText", play);
        gm.turnTeamText = Text("TurnText", play);
        gm.turnTimerText = Text("TurnTimer", play);
        gm.ownDZ = Text("OwnDZ", play);
        gm.ownSP = Text("OwnSP", play);
        gm.oppoDZ = Text("OppDZ", play);
        gm.oppoSP = Text("OppSP", play);
        // The HP texts are numbered 1 to 3, in the same order as the structures built in Team.
        for (int i = 0; i < 3; i++) gm.ownStructureHealthTexts.Add(Text($"OwnStructure{i + 1}HP", play));
        for (int i = 0; i < 3; i++) gm.oppoStructureHealthTexts.Add(Text($"OppStructure{i + 1}HP", play));
        gm.endTurnButton = Button("EndTurnButton", play, "End Turn", gm.EndTurn).gameObject;

        // Only the choice panel starts inactive. The other panels are built active.
        gm.choiceSelectUI = Obj("ChoicePanel", canvas, false);
        gm.choiceSelectTitleText = Text("ChoiceTitle", gm.choiceSelectUI.transform);
        // Voice of the Emperor offers the most choices: every other board Guardian, up to 5.
        for (int i = 0; i < 5; i++)
        {
            // i is copied so each lambda keeps its own index. Capturing the loop variable would
            // make every button pass the loop's final value, 5.
            int index = i;
            gm.choiceSelectionButtons.Add(Button($"Choice{i + 1}", gm.choiceSelectUI.transform, "", () => gm.SelectChoice(index)));
        }
        gm.gameOverUI = Obj("GameOverPanel", canvas);
        gm.gameOverResultText = Text("GameOverResult", gm.gameOverUI.transform);
        Button("BackToMenuButton", gm.gameOverUI.transform, "Back to Menu", gm.DisconnectFromGame);
        // Dice1 through Dice6 go in order, so element 0 holds Dice1.
        gm.diceSprites = Enumerable.Range(1, 6).Select(i => Sprite($"Dice{i}")).ToArray();
        gm.coinHead = Sprite("CoinHead");
        gm.coinTail = Sprite("CoinTail");

        CanvasCardViewer v = Obj("CardViewer", canvas).AddComponent<CanvasCardViewer>();
        Transform ui = (v.UI = Obj("CardViewerPanel", v.transform)).transform;
        v.cardImage = Picture("ViewerCardImage", ui);
        v.healthText = Text("ViewerStats", ui);
        // Each status icon is a labelled object that the viewer shows or hides.
        GameObject Icon(CardStatus s) => Text("Viewer" + s, ui, s.ToString()).gameObject;
        v.shieldIcon = Icon(CardStatus.Shield);
        v.exhaustedIcon = Icon(CardStatus.Exhausted);
        v.stealthIcon = Icon(CardStatus.Stealth);
        v.furyIcon = Icon(CardStatus.Fury);
        v.poisonIcon = Icon(CardStatus.Poison);
        v.confusionIcon = Icon(CardStatus.Confusion);
        v.paralyzedIcon = Icon(CardStatus.Paralyzed);
        v.burnedIcon = Icon(CardStatus.Burned);
        // Each stack count is a child of its icon, so hiding the icon hides the count too.
        v.exhaustedStackAmount = Text("ViewerExhaustedStack", v.exhaustedIcon.transform);
        v.burnedStackAmount = Text("ViewerBurnedStack", v.burnedIcon.transform);
        v.buttonHolder = Obj("ViewerButtons", ui).transform;
        // Child 0 the ability's name, child 1 its details.
        v.abilityButtonPrefab = Prefab("AbilityButton", typeof(Image), typeof(Button));
        Text("AbilityName", v.abilityButtonPrefab.transform);
        Text("AbilityDetails", v.abilityButtonPrefab.transform);
        Button("CloseViewerButton", ui, "Close", v.HideUI);
        // Activation comes last, after every field above is assigned.
        Wake(root);
    }

    /// <summary>
    /// Builds one team's side: its name and starting points, a camera point, three structures, then
    /// all slots in a fixed order.
    /// </summary>
    static GameManager.Team Team(int t, Transform root, GameManager gm, Transform cam)
    {
        Transform side = Obj("Team" + t, root).transform;
        // Team 0 is "Blue" and team 1 is "Red". Both start with 0 DZPoint and 0 SummonPoint, in
        // that order.
        GameManager.Team team = new GameManager.Team { name = t == 0 ? "Blue" : "Red" };
        team.points.Add(new CurrencyAmount(CurrencyName.DZPoint, 0));
        team.points.Add(new CurrencyAmount(CurrencyName.SummonPoint, 0));
        // One top-down view for both players, so screen points mean the same on both clients.
        team.camPoint = Obj("CamPoint", side).transform;
        team.camPoint.position = cam.position;
        team.camPoint.rotation = cam.rotation;
        // Z mirrors depth for team 1: Z(200) is 200 for team 0 and 880 for team 1.
        float Z(float z) => t == 0 ? z : Height - z;

        // Structure i stands behind lane i; index 1 is the main structure.
        for (int i = 0; i < 3; i++)
        {
            GameObject s = Obj($"Structure{i + 1}", side);
            // The three structures sit at x 560, 960 and 1360, 200 units in from their own team's
            // edge.
            s.transform.position = new Vector3(LaneX[i], 0, Z(200));
            s.AddComponent<BoxCollider>().size = new Vector3(300, 10, 70);
            StructureManager st = s.AddComponent<StructureManager>();
            st.teamIndex = t;
            // Indexes run from 0 to 2, and Board marks index 1 as "(main)".
            st.structureIndex = i;
            st.damageEffect = s.AddComponent<ParticleSystem>();
            team.structures.Add(st);
        }

        // The slot order is the same on both clients: moves are synced by slot index.
        Slot(team, "Deck", gm.boardSlots, BoardSlotType.Deck, -1, 1780, Z(120));
        // The hand slots sit at x 700, 830, 960, 1090 and 1220, centred on 960.
        for (int i = 0; i < 5; i++) Slot(team, $"Hand{i + 1}", gm.handSlots, BoardSlotType.Hand, -1, 700 + 130 * i, Z(60));
        for (int i = 0; i < 3; i++)
        {
            // Guardians stand at depth 470, ahead of their lane's Equipment slot at 340.
            Slot(team, $"Lane{i + 1}.Guardian", gm.boardSlots, BoardSlotType.Board, i, LaneX[i], Z(470), CardType.Guardian);
            Slot(team, $"Lane{i + 1}.Equipment", gm.boardSlots, BoardSlotType.Board, i, LaneX[i], Z(340), CardType.Equipment);
        }
        Slot(team, "Field", gm.boardSlots, BoardSlotType.Board, -1, 140, Z(430), CardType.Field);
        Slot(team, "Effect", gm.boardSlots, BoardSlotType.Board, -1, 140, Z(250), CardType.Effect);
        Slot(team, "Discard", gm.boardSlots, BoardSlotType.Discard, -1, 1780, Z(300));
        return team;
    }

    /// <summary>
    /// Creates one slot with a collider and sets its rules from its type. drops lists the card
    /// types it accepts and is empty for Deck, Hand and Discard.
    /// </summary>
    static void Slot(GameManager.Team team, string name, Transform parent, BoardSlotType type, int lane, float x, float z, params CardType[] drops)
    {
        GameObject go = Obj(name, parent);
        go.transform.position = new Vector3(x, 0, z);
        go.AddComponent<BoxCollider>().size = new Vector3(110, 4, 120);
        SlotManager s = go.AddComponent<SlotManager>();
        s.slotType = type;
        s.lane = lane;
        s.cardHeight = 5;
        s.dropCardTypes.AddRange(drops);
        // Hand slots show their faces only to their owner. Board and discard slots show faces to
        // everyone, and the deck shows them to no one.
        s.ownCardShowFace = type == BoardSlotType.Hand;
        s.allCardShowFace = type == BoardSlotType.Board || type == BoardSlotType.Discard;
        // The deck and the discard pile hold any number of cards.
        s.maxInSlotCard = type == BoardSlotType.Deck || type == BoardSlotType.Discard ? 100 : 1;
        team.slots.Add(s);
    }

    // The generic card: every child CardManager refers to, and a collider above its slot's.
    static GameObject CardPrefab()
    {
        GameObject p = Prefab("Card");
        // The card's collider is 100 by 130, slightly smaller than a slot's 110 by 120 footprint
        // in x and a little longer in z.
        p.AddComponent<BoxCollider>().size = new Vector3(100, 4, 130);
        CardManager c = p.AddComponent<CardManager>();
        Transform t = p.transform;
        c.frontImage = Obj("Front", t).AddComponent<SpriteRenderer>();
        c.attackLine = Obj("AttackLine", t).AddComponent<LineRenderer>();
        c.HPLinkLine = Obj("HPLinkLine", t).AddComponent<LineRenderer>();
        // The HP link effect and the ability visual start inactive, and so do the status icons
        // below.
        c.HPLinkEffect = Obj("HPLinkEffect", t, false);
        c.specialAbilityVisual = Obj("AbilityVisual", t, false);
        ParticleSystem Fx(string n) => Obj(n, t).AddComponent<ParticleSystem>();
        c.damageEffect = Fx("DamageFx");
        c.healEffect = Fx("HealFx");
        c.buffEffect = Fx("BuffFx");
        c.debuffEffect = Fx("DebuffFx");
        c.windWalkLevel1Effect = Fx("WindWalk1Fx");
        c.windWalkLevel2Effect = Fx("WindWalk2Fx");

        Transform canvas = (c.cardCanvas = Obj("CardCanvas", t)).transform;
        c.healthText = Text("CardStats", canvas);
        GameObject Icon(CardStatus s) => Obj(s + "Icon", canvas, false);
        c.shieldIcon = Icon(CardStatus.Shield);
        c.exhaustedIcon = Icon(CardStatus.Exhausted);
        c.stealthIcon = Icon(CardStatus.Stealth);
        c.furyIcon = Icon(CardStatus.Fury);
        c.poisonIcon = Icon(CardStatus.Poison);
        c.confusionIcon = Icon(CardStatus.Confusion);
        c.paralyzedIcon = Icon(CardStatus.Paralyzed);
        c.burnedIcon = Icon(CardStatus.Burned);
        c.exhaustedStackAmount = Text("ExhaustedStack", canvas);
        c.burnedStackAmount = Text("BurnedStack", canvas);
        // Creates one object holding both an Animator and an Image. The Animator comes back
        // through the out parameter.
        Image Die(string n, out Animator a)
        {
            GameObject g = Obj(n, canvas);
            a = g.AddComponent<Animator>();
            return g.AddComponent<Image>();
        }
        // Passing out c.diceAnim writes the Animator straight into the card's field.
        c.diceImage = Die("Dice", out c.diceAnim);
        c.diceImage_2 = Die("Dice2", out c.diceAnim_2);
        c.coinImage = Die("Coin", out c.coinAnim);
        return p;
    }

    /// <summary>
    /// A list entry prefab holding a name text and a token image, used for both the local and the
    /// other players' entries.
    /// </summary>
    static GameObject PlayerEntry(string name)
    {
        GameObject p = Prefab(name);
        InGamePlayerUI e = p.AddComponent<InGamePlayerUI>();
        e.nickName = Text("PlayerName", p.transform);
        e.tokenImage = Picture("Token", p.transform);
        return p;
    }
}
