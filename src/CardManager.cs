/*
 * Runs one card in a two-team networked match. It holds the card's live stats, statuses and links
 * to other cards, moves the card between board slots, and turns mouse input into placing,
 * attacking, swapping lanes and using abilities. Update runs every frame: it eases the card toward
 * its target slot, passes pointer movement to the drag or attack line, and detects short taps that
 * open the card viewer. Rule checks, point costs and damage go through GameManager.instance, and
 * slot moves, statuses, dice and coins are passed on through its Sync calls keyed by teamIndex and
 * cardIndex. SetCard must run before anything else reads card, teamIndex or cardIndex. Passive and
 * equipment abilities fire on summon, turn and round starts, status breaks, and equip or unequip.
 */
using Photon.Pun;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One component per card object. Awake and Update use attackLine, cardCanvas and healthText
/// without null checks, and MoveToSlot needs a Collider on the same object.
/// </summary>
public class CardManager : MonoBehaviour
{
    // Card ID
    public CardID card;

    // Front image
    public SpriteRenderer frontImage;

    // Player & Team Index
    public PlayerManager player;
    /// <summary>
    /// Index into GameManager.instance.allTeams. The opponent is computed as 1 - teamIndex, which
    /// only gives a valid team for 0 and 1.
    /// </summary>
    public int teamIndex;
    /// <summary>
    /// Together with teamIndex, this identifies the card in every Sync call made to GameManager.
    /// </summary>
    public int cardIndex;
    /// <summary>
    /// Copied from the slot type in MoveToSlot. OnMouseDown reads it to choose between dragging
    /// (Hand) and drawing an attack line (Board), and the lane swap requires the partner to be on
    /// Board.
    /// </summary>
    public FirestormIDSystem.BoardSlotType boardPos;
    /// <summary>
    /// Set by ShowFace and HideFace. Update only starts and ends taps while it is true, so a
    /// face-down card never opens the card viewer.
    /// </summary>
    public bool faceShown;
    /// <summary>
    /// The slot whose inSlotCards list holds this card. IsTargetInRange reads its lane, so it must
    /// be set before any attack or range check.
    /// </summary>
    public SlotManager currentSlot;

    // Movement & Placement
    public Transform target;
    /// <summary>
    /// True from StartDragging until the mouse button is released. While it or isAttacking is true,
    /// Update feeds the pointer to HandleDrag and the release to HandleRelease.
    /// </summary>
    private bool isDragging = false;
    /// <summary>
    /// moveSpeed scales the Lerp fraction each frame. At 10 and 60 fps, each frame covers about
    /// 10/60, roughly 17%, of the remaining distance to the slot.
    /// </summary>
    public float moveSpeed = 10f, scaleSpeed = 10f;

    // Card Statuses
    public List<FirestormIDSystem.CardStatus> statuses = new List<FirestormIDSystem.CardStatus>();

    // Attack Line
    private bool isAttacking = false;
    /// <summary>
    /// Point 0 is fixed at the card's position when StartAttack runs, and point 1 follows the
    /// pointer in HandleDrag. The line is hidden in Awake and on every release.
    /// </summary>
    public LineRenderer attackLine;

    // Card Canvas
    public GameObject cardCanvas;
    public TextMeshProUGUI healthText;

    // Status Icons
    public GameObject shieldIcon, exhaustedIcon, stealthIcon, furyIcon, poisonIcon, confusionIcon, paralyzedIcon, burnedIcon;
    /// <summary>
    /// Shows the number of Exhausted stacks only when there are two or more. RefreshStatusIcons
    /// leaves it blank for a single stack.
    /// </summary>
    public TextMeshProUGUI exhaustedStackAmount;
    public TextMeshProUGUI burnedStackAmount;

    // Effects
    [Header("Effects")]
    public ParticleSystem damageEffect;
    public ParticleSystem healEffect;
    public ParticleSystem buffEffect;
    public ParticleSystem debuffEffect;

    // Special Ability Visual Indicator
    public GameObject specialAbilityVisual;

    // Wind Walk Countdown Effects
    public ParticleSystem windWalkLevel1Effect;  // Normal stealth
    public ParticleSystem windWalkLevel2Effect;  // Wind Walk tier 2
    /// <summary>
    /// Chosen in SelectAttackOrAbility. On release, -1 runs TryAttack and any other value runs
    /// TryUseAbility with currentAbility.
    /// </summary>
    private int selectedAbilityIndex = -1; // -1: attack, 0+: ability index
    /// <summary>
    /// Set to card.duration when an Effect card is placed with a positive duration.
    /// IsEffectCardActive treats only values above 0 as active.
    /// </summary>
    public int effectTurnsRemaining = -1; // -1 = not an Effect card or not played yet
    /// <summary>
    /// Set to card.duration when a Field card is placed with a positive duration. IsFieldCardActive
    /// treats only values above 0 as active.
    /// </summary>
    public int fieldTurnsRemaining = -1; // -1 = not played yet

    // HP Link state
    public GameObject HPLinkEffect;

    // Tap Detection
    [Header("Tap Input")]
    private float tapStartTime;
    /// <summary>
    /// Also compared in HandleDrag: once the pointer moves more than tapDistanceThreshold pixels
    /// from here, the press no longer counts as a tap.
    /// </summary>
    private Vector2 tapStartPosition;
    private bool isTapHeld = false;

    // Tap Detection Config
    private const float tapDurationThreshold = 0.2f;
    /// <summary>
    /// A tap must end within 0.2 seconds and within 10 screen pixels of where it started. Otherwise
    /// OnTapEnd ignores it.
    /// </summary>
    private const float tapDistanceThreshold = 10f;

    // Gameplay Values
    [Header("Gameplay Values")]
    public float currentHealth;
    /// <summary>
    /// Starts at card.attack in SetCard. At 0 or below, this card cannot choose any attack target
    /// in TryAttack, and ApplyDreamersRealmBuffIfPresent uses the same test to decide whether to
    /// buff.
    /// </summary>
    public float currentAttack;
    /// <summary>
    /// Remaining special-ability uses, counted only for Equipment whose card.use is above 0. Each
    /// activation subtracts one, and at exactly 0 the card goes to the discard pile.
    /// </summary>
    public int currentUse;

    // Status Update Values
    [Header("Status Update Values")]
    public int furyAttackCounter = 0;
    /// <summary>
    /// Counts own turn starts while Paralyzed. ResolveStartOfTurn_OwnPlayer lifts the status when
    /// the count reaches 5.
    /// </summary>
    public int paralyzedRounds = 0;
    public int runeDeckTurnSkipper = 0;
    /// <summary>
    /// While either Wind Walk flag is true, IsTargetInRange accepts any lane. The structure flag
    /// also makes IsThereOpponentGuardianInThisLane report no blocker. Both flags are cleared at
    /// every turn start.
    /// </summary>
    public bool windwalkAllowGuardianTarget = false;
    public bool windwalkAllowStructureTarget = false;
    // On a Dreamers Realm card: the guardians it buffed, which lose the buff when it is discarded.
    public List<CardManager> dreamersRealmBuffedGuardians = new List<CardManager>();

    // Card Linking
    [Header("Card Linking")]
    public CardManager linkedGuardianOfEquipment;
    /// <summary>
    /// Together with linkedGuardianOfEquipment, this forms a two-way Guardian–Equipment link. Both
    /// sides are set when either card is placed in the lane, and Unequip clears them.
    /// HasEquipmentActiveAbility looks through this field.
    /// </summary>
    public CardManager linkedEquipmentOfGuardian;
    /// <summary>
    /// The base card.health of this Guardian is added to GetMaxHealth. UpdateHPLinkLine draws a
    /// line to it.
    /// </summary>
    public CardManager HPLinkedGuardian;
    public LineRenderer HPLinkLine;

    // Ability Handling
    private CardAbilityBase currentAbility = null;

    // Custom Action
    [Header("Custom Actions")]
    public int currentDiceNumber = 1;
    public Image diceImage;
    public Animator diceAnim;
    /// <summary>
    /// The second die of RollDoubleDiceCoroutine. Like currentDiceNumber, it holds a value from 1
    /// to 6 and is meant to be read after yielding on the roll coroutine.
    /// </summary>
    public int currentDiceNumber_2 = 1;
    public Image diceImage_2;
    public Animator diceAnim_2;
    /// <summary>
    /// Result of the last FlipCoin: true for head, false for tail.
    /// </summary>
    public bool currentCoinIsHead = false;
    public Image coinImage;
    public Animator coinAnim;

    /// <summary>
    /// The attack line and the card canvas stay hidden until an attack starts or a slot with
    /// allCardShowFace reveals the card.
    /// </summary>
    void Awake()
    {
        attackLine.enabled = false;  // Hide attack line initially
        cardCanvas.SetActive(false); // Hide card canvas initially
    }

    /// <summary>
    /// Gives the card its identity and base stats, and marks it as in the Deck. It does not call
    /// MoveToSlot, so no slot list changes and currentSlot is left untouched.
    /// </summary>
    public void SetCard(CardID c, PlayerManager p, int ti, int ci)
    {
        card = c;
        transform.name = card.name;
        frontImage.sprite = c.mainImage;
        player = p;
        teamIndex = ti;
        cardIndex = ci;

        currentHealth = c.health;
        currentAttack = c.attack;
        currentUse = c.use;

        boardPos = FirestormIDSystem.BoardSlotType.Deck;
    }

