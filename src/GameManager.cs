/*
 * Runs one two-player card match over Photon. Each client spawns its own player and builds both
 * teams' cards. The master client's StartMatch coroutine then deals hands, runs a timed mulligan,
 * tosses a coin and hands out turns; EndTurn asks the master to advance. Effects such as damage,
 * heals, attack changes, points, links and statuses are applied on the acting client and mirrored
 * by RPCs that address a card by team index and its position in that team's cardManagers list, so
 * both clients must build those lists in the same order. allTeams, currentTurnTeamIndex and
 * roundIndex are the shared state, the last two also streamed through OnPhotonSerializeView.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using FirestormIDSystem;
using Photon.Pun;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using ExitGames.Client.Photon;
using Photon.Realtime;

/// <summary>
/// Match controller reached through the static instance; it implements IPunObservable so that the
/// turn and round indices can be streamed by the PhotonView on the same object.
/// </summary>
public class GameManager : MonoBehaviourPunCallbacks, IPunObservable
{
    // General Settings
    [System.Serializable]
    public class Team
    {
        /// <summary>
        /// Shown in the turn label and in the game-over log.
        /// </summary>
        public string name;
        /// <summary>
        /// Filled by AssignInTeam; StartMatch does not deal until every team has a non-null player.
        /// </summary>
        public PlayerManager player;
        /// <summary>
        /// Camera pose that CreatePhotonPlayers copies for the local team.
        /// </summary>
        public Transform camPoint;
        /// <summary>
        /// Set through RPC_SyncTeamConfirmation; the mulligan ends early once every team's flag is
        /// true.
        /// </summary>
        public bool confirmation;

        /// <summary>
        /// Looked up by CurrencyName. Update reads the DZPoint and SummonPoint entries every frame,
        /// so each team is expected to hold one of each; Set, Add and Deduct keep amounts within
        /// 0..10.
        /// </summary>
        public List<CurrencyAmount> points = new();
        /// <summary>
        /// Index 1 is the structure CheckForWinCondition treats as decisive; index i is shown by
        /// the i-th health label.
        /// </summary>
        public List<StructureManager> structures = new();
        /// <summary>
        /// Found by slotType in most places, but RPC_SyncCardMovement addresses slots by position
        /// in this list, so the order must match on both clients.
        /// </summary>
        public List<SlotManager> slots = new();
        /// <summary>
        /// Card names of the team's deck, in the order CreateCards turns them into CardManagers.
        /// </summary>
        public List<string> cards = new();
        /// <summary>
        /// A card's position here is the cardIndex every sync RPC carries; CreateCards adds deck
        /// cards in order and CreateCardClone appends.
        /// </summary>
        public List<CardManager> cardManagers = new();
    }
    /// <summary>
    /// Code throughout assumes exactly two teams, for example 1 - ownTeamIndex and the coin toss
    /// range of 0..1.
    /// </summary>
    public List<Team> allTeams = new();
    /// <summary>
    /// -1 before the first turn is given and after DisableGameplay; Update and IsLocalPlayerTurn
    /// rely on that value meaning nobody's turn.
    /// </summary>
    public int currentTurnTeamIndex = -1;
    /// <summary>
    /// Team chosen by the coin toss; a new round starts each time the turn comes back to this team.
    /// </summary>
    private int startingPlayerIndex = -1;
    /// <summary>
    /// -1 marks that GiveTurnToNextPlayer has not yet run, which selects its first-turn branch.
    /// </summary>
    private int roundIndex = -1;
    /// <summary>
    /// Team index of the local player, from PhotonNetworkManager.GetPlayerIndex.
    /// </summary>
    public int ownTeamIndex = -1;
    /// <summary>
    /// Set in AssignInTeam when the other team's PlayerManager registers.
    /// </summary>
    public int opponentTeamIndex = -1;
    /// <summary>
    /// Assigned in Awake, so other scripts can use it from Start onward.
    /// </summary>
    public static GameManager instance;

    // Mulligan Phase
    private bool mulliganPhase;
    /// <summary>
    /// Mulligan length in seconds; StartMatch adds it to PhotonNetwork.Time to get one end time
    /// shared by all clients.
    /// </summary>
    [Header("Mulligan Phase")]
    private float mulliganTimer = 60f;
    /// <summary>
    /// Compared against PhotonNetwork.Time, which Photon keeps in step across clients, so both
    /// clients count down to the same moment.
    /// </summary>
    private double mulliganEndTime;

    // Turn Timer
    [Header("Turn Timer")]
    private float turnTimer = 90f;
    /// <summary>
    /// Counts down only on the client whose turn it is; RPC_OnNewTurn resets it to turnTimer.
    /// </summary>
    private float currentTurnTimeRemaining;
    /// <summary>
    /// Started in RPC_OnNewTurn for the local turn and stopped by EndTurn or on expiry.
    /// </summary>
    private bool isTurnTimerRunning;

    // Prefabs
    [Header("Prefabs")]
    public GameObject genericCardPrefab;

    // UI
    [Header("References")]
    public Transform camTransform;
    /// <summary>
    /// Moved in Awake on a non-master client so the board layout matches that client's view.
    /// </summary>
    public RectTransform boardSlots;
    public RectTransform handSlots;
    /// <summary>
    /// Root of the mulligan UI, shown by RPC_StartMulliganPhase.
    /// </summary>
    public GameObject mulligunUI;
    public TextMeshProUGUI mulliganTimerText;
    public GameObject redrawButton;
    public GameObject confirmButton;
    public GameObject preGameUI;
    public TextMeshProUGUI coinTossText;
    public GameObject gamePlayUI;
    public TextMeshProUGUI turnTimerText;
    public TextMeshProUGUI gameplayMessageText;
    /// <summary>
    /// The running hide coroutine, kept so that a new message can stop it and restart the 4-second
    /// delay.
    /// </summary>
    private Coroutine gameplayMessageRoutine;
    public TextMeshProUGUI roundText;
    public TextMeshProUGUI turnTeamText;
    /// <summary>
    /// DZ and SP labels for the local team; the oppo pair shows the opponent's amounts.
    /// </summary>
    public TextMeshProUGUI ownDZ;
    public TextMeshProUGUI ownSP;
    public TextMeshProUGUI oppoDZ;
    public TextMeshProUGUI oppoSP;
    public GameObject endTurnButton;
    public GameObject gameOverUI;
    public TextMeshProUGUI gameOverResultText;
    /// <summary>
    /// Entry i shows team.structures[i] for the local team; Awake swaps entries 0 and 2 on a
    /// non-master client.
    /// </summary>
    public List<TextMeshProUGUI> ownStructureHealthTexts = new();
    public List<TextMeshProUGUI> oppoStructureHealthTexts = new();

    // Dice
    public Sprite[] diceSprites = new Sprite[6];

    // Coin
    public Sprite coinHead;
    /// <summary>
    /// Head and tail sprites passed to CoinSpriteLibrary in Start.
    /// </summary>
    public Sprite coinTail;

    // Debug
    [Header("Debug")]
    public bool drawLastCard;
    /// <summary>
    /// Keyed by team index; ResetGame creates the lists, AddCardIDToPlayedCardsTracker fills them
    /// and GetTotalPlayedClassCount counts them.
    /// </summary>
    public Dictionary<int, List<CardID>> playedCardsPerTeam = new();
    /// <summary>
    /// Filled by MoveCardToDiscardPile through AddCardIDToDiscardedCardsTracker and read by
    /// HaveTwoFieldCardsExpiredInMatch.
    /// </summary>
    public Dictionary<int, List<CardID>> discardedCardsPerTeam = new();


    // Network
    private PhotonView PV;

    // Action Blocking System
    public bool isActionBlocked;

    // Card Activation Choice System
    public GameObject choiceSelectUI;
    /// <summary>
    /// Header text of the choice panel.
    /// </summary>
    public TextMeshProUGUI choiceSelectTitleText;
    /// <summary>
    /// Buttons are filled in order with the choice labels; any button beyond the number of choices
    /// is hidden.
    /// </summary>
    public List<Button> choiceSelectionButtons = new List<Button>();
    /// <summary>
    /// Written locally by SelectChoice, or from the other client by RPC_ReceiveChoiceResult;
    /// SyncChoiceSelectionToPlayer and ShowChoiceSelectionButtons set it back to -1.
    /// </summary>
    public int selectedChoice = -1; // -1 means no choice made yet, 0+ are choice indices

    /// <summary>
    /// Sets up the singleton, adjusts the layout for the non-master side, hides every phase UI and
    /// prepares the trackers. All of this runs before any Start, so other scripts find a ready
    /// instance.
    /// </summary>
    private void Awake()
    {
        instance = this;

        // Every RPC and OnPhotonSerializeView go through this PhotonView.
        PV = GetComponent<PhotonView>();

        // The non-master client sees the board from the other side, so the slot panels are
        // repositioned and the outer structure labels at indices 0 and 2 swap places; index 1
        // stays where it is.
        if (!PhotonNetwork.IsMasterClient) 
        {
            boardSlots.anchoredPosition = new Vector2(0f, -0.73f);
            handSlots.anchoredPosition = new Vector2(0f, 1.78f);

            Vector2 tempA = ownStructureHealthTexts[0].rectTransform.anchoredPosition;
            Vector2 tempB = ownStructureHealthTexts[2].rectTransform.anchoredPosition;
            ownStructureHealthTexts[0].rectTransform.anchoredPosition = tempB;
            ownStructureHealthTexts[2].rectTransform.anchoredPosition = tempA;

            tempA = oppoStructureHealthTexts[0].rectTransform.anchoredPosition;
            tempB = oppoStructureHealthTexts[2].rectTransform.anchoredPosition;
            oppoStructureHealthTexts[0].rectTransform.anchoredPosition = tempB;
            oppoStructureHealthTexts[2].rectTransform.anchoredPosition = tempA;
        }

        // All phase UIs start hidden; later RPCs and coroutines turn each one on at its stage.
        mulligunUI.SetActive(false);
        redrawButton.SetActive(false);
        confirmButton.SetActive(false);

        preGameUI.SetActive(false);
        gamePlayUI.SetActive(false);

        gameOverUI.SetActive(false);

        // Runs in Awake, so allTeams must already be filled from the scene for the tracker lists
        // to be created.
        ResetGame();

        // Debug
        if (drawLastCard) Debug.LogError("Draw First Card Enabled!");
    }

    /// <summary>
    /// Prepares the dice and coin sprite helpers, marks the game as running, spawns this client's
    /// player and, on the master only, starts the match flow.
    /// </summary>
    private void Start()
    {
        // Helper Initialization
        DiceSpriteLibrary.Initialize(diceSprites);
        // Needs to run before any card shows a coin or dice result.
        CoinSpriteLibrary.Initialize(coinHead, coinTail);

        // Game Initialization
        PhotonNetworkManager.instance.gameOnProgress = true;
        // Each client spawns its own networked Player prefab here.
        CreatePhotonPlayers();
        // Only the master drives the match; the other client follows through RPCs.
        if (PhotonNetwork.IsMasterClient) StartCoroutine(StartMatch());
    }

    /// <summary>
    /// Refreshes the labels each frame, tracks the mulligan countdown and runs the turn timer.
    /// </summary>
    private void Update()
    {
        // Guarded by currentTurnTeamIndex > -1 because the labels index allTeams with it;
        // ownTeamIndex and opponentTeamIndex must also be set by then.
        if (gamePlayUI.activeInHierarchy && currentTurnTeamIndex > -1)
        {
            roundText.text = string.Format("Round : {0}", roundIndex);
            turnTeamText.text = "Turn : " + allTeams[currentTurnTeamIndex].name;

            // DZ and SP
            ownDZ.text = string.Format("DZ: {0}", allTeams[ownTeamIndex].points.Find(x => x.name == CurrencyName.DZPoint).amount);
            ownSP.text = string.Format("SP: {0}", allTeams[ownTeamIndex].points.Find(x => x.name == CurrencyName.SummonPoint).amount);
            oppoDZ.text = string.Format("DZ: {0}", allTeams[opponentTeamIndex].points.Find(x => x.name == CurrencyName.DZPoint).amount);
            oppoSP.text = string.Format("SP: {0}", allTeams[opponentTeamIndex].points.Find(x => x.name == CurrencyName.SummonPoint).amount);

            // Timer
            if (IsLocalPlayerTurn()) turnTimerText.text = string.Format("Time Left: {0}s", Mathf.CeilToInt(currentTurnTimeRemaining));
            else turnTimerText.text = "";
        }
        // Outside gameplay, currentTurnTeamIndex is -1, so the button stays hidden.
        endTurnButton.SetActive(IsLocalPlayerTurn());

        if (mulliganPhase)
        {
            // Uses the synced network clock. For example, with an end time of 1060.0 and a network
            // time of 1000.4 the label reads ceil(59.6) = 60s.
            if (mulliganEndTime > PhotonNetwork.Time) 
            {
                mulliganTimerText.text = string.Format("Time Left: {0}s", Mathf.CeilToInt((float)mulliganEndTime - (float)PhotonNetwork.Time));
            }
            else mulliganTimerText.text = "";
        }

        // The timer pauses while actions are blocked, so a blocked turn does not expire
        // mid-action.
        if (isTurnTimerRunning && !isActionBlocked)
        {
            currentTurnTimeRemaining -= Time.deltaTime;

            // When the timer reaches zero it ends the turn through the same EndTurn path as the
            // button. At 90 s and 60 frames per second, that takes about 5400 frames.
            if (currentTurnTimeRemaining <= 0f)
            {
                isTurnTimerRunning = false;
                Debug.Log("Turn timer expired! Automatically ending turn.");
                EndTurn();
            }
        }
    }

    /// <summary>
    /// Creates an empty played and discarded list for every team index, so the tracker methods can
    /// Add without a missing-key error, and stops the turn timer.
    /// </summary>
    private void ResetGame()
    {
        for (int i=0; i<allTeams.Count; i++)
        {
            playedCardsPerTeam[i] = new List<CardID>();
            discardedCardsPerTeam[i] = new List<CardID>();
        }
        currentTurnTimeRemaining = turnTimer;
        isTurnTimerRunning = false;
    }

    #region Preparation
    /// <summary>
    /// Spawns this client's player object and takes the team index from its owner. It then moves
    /// the camera to that team's camPoint and flips every slot view when the local team is 1.
    /// </summary>
    private void CreatePhotonPlayers()
    {
        // PhotonNetwork.Instantiate loads the prefab by this Resources path and creates it on
        // every client.
        GameObject PlayerObj = PhotonNetwork.Instantiate("PhotonPrefabs/Player", Vector3.zero, Quaternion.identity);
        Player player = PlayerObj.GetComponent<PhotonView>().Owner;

        ownTeamIndex = PhotonNetworkManager.instance.GetPlayerIndex(player);

        camTransform.position = allTeams[ownTeamIndex].camPoint.position;
        camTransform.rotation = allTeams[ownTeamIndex].camPoint.rotation;

        // Only team 1 flips both sides, so cards read the right way up from that seat.
        if (ownTeamIndex == 1)
        {
            for (int i = 0; i < allTeams[ownTeamIndex].slots.Count; i++)
                allTeams[ownTeamIndex].slots[i].FlipView();
            for (int i = 0; i < allTeams[1 - ownTeamIndex].slots.Count; i++)
                allTeams[1 - ownTeamIndex].slots[i].FlipView();
        }

        // Shows the scene's starting structure health before any sync arrives.
        UpdateStructureHealthUI(allTeams[ownTeamIndex]);
        UpdateStructureHealthUI(allTeams[1 - ownTeamIndex]);

        // Only the master sends the starting health, so both clients start from the master's
        // values.
        if (PhotonNetwork.IsMasterClient)
        {
            SyncInitialStructureHealth();
        }
    }

    /// <summary>
    /// Sends one RPC per structure of every team to the other clients, with team and structure
    /// index as the address.
    /// </summary>
    private void SyncInitialStructureHealth()
    {
        // Only MasterClient sends initial sync 
        for (int teamIndex = 0; teamIndex < allTeams.Count; teamIndex++)
        {
            for (int structureIndex = 0; structureIndex < allTeams[teamIndex].structures.Count; structureIndex++)
            {
                int hp = allTeams[teamIndex].structures[structureIndex].currentHealth;
                PV.RPC("RPC_SyncStructureHealth", RpcTarget.Others, teamIndex, structureIndex, hp);
            }
        }
    }

    /// <summary>
    /// Registers a team's PlayerManager. For the local team it copies the active deck, builds the
    /// cards and sends the card names to the other client; for any other index it records the
    /// opponent.
    /// </summary>
    public void AssignInTeam(PlayerManager m, int index)
    {
        allTeams[index].player = m;

        if (index == ownTeamIndex)
        {
            // A new list, so later changes to the team's cards do not touch the deck data.
            allTeams[ownTeamIndex].cards = new List<string>(DataFactoryManager.instance.GetActiveDeck().cards);
            CreateCards(ownTeamIndex);

            string jsonified_cards = Ixdeto.StringifyListString(allTeams[ownTeamIndex].cards);
            // Buffered, so a client whose GameManager is created later still receives the deck
            // when it joins the room's RPC stream.
            PV.RPC("RPC_SyncCards", RpcTarget.OthersBuffered, ownTeamIndex, jsonified_cards);
        }
        else
        {
            // The other team's manager only sets opponentTeamIndex; its cards arrive through
            // RPC_SyncCards.
            opponentTeamIndex = index;
        }
    }

    /// <summary>
    /// Rebuilds the other team's deck from the received string, in the same order, so cardIndex
    /// values match the sender's.
    /// </summary>
    [PunRPC]
    private void RPC_SyncCards(int teamIndex, string code)
    {
        if (!IsValidTeamIndex(teamIndex)) return;
        allTeams[teamIndex].cards = Ixdeto.DecodeStringListString(code);
        CreateCards(teamIndex);
    }

    /// <summary>
    /// Creates one face-down card per name at the deck slot and gives each its list position as its
    /// cardIndex. Each card is put in both the team's cardManagers and the deck's inSlotCards;
    /// without a Deck slot nothing is created.
    /// </summary>
    private void CreateCards(int teamIndex)
    {
        // 1. Find the Deck slot
        SlotManager deckSlot = allTeams[teamIndex].slots.Find(x => x.slotType == BoardSlotType.Deck);
        if (deckSlot == null)
        {
            Debug.LogError($"Deck slot not found for team {teamIndex}");
            return;
        }

        // 2. Create a new card in world
        for (int i = 0; i < allTeams[teamIndex].cards.Count; i++)
        {
            // Cards start at the deck slot's position.
            GameObject cardObj = Instantiate(genericCardPrefab, deckSlot.transform.position, Quaternion.identity);
            CardManager newCard = cardObj.GetComponent<CardManager>();

            // Set the stats and effects
            newCard.SetCard(
                Ixdeto.GetCardID(allTeams[teamIndex].cards[i]),
                allTeams[teamIndex].player,
                teamIndex,
                i
            );

            // Hide card's info
            newCard.HideFace();

            // Attach to deck slot
            newCard.currentSlot = deckSlot;

            // The list position equals i only when cardManagers was empty before this call.
            allTeams[teamIndex].cardManagers.Add(newCard);
            // Keeps the deck slot from holding the same card twice.
            if (!deckSlot.inSlotCards.Contains(newCard))
            {
                deckSlot.inSlotCards.Add(newCard);
            }
        }
    }

    /// <summary>
    /// Creates a new card at targetSlot and gives it the next free cardIndex, the current
    /// cardManagers count. It does not send anything itself, so indices stay in line across clients
    /// only if both create clones in the same order.
    /// </summary>
    public CardManager CreateCardClone(CardID baseCard, int teamIndex, SlotManager targetSlot, bool isCopy = true)
    {
        GameObject cardObj = Instantiate(genericCardPrefab, targetSlot.transform.position, Quaternion.identity);
        CardManager newCard = cardObj.GetComponent<CardManager>();

        // Set the stats and effects
        newCard.SetCard(
            baseCard,
            allTeams[teamIndex].player,
            teamIndex,
            allTeams[teamIndex].cardManagers.Count
        );

        // Attach to target slot
        newCard.currentSlot = targetSlot;

        // Added last, so it lands at exactly the cardIndex passed to SetCard.
        allTeams[teamIndex].cardManagers.Add(newCard);
        // Unlike CreateCards, this adds without checking for duplicates.
        targetSlot.inSlotCards.Add(newCard);

        return newCard;
    }
    #endregion

    // Flow Control

    private IEnumerator StartMatch()
    {
        // Wait until both teams have assigned players
        yield return new WaitUntil(() => !allTeams.Exists(x => x.player == null));

        // StartMatch runs on the master only. After both players are assigned and a 2-second
        // pause, it deals, runs the mulligan, tosses the coin and gives the first turn, each step
        // waiting for the one before.
        yield return new WaitForSeconds(2f);

        // Draw 3 cards for each team in their hand
        DrawStartingHand(ownTeamIndex);
        // The master deals for both teams.
        DrawStartingHand(opponentTeamIndex);


        // Mulligan Phase
        PV.RPC("RPC_StartMulliganPhase", RpcTarget.All, PhotonNetwork.Time + mulliganTimer);
        // The mulligan ends when both teams have confirmed or the shared end time has passed. For
        // example, started at network time 1000 with 60 s, it ends by 1060.
        yield return new WaitUntil(() => !allTeams.Exists(x => x.confirmation == false) || PhotonNetwork.Time > mulliganEndTime);
        // Sent to All, so the master hides its own mulligan UI too.
        PV.RPC("RPC_DeactivateMulliganPhase", RpcTarget.All);

        // Coin Toss
        startingPlayerIndex = UnityEngine.Random.Range(0, 2);
        // Random.Range with ints excludes the upper bound, so the index is 0 or 1; the other
        // client gets it here and plays the same coin UI.
        PV.RPC("RPC_SyncStartingPlayerIndex", RpcTarget.Others, startingPlayerIndex);
        // Shows 1 or 2. The master waits the full 3 seconds of the coin UI before giving the first
        // turn.
        yield return StartCoroutine(ShowCoinTossUI(startingPlayerIndex + 1));

        // Give turn to first player
        StartCoroutine(GiveTurnToNextPlayer());
    }
    

    /// <summary>
    /// Starts the mulligan on every client with the master's end time and shows the redraw and
    /// confirm buttons.
    /// </summary>
    [PunRPC]
    private void RPC_StartMulliganPhase(double endTime)
    {
        mulliganPhase = true;
        mulliganEndTime = endTime;
        mulligunUI.SetActive(true);
        redrawButton.SetActive(true);
        confirmButton.SetActive(true);
    }

    /// <summary>
    /// Ends the mulligan display; the redraw and confirm buttons were already hidden by the
    /// player's own actions.
    /// </summary>
    [PunRPC]
    private void RPC_DeactivateMulliganPhase()
    {
        mulliganPhase = false;
        mulligunUI.SetActive(false);
    }

    /// <summary>
    /// Redraws the local hand once; hiding the button prevents a second redraw.
    /// </summary>
    public void ReDrawStartingHand()
    {
        DrawStartingHand(ownTeamIndex, isMulligan: true);
        redrawButton.SetActive(false);
    }

    /// <summary>
    /// Sent to All, so the master's copy of the confirmation is also updated, which StartMatch is
    /// waiting on.
    /// </summary>
    public void ConfirmTeam()
    {
        confirmButton.SetActive(false);
        redrawButton.SetActive(false);

        PV.RPC("RPC_SyncTeamConfirmation", RpcTarget.All, ownTeamIndex, true);
    }

    /// <summary>
    /// Out-of-range team indices are ignored.
    /// </summary>
    [PunRPC]
    private void RPC_SyncTeamConfirmation(int teamIndex, bool value)
    {
        if (!IsValidTeamIndex(teamIndex)) return;
        allTeams[teamIndex].confirmation = value;
    }

    /// <summary>
    /// Stores the starting team and plays the coin UI on the non-master client.
    /// </summary>
    [PunRPC]
    private void RPC_SyncStartingPlayerIndex(int index)
    {
        startingPlayerIndex = index;
        StartCoroutine(ShowCoinTossUI(startingPlayerIndex + 1));
    }

    /// <summary>
    /// Shows "Calculating" for one second, then the result for two, then swaps the pre-game UI for
    /// the gameplay UI.
    /// </summary>
    private IEnumerator ShowCoinTossUI(int num)
    {
        preGameUI.SetActive(true);

        // Fake calculating
        coinTossText.text = "Coin Toss : Calculating";
        yield return new WaitForSeconds(1f);
        coinTossText.text = string.Format("Coin Toss : {0}", num);

        yield return new WaitForSeconds(2f);

        coinTossText.text = "";
        preGameUI.SetActive(false);
        gamePlayUI.SetActive(true);
    }

    /// <summary>
    /// Ends the local turn when it is this player's turn and nothing is blocking. The button is
    /// disabled until RPC_OnNewTurn re-enables it, the timer is stopped, the win check runs and the
    /// master is asked to advance.
    /// </summary>
    public void EndTurn()
    {
        if (!IsLocalPlayerTurn()) return;
        if (isActionBlocked) return;

        endTurnButton.GetComponent<Button>().interactable = false;
        isTurnTimerRunning = false;
        CheckForWinCondition();
        CanvasCardViewer.instance.HideUI();

        // The turn change itself always runs on the master through RPC_GiveTurnToNextPlayer.
        PV.RPC("RPC_GiveTurnToNextPlayer", RpcTarget.MasterClient);
    }

    /// <summary>
    /// Master-only turn change. The first call picks the starting team, sets round 1 and the
    /// opening points; each later call moves to the next team and, on returning to the starting
    /// team, begins a new round. In every case the new turn team draws one card and is announced
    /// after one second.
    /// </summary>
    private IEnumerator GiveTurnToNextPlayer()
    {
        // Opening points: the starting team gets 1 DZ and 1 SP, the other team 2 DZ and 1 SP.
        if (roundIndex == -1)
        {
            currentTurnTeamIndex = startingPlayerIndex;
            roundIndex = 1;

            // Points are set through ownTeamIndex and opponentTeamIndex, the master's view of the
            // two teams.
            if (ownTeamIndex == startingPlayerIndex)
            {
                SetTeamPoint(ownTeamIndex, CurrencyName.DZPoint, 1);
                SetTeamPoint(ownTeamIndex, CurrencyName.SummonPoint, 1);
                SetTeamPoint(opponentTeamIndex, CurrencyName.DZPoint, 2);
                SetTeamPoint(opponentTeamIndex, CurrencyName.SummonPoint, 1);
            }
            else
            {
                SetTeamPoint(ownTeamIndex, CurrencyName.DZPoint, 2);
                SetTeamPoint(ownTeamIndex, CurrencyName.SummonPoint, 1);
                SetTeamPoint(opponentTeamIndex, CurrencyName.DZPoint, 1);
                SetTeamPoint(opponentTeamIndex, CurrencyName.SummonPoint, 1);
            }

            // Auto draw
            DrawCard(currentTurnTeamIndex, 1);
        }
        else
        {
            // Wraps around, so with two teams index 1 goes to 2 and wraps to 0.
            currentTurnTeamIndex++;
            if (currentTurnTeamIndex >= allTeams.Count) currentTurnTeamIndex = 0;

            // Reaching the starting team again closes a round; with starter 1 the order is 1, 0,
            // 1, so the third turn opens round 2.
            if (currentTurnTeamIndex == startingPlayerIndex)
            {
                roundIndex++;

                // Every client processes its own cards' round-based effects.
                PV.RPC("RPC_OnNewRound", RpcTarget.All);

                // Alter Points
                SetTeamPoint(ownTeamIndex, CurrencyName.DZPoint, roundIndex);
                // DZ is set to the round number, clamped to 10, so round 4 gives 4 and round 12
                // gives 10; SP grows by 1 per round up to 10.
                SetTeamPoint(opponentTeamIndex, CurrencyName.DZPoint, roundIndex);
                AddTeamPoint(ownTeamIndex, CurrencyName.SummonPoint, 1);
                AddTeamPoint(opponentTeamIndex, CurrencyName.SummonPoint, 1);
            }

            // Auto draw
            DrawCard(currentTurnTeamIndex, 1);
        }

        // AllViaServer sends the announcement through the server, so the master receives it in the
        // same order as the other client.
        yield return new WaitForSeconds(1f);
        PV.RPC("RPC_OnNewTurn", RpcTarget.AllViaServer, currentTurnTeamIndex);
    }

    /// <summary>
    /// A client that is not the master ignores this request.
    /// </summary>
    [PunRPC]
    private void RPC_GiveTurnToNextPlayer()
    {
        if (PhotonNetwork.IsMasterClient) StartCoroutine(GiveTurnToNextPlayer());
    }

    /// <summary>
    /// Each client handles only its own team's cards. On its own turn it re-enables the end-turn
    /// button, runs start-of-turn effects, counts down effect cards, restarts the timer and applies
    /// Hot Springs healing.
    /// </summary>
    [PunRPC]
    void RPC_OnNewTurn(int curTeamInd)
    {
        if (ownTeamIndex == curTeamInd)
        {
            endTurnButton.GetComponent<Button>().interactable = true;

            foreach (var card in allTeams[ownTeamIndex].cardManagers)
            {
                card.ResolveStartOfTurn_OwnPlayer();

                if (card.IsEffectCardActive())
                {
                    // With effectTurnsRemaining 2, the card is discarded at the second of its
                    // owner's turn starts after play.
                    card.effectTurnsRemaining--;

                    if (card.effectTurnsRemaining <= 0)
                    {
                        card.TriggerPassive(TriggerEvent.OnDiscard, null);
                        MoveCardToDiscardPile(card);
                    }
                }
            }

            // Every turn gets the full timer, for example 90 s.
            currentTurnTimeRemaining = turnTimer;
            isTurnTimerRunning = true;

            // Hot Springs - Start of Turn Healing
            if (IsHotSpringsActive())
            {
                // Every Guardian on both boards gets 5 healing, capped at its max by ResolveHeal;
                // only the client whose turn it is runs this.
                List<CardManager> guardians = GetAllGuardiansOnBoard();
                foreach (var guardian in guardians)
                {
                    ResolveHeal(null, guardian, 5f);
                }
            }
        }
        else
        {
            // On the opponent's turn, the local cards get their opponent-turn effects.
            foreach (var card in allTeams[ownTeamIndex].cardManagers)
            {
                card.ResolveStartOfTurn_OpponentPlayer();
            }
        }
    }

    /// <summary>
    /// Runs on all clients; each counts down only its own team's field cards, once per round.
    /// </summary>
    [PunRPC]
    void RPC_OnNewRound()
    {
        foreach (var card in allTeams[ownTeamIndex].cardManagers)
        {
            card.ResolveStartOfRound();

            if (card.IsFieldCardActive())
            {
                // With fieldTurnsRemaining 3, the field card is discarded at the third round
                // start.
                card.fieldTurnsRemaining--;

                if (card.fieldTurnsRemaining <= 0)
                {
                    card.TriggerPassive(TriggerEvent.OnDiscard, null);
                    MoveCardToDiscardPile(card);
                }
            }
        }
    }

    /// <summary>
    /// Deals up to three cards from a team's deck into its hand slots. For a mulligan, the current
    /// hand is first returned to the deck; the deck is then shuffled in a copy unless drawLastCard
    /// is set.
    /// </summary>
    private void DrawStartingHand(int teamIndex, bool isMulligan = false)
    {
        Team team = allTeams[teamIndex];

        // 1. Find the Deck slot
        SlotManager deckSlot = team.slots.Find(x => x.slotType == BoardSlotType.Deck);
        if (deckSlot == null)
        {
            Debug.LogError($"Deck slot not found for team {teamIndex}");
            return;
        }

        // 2. Find the Hand Slots
        List<SlotManager> handSlots = team.slots.FindAll(x => x.slotType == BoardSlotType.Hand);
        if (handSlots.Count == 0)
        {
            Debug.LogError($"No Hand slots found for team {teamIndex}");
            return;
        }

        // 3. If mulligan, check all hand slots and return cards to deck
        if (isMulligan)
        {
            foreach (SlotManager handSlot in handSlots)
            {
                // The loop relies on MoveToSlot taking the card out of this hand slot; otherwise
                // index 0 would repeat.
                while (handSlot.inSlotCards.Count > 0)
                {
                    CardManager cardInHand = handSlot.inSlotCards[0];
                    cardInHand.MoveToSlot(deckSlot, true);
                }
            }
            Debug.Log($"Team {teamIndex} returned hand cards to the deck for mulligan.");
        }

        // 4. Shuffle the deck if possible
        List<CardManager> deckCards = new List<CardManager>(deckSlot.inSlotCards);
        // Only the copy is shuffled; deckSlot.inSlotCards keeps its order and just loses the drawn
        // cards.
        if (!drawLastCard) Ixdeto.Shuffle(deckCards);

        // 5. Draw 3 cards
        for (int i = 0; i < 3 && deckCards.Count > 0 && i < handSlots.Count; i++)
        {
            // Shuffled card i goes to hand slot i. A deck of 2 fills only two slots, and with two
            // hand slots only two cards are drawn.
            CardManager cardToDraw = deckCards[i];

            // Remove from deck slot tracking
            deckSlot.inSlotCards.Remove(cardToDraw);

            // Move to hand
            cardToDraw.MoveToSlot(handSlots[i], true);
        }

        // The log always says 3, even when fewer were drawn.
        Debug.Log($"Team {teamIndex} drew 3 cards to hand.");
    }

    /// <summary>
    /// Draws cardAmount random cards from the team's deck into empty hand slots, with overflow
    /// going to the discard pile. When the deck is already empty, every structure of the team takes
    /// empty-deck damage instead.
    /// </summary>
    public void DrawCard(int teamIndex, int cardAmount)
    {
        Team team = allTeams[teamIndex];

        // 1. Find the Deck slot
        SlotManager deckSlot = team.slots.Find(x => x.slotType == BoardSlotType.Deck);
        if (deckSlot == null)
        {
            Debug.LogError($"Deck slot not found for team {teamIndex}");
            return;
        }

        // 2. Find the Discard slot
        SlotManager discardSlot = team.slots.Find(x => x.slotType == BoardSlotType.Discard);
        if (discardSlot == null)
        {
            Debug.LogError($"Discard slot not found for team {teamIndex}");
            return;
        }

        // 3. Find an empty hand slot
        List<SlotManager> emptyHandSlots = team.slots.FindAll(x => x.slotType == BoardSlotType.Hand && x.inSlotCards.Count == 0);

        // 4. Decide how many cards to draw
        int drawAmount = Mathf.Min(cardAmount, deckSlot.inSlotCards.Count);
        // drawAmount is capped by deck size. A request for 3 with 2 in the deck draws 2 without a
        // penalty; a request for 1 with 0 in the deck triggers the penalty.
        if (drawAmount <= 0)
        {
            Debug.LogWarning($"No cards left in deck for team {teamIndex}");

            // Punish for empty deck
            for (int i = 0; i < allTeams[teamIndex].structures.Count; i++)
                allTeams[teamIndex].structures[i].TakeEmptyDeckDamage();

            return;
        }

        // 5. Draw cards
        for (int i = 0; i < drawAmount; i++)
        {
            // The int overload of Random.Range excludes the upper bound, so the index is always a
            // valid deck position.
            int randomIndex = UnityEngine.Random.Range(0, deckSlot.inSlotCards.Count);

            // In debug mode the last card of the deck is drawn each time.
            if (drawLastCard) randomIndex = deckSlot.inSlotCards.Count - 1;

            CardManager cardToDraw = deckSlot.inSlotCards[randomIndex];

            // Remove from deck tracking
            deckSlot.inSlotCards.RemoveAt(randomIndex);

            // Empty hand slots are filled in slots-list order; once they run out, drawn cards go
            // to the discard pile.
            if (emptyHandSlots.Count > 0)
            {
                cardToDraw.MoveToSlot(emptyHandSlots[0], true);
                emptyHandSlots.RemoveAt(0);
            }
            else
            {
                cardToDraw.MoveToSlot(discardSlot, true);
                Debug.Log($"No hand slots available, {cardToDraw.card.name} moved to Discard pile.");
            }
        }

        Debug.Log($"Team {teamIndex} drew {drawAmount} card(s).");
    }

    /// <summary>
    /// Tells the other client to move a card; slotIndex is a position in that team's slots list,
    /// not a slot type.
    /// </summary>
    public void MoveCardSync(int teamIndex, int cardIndex, int slotIndex)
    {
        PV.RPC("RPC_SyncCardMovement", RpcTarget.Others, teamIndex, cardIndex, slotIndex);
    }

    /// <summary>
    /// Moves the card with false as the second argument of MoveToSlot; out-of-range indices are
    /// ignored.
    /// </summary>
    [PunRPC]
    private void RPC_SyncCardMovement(int teamIndex, int cardIndex, int slotIndex)
    {
        if (!TryGetCardManager(teamIndex, cardIndex, out CardManager card)) return;
        List<SlotManager> slots = allTeams[teamIndex].slots;
        if (slotIndex < 0 || slotIndex >= slots.Count) return;
        card.MoveToSlot(slots[slotIndex], false);
    }

    /// <summary>
    /// Exchanges the slots of two cards. Both are removed from their old slots first, so each
    /// MoveToSlot puts the card into the other's start slot, and a gameplay message is shown.
    /// </summary>
    public void SwapLane(CardManager user, CardManager target)
{
    SlotManager userStart = user.currentSlot;
    SlotManager targetStart = target.currentSlot;

    // If either card has no slot, do nothing
    if (userStart == null || targetStart == null)
    {
        Debug.LogWarning("Swap failed: one of the cards has no slot.");
        return;
    }

    // Remove both cards from their original slots
    userStart.inSlotCards.Remove(user);
    targetStart.inSlotCards.Remove(target);

    // Move user to targetStart
    user.MoveToSlot(targetStart, true);

    // Move target to userStart
    target.MoveToSlot(userStart, true);

    // Show message for game play
    ShowGameplayMessage($"{user.card.visualName} swapped lanes with {target.card.visualName}.");
}

    /// <summary>
    /// Applies one basic attack. A Shield is consumed instead of damage; otherwise health drops by
    /// the attacker's attack, clamped, and is copied to an HP-linked partner. The result is synced,
    /// the defender is discarded at 0, passives fire, Dukes Bastion adds Burned and the win check
    /// runs.
    /// </summary>
    public void ResolveBasicAttack(CardManager attacker, CardManager defender)
    {
        Debug.Log($"{attacker.card.name} attacks {defender.card.name}!");

        // Shield Protection: a shielded hit deals no damage, so no damage passive fires for it.
        bool shielded = defender.statuses.Contains(CardStatus.Shield);
        if (shielded)
        {
            defender.RemoveStatus(CardStatus.Shield);
            defender.damageEffect.Play();
        }
        else
        {
            defender.currentHealth -= attacker.currentAttack;
            // Clamped within 0..max: health 12 hit by 15 becomes 0, not -3.
            defender.currentHealth = Mathf.Clamp(defender.currentHealth, 0f, defender.GetMaxHealth());

            // HP Linked
            if (defender.HPLinkedGuardian != null)
                OverrideCurrentHealth(defender.HPLinkedGuardian, defender.currentHealth);

            defender.damageEffect.Play();
        }

        // Sent even for a shielded hit, with unchanged health, so the other client still plays the
        // hit effect.
        PV.RPC("RPC_SyncCardDamage", RpcTarget.Others, defender.teamIndex, defender.cardIndex, defender.currentHealth);

        // Defeat is checked before the attack passives, so OnDefeat fires before OnBasicAttack and
        // OnDamageTaken.
        if (defender.currentHealth <= 0f)
        {
            defender.TriggerPassive(TriggerEvent.OnDefeat, null);
            MoveCardToDiscardPile(defender);
        }

        attacker.TriggerPassive(TriggerEvent.OnBasicAttack, defender.gameObject);
        // OnBigDamage needs an attack of 10 or more: 10 triggers it, 9.5 does not.
        float damageTaken = attacker.currentAttack;
        if (!shielded) defender.TriggerPassive(TriggerEvent.OnDamageTaken, attacker.gameObject);
        if (!shielded && damageTaken >= 10) defender.TriggerPassive(TriggerEvent.OnBigDamage, attacker.gameObject);

        // Dukes Bastion - Burn the defender
        if (IsDukesBastionActiveAnywhere())
        {
            defender.AddStatus(CardStatus.Burned);
        }

        // Runs after every attack, so destroying the decisive structure ends the game at once.
        CheckForWinCondition();
    }

    /// <summary>
    /// Same steps as ResolveBasicAttack but with a given damage value; it still fires the
    /// attacker's OnBasicAttack and does not apply the Dukes Bastion burn.
    /// </summary>
    public void ResolveCustomAttack(CardManager attacker, CardManager defender, float damageValue)
    {
        Debug.Log($"{attacker.card.name} deals {damageValue} custom damage to {defender.card.name}!");

        // Shield Protection: a shielded hit deals no damage, so no damage passive fires for it.
        bool shielded = defender.statuses.Contains(CardStatus.Shield);
        if (shielded)
        {
            defender.RemoveStatus(CardStatus.Shield);
            defender.damageEffect.Play();
        }
        else
        {
            defender.currentHealth -= damageValue;
            defender.currentHealth = Mathf.Clamp(defender.currentHealth, 0f, defender.GetMaxHealth());
            if (defender.HPLinkedGuardian != null) OverrideCurrentHealth(defender.HPLinkedGuardian, defender.currentHealth);

            defender.damageEffect.Play();
        }

        PV.RPC("RPC_SyncCardDamage", RpcTarget.Others, defender.teamIndex, defender.cardIndex, defender.currentHealth);

        if (defender.currentHealth <= 0f)
        {
            Debug.Log($"{defender.card.name} is defeated and moved to the Discard pile!");

            defender.TriggerPassive(TriggerEvent.OnDefeat, null);
            MoveCardToDiscardPile(defender);
        }

        attacker.TriggerPassive(TriggerEvent.OnBasicAttack, defender.gameObject);
        if (!shielded) defender.TriggerPassive(TriggerEvent.OnDamageTaken, attacker.gameObject);
        // A custom hit of 12 fires OnBigDamage; 8 does not.
        if (!shielded && damageValue >= 10) defender.TriggerPassive(TriggerEvent.OnBigDamage, attacker.gameObject);

        CheckForWinCondition();
    }

    /// <summary>
    /// Deals damage from an effect. Nothing is done for a null target or an amount of zero or less.
    /// Shield is not checked and OnBigDamage is not fired; health is clamped, the HP link updated,
    /// synced, OnDamageTaken fired and the card discarded at 0.
    /// </summary>
    public void ResolveEffectDamage(
    CardManager source,
    CardManager target,
    float amount,
    CardStatus statusSource = CardStatus.Exhausted
    )
    {
        if (target == null || amount <= 0f) return;

        target.currentHealth -= amount;
        target.currentHealth = Mathf.Clamp(target.currentHealth, 0f, target.GetMaxHealth());

        if (target.HPLinkedGuardian != null)
            OverrideCurrentHealth(target.HPLinkedGuardian, target.currentHealth);

        // The damage effect is optional here, unlike in the attack methods.
        target.damageEffect?.Play();

        PV.RPC("RPC_SyncCardDamage",
            RpcTarget.Others,
            target.teamIndex,
            target.cardIndex,
            target.currentHealth);

        // Passive trigger with the source as instigator
        target.TriggerPassive(TriggerEvent.OnDamageTaken, source ? source.gameObject : null);

        // OnDefeat gets the source as instigator, or null for an effect with no source card.
        if (target.currentHealth <= 0f)
        {
            target.TriggerPassive(TriggerEvent.OnDefeat, source ? source.gameObject : null);
            MoveCardToDiscardPile(target);
        }
    }

    /// <summary>
    /// Copies only the health value and plays the effect; defeat and discard are handled on the
    /// sending client.
    /// </summary>
    [PunRPC]
    private void RPC_SyncCardDamage(int teamIndex, int cardIndex, float currentHP)
    {
        if (!TryGetCardManager(teamIndex, cardIndex, out CardManager card)) return;
        card.currentHealth = currentHP;
        card.damageEffect.Play();
    }

    /// <summary>
    /// Heals up to the target's missing health, copies the new value to an HP-linked partner and
    /// syncs it. Nothing happens for a null target, a non-positive amount or a full-health target.
    /// </summary>
    public void ResolveHeal(CardManager healer, CardManager target, float amount)
    {
        if (target == null || amount <= 0f) return;

        float maxHP = target.GetMaxHealth();
        float before = target.currentHealth;

        // Max 20, current 17, heal 5: actualHeal is min(5, 3) = 3, so health ends at 20.
        float actualHeal = Mathf.Min(amount, maxHP - before);
        if (actualHeal <= 0f)
        {
            Debug.Log($"{target.card.name} is already at max HP.");
            return;
        }

        // actualHeal is positive here, so health only rises, up to the max.
        target.currentHealth += actualHeal;

        // HP Linked
        if (target.HPLinkedGuardian != null) OverrideCurrentHealth(target.HPLinkedGuardian, target.currentHealth);

        target.healEffect?.Play();

        PV.RPC("RPC_SyncCardHeal", RpcTarget.Others, target.teamIndex, target.cardIndex, target.currentHealth);
    }

    /// <summary>
    /// Sets the healed value directly instead of adding, so a repeated RPC cannot heal twice.
    /// </summary>
    [PunRPC]
    private void RPC_SyncCardHeal(int teamIndex, int cardIndex, float currentHP)
    {
        if (!TryGetCardManager(teamIndex, cardIndex, out CardManager card)) return;
        card.currentHealth = currentHP;
        card.healEffect?.Play();
    }

    /// <summary>
    /// Raises attack with no upper cap and sends the new total, not the increment.
    /// </summary>
    public void ResolveBuffAttack(CardManager source, CardManager target, float amount)
    {
        if (target == null || amount <= 0f) return;

        target.currentAttack += amount;
        target.buffEffect?.Play();

        PV.RPC("RPC_SyncCardAttackBuff", RpcTarget.Others, target.teamIndex, target.cardIndex, target.currentAttack);
    }

    [PunRPC]
    private void RPC_SyncCardAttackBuff(int teamIndex, int cardIndex, float currentAttack)
    {
        if (!TryGetCardManager(teamIndex, cardIndex, out CardManager card)) return;
        card.currentAttack = currentAttack;
        card.buffEffect?.Play();
    }

    /// <summary>
    /// Lowers attack, floored at 0: attack 3 with a debuff of 5 becomes 0.
    /// </summary>
    public void ResolveDebuffAttack(CardManager source, CardManager target, float amount)
    {
        if (target == null || amount <= 0f) return;

        // Clamp at 0 so you never go negative
        target.currentAttack = Mathf.Max(0f, target.currentAttack - amount);
        target.debuffEffect?.Play();


        Debug.Log($"{source.card.name} reduced {target.card.name}'s ATK by {amount} (now {target.currentAttack})");

        PV.RPC("RPC_SyncCardAttackDebuff", RpcTarget.Others, target.teamIndex, target.cardIndex, target.currentAttack);
    }

    /// <summary>
    /// Receives the final attack value, so the receiver does not redo the subtraction.
    /// </summary>
    [PunRPC]
    private void RPC_SyncCardAttackDebuff(int teamIndex, int cardIndex, float currentAttack)
    {
        if (!TryGetCardManager(teamIndex, cardIndex, out CardManager card)) return;
        card.currentAttack = currentAttack;
        card.debuffEffect?.Play();
    }

    /// <summary>
    /// Sends a card to its team's discard pile. A Guardian's linked Equipment is unequipped,
    /// discarded and unlinked first. The card is then removed from whichever slot holds it, moved
    /// to discard and recorded in the synced discard tracker.
    /// </summary>
    public void MoveCardToDiscardPile(CardManager card)
    {
        // Cache the slots.
        SlotManager discardSlot = allTeams[card.teamIndex].slots.Find(x => x.slotType == BoardSlotType.Discard);
        if (discardSlot == null)
        {
            Debug.LogError($"Discard slot not found for team {card.teamIndex}");
            return;
        }

        // Move linked equipment if this is a Guardian
        if (card.card.type == CardType.Guardian && card.linkedEquipmentOfGuardian != null)
        {
            CardManager equipment = card.linkedEquipmentOfGuardian;
            // Unequip runs before the move so the equipment leaves the Guardian before changing
            // slots.
            equipment.Unequip();

            // Find equipment's discard slot and move it
            SlotManager equipDiscardSlot = allTeams[equipment.teamIndex].slots.Find(x => x.slotType == BoardSlotType.Discard);
            if (equipDiscardSlot != null)
            {
                equipment.MoveToSlot(equipDiscardSlot, true);
                Debug.Log($"[MoveCardToDiscardPile] Equipment {equipment.card.name} discarded because its Guardian was defeated.");
            }
            // Unlink to prevent reequipping from discard
            card.linkedEquipmentOfGuardian = null;
            // Both directions are cleared, so neither card points at the other from the discard
            // pile.
            equipment.linkedGuardianOfEquipment = null;
        }

        // -- Remove from current slot --
        SlotManager previousSlot = allTeams[card.teamIndex].slots
            .Find(x => x.inSlotCards.Contains(card));

        // The holding slot is found by searching the team's slots, so this works even when
        // currentSlot is out of date.
        if (previousSlot != null)
        {
            previousSlot.inSlotCards.Remove(card);
        }

        // Add reference in discard pile
        card.MoveToSlot(discardSlot, true);
        // Every discard is counted here, including Field cards, which
        // HaveTwoFieldCardsExpiredInMatch checks.
        AddCardIDToDiscardedCardsTracker(card.teamIndex, card.card);
    }

    // Force To Reset Current Stats
    public void ForceResetStats(CardManager target, CardID card)
    {
        // Apply locally
        target.currentHealth = card.health;
        // Health, attack and use return to the base values of the given CardID.
        target.currentAttack = card.attack;
        target.currentUse = card.use;

        // Find indices
        int teamIndex = target.teamIndex;
        // The index comes from the list position, which matches target.cardIndex when the list was
        // built in order.
        int cardIndex = allTeams[teamIndex].cardManagers.IndexOf(target);

        // Sync via RPC (card.name)
        PV.RPC("RPC_ForceResetStats", RpcTarget.Others, teamIndex, cardIndex, card.name);
    }

    /// <summary>
    /// Looks up the CardID again by name on the receiver, with Ixdeto.GetCardID, and applies the
    /// same base values.
    /// </summary>
    [PunRPC]
    public void RPC_ForceResetStats(int teamIndex, int cardIndex, string cardName)
    {
        // Find card with from json via cardName and cloned cardIndex
        if (!TryGetCardManager(teamIndex, cardIndex, out CardManager target)) return;
        CardID card = Ixdeto.GetCardID(cardName);

        // Apply
        target.currentHealth = card.health;
        target.currentAttack = card.attack;
        target.currentUse = card.use;
    }

    /// <summary>
    /// Clears Exhausted from every Guardian on the local team's board slots.
    /// </summary>
    private void RemoveGuardianExhaustion()
    {
        foreach (SlotManager board in allTeams[ownTeamIndex].slots)
        {
            if (board.slotType == BoardSlotType.Board)
            {
                foreach (CardManager card in board.inSlotCards)
                {
                    if (card.card.type == CardType.Guardian)
                    {
                        card.RemoveStatus(CardStatus.Exhausted);
                        Debug.Log($"Removed Exhaustion status from {card.card.name}");
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sends a card's full status list as one string; the receiver replaces its list instead of
    /// merging.
    /// </summary>
    public void SyncCardStatus(int teamIndex, int cardIndex, List<CardStatus> statuses)
    {
        string statusString = Ixdeto.StringifyListEnum(statuses);
        PV.RPC("RPC_SyncCardStatus", RpcTarget.Others, teamIndex, cardIndex, statusString);
    }

    [PunRPC]
    private void RPC_SyncCardStatus(int teamIndex, int cardIndex, string statusString)
    {
        var syncedStatuses = Ixdeto.DecodeStringListEnum<CardStatus>(statusString);

        if (TryGetCardManager(teamIndex, cardIndex, out CardManager card))
        {
            // A new list, so the card does not share the decoded list.
            card.statuses = new List<CardStatus>(syncedStatuses);
            Debug.Log($"Synced statuses for {card.card.name}: {string.Join(", ", card.statuses)}");
        }
    }

    /// <summary>
    /// Links two Guardians both ways, syncs the link, draws the link line and sets both to the sum
    /// of their health. For example, 8 and 12 give both cards 20.
    /// </summary>
    public void HPLinkGuardians(CardManager user, CardManager target)
    {
        // Set link
        user.HPLinkedGuardian = target;
        target.HPLinkedGuardian = user;

        // Sync with RPC: teamIndex + cardIndex for both
        PV.RPC("RPC_SyncHPLinkGuardians", RpcTarget.Others,
            user.teamIndex, user.cardIndex,
            target.teamIndex, target.cardIndex);
    
        // Draw a green line between HP-linked guardians
        user.UpdateHPLinkLine();
        target.UpdateHPLinkLine();

        // Set both to the combined HP
        float combinedHealth = user.currentHealth + target.currentHealth;
        // OverrideCurrentHealth does not follow the link, so setting both cards here causes no
        // repeat.
        OverrideCurrentHealth(user, combinedHealth);
        OverrideCurrentHealth(target, combinedHealth);
    }

    /// <summary>
    /// Re-creates the link and lines on the other client; health arrives separately through
    /// RPC_OverrideCurrentHealth.
    /// </summary>
    [PunRPC]
    private void RPC_SyncHPLinkGuardians(int userTeamIndex, int userCardIndex, int targetTeamIndex, int targetCardIndex)
    {
        if (!TryGetCardManager(userTeamIndex, userCardIndex, out CardManager user)) return;
        if (!TryGetCardManager(targetTeamIndex, targetCardIndex, out CardManager target)) return;

        user.HPLinkedGuardian = target;
        target.HPLinkedGuardian = user;

        // Create a link line render
        user.UpdateHPLinkLine();
        target.UpdateHPLinkLine();
    }

    // Links are set on the owner's client only; the other client needs them too, as an attack
    // resolved there discards a defeated Guardian with its Equipment.
    public void SyncEquipmentLink(CardManager guardian, CardManager equipment)
    {
        // Only the guardian's team index is sent, so the receiver looks up both cards in that
        // team.
        PV.RPC("RPC_SyncEquipmentLink", RpcTarget.Others, guardian.teamIndex, guardian.cardIndex, equipment.cardIndex);
    }

    /// <summary>
    /// Restores both link directions so MoveCardToDiscardPile on this client discards the equipment
    /// with its Guardian.
    /// </summary>
    [PunRPC]
    private void RPC_SyncEquipmentLink(int teamIndex, int guardianIndex, int equipmentIndex)
    {
        if (!TryGetCardManager(teamIndex, guardianIndex, out CardManager guardian)) return;
        if (!TryGetCardManager(teamIndex, equipmentIndex, out CardManager equipment)) return;
        guardian.linkedEquipmentOfGuardian = equipment;
        equipment.linkedGuardianOfEquipment = guardian;
    }

    /// <summary>
    /// Sets health with no clamp, so a linked pair can exceed each card's max, for example 20 above
    /// a max of 12. At 0 or below the card fires OnDefeat and is discarded; the value is then
    /// synced.
    /// </summary>
    private void OverrideCurrentHealth(CardManager cardM, float newHealth)
    {
        cardM.currentHealth = newHealth;

        if (cardM.currentHealth <= 0f)
        {
            // Discard at 0 health or below
            cardM.TriggerPassive(TriggerEvent.OnDefeat, null);
            MoveCardToDiscardPile(cardM);
        }

        PV.RPC("RPC_OverrideCurrentHealth",
            RpcTarget.Others,
            cardM.teamIndex, cardM.cardIndex,
            cardM.currentHealth);
    }

    /// <summary>
    /// Copies only the value; discard on defeat happens on the sending client.
    /// </summary>
    [PunRPC]
    private void RPC_OverrideCurrentHealth(int teamIndex, int cardIndex, float h)
    {
        if (!TryGetCardManager(teamIndex, cardIndex, out CardManager card)) return;
        card.currentHealth = h;
    }

    /// <summary>
    /// Removes an HP link on both cards and both clients and clears the lines; both cards keep
    /// their current health. Nothing happens when the card has no link.
    /// </summary>
    public void UnlinkHPLinkedGuardians(CardManager card)
    {
        if (card.HPLinkedGuardian == null) return;

        CardManager linkedCard = card.HPLinkedGuardian;

        // Clear Local Reference
        card.HPLinkedGuardian = null;
        linkedCard.HPLinkedGuardian = null;

        PV.RPC("RPC_UnlinkHPLinkedGuardians", RpcTarget.Others,
            card.teamIndex, card.cardIndex,
            linkedCard.teamIndex, linkedCard.cardIndex);

        // Remove the link line visual
        card.ClearHPLinkLine();
        linkedCard.ClearHPLinkLine();
    }

    /// <summary>
    /// Both cards must resolve, or nothing is unlinked on this client.
    /// </summary>
    [PunRPC]
    private void RPC_UnlinkHPLinkedGuardians(int teamA, int cardA, int teamB, int cardB)
    {
        if (!TryGetCardManager(teamA, cardA, out CardManager a)) return;
        if (!TryGetCardManager(teamB, cardB, out CardManager b)) return;

        // Clear Local Reference
        a.HPLinkedGuardian = null;
        b.HPLinkedGuardian = null;

        // Remove the link line visual
        a.ClearHPLinkLine();
        b.ClearHPLinkLine();
    }

    /// <summary>
    /// Picks the own or opponent label list by comparing the team with the local team, then writes
    /// each structure's health. Structures beyond the number of labels are skipped.
    /// </summary>
    public void UpdateStructureHealthUI(Team team)
    {
        List<TextMeshProUGUI> structureTexts = (team == allTeams[ownTeamIndex])
            ? ownStructureHealthTexts
            : oppoStructureHealthTexts;

        // Assume team.structures order corresponds to structureTexts order
        for (int i = 0; i < team.structures.Count; i++)
        {
            if (i < structureTexts.Count)
            {
                structureTexts[i].text = $"{team.structures[i].currentHealth} HP";
            }
        }
    }

    /// <summary>
    /// Applies a structure's health from the other client and refreshes that team's labels; bad
    /// indices are ignored.
    /// </summary>
    [PunRPC]
    private void RPC_SyncStructureHealth(int teamIndex, int structureIndex, int health)
    {
        if (!IsValidTeamIndex(teamIndex)) return;
        if (structureIndex < 0 || structureIndex >= allTeams[teamIndex].structures.Count) return;

        // Apply locally
        allTeams[teamIndex].structures[structureIndex].currentHealth = health;

        // Update UI
        UpdateStructureHealthUI(allTeams[teamIndex]);
    }

    /// <summary>
    /// Sends only; the caller is expected to have already changed the value locally.
    /// </summary>
    public void SyncStructureHealth(int teamIndex, int structureIndex, int health)
    {
        PV.RPC("RPC_SyncStructureHealth", RpcTarget.Others, teamIndex, structureIndex, health);
    }

    /// <summary>
    /// Sets a currency to a fixed amount, clamped to 0..10 (12 becomes 10), and sends the clamped
    /// value by enum name.
    /// </summary>
    private void SetTeamPoint(int teamIndex, CurrencyName cn, int am)
    {
        CurrencyAmount cur = allTeams[teamIndex].points.Find(x => x.name == cn);

        if (cur != null)
        {
            cur.amount = Mathf.Clamp(am, 0, 10);

            PV.RPC("RPC_SyncTeamPoint", RpcTarget.Others, teamIndex, cn.ToString(), cur.amount);
        }
        else
        {
            Debug.LogError($"Currency {cn} not found for team {teamIndex}");
        }
    }

    /// <summary>
    /// Adds to a currency and clamps to 0..10, so 9 + 3 gives 10.
    /// </summary>
    public void AddTeamPoint(int teamIndex, CurrencyName cn, int am)
    {
        CurrencyAmount cur = allTeams[teamIndex].points.Find(x => x.name == cn);

        if (cur != null)
        {
            cur.amount = Mathf.Clamp(cur.amount + am, 0, 10);

            PV.RPC("RPC_SyncTeamPoint", RpcTarget.Others, teamIndex, cn.ToString(), cur.amount);
        }
        else
        {
            Debug.LogError($"Currency {cn} not found for team {teamIndex}");
        }
    }

    /// <summary>
    /// Subtracts and clamps at 0, so 2 - 5 gives 0.
    /// </summary>
    public void DeductTeamPoint(int teamIndex, CurrencyName cn, int am)
    {
        CurrencyAmount cur = allTeams[teamIndex].points.Find(x => x.name == cn);

        if (cur != null)
        {
            cur.amount = Mathf.Clamp(cur.amount - am, 0, 10);

            PV.RPC("RPC_SyncTeamPoint", RpcTarget.Others, teamIndex, cn.ToString(), cur.amount);
        }
        else
        {
            Debug.LogError($"Currency {cn} not found for team {teamIndex}");
        }
    }

    /// <summary>
    /// Parses the enum name back. The receiver stores the amount as sent, since the sender already
    /// clamped it.
    /// </summary>
    [PunRPC]
    private void RPC_SyncTeamPoint(int teamIndex, string cn, int am)
    {
        if (!IsValidTeamIndex(teamIndex)) return;

        if (Enum.TryParse(cn, out CurrencyName currencyEnum))
        {
            CurrencyAmount cur = allTeams[teamIndex].points.Find(x => x.name == currencyEnum);
            if (cur != null) cur.amount = am;
        }
        else
        {
            Debug.LogError("Invalid CurrencyName received: " + cn);
        }
    }

    /// <summary>
    /// True when the amount is at least am, so 3 against a cost of 3 passes. A missing currency
    /// counts as not enough.
    /// </summary>
    public bool HasTeamEnoughPoint(int teamIndex, CurrencyName cn, int am)
    {
        CurrencyAmount cur = allTeams[teamIndex].points.Find(x => x.name == cn);
        if (cur != null)
            return !(cur.amount < am);
        else return false;
    }

    /// <summary>
    /// A team loses when its structure at index 1 reaches 0 health. Teams are checked in list order
    /// and the first match ends the game, so if both fall together team 0 loses; the result is
    /// shown locally and sent to the other client.
    /// </summary>
    public void CheckForWinCondition()
    {
        foreach (var team in allTeams)
        {
            bool mainStructureDestroyed = team.structures[1].currentHealth <= 0;

            if (mainStructureDestroyed)
            {
                Debug.Log($"{team.name} has lost!");
                EndGame(team);
                PV.RPC("RPC_EndGame", RpcTarget.Others, allTeams.IndexOf(team));
                return;
            }
        }
    }

    /// <summary>
    /// With two teams, the team that is not the loser wins; each client shows WINNER or LOST from
    /// its own seat.
    /// </summary>
    private void EndGame(Team losingTeam)
    {
        gameOverUI.SetActive(true);

        Team winningTeam = allTeams.Find(team => team != losingTeam);

        if (allTeams.IndexOf(winningTeam) == ownTeamIndex)
        {
            gameOverResultText.text = "WINNER";
        }
        else
        {
            gameOverResultText.text = "LOST";
        }

        DisableGameplay();
    }

    private void DisableGameplay()
    {
        // No team has the turn any more, so Update keeps the button hidden and the timer ends no turn.
        currentTurnTeamIndex = -1;
        endTurnButton.SetActive(false);

        foreach (var team in allTeams)
        {
            foreach (var card in team.cardManagers)
            {
                // Turns off every CardManager component of both teams.
                card.enabled = false;
            }
        }
    }

    /// <summary>
    /// Shows the same result on this client, from the loser's index.
    /// </summary>
    [PunRPC]
    private void RPC_EndGame(int losingTeamIndex)
    {
        if (!IsValidTeamIndex(losingTeamIndex)) return;
        Team losingTeam = allTeams[losingTeamIndex];
        EndGame(losingTeam);
    }

    /// <summary>
    /// Leaves the room and loads scene 1 once Photon reports the client is out of the room.
    /// </summary>
    public void DisconnectFromGame()
    {
        StartCoroutine(DisconnectThread());
    }

    private IEnumerator DisconnectThread()
    {
        // The scene change waits for InRoom to turn false, so it never loads while still in the
        // room.
        PhotonNetwork.LeaveRoom(true);
        yield return new WaitUntil(() => !PhotonNetwork.InRoom);
        SceneManager.LoadScene(1);
    }

    #region Photon-Events
    /// <summary>
    /// The PhotonView's owner writes the turn and round indices and other clients overwrite theirs;
    /// both sides must read in the same order they were written.
    /// </summary>
    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.IsWriting)
        {
            stream.SendNext(currentTurnTeamIndex);
            stream.SendNext(roundIndex);
        }
        else
        {
            currentTurnTeamIndex = (int)stream.ReceiveNext();
            roundIndex = (int)stream.ReceiveNext();
        }
    }

    /// <summary>
    /// Sends only the coin result so the other client can show it; game effects stay on the sender.
    /// </summary>
    public void SyncCardFlipCoin(int teamIndex, int cardIndex, bool isHead)
    {
        PV.RPC("RPC_SyncCardFlipCoin", RpcTarget.Others, teamIndex, cardIndex, isHead);
    }

    [PunRPC]
    private void RPC_SyncCardFlipCoin(int teamIndex, int cardIndex, bool isHead)
    {
        if (!TryGetCardManager(teamIndex, cardIndex, out CardManager card)) return;
        card.FlipCoinVisualOnly(isHead);
    }

    /// <summary>
    /// Sends the first die's value for display on the other client.
    /// </summary>
    public void SyncRollDice_1(int teamIndex, int cardIndex, int dice1Num)
    {
        PV.RPC("RPC_SyncRollDice_1", RpcTarget.Others, teamIndex, cardIndex, dice1Num);
    }

    [PunRPC]
    private void RPC_SyncRollDice_1(int teamIndex, int cardIndex, int dice1Num)
    {
        if (!TryGetCardManager(teamIndex, cardIndex, out CardManager card)) return;
        card.RollDice1VisualOnly(dice1Num);
    }

    /// <summary>
    /// Sends the second die's value for display on the other client.
    /// </summary>
    public void SyncRollDice_2(int teamIndex, int cardIndex, int dice2Num)
    {
        PV.RPC("RPC_SyncRollDice_2", RpcTarget.Others, teamIndex, cardIndex, dice2Num);
    }

    [PunRPC]
    private void RPC_SyncRollDice_2(int teamIndex, int cardIndex, int dice2Num)
    {
        if (!TryGetCardManager(teamIndex, cardIndex, out CardManager card)) return;
        card.RollDice2VisualOnly(dice2Num);
    }    
    #endregion

    #region Utils
    /// <summary>
    /// False whenever currentTurnTeamIndex is -1, which is before the first turn and after game
    /// over.
    /// </summary>
    public bool IsLocalPlayerTurn()
    {
        return currentTurnTeamIndex == ownTeamIndex;
    }

    /// <summary>
    /// Shared bounds check for every incoming team index.
    /// </summary>
    private bool IsValidTeamIndex(int teamIndex)
    {
        return teamIndex >= 0 && teamIndex < allTeams.Count;
    }

    /// <summary>
    /// Every card-addressed RPC resolves its card here. An index out of range, or a destroyed
    /// entry, returns false and the RPC is dropped.
    /// </summary>
    private bool TryGetCardManager(int teamIndex, int cardIndex, out CardManager card)
    {
        card = null;
        if (!IsValidTeamIndex(teamIndex)) return false;
        List<CardManager> cards = allTeams[teamIndex].cardManagers;
        if (cardIndex < 0 || cardIndex >= cards.Count) return false;
        card = cards[cardIndex];
        return card != null;
    }

    /// <summary>
    /// Returns the first empty hand slot in slots-list order, or null when the hand is full.
    /// </summary>
    public SlotManager GetFirstEmptyHandSlot(int teamIndex)
    {
        List<SlotManager> handSlots = allTeams[teamIndex].slots
            .Where(slot => slot.slotType == BoardSlotType.Hand)
            .ToList();

        foreach (var slot in handSlots)
        {
            if (slot.inSlotCards.Count == 0)
                return slot;
        }

        return null;
    }

    /// <summary>
    /// Returns the first Guardian found on a Board slot of that lane, or null.
    /// </summary>
    public CardManager GetGuardianInLane(int teamIndex, int lane)
    {
        foreach (SlotManager boardSlot in allTeams[teamIndex].slots)
        {
            if (boardSlot.slotType == BoardSlotType.Board && boardSlot.lane == lane)
            {
                foreach (var card in boardSlot.inSlotCards)
                {
                    if (card.card.type == CardType.Guardian)
                        return card;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the slot in that lane that accepts Equipment, whatever its slotType.
    /// </summary>
    public SlotManager GetEquipmentSlotInLane(int teamIndex, int lane)
    {
        return allTeams[teamIndex].slots.Find(slot => slot.lane == lane && slot.dropCardTypes.Contains(CardType.Equipment));
    }

    /// <summary>
    /// True if any card on the team's Board slots reports HasPresenceOfTheEmperor.
    /// </summary>
    public bool IsPresenceOfTheEmperorActiveForTeam(int teamIndex)
    {
        return allTeams[teamIndex].slots
            .Where(slot => slot.slotType == BoardSlotType.Board)
            .SelectMany(slot => slot.inSlotCards)
            .Any(card => card.HasPresenceOfTheEmperor());
    }

    /// <summary>
    /// A null teamIndex searches both teams; otherwise only the given team. Only Board slots are
    /// searched.
    /// </summary>
    public List<CardManager> GetAllGuardiansOnBoard(int? teamIndex = null)
    {
        List<Team> teams = teamIndex != null
            ? new List<Team> { allTeams[teamIndex.Value] }
            : allTeams;

        return teams
            .SelectMany(team => team.slots)
            .Where(slot => slot.slotType == BoardSlotType.Board)
            .SelectMany(slot => slot.inSlotCards)
            .Where(card => card.card.type == CardType.Guardian)
            .ToList();
    }

    /// <summary>
    /// Same search as GetAllGuardiansOnBoard, but for Field cards.
    /// </summary>
    public List<CardManager> GetAllFieldCardsOnBoard(int? teamIndex = null)
    {
        List<Team> teams = teamIndex != null
            ? new List<Team> { allTeams[teamIndex.Value] }
            : allTeams;

        return teams
            .SelectMany(team => team.slots)
            .Where(slot => slot.slotType == BoardSlotType.Board)
            .SelectMany(slot => slot.inSlotCards)
            .Where(card => card.card.type == CardType.Field)
            .ToList();
    }

    /// <summary>
    /// Counts played cards of every team that list the class; cards without classes are skipped.
    /// </summary>
    public int GetTotalPlayedClassCount(GuardianClass targetClass)
    {
        int count = 0;

        // Count the cards with target class in playedCardsPerTeam dictionary
        foreach (var team in playedCardsPerTeam)
        {
            count += team.Value.Where(c => c.guardianClasses != null && c.guardianClasses.Contains(targetClass)).Count();
        }

        return count;
    }

    /// <summary>
    /// Halves the DZ cost and rounds up when the team has Rythguard Citadel: 5 becomes 3, 1 stays
    /// 1.
    /// </summary>
    public int GetModifiedDzCost(int baseCost, int teamIndex)
    {
        int modifiedCost = baseCost;

        if (IsRythguardCitadelActiveForTeam(teamIndex))
        {
            modifiedCost = Mathf.CeilToInt(modifiedCost * 0.5f);
        }

        return modifiedCost;
    }

    /// <summary>
    /// Counts Field cards in both teams' discard trackers and returns as soon as it finds two.
    /// </summary>
    public bool HaveTwoFieldCardsExpiredInMatch()
    {
        int count = 0;

        foreach (var team in discardedCardsPerTeam.Values)
        {
            foreach (var card in team)
            {
                if (card.type == CardType.Field)
                {
                    count++;
                    if (count >= 2) return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// While true, the turn timer pauses and EndTurn is refused.
    /// </summary>
    public void BlockTurnPlayerActions(bool value)
    {
        isActionBlocked = value;
    }

    /// <summary>
    /// Shows a message and restarts the hide timer, so the latest message always stays for a full 4
    /// seconds.
    /// </summary>
    public void ShowGameplayMessage(string message)
    {
        if (gameplayMessageRoutine != null)
        {
            StopCoroutine(gameplayMessageRoutine);
        }

        gameplayMessageText.text = message;
        gameplayMessageRoutine = StartCoroutine(HideGameplayMessageAfterDelay());
    }

    /// <summary>
    /// Clearing the routine reference lets the next message know no hide is pending.
    /// </summary>
    private IEnumerator HideGameplayMessageAfterDelay()
    {
        yield return new WaitForSeconds(4f);
        gameplayMessageText.text = "";
        gameplayMessageRoutine = null;
    }
    #endregion

    #region Card Activation Choice System
    /// <summary>
    /// Shows a choice either on this client or on the target team's client. Choices are joined with
    /// '|', so a label containing '|' would arrive as two choices.
    /// </summary>
    public void SyncChoiceSelectionToPlayer(int teamIndex, List<string> choices, string title)
    {
        selectedChoice = -1; // Reset before showing UI

        if (teamIndex == ownTeamIndex)
        {
            // Local player shows UI first
            ShowChoiceSelectionButtons(choices, title);
        }
        else
        {
            // Send RPC to opponent to show UI
            string choicesString = string.Join("|", choices);
            PV.RPC("RPC_ShowChoiceSelection", RpcTarget.Others, teamIndex, choicesString, title);
        }
    }

    /// <summary>
    /// Opens the panel, sets the title and labels one button per choice, hiding the rest. Choices
    /// beyond the button count are not shown.
    /// </summary>
    public void ShowChoiceSelectionButtons(List<string> choices, string title)
    {
        selectedChoice = -1; // Reset choice

        if (choiceSelectUI != null)
            choiceSelectUI.SetActive(true);

        if (choiceSelectTitleText != null)
            choiceSelectTitleText.text = title;

        // Show buttons and set labels
        for (int i = 0; i < choiceSelectionButtons.Count; i++)
        {
            if (i < choices.Count)
            {
                choiceSelectionButtons[i].gameObject.SetActive(true);
                // The button's first child holds its label.
                choiceSelectionButtons[i].transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = choices[i];
            }
            else
            {
                choiceSelectionButtons[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Sent to Others, but only the client whose team matches shows the panel.
    /// </summary>
    [PunRPC]
    public void RPC_ShowChoiceSelection(int teamIndex, string choicesString, string title)
    {
        if (teamIndex != ownTeamIndex) return; // Only show to target player

        var choices = choicesString.Split('|').ToList();
        ShowChoiceSelectionButtons(choices, title); // Show UI locally
    }

    /// <summary>
    /// Closes the panel and stores the picked index on both clients, so whichever side is waiting
    /// sees the same selectedChoice.
    /// </summary>
    public void SelectChoice(int index)
    {
        // Manage UI
        foreach (var button in choiceSelectionButtons)
            button.gameObject.SetActive(false);

        if (choiceSelectUI != null)
            choiceSelectUI.SetActive(false);

        // Set choice
        selectedChoice = index;

        // Sync
        PV.RPC("RPC_ReceiveChoiceResult", RpcTarget.Others, index);
    }

    [PunRPC]
    public void RPC_ReceiveChoiceResult(int result)
    {
        selectedChoice = result;
    }
    #endregion

    #region Card Ability Utils
    /// <summary>
    /// True when any Field card on either team's board has a GuardianAcademyBuff passive.
    /// </summary>
    public bool IsGuardianAcademyActive()
    {
        var fieldCards = GetAllFieldCardsOnBoard();
        foreach (var card in fieldCards)
        {
            if (card.card.passiveAbilities != null)
            {
                foreach (var passive in card.card.passiveAbilities)
                {
                    if (passive is GuardianAcademyBuff)
                        return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Same search for a HotSpringsAbility passive; RPC_OnNewTurn uses it for start-of-turn
    /// healing.
    /// </summary>
    public bool IsHotSpringsActive()
    {
        var fieldCards = GetAllFieldCardsOnBoard();
        foreach (var card in fieldCards)
        {
            if (card.card.passiveAbilities != null)
            {
                foreach (var passive in card.card.passiveAbilities)
                {
                    if (passive is HotSpringsAbility)
                        return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Same search for a SaltMinesAbility passive on either board.
    /// </summary>
    public bool IsSaltMinesActiveAnywhere()
    {
        var fieldCards = GetAllFieldCardsOnBoard();
        foreach (var card in fieldCards)
        {
            if (card.card.passiveAbilities != null)
            {
                foreach (var passive in card.card.passiveAbilities)
                {
                    if (passive is SaltMinesAbility)
                        return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Same search for DukesBastionAbility; ResolveBasicAttack uses it to burn defenders.
    /// </summary>
    public bool IsDukesBastionActiveAnywhere()
    {
        var fieldCards = GetAllFieldCardsOnBoard();
        foreach (var card in fieldCards)
        {
            if (card.card.passiveAbilities != null)
            {
                foreach (var passive in card.card.passiveAbilities)
                {
                    if (passive is DukesBastionAbility)
                        return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Unlike the searches above, this checks one team and only the first card of its first
    /// occupied Field slot; an invalid index returns false.
    /// </summary>
    public bool IsRythguardCitadelActiveForTeam(int teamIndex)
    {
        if (teamIndex < 0 || teamIndex >= allTeams.Count) return false;

        SlotManager fieldSlot = allTeams[teamIndex].slots.Find(s =>
            s.slotType == BoardSlotType.Board &&
            s.dropCardTypes.Contains(CardType.Field) &&
            s.inSlotCards.Count > 0);

        if (fieldSlot == null) return false;

        var fieldCard = fieldSlot.inSlotCards[0];
        if (fieldCard.card.passiveAbilities == null) return false;

        foreach (var passive in fieldCard.card.passiveAbilities)
        {
            if (passive is RythguardCitadelAbility)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Same search for a LoremastersRefugeAbility passive on either board.
    /// </summary>
    public bool IsLoremastersRefugeActiveAnywhere()
    {
        var fieldCards = GetAllFieldCardsOnBoard();
        foreach (var card in fieldCards)
        {
            if (card.card.passiveAbilities != null)
            {
                foreach (var passive in card.card.passiveAbilities)
                {
                    if (passive is LoremastersRefugeAbility)
                        return true;
                }
            }
        }
        return false;
    }
    #endregion

    /// <summary>
    /// Records a played card and sends its name buffered, so the other client's tracker receives
    /// every entry even if it arrives late.
    /// </summary>
    public void AddCardIDToPlayedCardsTracker(int teamIndex, CardID card)
    {
        playedCardsPerTeam[teamIndex].Add(card);

        // Calling For Others
        PV.RPC("RPC_SyncPlayedCardsTracker", RpcTarget.OthersBuffered, teamIndex, card.name);
    }

    /// <summary>
    /// Rebuilds the CardID from its name; an unknown team key is ignored.
    /// </summary>
    [PunRPC]
    private void RPC_SyncPlayedCardsTracker(int teamIndex, string cardName)
    {
        // Find CardID in json and put to played cards list
        if (!playedCardsPerTeam.TryGetValue(teamIndex, out List<CardID> playedCards)) return;
        playedCards.Add(Ixdeto.GetCardID(cardName));
    }

    /// <summary>
    /// Records a discarded card and sends it buffered to the other client.
    /// </summary>
    public void AddCardIDToDiscardedCardsTracker(int teamIndex, CardID card)
    {
        discardedCardsPerTeam[teamIndex].Add(card);

        // Calling For Others
        PV.RPC("RPC_SyncDiscardedCardsTracker", RpcTarget.OthersBuffered, teamIndex, card.name);
    }

    /// <summary>
    /// Adds the named card to this client's discard tracker; an unknown team key is ignored.
    /// </summary>
    [PunRPC]
    private void RPC_SyncDiscardedCardsTracker(int teamIndex, string cardName)
    {
        // Find CardID in json and put to discarded cards list
        if (!discardedCardsPerTeam.TryGetValue(teamIndex, out List<CardID> discardedCards)) return;
        discardedCards.Add(Ixdeto.GetCardID(cardName));
    }
}
