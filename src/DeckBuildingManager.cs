/*
 * Lets the player browse every CardID asset under the Resources "Cards" folder, grouped by card
 * type, and build a deck stored as card names in DataFactoryManager's deck data. Awake loads and
 * groups the cards, shows the first set and draws the deck thumbnails. The browsing methods move a
 * per-set cursor and all go through ShowCardDetails, which recounts the deck against rarity limits
 * and the guardian reserve to enable or disable the add and remove buttons. AddToDeck and
 * RemoveFromDeck keep addedCards and addedCardIDs in step, and RefreshDeckView compares addedCards
 * with the saved deck to show the save and set-active buttons.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DeckBuildingManager : MonoBehaviour
{
    [System.Serializable]
    public class OrganizedCardSet
    {
        public FirestormIDSystem.CardType type;
        public List<CardID> cards;
        public int currentCardIndex;
    }
    public List<OrganizedCardSet> organizedCardSets = new List<OrganizedCardSet>();
    /// <summary>
    /// The working deck as asset names, the form written to deck data and used in "Cards/" + name
    /// loads. addedCardIDs mirrors it as assets, but SetupAddedCards skips names that fail to load,
    /// so the two lists can differ in length.
    /// </summary>
    public List<string> addedCards = new List<string>();
    public List<CardID> addedCardIDs = new List<CardID>();
    public int currentCardSetIndex;
    public List<Button> cardSetSelectionButtons = new List<Button>();
    /// <summary>
    /// Index 0 is the unselected colour and index 1 the selected colour, so at least two entries
    /// are needed.
    /// </summary>
    public List<Color> cardSetSelectButtonColors = new List<Color>();
    public TextMeshProUGUI cardIndexText;
    public Button saveDeckButton;
    public Button setActiveDeckButton;
    public Image cardMainImageViewer;
    public Button addToDeckButton;
    public TextMeshProUGUI currentCardStatusText;
    public Button removeFromDeckButton;
    public int totalDeckSize = 25;
    public int guardianRequirement = 10;
    public Sprite defaultImageForDeckCard;
    public TextMeshProUGUI deckIndexText;
    public int currentDeckIndex;

    [System.Serializable]
    public class RarityCardLimit
    {
        public FirestormIDSystem.CardRarity rarity;
        public int maxCombined = 100;
        public int maxPerType = 5;
        public int maxDuplicate = 2;
    }

    public List<RarityCardLimit> rarityCardLimits = new List<RarityCardLimit>();
    public List<Image> deckCardImages = new List<Image>();

    /// <summary>
    /// Order matters: the sets must be built before SelectCardSet indexes into them, and
    /// SelectCardSet(0) throws if no cards were loaded.
    /// </summary>
    private void Awake()
    {
        LoadAndOrganizeAllCards();
        SelectCardSet(0);
        RefreshDeckView();
    }

    private void LoadAndOrganizeAllCards()
    {
        CardID[] loadedCards = Resources.LoadAll<CardID>("Cards");
        organizedCardSets.Clear();

        foreach (CardID card in loadedCards)
        {
            // Sets are created on first sight of a type, so their order follows the load order of
            // the assets, not the enum order.
            OrganizedCardSet set = organizedCardSets.Find(s => s.type == card.type);
            if (set == null)
            {
                set = new OrganizedCardSet { type = card.type, cards = new List<CardID>(), currentCardIndex = 0 };
                organizedCardSets.Add(set);
            }
            set.cards.Add(card);
        }

        // Sort the card sets by rarity and SP cost
        foreach (var set in organizedCardSets)
        {
            // Sorts ascending by rarity enum value, then by play cost; two cards of equal rarity
            // costing 3 and 1 end up as 1 then 3. List.Sort is unstable, so full ties keep no
            // guaranteed order.
            set.cards.Sort((card1, card2) =>
            {
                int rarityComparison = card1.rarity.CompareTo(card2.rarity);
                if (rarityComparison != 0)
                    return rarityComparison;
                return card1.playCost.amount.CompareTo(card2.playCost.amount);
            });
        }

        Debug.Log($"Loaded and organized {loadedCards.Length} cards into {organizedCardSets.Count} sets, sorted by rarity and SP cost.");
    }


    /// <summary>
    /// The index is used both for the button lists and for organizedCardSets, so the buttons must
    /// be laid out in the same order as the sets.
    /// </summary>
    public void SelectCardSet(int index)
    {
        for (int i = 0; i < cardSetSelectionButtons.Count; i++)
        {
            cardSetSelectionButtons[i].transform.localScale = i == index ? new Vector3(1.1f, 1.1f, 1) : Vector3.one;
            cardSetSelectionButtons[i].GetComponent<Image>().color = i == index ? cardSetSelectButtonColors[1] : cardSetSelectButtonColors[0];
        }
        currentCardSetIndex = index;
        ShowCardDetails(organizedCardSets[currentCardSetIndex].cards[organizedCardSets[currentCardSetIndex].currentCardIndex]);
    }

    public void ShowNextCard()
    {
        // Wraps forward: in a 5-card set, index 4 becomes 5, which equals Count and resets to 0.
        organizedCardSets[currentCardSetIndex].currentCardIndex++;
        if (organizedCardSets[currentCardSetIndex].currentCardIndex == organizedCardSets[currentCardSetIndex].cards.Count)
        {
            organizedCardSets[currentCardSetIndex].currentCardIndex = 0;
        }
        ShowCardDetails(organizedCardSets[currentCardSetIndex].cards[organizedCardSets[currentCardSetIndex].currentCardIndex]);
    }

    public void ShowPrevCard()
    {
        // Wraps backward: index 0 becomes -1 and is set to the last card.
        organizedCardSets[currentCardSetIndex].currentCardIndex--;
        if (organizedCardSets[currentCardSetIndex].currentCardIndex == -1)
        {
            organizedCardSets[currentCardSetIndex].currentCardIndex = organizedCardSets[currentCardSetIndex].cards.Count - 1;
        }
        ShowCardDetails(organizedCardSets[currentCardSetIndex].cards[organizedCardSets[currentCardSetIndex].currentCardIndex]);
    }

    /// <summary>
    /// Shows the card's image and recomputes, from the current deck, whether another copy may be
    /// added or one removed, plus the status and position texts.
    /// </summary>
    private void ShowCardDetails(CardID card)
    {
        cardMainImageViewer.sprite = card.mainImage;

        // Count the number of cards with the same rarity
        int sameRarityCount = 0;
        // Counts across the whole deck regardless of type, for the maxCombined check.
        foreach (CardID addedCard in addedCardIDs)
        {
            if (addedCard.rarity == card.rarity)
            {
                sameRarityCount++;
            }
        }

        // Count the number of cards of the same type and rarity
        var cardTypeSet = organizedCardSets.Find(x => x.type == card.type);
        // Copies of this exact card, matched by asset name.
        int sameCardCount = addedCards.FindAll(c => c == card.name).Count;
        int sameTypeAndRarityCount = 0;
        // Counts deck entries whose name belongs to this card's type set and whose rarity matches,
        // for the maxPerType check.
        for (int i = 0; i < addedCards.Count; i++)
        {
            if (cardTypeSet.cards.Exists(x => x.name == addedCards[i]) && 
                cardTypeSet.cards.Find(x => x.name == addedCards[i]).rarity == card.rarity)
            {
                sameTypeAndRarityCount++;
            }
        }

        // Check if the current card can be added to the deck
        var limits = rarityCardLimits.Find(r => r.rarity == card.rarity);
        int currentGuardianCount = 0;
        foreach (string addedCardName in addedCards)
        {
            CardID addedCard = Resources.Load<CardID>("Cards/" + addedCardName);
            if (addedCard != null && addedCard.type == FirestormIDSystem.CardType.Guardian)
            {
                currentGuardianCount++;
            }
        }

        int remainingDeckSlots = totalDeckSize - addedCards.Count;
        // A rarity with no RarityCardLimit entry can never be added, because limits is null.
        bool canAddToDeck = limits != null && sameRarityCount < limits.maxCombined && sameTypeAndRarityCount < limits.maxPerType && sameCardCount < limits.maxDuplicate && addedCards.Count < totalDeckSize;

        // Ensure that the remaining slots are enough to reach the guardian requirement
        if (card.type != FirestormIDSystem.CardType.Guardian && (remainingDeckSlots + currentGuardianCount) <= guardianRequirement)
        {
            canAddToDeck = false;
        }

        addToDeckButton.interactable = canAddToDeck;

        bool canRemoveFromDeck = sameCardCount > 0;
        removeFromDeckButton.interactable = canRemoveFromDeck;
        // Reads like "1/2"; the maximum shows 0 when the rarity has no limits entry.
        currentCardStatusText.text = $"{sameCardCount}/{(limits?.maxDuplicate ?? 0)}";
        // One-based position within the set, e.g. "3|12".
        cardIndexText.text = (organizedCardSets[currentCardSetIndex].currentCardIndex + 1) + "|" + organizedCardSets[currentCardSetIndex].cards.Count;
    }


    /// <summary>
    /// Replaces the working lists with the saved deck at currentDeckIndex, discarding unsaved
    /// edits.
    /// </summary>
    public void SetupAddedCards()
    {
        addedCards.Clear();
        addedCardIDs.Clear();
        foreach (var cardName in DataFactoryManager.instance.deckData.decks[currentDeckIndex].cards)
        {
            addedCards.Add(cardName);
            CardID card = Resources.Load<CardID>("Cards/" + cardName);
            if (card != null)
            {
                addedCardIDs.Add(card);
            }
            else
            {
                Debug.LogWarning("Card not found in Resources: " + cardName);
            }
        }
    }

    public void AddToDeck()
    {
        // Adds without checking limits itself; the limits apply only through the add button's
        // interactable state from ShowCardDetails. It then redisplays the card so the counts and
        // buttons reflect the new deck.
        CardID card = organizedCardSets[currentCardSetIndex].cards[organizedCardSets[currentCardSetIndex].currentCardIndex];
        addedCards.Add(card.name);
        addedCardIDs.Add(card);
        ShowCardDetails(card);
        RefreshDeckView();
    }

    public void RemoveFromDeck()
    {
        CardID card = organizedCardSets[currentCardSetIndex].cards[organizedCardSets[currentCardSetIndex].currentCardIndex];
        // List.Remove drops only the first matching name and the first matching asset.
        addedCards.Remove(card.name);
        addedCardIDs.Remove(card);
        ShowCardDetails(card);
        RefreshDeckView();
    }

    /// <summary>
    /// Order-sensitive: the same cards in a different order count as a change.
    /// </summary>
    private bool ChangesMadeInDeck()
    {
        if (addedCards.Count != DataFactoryManager.instance.deckData.decks[currentDeckIndex].cards.Count)
        {
            return true;
        }
        for (int i = 0; i < addedCards.Count; i++)
        {
            if (!string.Equals(addedCards[i], DataFactoryManager.instance.deckData.decks[currentDeckIndex].cards[i]))
            {
                return true;
            }
        }
        return false;
    }

    public void SaveDeck()
    {
        // Stores a copy, so later edits to addedCards do not alter the saved deck until SaveDeck
        // runs again.
        DataFactoryManager.instance.deckData.decks[currentDeckIndex].cards = new List<string>(addedCards);
        DataFactoryManager.instance.deckData.decks[currentDeckIndex].active = false; // A saved deck is no longer active
        DataFactoryManager.instance.SaveDeckData();
        RefreshDeckView(); // Refresh to evaluate the save and active button states
    }

    public void SetAsActiveDeck()
    {
        // Leaves exactly the current deck marked active and clears the flag on every other deck.
        for (int i = 0; i < DataFactoryManager.instance.deckData.decks.Count; i++)
        {
            DataFactoryManager.instance.deckData.decks[i].active = (i == currentDeckIndex);
        }
        DataFactoryManager.instance.SaveDeckData();
        RefreshDeckView(); // Refresh to evaluate the save and active button states
    }



    /// <summary>
    /// Slot i shows addedCards[i]; slots beyond the deck size are cleared and hidden.
    /// </summary>
    public void RefreshDeckView()
    {
        deckIndexText.text = "Deck : " + (currentDeckIndex + 1);
        for (int i = 0; i < deckCardImages.Count; i++)
        {
            if (i < addedCards.Count)
            {
                var cardName = addedCards[i];
                CardID card = Resources.Load<CardID>("Cards/" + cardName);
                if (card != null && card.mainImage != null)
                {
                    deckCardImages[i].sprite = card.mainImage;
                    deckCardImages[i].gameObject.SetActive(true);

                    var button = deckCardImages[i].GetComponent<Button>();
                    if (button == null)
                    {
                        // Thumbnails without a Button get one, so every shown card can be clicked.
                        button = deckCardImages[i].gameObject.AddComponent<Button>();
                    }
                    // Clears old handlers, so repeated refreshes do not stack several clicks on
                    // one slot.
                    button.onClick.RemoveAllListeners();
                    // Clicking a thumbnail jumps the browser to that card: it selects the card's
                    // type set, moves the set's cursor onto the card and shows it. card is
                    // declared inside the loop, so each handler captures its own card.
                    button.onClick.AddListener(() =>
                    {
                        int setIndex = organizedCardSets.FindIndex(set => set.type == card.type);
                        if (setIndex != -1)
                        {
                            SelectCardSet(setIndex);
                        }
                        organizedCardSets[currentCardSetIndex].currentCardIndex = organizedCardSets[currentCardSetIndex].cards.IndexOf(card);
                        ShowCardDetails(card);
                    });
                }
                else
                {
                    Debug.LogWarning("Card or image not found for card: " + cardName);
                    deckCardImages[i].gameObject.SetActive(false);
                }
            }
            else
            {
                deckCardImages[i].sprite = null;
                deckCardImages[i].gameObject.SetActive(false);
            }
        }
        // Save shows only when the working deck differs from the saved one. Set-active shows only
        // with nothing unsaved, when the deck is not already active and its saved list holds 25
        // cards.
        saveDeckButton.gameObject.SetActive(ChangesMadeInDeck());
        setActiveDeckButton.gameObject.SetActive(!saveDeckButton.gameObject.activeInHierarchy && 
        !DataFactoryManager.instance.deckData.decks[currentDeckIndex].active && 
        DataFactoryManager.instance.deckData.decks[currentDeckIndex].cards.Count == 25);
        Debug.Log("Deck view refreshed.");
    }


    /// <summary>
    /// Tallies guardians, counts per type and rarity, and copies per card name, then checks size,
    /// guardian count and limits, logging the first failure. Names that fail to load are skipped in
    /// the tallies but still count toward totalCount.
    /// </summary>
    private bool IsDeckValid(List<string> deck)
    {
        int totalCount = deck.Count;
        int guardianCount = 0;
        Dictionary<FirestormIDSystem.CardType, Dictionary<FirestormIDSystem.CardRarity, int>> typeRarityCounts = new Dictionary<FirestormIDSystem.CardType, Dictionary<FirestormIDSystem.CardRarity, int>>();
        Dictionary<string, int> cardCounts = new Dictionary<string, int>();

        foreach (string cardName in deck)
        {
            CardID card = Resources.Load<CardID>("Cards/" + cardName);
            if (card == null) continue;

            if (card.type == FirestormIDSystem.CardType.Guardian)
            {
                guardianCount++;
            }

            if (!typeRarityCounts.ContainsKey(card.type))
            {
                typeRarityCounts[card.type] = new Dictionary<FirestormIDSystem.CardRarity, int>();
            }

            if (!typeRarityCounts[card.type].ContainsKey(card.rarity))
            {
                typeRarityCounts[card.type][card.rarity] = 0;
            }
            typeRarityCounts[card.type][card.rarity]++;

            if (!cardCounts.ContainsKey(card.name))
            {
                cardCounts[card.name] = 0;
            }
            cardCounts[card.name]++;
        }

        // Check total deck size
        if (totalCount != totalDeckSize)
        {
            Debug.LogWarning("Deck must contain exactly 25 cards.");
            return false;
        }

        // Check guardian count
        if (guardianCount < guardianRequirement)
        {
            Debug.LogWarning("Deck must contain at least 10 Guardians.");
            return false;
        }

        // Check type and rarity limits
        foreach (var typeRarityPair in typeRarityCounts)
        {
            foreach (var rarityPair in typeRarityPair.Value)
            {
                var limits = rarityCardLimits.Find(r => r.rarity == rarityPair.Key);
                if (limits != null)
                {
                    if (rarityPair.Value > limits.maxPerType)
                    {
                        Debug.LogWarning($"Too many {rarityPair.Key} cards of type {typeRarityPair.Key}.");
                        return false;
                    }

                    // Check card counts for duplicates
                    foreach (var card in cardCounts)
                    {
                        if (card.Value > limits.maxDuplicate && rarityPair.Key >= FirestormIDSystem.CardRarity.Uncommon)
                        {
                            Debug.LogWarning($"Too many duplicates of card {card.Key}.");
                            return false;
                        }
                    }
                }
            }
        }

        // Ensure no duplicate for Rare and above
        foreach (var cardPair in cardCounts)
        {
            CardID card = Resources.Load<CardID>("Cards/" + cardPair.Key);
            if (card != null && card.rarity >= FirestormIDSystem.CardRarity.Rare && cardPair.Value > 1)
            {
                Debug.LogWarning($"Card {cardPair.Key} is rare or higher and cannot have duplicates.");
                return false;
            }
        }

        return true;
    }
}