    /// <summary>
    /// Walks statuses from the end because RemoveStatus deletes entries. Every removed entry fires
    /// OnStatusBreak passives and a status sync before GameManager restores the stats from card.
    /// </summary>
    public void ResetStatsToBase()
    {
        // Each stack is removed one at a time. For example, two Burned entries produce two
        // removals and two OnStatusBreak triggers.
        for (int i = statuses.Count - 1; i >= 0; i--)
        {
            RemoveStatus(statuses[i]);
        }
        GameManager.instance.ForceResetStats(this, card);
    }

    void Update()
    {
        // target is non-null only while the card is travelling to a slot. Clearing it on arrival
        // stops Update from overwriting the position, so dragging can move the card freely.
        if (target)
        {
            // Move towards the correct position in the slot
            transform.position = Vector3.Lerp(transform.position, target.position, Time.deltaTime * moveSpeed);

            // Check if the card is close enough to its target before applying height
            if (Vector3.Distance(transform.position, target.position) < 0.1f)
            {
                // The card snaps once it is within 0.1 units: it is placed at the slot position,
                // raised by the slot's cardHeight.
                Vector3 adjustedPosition = target.position + (Vector3.up * (currentSlot.cardHeight));

                // MoveToSlot has already added this card to inSlotCards. So the first discarded
                // card sits 0.1 higher and the third sits 0.3 higher, building a visible stack.
                if (currentSlot.slotType == FirestormIDSystem.BoardSlotType.Discard)
                {
                    // Stack cards in discard pile with a small vertical offset
                    float stackOffset = (currentSlot.inSlotCards.Count) * 0.1f;
                    adjustedPosition += Vector3.up * stackOffset;
                }

                transform.position = adjustedPosition;
                target = null;
            }
        }

        // Handle Dragging & Attack
        if (isDragging || isAttacking)
        {
            // GetMouseButton stays true while the button is held. The else branch runs only on the
            // frame of release, which ends the drag or the attack.
            if (Input.GetMouseButton(0))
            {
                HandleDrag(Input.mousePosition);
            }
            else if (Input.GetMouseButtonUp(0))
            {
                HandleRelease();
            }
        }

        // Set Scale while in slots
        if (currentSlot != null)
        {
            // Only x and z take the slot's cardScale, because the card lies flat; y stays at 1.
            transform.localScale = new Vector3(currentSlot.cardScale, 1f, currentSlot.cardScale);
        }

        // Update Health UI
        if (cardCanvas.activeInHierarchy)
        {
            // Only Guardians show attack and health. Any other card type clears the text.
            if (card.type == FirestormIDSystem.CardType.Guardian)
            {
                healthText.text = $"{currentAttack} ATK | {currentHealth} HP";
            }
            else
            {
                healthText.text = "";
            }

            // Icons are redrawn every frame while the canvas is visible, in addition to the
            // redraws after each status change.
            RefreshStatusIcons();
        }
        
        // Select Card - Desktop
        if (Input.GetMouseButtonDown(0) && faceShown && !GameManager.instance.isActionBlocked)
        {
            // Update runs on every card, so each card raycasts in OnTapStart to make sure the
            // press landed on itself before it arms a tap.
            OnTapStart();
        }

        if (Input.GetMouseButtonUp(0) && faceShown && !GameManager.instance.isActionBlocked)
        {
            OnTapEnd();
        }
    }

    /// <summary>
    /// Unity calls this when the card's collider is clicked. It only starts a drag or an attack
    /// line for the local player's card on that player's turn; cards in the discard pile have their
    /// collider turned off.
    /// </summary>
    private void OnMouseDown()
    {
        if (GameManager.instance.isActionBlocked) return;

        Debug.Log("On Mouse Down");
        if (IsThisLocalPlayersCard() && GameManager.instance.IsLocalPlayerTurn())
        {
            if (boardPos == FirestormIDSystem.BoardSlotType.Hand)
            {
                StartDragging();
            }
            else if (boardPos == FirestormIDSystem.BoardSlotType.Board)
            {
                StartAttack();
            }
        }
    }

    private void OnTapStart()
    {
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        // Only the first collider along the ray counts. A card covered by another collider does
        // not start a tap.
        if (Physics.Raycast(ray, out RaycastHit hit) && hit.collider.gameObject == gameObject)
        {
            tapStartTime = Time.time;
            tapStartPosition = Input.mousePosition;
            isTapHeld = true;
        }
    }

    /// <summary>
    /// Example: releasing after 0.15 s, 6 px from the start, opens the card viewer. Releasing after
    /// 0.3 s, or after moving 12 px, only clears the tap.
    /// </summary>
    private void OnTapEnd()
    {
        if (isTapHeld)
        {
            float tapDuration = Time.time - tapStartTime;
            float tapDistance = Vector2.Distance(tapStartPosition, Input.mousePosition);

            if (tapDuration <= tapDurationThreshold && tapDistance <= tapDistanceThreshold)
            {
                CanvasCardViewer.instance.ShowCard(this.card, this, IsThisLocalPlayersCard());
            }

            isTapHeld = false;
        }
    }

    /// <summary>
    /// Maps touch phases onto the same drag and release handling that Update uses for the mouse.
    /// </summary>
    private void HandleTouch(Touch touch)
    {
        if (touch.phase == TouchPhase.Moved)
        {
            HandleDrag(touch.position);
        }
        else if (touch.phase == TouchPhase.Ended)
        {
            HandleRelease();
        }
    }

    /// <summary>
    /// Moves the dragged card, or the end of the attack line, to where the pointer ray meets a
    /// horizontal plane.
    /// </summary>
    private void HandleDrag(Vector3 screenPosition)
    {
        // Moving far enough cancels a pending tap, so a drag never also opens the card viewer on
        // release.
        if (Vector2.Distance(tapStartPosition, screenPosition) > tapDistanceThreshold)
        {
            isTapHeld = false;
        }
        Ray ray = Camera.main.ScreenPointToRay(screenPosition);
        // The plane lies at the card's current height, so a dragged card keeps its y position
        // while x and z follow the pointer.
        Plane plane = new Plane(Vector3.up, new Vector3(0, transform.position.y, 0));

        // Plane.Raycast returns false when the ray runs parallel to the plane or points away from
        // it. In that case nothing moves this frame.
        if (plane.Raycast(ray, out float distance))
        {
            Vector3 worldPosition = ray.GetPoint(distance);
            if (isDragging)
            {
                // Update position while dragging
                transform.position = new Vector3(worldPosition.x, transform.position.y, worldPosition.z);
            }
            else if (isAttacking)
            {
                attackLine.SetPosition(1, worldPosition);
            }
        }
    }

    /// <summary>
    /// Each flag is cleared before its handler runs, so the next frame's Update no longer routes
    /// input to this card.
    /// </summary>
    private void HandleRelease()
    {
        if (isDragging)
        {
            isDragging = false;
            TryPlaceCard();
        }
        else if (isAttacking)
        {
            isAttacking = false;
            attackLine.enabled = false;

            // The choice made in SelectAttackOrAbility decides the action. A basic attack needs no
            // prior selection because the default is -1.
            if (selectedAbilityIndex == -1)
                TryAttack();
            else
                TryUseAbility();
        }
    }

    /// <summary>
    /// Clearing target stops Update from pulling the card back toward its slot while it follows the
    /// pointer.
    /// </summary>
    public void StartDragging()
    {
        if (IsThisLocalPlayersCard() && GameManager.instance.IsLocalPlayerTurn())
        {
            Debug.Log("Start Dragging Card");
            isDragging = true;
            target = null;
        }
    }

    /// <summary>
    /// Resolves a drop, in this order: find the slot under the pointer, check the lane structure
    /// and the slot's accepted types, check play conditions, compute and pay the cost, replace any
    /// occupant, move the card, then run setup for its type. Any failure before payment returns the
    /// card to an empty hand slot with no charge.
    /// </summary>
    private void TryPlaceCard()
    {
        RaycastHit[] hits = Physics.RaycastAll(Camera.main.ScreenPointToRay(Input.mousePosition));
        SlotManager slotFound = null;

        foreach (RaycastHit hit in hits)
        {
            // The ray also hits the dragged card itself, which sits under the pointer, so its own
            // collider is skipped.
            if (hit.collider.gameObject != gameObject)
            {
                SlotManager slot = hit.collider.GetComponent<SlotManager>();
                if (slot != null)
                {
                    slotFound = slot;
                    break;
                }
            }
        }

        // Only slots owned by this card's team accept it. Dropping it on the opponent's side sends
        // it back to hand.
        if (slotFound != null && GameManager.instance.allTeams[teamIndex].slots.Contains(slotFound))
        {
            Debug.Log("Slot found to place");

            int targetLane = slotFound.lane;
            // Slots with lane -1 skip this check. For any other slot, lane indexes the team's
            // structures, and a destroyed structure closes its lane to new cards.
            if (targetLane > -1 && GameManager.instance.allTeams[teamIndex].structures[targetLane].currentHealth <= 0)
            {
                Debug.Log("Cannot place card: Structure in this lane is destroyed!");

                ResetToHand();
                return;
            }

            // The slot must be a Board slot that lists this card type in dropCardTypes. For
            // example, a Guardian dropped on a slot that only accepts Equipment returns to hand.
            if (slotFound.slotType == FirestormIDSystem.BoardSlotType.Board && slotFound.dropCardTypes.Count > 0 && slotFound.dropCardTypes.Contains(card.type))
            {
                // Door to Darkness condition check
                if (card.passiveAbilities.Any(a => a is DoorToDarknessAbility))
                {
                    if (GameManager.instance.GetTotalPlayedClassCount(FirestormIDSystem.GuardianClass.Sneak) < 3)
                    {
                        GameManager.instance.ShowGameplayMessage("3 Sneak cards have not fielded yet!");
                        ResetToHand();
                        return;
                    }
                }

                // Rythguard Citadel condition check
                if (card.passiveAbilities.Any(a => a is RythguardCitadelAbility))
                {
                    if (!GameManager.instance.HaveTwoFieldCardsExpiredInMatch())
                    {
                        GameManager.instance.ShowGameplayMessage("2 Field cards have not been Expired yet!");
                        ResetToHand();
                        return;
                    }
                }

                // Starts from the printed cost. DZ costs go through GameManager's modifier, and
                // Summon costs are lowered when any own Guardian carries Lord's Banner equipment.
                int modifiedCost = card.playCost.amount;

                if (card.playCost.name == FirestormIDSystem.CurrencyName.DZPoint)
                {
                    modifiedCost = GameManager.instance.GetModifiedDzCost(card.playCost.amount, teamIndex);
                }
                else if (card.playCost.name == FirestormIDSystem.CurrencyName.SummonPoint)
                {
                    // Only check for LordsBannerAbility
                    var banner = GameManager.instance.GetAllGuardiansOnBoard(teamIndex).Any(g => g.HasEquipmentActiveAbility<LordsBannerAbility>());
                    // With a banner, an Epic-or-higher Guardian costing 5 pays 3. Any other card
                    // costing 1 pays 0 after the clamp, so the cost never drops below zero.
                    if (banner)
                    {
                        if (card.rarity >= FirestormIDSystem.CardRarity.Epic && card.type == FirestormIDSystem.CardType.Guardian)
                        {
                            modifiedCost -= 2;
                        }
                        else
                        {
                            modifiedCost -= 1;
                        }

                        if (modifiedCost < 0)
                        {
                            modifiedCost = 0;
                        }
                    }
                }

                if (GameManager.instance.HasTeamEnoughPoint(teamIndex, card.playCost.name, modifiedCost))
                {
                    // Points are deducted before anything else changes. After this, no path sends
                    // the card back to hand.
                    GameManager.instance.DeductTeamPoint(teamIndex, card.playCost.name, modifiedCost);

                    // Handle existing card in slot
                    CardManager scurryCard = null;
                    // Only a full single-card slot replaces its occupant. A slot with a larger
                    // capacity simply takes the new card as an extra entry.
                    if (slotFound.maxInSlotCard == 1 && slotFound.inSlotCards.Count == slotFound.maxInSlotCard)
                    {
                        CardManager old = slotFound.inSlotCards[0];

                        // Trigger Unequip if replacing Equipment
                        if (old.card.type == FirestormIDSystem.CardType.Equipment)
                        {
                             // Unequip runs before the old card moves, so its OnUnequip abilities
                             // still see the Guardian link.
                             old.Unequip();
                        }

                        // Check if the incoming card has Scurry and the replaced card is a Guardian up to Epic
                        bool shouldScurry = (
                            HasActiveAbility<ScurryReturnToHandAbility>()
                        ) && (old.card.rarity <= FirestormIDSystem.CardRarity.Epic) && (old.card.type == FirestormIDSystem.CardType.Guardian);

                        // Scurry only saves Guardians up to Epic rarity. The saved card first
                        // loses its statuses and base stats are restored, then it is moved into
                        // the hand slot this card is leaving.
                        if (shouldScurry)
                        {
                            // Reset card stats & status when bouncing back to hand
                            old.ResetStatsToBase();
                            scurryCard = old; // Return Scurry to hand instead of discarding
                        }
                        else
                        {
                            // Normal discard
                            SlotManager discard = GameManager.instance.allTeams[teamIndex].slots.Find(x => x.slotType == FirestormIDSystem.BoardSlotType.Discard);
                            old.MoveToSlot(discard, true);
                            Debug.Log($"Auto-discarded {old.card.name} from full slot.");
                        }
                    }

                    // Move this card onto the board
                    SlotManager startingSlot = currentSlot;
                    // startingSlot holds the hand slot from before this move, so the bounced
                    // Scurry card can take that slot, which has just been vacated.
                    MoveToSlot(slotFound, true);

                    // Return Scurry card to hand if it exists
                    if (scurryCard != null)
                    {
                        scurryCard.MoveToSlot(startingSlot, true);
                        GameManager.instance.ShowGameplayMessage($"Scurry: {scurryCard.card.name} returned to hand instead of being discarded.");
                    }

                    // Recorded after the move, so counts such as GetTotalPlayedClassCount include
                    // this card from now on.
                    GameManager.instance.AddCardIDToPlayedCardsTracker(teamIndex, card);

                    if (card.type == FirestormIDSystem.CardType.Guardian)
                    {
                        // Check existing Equipment in slot to link to new Guardian
                        SlotManager equipSlot = GameManager.instance.GetEquipmentSlotInLane(teamIndex, slotFound.lane);
                        // Equipment already lying in the lane gets linked to the new Guardian on
                        // both sides, the link is synced, and its OnEquip abilities fire.
                        if (equipSlot != null && equipSlot.inSlotCards.Count > 0)
                        {
                            CardManager existingEquip = equipSlot.inSlotCards[0];
                            if (existingEquip.card.type == FirestormIDSystem.CardType.Equipment)
                            {
                                linkedEquipmentOfGuardian = existingEquip;
                                existingEquip.linkedGuardianOfEquipment = this;
                                GameManager.instance.SyncEquipmentLink(this, existingEquip);

                                existingEquip.TriggerEquipmentAbilities(TriggerEvent.OnEquip);
                                Debug.Log($"{existingEquip.card.name} linked to newly placed Guardian: {card.name}");
                            }
                        }

                        // Sneak Guardians enter play with Stealth.
                        if (card.guardianClasses.Contains(FirestormIDSystem.GuardianClass.Sneak))
                        {
                            AddStatus(FirestormIDSystem.CardStatus.Stealth);
                        }

                        // Default rush check (natural keyword)
                        bool isRush = card.guardianClasses.Contains(FirestormIDSystem.GuardianClass.Rush);

                        // Only grant Rush to Thrust Knights if "Call to Arms" is active on the board
                        bool grantedRushByCallToArms = false;

                        // Matched by asset name. A Thrust_Knight gets Rush when any card on its
                        // own team's Board slots reports HasCallToArms.
                        if (card.name == "Thrust_Knight")
                        {
                            grantedRushByCallToArms = GameManager.instance.allTeams[teamIndex].slots
                                .Where(s => s.slotType == FirestormIDSystem.BoardSlotType.Board)
                                .SelectMany(s => s.inSlotCards)
                                .Any(c => c.HasCallToArms());
                        }

                        // Without Rush, a Guardian enters Exhausted, so it cannot attack or swap
                        // until its owner's next turn start removes one Exhausted stack.
                        if (!isRush && !grantedRushByCallToArms)
                        {
                            AddStatus(FirestormIDSystem.CardStatus.Exhausted);
                        }

                        // OnSummon passives run first. The Dreamer's Realm check then sees the
                        // attack value as those passives left it, and the Guardian Academy heal
                        // comes last.
                        TriggerPassive(TriggerEvent.OnSummon);
                        // Apply Dreamer's Realm buff check on summon
                        ApplyDreamersRealmBuffIfPresent();

                        // Guardian Academy Heal
                        ApplyGuardianAcademyHealIfPresent();
                    }

                    if (card.type == FirestormIDSystem.CardType.Equipment)
                    {
                        // A newly placed Equipment links to the Guardian already in its lane and
                        // fires OnEquip. With no Guardian there, it stays unlinked and only a
                        // warning is logged.
                        CardManager guardian = GameManager.instance.GetGuardianInLane(teamIndex, slotFound.lane);
                        if (guardian != null)
                        {
                            linkedGuardianOfEquipment = guardian;
                            guardian.linkedEquipmentOfGuardian = this;
                            GameManager.instance.SyncEquipmentLink(guardian, this);

                            // Trigger Equipment Effect on Equip
                            TriggerEquipmentAbilities(TriggerEvent.OnEquip); 

                            Debug.Log($"{card.name} equipped to {guardian.card.name}");
                        }
                        else
                        {
                            Debug.LogWarning($"{card.name} placed in equipment slot, but no guardian found in lane {slotFound.lane}");
                        }
                    }

                    if (card.type == FirestormIDSystem.CardType.Effect)
                    {
                        TriggerPassive(TriggerEvent.OnSummon);

                        // An Effect with no duration resolves through its OnSummon passives and is
                        // discarded at once. Otherwise its countdown starts at card.duration.
                        if (card.duration <= 0)
                        {
                            GameManager.instance.MoveCardToDiscardPile(this);
                            return;
                        }
                        else
                        {
                            effectTurnsRemaining = card.duration;
                        }
                    }

                    if (card.type == FirestormIDSystem.CardType.Field)
                    {
                        TriggerPassive(TriggerEvent.OnSummon);

                        // Field cards follow the same rule: duration 0 or less means resolve and
                        // discard, and a positive duration starts fieldTurnsRemaining.
                        if (card.duration <= 0)
                        {
                            GameManager.instance.MoveCardToDiscardPile(this);
                            return;
                        }
                        else
                        {
                            fieldTurnsRemaining = card.duration;
                            return;
                        }
                    }
                }
                else
                {
                    ResetToHand();
                    return;
                }
            }
            else
            {
                ResetToHand();
                return;
            }
        }
        else
        {
            ResetToHand();
        }
    }

    /// <summary>
    /// Keeps the slot lists consistent: the card leaves its old slot's list, joins the new one
    /// once, takes the slot type as boardPos, and glides there through Update. With sendSync, the
    /// destination is passed as its index in the team's slot list.
    /// </summary>
    public void MoveToSlot(SlotManager slot, bool sendSync)
    {
        if (currentSlot != null)
        {
            currentSlot.inSlotCards.Remove(this);
        }

        currentSlot = slot;
        // The Contains check keeps a single entry even when the card is moved back into the slot
        // it just left.
        if (!slot.inSlotCards.Contains(this)) slot.inSlotCards.Add(this);

        // Update Card Board Position
        boardPos = slot.slotType;

        Debug.Log($"Card {card.name} moved to {slot.slotType}, boardPos updated to {boardPos}");

        // Setting target starts the Lerp in Update. The height and discard-stack offsets are
        // applied on arrival.
        target = slot.transform;

        UpdateCardVisibility(slot);

        if (slot.slotType == FirestormIDSystem.BoardSlotType.Discard)
        {
            // With the collider off, a discarded card no longer answers clicks and is skipped by
            // every later raycast for attacks, abilities or placement.
            GetComponent<Collider>().enabled = false;
            cardCanvas.SetActive(false);
        }

        if (sendSync)
        {
            GameManager.instance.MoveCardSync(
                teamIndex,
                cardIndex,
                GameManager.instance.allTeams[teamIndex].slots.IndexOf(slot)
            );
        }
    }

    private void ResetToHand()
    {
        // The card is removed from whichever own slot still lists it. Then it goes to the first
        // empty hand slot in list order, which is not necessarily the slot it came from.
        SlotManager originalSlot = GameManager.instance.allTeams[teamIndex].slots.Find(x => x.inSlotCards.Contains(this));
        if (originalSlot != null)
            originalSlot.inSlotCards.Remove(this);

        SlotManager handSlot = GameManager.instance.allTeams[teamIndex].slots.Find(x => x.slotType == FirestormIDSystem.BoardSlotType.Hand && x.inSlotCards.Count == 0);
        if (handSlot != null)
            MoveToSlot(handSlot, true);
    }

    // Manage Attacks
    public void StartAttack()
    {
        // Only starts the visual line. Target checks, costs and status checks all happen on
        // release in TryAttack or TryUseAbility.
        if (IsThisLocalPlayersCard() && GameManager.instance.IsLocalPlayerTurn())
        {
            isAttacking = true;
            attackLine.enabled = true;
            attackLine.SetPosition(0, transform.position);
        }
    }

    /// <summary>
    /// Checks run in this order: Paralyzed, Exhausted, target search, Tank rule, Confusion, basic
    /// attack. When no attack target was found, a lane swap with an own Guardian is tried instead.
    /// </summary>
    private void TryAttack()
    {
        // Check for paralysis at the start of an attack
        if (HasStatus(FirestormIDSystem.CardStatus.Paralyzed))
        {
            GameManager.instance.ShowGameplayMessage($"{card.visualName} is Paralyzed and cannot attack!");
            return;
        }

        // Check for exhaustion at the start of an attack
        if (statuses.Contains(FirestormIDSystem.CardStatus.Exhausted))
        {
            GameManager.instance.ShowGameplayMessage($"{card.visualName} is exhausted and cannot attack!");
            return;
        }

        // RaycastAll hits come back in no set order. With overlapping colliders, the first
        // matching hit in the array becomes the target.
        RaycastHit[] hits = Physics.RaycastAll(Camera.main.ScreenPointToRay(Input.mousePosition));

        CardManager attackedGuardian = null;
        StructureManager attackedStructure = null;

        // Check for the attack target
        foreach (var hit in hits)
        {
            if (hit.collider.gameObject == gameObject) continue;

            // GUARDIAN target detection
            CardManager enemyGuardian = hit.collider.GetComponent<CardManager>();
            // A Guardian target needs this card's attack above 0. It must also be visible (or this
            // card has High Beam), belong to the other team, stand on a Board slot, and be within
            // one lane unless Loose Formation is present.
            if (enemyGuardian != null && currentAttack > 0 && enemyGuardian.card.type == FirestormIDSystem.CardType.Guardian)
            {
                bool canAttackGuardian =
                    HasActiveAbility<HighBeamAbility>()
                    || !enemyGuardian.HasEffectiveStealth();

                if (canAttackGuardian && enemyGuardian.teamIndex != teamIndex &&
                    enemyGuardian.currentSlot != null &&
                    enemyGuardian.currentSlot.slotType == FirestormIDSystem.BoardSlotType.Board &&
                    (HasActiveAbility<LooseFormationAbility>() || IsTargetInRange(enemyGuardian.currentSlot.lane)))
                {
                    attackedGuardian = enemyGuardian;
                    break;
                }
            }

            // STRUCTURE target detection
            StructureManager attackedStruct = hit.collider.GetComponent<StructureManager>();
            // A structure counts as a target only while it has health left, belongs to the enemy,
            // and is in range, with its structureIndex used as its lane.
            if (attackedStruct != null &&
                attackedStruct.currentHealth > 0 &&
                currentAttack > 0 &&
                attackedStruct.teamIndex != teamIndex &&
                IsTargetInRange(attackedStruct.structureIndex)) // Must be within attack range
            {
                // A structure can only be hit while no enemy Guardian visible to this card stands
                // in its lane, unless Wind Walk allows structure targets.
                if (!IsThereOpponentGuardianInThisLane(attackedStruct.structureIndex))
                {
                    attackedStructure = attackedStruct;
                    break;
                }
            }
        }

        // A Tank in range must be targeted first (a release on no enemy may still be a lane swap)
        CardManager tankGuardian = FindTankGuardianInAllLanes();
        // Example: this card is in lane 2 and an enemy Tank is in lane 1. The distance is |2-1| =
        // 1, so the Tank is in range, and any non-Tank target is refused. A release over no target
        // skips this rule so a lane swap can still happen.
        if (tankGuardian != null && IsTargetInRange(tankGuardian.currentSlot.lane) && (attackedGuardian != null || attackedStructure != null))
        {
            // Allow attack if the chosen target is a Tank
            bool attackingTank = attackedGuardian != null && attackedGuardian.card.guardianClasses.Contains(FirestormIDSystem.GuardianClass.Tank);
            if (!attackingTank)
            {
                Debug.Log("Attack blocked! A Tank is present and must be targeted first.");
                return;
            }
        }

        // Check Confusion BEFORE attacking
        if (statuses.Contains(FirestormIDSystem.CardStatus.Confusion))
        {
            // A Confused card does not attack directly. The coroutine rolls first and either
            // attacks the same target or hurts this card.
            if (attackedGuardian != null)
            {
                StartCoroutine(HandleConfusionBeforeAttack(attackedGuardian)); // Pass guardian target
                return;
            }
            if (attackedStructure != null)
            {
                StartCoroutine(HandleConfusionBeforeAttack(attackedStructure)); // Pass structure target
                return;
            }
        }

        // If no status blocked the attack, resolve attack normally
        if (attackedGuardian != null) // Attack Guardian if available
        {
            ExecuteBasicAttack(attackedGuardian);
            return;
        }

        if (attackedStructure != null) // If no Guardian, attack Structure
        {
            ExecuteBasicAttack(attackedStructure);
            return;
        }

        // Lane Swap Check (only applies if no attack happened)
        foreach (var hit in hits)
        {
            // The swap partner must be an own Guardian on the Board, and neither card may be
            // Exhausted. It costs 1 DZ, and both cards count the swap as an action.
            CardManager otherCard = hit.collider.GetComponent<CardManager>();
            if (otherCard != null &&
                otherCard != this &&
                otherCard.card.type == FirestormIDSystem.CardType.Guardian &&
                otherCard.teamIndex == teamIndex &&
                otherCard.boardPos == FirestormIDSystem.BoardSlotType.Board &&
                !otherCard.HasStatus(FirestormIDSystem.CardStatus.Exhausted) &&
                !HasStatus(FirestormIDSystem.CardStatus.Exhausted))
            {
                if (GameManager.instance.HasTeamEnoughPoint(teamIndex, FirestormIDSystem.CurrencyName.DZPoint, 1))
                {
                    GameManager.instance.DeductTeamPoint(teamIndex, FirestormIDSystem.CurrencyName.DZPoint, 1);

                    GameManager.instance.SwapLane(this, otherCard);

                    ApplyExhaustedAfterAction();
                    otherCard.ApplyExhaustedAfterAction();
                    return;
                }
                else
                {
                    GameManager.instance.ShowGameplayMessage("Not enough DZ Points to swap lanes.");
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Takes an object so that HandleConfusionBeforeAttack can carry either a Guardian or a
    /// structure target. Each attack costs 1 DZ; without it, nothing happens and no message is
    /// shown.
    /// </summary>
    private void ExecuteBasicAttack(object target)
    {
        if (target is CardManager guardian)
        {
            if (GameManager.instance.HasTeamEnoughPoint(teamIndex, FirestormIDSystem.CurrencyName.DZPoint, 1))
            {
                GameManager.instance.DeductTeamPoint(teamIndex, FirestormIDSystem.CurrencyName.DZPoint, 1);

                // Damage between the two Guardians is resolved by GameManager. Rune effects and
                // Exhausted follow only after it returns.
                GameManager.instance.ResolveBasicAttack(this, guardian);

                // If this card has Holy Magic Rune, heal the linked Guardian
                if (this.HasEquipmentActiveAbility<HolyMagicRune_Ability>())
                {
                    // With Holy Magic Rune equipped, the rune is passed as the heal source and
                    // this attacking card as the target, for 5.
                    GameManager.instance.ResolveHeal(this.linkedEquipmentOfGuardian, this, 5);
                }

                if (this.HasEquipmentActiveAbility<LightningMagicRune_ParalysisAbility>())
                {
                    // Lightning Magic Rune paralyzes the Guardian that was attacked, subject to
                    // that card's own AddStatus checks.
                    guardian.AddStatus(FirestormIDSystem.CardStatus.Paralyzed);
                }

                ApplyExhaustedAfterAction();
                RemoveStatus(FirestormIDSystem.CardStatus.Stealth);
            }
        }
        else if (target is StructureManager structure)
        {
            if (GameManager.instance.HasTeamEnoughPoint(teamIndex, FirestormIDSystem.CurrencyName.DZPoint, 1))
            {
                GameManager.instance.DeductTeamPoint(teamIndex, FirestormIDSystem.CurrencyName.DZPoint, 1);

                // Structures take this card's current attack as damage. Unlike Guardian attacks,
                // no rune effects apply here.
                structure.TakeDamage(currentAttack); // Apply damage to structure
                ApplyExhaustedAfterAction();
                RemoveStatus(FirestormIDSystem.CardStatus.Stealth);

                Debug.Log($"{card.name} attacked {structure.name}!");
            }
        }
    }

    // On Own Player Start Turn
    public void ResolveStartOfTurn_OwnPlayer()
    {
        // For Guardians, the Fury counter resets and one Exhausted stack is removed. List.Remove
        // drops only one entry, so a Guardian with two Exhausted stacks still has one left
        // afterwards.
        if (card.type == FirestormIDSystem.CardType.Guardian)
        {
            // Reset Fury attack counter at the start of the turn
            furyAttackCounter = 0;


            // Handle Exhaustion Removal
            if (HasStatus(FirestormIDSystem.CardStatus.Exhausted))
            {
                RemoveStatus(FirestormIDSystem.CardStatus.Exhausted);
                Debug.Log($"Removed Exhaustion status from {card.name}");
            }

            // Handle Paralysis Countdown
            if (HasStatus(FirestormIDSystem.CardStatus.Paralyzed))
            {
                // Counts own turn starts. A card paralyzed during the opponent's turn is freed on
                // the fifth own turn start after that.
                paralyzedRounds++;
                if (paralyzedRounds >= 5)  // 5 rounds, not turns
                {
                    paralyzedRounds = 0;
                    RemoveStatus(FirestormIDSystem.CardStatus.Paralyzed);
                    Debug.Log($"{card.name} is no longer Paralyzed after 5 rounds!");
                }
            }
        }
        // An Equipment exhausted by its special ability recovers at the same time.
        else RemoveStatus(FirestormIDSystem.CardStatus.Exhausted);

        // Reset Wind Walk targeting
        windwalkAllowGuardianTarget = false;
        windwalkAllowStructureTarget = false;

        // Apply Poison (5 × Stack per Turn)
        if (boardPos == FirestormIDSystem.BoardSlotType.Board)
        {
            // Poison and Burned only tick while the card is on the Board, with no source card.
            // Example: 3 Poison stacks deal 15 damage and 2 Burned stacks deal 10.
            int poisonStack = GetStatusStack(FirestormIDSystem.CardStatus.Poison);
            if (poisonStack > 0)
            {
                float dmg = poisonStack * 5f;
                GameManager.instance.ResolveEffectDamage(null, this, dmg, FirestormIDSystem.CardStatus.Poison);
            }

            // Apply Burned (5 × Stack per Turn)
            int burnedStack = GetStatusStack(FirestormIDSystem.CardStatus.Burned);
            if (burnedStack > 0)
            {
                float dmg = burnedStack * 5f;
                GameManager.instance.ResolveEffectDamage(null, this, dmg, FirestormIDSystem.CardStatus.Burned);
            }

            // Trigger Passive Abilities
            TriggerPassive(TriggerEvent.OnOwnTurnStart);
        }
    }

    // On Opponent Player Start Turn
    public void ResolveStartOfTurn_OpponentPlayer()
    {
        // Reset Wind Walk targeting
        windwalkAllowGuardianTarget = false;
        windwalkAllowStructureTarget = false;

        // Wind Walk is cleared on either player's turn start. Only Board cards react to the
        // opponent's turn with their passives.
        if (boardPos == FirestormIDSystem.BoardSlotType.Board)
        {
            // Trigger Passive Abilities
            TriggerPassive(TriggerEvent.OnOpponentTurnStart);
        }
    }

    /// <summary>
    /// Round-start passives fire only for cards on the Board.
    /// </summary>
    public void ResolveStartOfRound()
    {
        if (boardPos == FirestormIDSystem.BoardSlotType.Board)
        {
            // Trigger Passive Abilities
            TriggerPassive(TriggerEvent.OnRoundStart);
        }
    }

    // Visibility Updates
    private void UpdateCardVisibility(SlotManager slot)
    {
        // A slot showing all faces also turns on the card canvas for both players. A slot showing
        // only its owner's faces reveals the card to the local owner alone, and every other slot
        // shows the back.
        if (slot.allCardShowFace)
        {
            ShowFace();
            cardCanvas.SetActive(true);
            return;
        }
        if (slot.ownCardShowFace && IsThisLocalPlayersCard())
        {
            ShowFace();
            return;
        }
        HideFace();
    }
    /// <summary>
    /// The x tilt is -35 and y is 0 for local team index 0, otherwise 180. A z rotation of 180
    /// shows the back, while ShowFace uses 0 for the front.
    /// </summary>
    public void HideFace()
    {
        faceShown = false;
        transform.eulerAngles = new Vector3(-35, (GameManager.instance.ownTeamIndex == 0) ? 0 : 180, 180);
    }
    public void ShowFace()
    {
        faceShown = true; 
        transform.eulerAngles = new Vector3(-35, (GameManager.instance.ownTeamIndex == 0) ? 0 : 180, 0);
    }

    /// <summary>
    /// Draws a two-point line from this card to its HP-linked Guardian and turns on HPLinkEffect.
    /// It must be called again whenever either card moves, because the points are not updated
    /// automatically.
    /// </summary>
    public void UpdateHPLinkLine()
    {
        if (HPLinkedGuardian == null || HPLinkLine == null) return;

        HPLinkLine.enabled = true;
        HPLinkLine.positionCount = 2;
        HPLinkLine.SetPosition(0, transform.position);
        HPLinkLine.SetPosition(1, HPLinkedGuardian.transform.position);
        HPLinkEffect.SetActive(true);
    }

    /// <summary>
    /// Hides the line and the effect. HPLinkEffect is used without a null check.
    /// </summary>
    public void ClearHPLinkLine()
    {
        if (HPLinkLine != null)
            HPLinkLine.enabled = false;

        HPLinkEffect.SetActive(false);
    }

    /// <summary>
    /// Checks run in this order: Hot Springs blocks Burned, Apex Predator blocks Poison and sends
    /// Shield to a dice roll, immunity statuses block their match, then the stack limit applies.
    /// Only after all of these does the status get added, synced and shown.
    /// </summary>
    public void AddStatus(FirestormIDSystem.CardStatus s)
    {
        // Check for active Hot Springs — Block Burned
        if (s == FirestormIDSystem.CardStatus.Burned)
        {
            if (GameManager.instance.IsHotSpringsActive())
            {
                return; // Block the Burned status
            }
        }

        // Check Apex Predator resist
        if (HasApexPredator())
        {
            if (s == FirestormIDSystem.CardStatus.Poison)
            {
                return;
            }

            if (s == FirestormIDSystem.CardStatus.Shield)
            {
                // Shield returns right away; ForceAddStatus may add it about two seconds later if
                // the roll fails.
                StartCoroutine(TryResistStatusViaApex(s));
                return; // skip adding for now — will add in coroutine if failed
            }
        }

        // Prevent adding if status is explicitly blocked
        if (IsImmuneTo(s))
        {
            Debug.Log($"{card.name} is immune to {s}, status not applied.");
            return;
        }

        // Stacks are counted as duplicate entries. Example: with a maximum of 3 and three Burned
        // entries already present, a fourth is refused.
        int currentStack = statuses.FindAll(x => x == s).Count;
        int maxStack = DataFactoryManager.instance.GetMaxStackForStatus(s);

        if (currentStack >= maxStack)
        {
            Debug.Log($"{card.name} already has max stacks of {s} ({currentStack}/{maxStack})");
            return;
        }

        statuses.Add(s);
        GameManager.instance.SyncCardStatus(teamIndex, cardIndex, statuses);
        Debug.Log($"{card.name} gained status: {s} (Stacks: {currentStack + 1}/{maxStack})");

        RefreshStatusIcons();
    }

    /// <summary>
    /// Removes only one entry of the status. The OnStatusBreak passives then receive the broken
    /// status through a temporary GameObject.
    /// </summary>
    public void RemoveStatus(FirestormIDSystem.CardStatus s)
    {
        if (statuses.Contains(s))
        {
            statuses.Remove(s);
            GameManager.instance.SyncCardStatus(teamIndex, cardIndex, statuses);
            Debug.Log($"{card.name} lost status: {s}");

            // Create a context object
            GameObject ctx = new GameObject("StatusBreakContext");
            // The context carries brokenStatus to the passives, and Destroy removes the object
            // once they have run.
            var statusCtx = ctx.AddComponent<StatusBreakContext>();
            statusCtx.brokenStatus = s;

            // Trigger OnStatusBreak passive
            TriggerPassive(TriggerEvent.OnStatusBreak, ctx);

            // Clean up context object
            Destroy(ctx);
        }
    }

    public bool HasStatus(FirestormIDSystem.CardStatus s)
    {
        return statuses.Contains(s);
    }

    /// <summary>
    /// Counts duplicate entries. This is the stack size used by Poison, Burned and the stack text.
    /// </summary>
    public int GetStatusStack(FirestormIDSystem.CardStatus s)
    {
        return statuses.Count(x => x == s);
    }

    public bool IsImmuneTo(FirestormIDSystem.CardStatus status)
    {
        // Immunity is another status whose name is "ImmunityTo" followed by the status name. For
        // Poison, that is a member named ImmunityToPoison.
        string immunityStatusName = "ImmunityTo" + status.ToString();

        // If the enum has no matching immunity member, TryParse fails and the card is never immune
        // to that status.
        if (System.Enum.TryParse(immunityStatusName, out FirestormIDSystem.CardStatus result))
        {
            foreach (var s in statuses)
            {
                if (s == result)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Apply Exhausted status after performing any action (attack, ability, or lane swap).
    /// Handles Fury delay logic.
    /// </summary>
    private void ApplyExhaustedAfterAction()
    {
        // Check for Fury first
        if (HasStatus(FirestormIDSystem.CardStatus.Fury))
        {
            // With Fury, the first action only raises the counter to 1. The second action removes
            // Fury, adds Exhausted and resets the counter.
            furyAttackCounter++;
            if (furyAttackCounter >= 2)
            {
                RemoveStatus(FirestormIDSystem.CardStatus.Fury);
                AddStatus(FirestormIDSystem.CardStatus.Exhausted);
                furyAttackCounter = 0; // Reset for next turn
            }
            else
            {
                Debug.Log($"{card.name} used 1st Fury attack (1/2). No Exhausted yet.");
            }
            return; // Don't proceed further
        }

        // Normal case
        AddStatus(FirestormIDSystem.CardStatus.Exhausted);
    }

    /// <summary>
    /// Blocks turn actions and rolls one die. On 2, 4 or 6 the Confusion ends and the stored attack
    /// goes ahead with its normal 1 DZ cost. On 1, 3 or 5 the card becomes Exhausted and takes 5
    /// damage from itself.
    /// </summary>
    private IEnumerator HandleConfusionBeforeAttack(object basicAttackTarget)
    {
        GameManager.instance.BlockTurnPlayerActions(true);

        yield return StartCoroutine(RollSingleDiceCoroutine());

        if (currentDiceNumber % 2 == 0)
        {
            RemoveStatus(FirestormIDSystem.CardStatus.Confusion);
            GameManager.instance.ShowGameplayMessage($"{card.visualName} broke free from Confusion!");

            GameManager.instance.BlockTurnPlayerActions(false);

            // Confusion passed → execute the original basic attack
            ExecuteBasicAttack(basicAttackTarget);
        }
        else
        {
            // Exhausted is added directly here, not through ApplyExhaustedAfterAction, so Fury
            // does not delay it.
            AddStatus(FirestormIDSystem.CardStatus.Exhausted);
            GameManager.instance.ShowGameplayMessage($"{card.visualName} hurt itself in Confusion!");
            GameManager.instance.ResolveEffectDamage(this, this, 5f, FirestormIDSystem.CardStatus.Confusion);

            GameManager.instance.BlockTurnPlayerActions(false);
        }
    }

    /// <summary>
    /// Each status icon is shown while at least one entry of its status is present.
    /// </summary>
    public void RefreshStatusIcons()
    {
        shieldIcon?.SetActive(HasStatus(FirestormIDSystem.CardStatus.Shield));
        exhaustedIcon?.SetActive(HasStatus(FirestormIDSystem.CardStatus.Exhausted));
        stealthIcon?.SetActive(HasStatus(FirestormIDSystem.CardStatus.Stealth));
        furyIcon?.SetActive(HasStatus(FirestormIDSystem.CardStatus.Fury));
        poisonIcon?.SetActive(HasStatus(FirestormIDSystem.CardStatus.Poison));
        confusionIcon?.SetActive(HasStatus(FirestormIDSystem.CardStatus.Confusion));
        paralyzedIcon?.SetActive(HasStatus(FirestormIDSystem.CardStatus.Paralyzed));
        burnedIcon?.SetActive(HasStatus(FirestormIDSystem.CardStatus.Burned));

        // Stack Amounts
        int exhaustedStack = statuses.Count(s => s == FirestormIDSystem.CardStatus.Exhausted);
        int burnedStack = statuses.Count(s => s == FirestormIDSystem.CardStatus.Burned);

        // Example: two Exhausted entries show "2", while a single entry shows an empty text next
        // to the icon.
        exhaustedStackAmount.text = exhaustedStack > 1 ? exhaustedStack.ToString() : "";
        burnedStackAmount.text = burnedStack > 1 ? burnedStack.ToString() : "";
    }

    /// <summary>
    /// Blocks actions during the roll. A result of 3 to 6, four chances in six, resists the status;
    /// 1 or 2 adds it.
    /// </summary>
    private IEnumerator TryResistStatusViaApex(FirestormIDSystem.CardStatus status)
    {
        GameManager.instance.BlockTurnPlayerActions(true);

        yield return StartCoroutine(RollSingleDiceCoroutine());

        int result = currentDiceNumber;
        GameManager.instance.ShowGameplayMessage($"{card.name} rolled {result} to resist {status}");

        if (result >= 3)
        {
            GameManager.instance.ShowGameplayMessage($"{card.name} resisted {status} via Apex Predator!");
        }
        else
        {
            // ForceAddStatus skips the Apex check in AddStatus, so a failed roll does not start
            // another roll.
            ForceAddStatus(status);
        }

        GameManager.instance.BlockTurnPlayerActions(false);
    }

    /// <summary>
    /// Like AddStatus but with only the stack-limit check: no Hot Springs, Apex or immunity checks.
    /// </summary>
    private void ForceAddStatus(FirestormIDSystem.CardStatus s)
    {
        int currentStack = statuses.FindAll(x => x == s).Count;
        int maxStack = DataFactoryManager.instance.GetMaxStackForStatus(s);

        if (currentStack >= maxStack)
        {
            Debug.Log($"{card.name} already has max stacks of {s} ({currentStack}/{maxStack})");
            return;
        }

        statuses.Add(s);
        GameManager.instance.SyncCardStatus(teamIndex, cardIndex, statuses);
        Debug.Log($"{card.name} gained status: {s} (Stacks: {currentStack + 1}/{maxStack})");

        RefreshStatusIcons();
    }

    /// <summary>
    /// Selects a basic attack (-1) or a special ability for the next release. Abilities that need
    /// no target fire immediately once the card passes the checks and the team can pay the modified
    /// DZ cost.
    /// </summary>
    public void SelectAttackOrAbility(int abilityIndex = -1)
    {
        // The ability indicator and the viewer UI are hidden before any check, so a refused
        // selection still closes them.
        specialAbilityVisual?.SetActive(false);

        CanvasCardViewer.instance.HideUI();

        // Equipment use-based check
        if (card.type == FirestormIDSystem.CardType.Equipment && card.use > 0 && currentUse <= 0)
        {
            GameManager.instance.ShowGameplayMessage("Equipment Special Ability used up!");
            return;
        }

        // While Loremaster's Refuge is active anywhere, nothing can be selected and no message is
        // shown.
        if (GameManager.instance.IsLoremastersRefugeActiveAnywhere())
        {
            return;
        }

        if (HasStatus(FirestormIDSystem.CardStatus.Paralyzed))
        {
            GameManager.instance.ShowGameplayMessage($"{card.visualName} is Paralyzed and cannot use abilities!");
            return;
        }

        if (statuses.Contains(FirestormIDSystem.CardStatus.Exhausted))
        {
            GameManager.instance.ShowGameplayMessage($"{card.visualName} is exhausted and cannot attack!");
            return;
        }

        if (HasStatus(FirestormIDSystem.CardStatus.Confusion))
        {
            GameManager.instance.ShowGameplayMessage($"{card.visualName} is Confused and cannot use abilities!");
            return;
        }

        if (IsThisLocalPlayersCard() && GameManager.instance.IsLocalPlayerTurn())
        {
            selectedAbilityIndex = abilityIndex;

            // abilityIndex indexes card.specialAbilities directly and must be within its bounds.
            if (selectedAbilityIndex >= 0)
                currentAbility = card.specialAbilities[abilityIndex];
            else
                currentAbility = null;

            specialAbilityVisual.SetActive(selectedAbilityIndex >= 0);

            // === DZ cost check BEFORE activating non-targeted abilities ===
            if (currentAbility != null)
            {
                // The cost is computed with no target, then adjusted by GetModifiedDzCost for this
                // team. On failure, the recursive call with -1 clears the selection and the
                // indicator.
                if (!GameManager.instance.HasTeamEnoughPoint(
                        teamIndex, 
                        FirestormIDSystem.CurrencyName.DZPoint, 
                        GameManager.instance.GetModifiedDzCost(currentAbility.GetAbilityDZCost(this, null), teamIndex)))
                {
                    GameManager.instance.ShowGameplayMessage("Not enough DZ Points!");

                    // Auto deselect special ability (cancel the SelectAttackOrAbility)
                    SelectAttackOrAbility(-1);
                    return;
                }
            }
            // === After check, safe to activate if it doesn't need a target ===
            if (currentAbility != null && !RequiresTarget(currentAbility) && currentAbility.CanActivate(this, null))
            {
                GameManager.instance.DeductTeamPoint(teamIndex, FirestormIDSystem.CurrencyName.DZPoint, GameManager.instance.GetModifiedDzCost(currentAbility.GetAbilityDZCost(this, null), teamIndex));
                currentAbility.Activate(this, null);
                ApplyExhaustedAfterAction();

                // Equipment work properly
                if (card.type == FirestormIDSystem.CardType.Equipment && card.use > 0)
                {
                    // Example: Equipment with use 2 is discarded right after its second
                    // activation, when currentUse reaches 0.
                    currentUse -= 1;

                    if (currentUse == 0)
                    {
                        GameManager.instance.MoveCardToDiscardPile(this);
                    }
                }

                // Deselected here as well: on an exhausted card SelectAttackOrAbility stops early.
                selectedAbilityIndex = -1;
                SelectAttackOrAbility(-1); // Auto Deselect Special Ability
                return;
            }
        }
    }

    /// <summary>
    /// A null ability never requires a target.
    /// </summary>
    private bool RequiresTarget(CardAbilityBase ability)
    {
        return ability != null && ability.requiresTarget;
    }

    /// <summary>
    /// Walks the hits under the pointer, this card's own collider included, and uses the first
    /// object that CanActivate accepts. The cost is computed for that target. If the team cannot
    /// pay, the search stops there without trying other hits.
    /// </summary>
    private void TryUseAbility()
    {
        RaycastHit[] hits = Physics.RaycastAll(Camera.main.ScreenPointToRay(Input.mousePosition));
        foreach (var hit in hits)
        {
            GameObject target = hit.collider.gameObject;

            // Without a selected ability, no hit passes this test and only the log line runs.
            if (currentAbility != null && currentAbility.CanActivate(this, target))
            {
                // Check DZ Point cost before activating
                if (GameManager.instance.HasTeamEnoughPoint(
                    teamIndex,
                    FirestormIDSystem.CurrencyName.DZPoint,
                    GameManager.instance.GetModifiedDzCost(currentAbility.GetAbilityDZCost(this, target), teamIndex)))
                {
                    GameManager.instance.DeductTeamPoint(
                        teamIndex,
                        FirestormIDSystem.CurrencyName.DZPoint,
                        GameManager.instance.GetModifiedDzCost(currentAbility.GetAbilityDZCost(this, target), teamIndex));

                    currentAbility.Activate(this, target);
                    ApplyExhaustedAfterAction();

                    // Equipment work properly
                    if (card.type == FirestormIDSystem.CardType.Equipment && card.use > 0)
                    {
                        currentUse -= 1;

                        if (currentUse == 0)
                        {
                            GameManager.instance.MoveCardToDiscardPile(this);
                        }
                    }

                    specialAbilityVisual?.SetActive(false);

                    selectedAbilityIndex = -1;
                    currentAbility = null;
                    return;
                }
                else
                {
                    Debug.Log("Not enough DZ Points!");
                    return;
                }
            }
        }
        Debug.Log("No valid target for ability.");
    }

    /// <summary>
    /// While Loremaster's Refuge is active anywhere, no passive fires. Otherwise each passive whose
    /// trigger matches is activated in list order, with the optional context object.
    /// </summary>
    public void TriggerPassive(TriggerEvent triggerType, GameObject context = null)
    {
        if (GameManager.instance.IsLoremastersRefugeActiveAnywhere())
        {
            return;
        }

        // A card with a null passive list has nothing to fire.
        if (card.passiveAbilities == null) return;

        foreach (var ability in card.passiveAbilities)
        {
            if (ability.trigger == triggerType)
            {
                ability.Activate(this, context); // Pass the context to the ability
            }
        }
    }

    /// <summary>
    /// Same dispatch as TriggerPassive, but over card.equipmentAbilities. Place and Unequip use it
    /// for OnEquip and OnUnequip.
    /// </summary>
    public void TriggerEquipmentAbilities(TriggerEvent triggerType, GameObject context = null)
    {
        if (GameManager.instance.IsLoremastersRefugeActiveAnywhere())
        {
            return;
        }

        if (card.equipmentAbilities == null) return;

        foreach (var ability in card.equipmentAbilities)
        {
            if (ability.trigger == triggerType)
            {
                ability.Activate(this, context);
            }
        }
    }

    // Custom Actions
    public IEnumerator FlipCoin()
    {
        // Blocks turn actions for the two-second animation. The result is kept in
        // currentCoinIsHead for callers that yield on this coroutine.
        GameManager.instance.BlockTurnPlayerActions(true);

        // Random.value lies in [0, 1], so heads comes up about half the time.
        bool result = Random.value < 0.5f;
        currentCoinIsHead = result;

        coinImage.sprite = result ? CoinSpriteLibrary.Head : CoinSpriteLibrary.Tail;
        coinAnim.SetTrigger("Show");

        GameManager.instance.SyncCardFlipCoin(teamIndex, cardIndex, result);

        yield return new WaitForSeconds(2f);

        GameManager.instance.BlockTurnPlayerActions(false);
    }

    /// <summary>
    /// Shows a given coin result without rolling, storing or syncing it.
    /// </summary>
    public void FlipCoinVisualOnly(bool isHead)
    {
        coinImage.sprite = isHead ? CoinSpriteLibrary.Head : CoinSpriteLibrary.Tail;
        coinAnim.SetTrigger("Show");
    }

    public IEnumerator RollSingleDiceCoroutine()
    {
        GameManager.instance.BlockTurnPlayerActions(true);

        // The integer overload of Random.Range excludes its upper bound, so results run from 1 to
        // 6.
        int result = Random.Range(1, 7);
        currentDiceNumber = result;

        diceAnim.SetTrigger("Show");
        diceImage.sprite = DiceSpriteLibrary.GetSprite(result);

        GameManager.instance.SyncRollDice_1(teamIndex, cardIndex, result);

        // Actions stay blocked until the two-second display ends. Callers that yield on this
        // coroutine read currentDiceNumber after that.
        yield return new WaitForSeconds(2f);

        GameManager.instance.BlockTurnPlayerActions(false);
    }

    /// <summary>
    /// Rolls two independent dice from 1 to 6 and syncs each one separately, blocking actions for
    /// two seconds.
    /// </summary>
    public IEnumerator RollDoubleDiceCoroutine()
    {
        GameManager.instance.BlockTurnPlayerActions(true);

        int dice1Num = Random.Range(1, 7);
        int dice2Num = Random.Range(1, 7);

        currentDiceNumber = dice1Num;
        currentDiceNumber_2 = dice2Num;

        diceAnim.SetTrigger("Show");
        diceAnim_2.SetTrigger("Show");

        diceImage.sprite = DiceSpriteLibrary.GetSprite(dice1Num);
        diceImage_2.sprite = DiceSpriteLibrary.GetSprite(dice2Num);

        GameManager.instance.SyncRollDice_1(teamIndex, cardIndex, dice1Num);
        GameManager.instance.SyncRollDice_2(teamIndex, cardIndex, dice2Num);

        yield return new WaitForSeconds(2f);

        GameManager.instance.BlockTurnPlayerActions(false);
    }

    /// <summary>
    /// These show a given die value without rolling, storing or syncing it.
    /// </summary>
    public void RollDice1VisualOnly(int dice1Num)
    {
        diceAnim.SetTrigger("Show");
        diceImage.sprite = DiceSpriteLibrary.GetSprite(dice1Num);
    }
    public void RollDice2VisualOnly(int dice2Num)
    {
        diceAnim_2.SetTrigger("Show");
        diceImage_2.sprite = DiceSpriteLibrary.GetSprite(dice2Num);
    }

    /// <summary>
    /// Checks this card's own active abilities for one of type T. It always reports false while
    /// Loremaster's Refuge is active anywhere.
    /// </summary>
    public bool HasActiveAbility<T>() where T : CardAbilityBase
    {
        if (GameManager.instance.IsLoremastersRefugeActiveAnywhere())
        {
            return false;
        }

        if (card.activeAbilities != null)
        {
            return card.activeAbilities.Any(a => a is T);
        }

        return false;
    }

    /// <summary>
    /// Called on a Guardian, this looks at the active abilities of its linked Equipment. It reports
    /// false with no link or while Loremaster's Refuge is active.
    /// </summary>
    public bool HasEquipmentActiveAbility<T>() where T : CardAbilityBase
    {
        if (linkedEquipmentOfGuardian == null)
        {
            return false;
        }

        if (GameManager.instance.IsLoremastersRefugeActiveAnywhere())
        {
            return false;
        }

        if (linkedEquipmentOfGuardian.card.activeAbilities != null)
        {
            return linkedEquipmentOfGuardian.card.activeAbilities.Any(a => a is T);
        }

        return false;
    }

    /// <summary>
    /// Special check: does this card have GrantRushToThrustKnightsAbility?
    /// </summary>
    public bool HasCallToArms()
    {
        // Loremaster's Refuge also switches off Call to Arms, so Thrust Knights then enter
        // Exhausted unless they have Rush.
        if (GameManager.instance.IsLoremastersRefugeActiveAnywhere())
        {
            return false;
        }

        if (card.activeAbilities != null)
        {
            return card.activeAbilities.Any(a => a is GrantRushToThrustKnightsAbility);
        }
        return false;
    }

    /// <summary>
    /// Checked in AddStatus, where Apex Predator blocks Poison and rolls against Shield.
    /// </summary>
    public bool HasApexPredator()
    {
        if (GameManager.instance.IsLoremastersRefugeActiveAnywhere())
        {
            return false;
        }

        if (card.activeAbilities != null)
        {
            return card.activeAbilities.Any(a => a is ApexPredatorAbility);
        }
        return false;
    }

    /// <summary>
    /// Check if this card has Presence of the Emperor active ability.
    /// </summary>
    public bool HasPresenceOfTheEmperor()
    {
        // Like the other ability checks, this is false while Loremaster's Refuge is active
        // anywhere.
        if (GameManager.instance.IsLoremastersRefugeActiveAnywhere())
        {
            return false;
        }

        if (card.activeAbilities != null)
        {
            return card.activeAbilities.Any(a => a is PresenceOfTheEmperorAbility);
        }
        return false;
    }

    public void Unequip()
    {
        // OnUnequip fires before the links are cleared, so the abilities can still reach the
        // Guardian.
        TriggerEquipmentAbilities(TriggerEvent.OnUnequip);

        // The Guardian's back-link is cleared only if it still points to this Equipment, so a
        // newer Equipment's link is left as it is.
        if (linkedGuardianOfEquipment != null && linkedGuardianOfEquipment.linkedEquipmentOfGuardian == this)
        {
            linkedGuardianOfEquipment.linkedEquipmentOfGuardian = null;
        }
        linkedGuardianOfEquipment = null;
    }

    /// <summary>
    /// Check if this Effect card is still active
    /// </summary>
    public bool IsEffectCardActive()
    {
        // A non-Effect card is never active here, whatever effectTurnsRemaining holds.
        return (card.type == FirestormIDSystem.CardType.Effect && effectTurnsRemaining > 0);
    }

    /// <summary>
    /// Check if this Field card is still active
    /// </summary>
    public bool IsFieldCardActive()
    {
        // A non-Field card is never active here, whatever fieldTurnsRemaining holds.
        return (card.type == FirestormIDSystem.CardType.Field && fieldTurnsRemaining > 0);
    }

    /// <summary>
    /// Looks at each team's first Board slot that accepts Field cards. The first Dreamer's Realm
    /// found ends the search, whether or not it buffed this card.
    /// </summary>
    private void ApplyDreamersRealmBuffIfPresent()
    {
        foreach (var team in GameManager.instance.allTeams)
        {
            // Only the first matching slot per team, and only the first card in it, is considered.
            var fieldSlot = team.slots.Find(s => s.slotType == FirestormIDSystem.BoardSlotType.Board && s.dropCardTypes.Contains(FirestormIDSystem.CardType.Field));
            if (fieldSlot == null) continue;

            if (fieldSlot.inSlotCards.Count == 0) continue;

            CardManager fieldCard = fieldSlot.inSlotCards[0];

            // Check if it's Dreamer's Realm
            if (fieldCard.card.passiveAbilities != null)
            {
                foreach (var ability in fieldCard.card.passiveAbilities)
                {
                    if (ability is DreamersRealmAbility dreamerBuff)
                    {
                        // Apply buff only if this card's attack is 0
                        if (currentAttack <= 0)
                        {
                            // Example: a Guardian with 0 attack is buffed by buffAmount and
                            // recorded on the Field card, so the buff can be taken back when the
                            // Field card is discarded. A Guardian with 5 attack gets nothing.
                            GameManager.instance.ResolveBuffAttack(fieldCard, this, dreamerBuff.buffAmount);
                            fieldCard.dreamersRealmBuffedGuardians.Add(this);
                        }
                        return; // Only the first Dreamer's Realm found is applied
                    }
                }
            }
        }
    }

    private void ApplyGuardianAcademyHealIfPresent()
    {
        // Must be a GUARDIAN card of Rare rarity or lower
        if (card.type != FirestormIDSystem.CardType.Guardian) return;
        // Rarity is compared by enum order, so every rank above Rare is excluded.
        if (card.rarity > FirestormIDSystem.CardRarity.Rare) return; // Exclude Epic and Legend

        // Either team's Guardian Academy counts. Only the first one found heals, and the heal is a
        // flat 10 with no source card.
        foreach (var team in GameManager.instance.allTeams)
        {
            var fieldSlot = team.slots.Find(s =>
                s.slotType == FirestormIDSystem.BoardSlotType.Board &&
                s.dropCardTypes.Contains(FirestormIDSystem.CardType.Field));

            if (fieldSlot == null) continue;
            if (fieldSlot.inSlotCards.Count == 0) continue;

            CardManager fieldCard = fieldSlot.inSlotCards[0];

            if (fieldCard.card.passiveAbilities == null) continue;

            GuardianAcademyBuff guardianAcademy = null;
            foreach (var ability in fieldCard.card.passiveAbilities)
            {
                if (ability is GuardianAcademyBuff ga)
                {
                    guardianAcademy = ga;
                    break;
                }
            }

            if (guardianAcademy == null) continue;

            // Heal this new Guardian at summon
            GameManager.instance.ResolveHeal(null, this, 10f);
            return;
        }
    }

    // Check whether Emberhearth Tavern is among the field cards on the board
    public bool IsEmberhearthTavernPresent()
    {
        // Searches every Field card that GameManager reports on the board, on both sides, for the
        // Emberhearth Tavern passive.
        List<CardManager> allCards = GameManager.instance.GetAllFieldCardsOnBoard();

        foreach (var c in allCards)
        {
            if (c.card.passiveAbilities != null)
            {
                foreach (var ability in c.card.passiveAbilities)
                {
                    if (ability is EmberhearthTavernReveal)
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Assumes exactly two teams: 0 gives 1 and 1 gives 0.
    /// </summary>
    public int GetOpponentTeamIndex()
    {
        return 1 - teamIndex;
    }

    /// <summary>
    /// Compares this card's team with the team controlled on this client.
    /// </summary>
    public bool IsThisLocalPlayersCard()
    {
        return GameManager.instance.ownTeamIndex == teamIndex;
    }
    public float GetMaxHealth()
    {
        float healthBonus = 0;

        if (HPLinkedGuardian != null)
        {
            // Uses the linked Guardian's base card.health, not its current health. Example: a base
            // of 30 linked to a Guardian with base 20, plus Presence of the Emperor, gives 60.
            healthBonus += HPLinkedGuardian.card.health; // Add full health of the linked Guardian
        }

        if (GameManager.instance.IsPresenceOfTheEmperorActiveForTeam(teamIndex))
        {
            healthBonus += 10; // +10 HP if PotE is active
        }

        if (card.type == FirestormIDSystem.CardType.Guardian && card.rarity <= FirestormIDSystem.CardRarity.Rare && GameManager.instance.IsGuardianAcademyActive())
        {
            healthBonus += 10;
        }

        // The base health comes from card.health, not currentHealth, so damage taken never lowers
        // the maximum.
        return card.health + healthBonus;
    }

    /// <summary>
    /// Stealth only protects while Salt Mines is not active anywhere. Attack targeting, lane
    /// blocking and Tank rules all use this check rather than the raw status.
    /// </summary>
    public bool HasEffectiveStealth()
    {
        if (!statuses.Contains(FirestormIDSystem.CardStatus.Stealth))
            return false;

        // If Salt Mines is active, Stealth is ignored entirely
        return !GameManager.instance.IsSaltMinesActiveAnywhere();
    }

    public bool IsTargetInRange(int targetLane)
    {
        if (windwalkAllowGuardianTarget || windwalkAllowStructureTarget)
        {
            return true;
        }
        // Reach covers the card's own lane and the adjacent ones: from lane 1 it reaches 0, 1 and
        // 2, while from lane 0 it cannot reach lane 2.
        return Mathf.Abs(currentSlot.lane - targetLane) <= 1;
    }

    public bool IsThereOpponentGuardianInThisLane(int laneIndex)
    {
        if (windwalkAllowStructureTarget)
        {
            return false;
        }

        // Only enemy Board slots in the given lane count. Either Wind Walk flag makes
        // IsTargetInRange pass, but only the structure flag skips this blocker check.
        var laneSlots = GameManager.instance.allTeams[1 - teamIndex].slots.FindAll(x => x.slotType == FirestormIDSystem.BoardSlotType.Board && x.lane == laneIndex);

        foreach (var slot in laneSlots)
        {
            if (slot.inSlotCards.Count > 0)
            {
                // Only the first card in each slot is checked. A Guardian with effective Stealth
                // does not block the structure behind it.
                var card = slot.inSlotCards[0];

                if (card.card.type == FirestormIDSystem.CardType.Guardian && !card.HasEffectiveStealth())
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Returns the first Tank found in range.
    /// </summary>
    private CardManager FindTankGuardianInAllLanes()
    {
        // Goes through the enemy team's cardManagers in list order. Stealth is not checked here,
        // so a stealthed Tank still forces itself as the target.
        foreach (var enemyCard in GameManager.instance.allTeams[1 - teamIndex].cardManagers)
        {
            if (enemyCard.card.type == FirestormIDSystem.CardType.Guardian &&
                enemyCard.card.guardianClasses.Contains(FirestormIDSystem.GuardianClass.Tank) &&
                enemyCard.currentSlot != null &&
                enemyCard.currentSlot.slotType == FirestormIDSystem.BoardSlotType.Board &&
                IsTargetInRange(enemyCard.currentSlot.lane))
            {
                return enemyCard;
            }
        }

        return null;
    }
}
