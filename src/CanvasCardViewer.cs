/*
 * Singleton inspection panel that shows a card's image, attack and health, and status icons, plus
 * action buttons for the owning player. ShowCard fills the panel and rebuilds the buttons. Each
 * button calls CardManager.SelectAttackOrAbility with -1 for a basic attack or with the ability's
 * index. RefreshStatusIcons can be called alone to update the stats and icons.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class CanvasCardViewer : MonoBehaviour
{
    public static CanvasCardViewer instance;
    public GameObject UI;
    public Image cardImage;
    public TextMeshProUGUI healthText;
    public GameObject shieldIcon;
    public GameObject exhaustedIcon;
    public GameObject stealthIcon;
    public GameObject furyIcon;
    public GameObject poisonIcon;
    public GameObject confusionIcon;
    public GameObject paralyzedIcon;
    public GameObject burnedIcon;
    public TextMeshProUGUI exhaustedStackAmount;
    public TextMeshProUGUI burnedStackAmount;
    public Transform buttonHolder;
    public GameObject abilityButtonPrefab;

    void Awake()
    {
        // Each Awake overwrites the static instance, so the last viewer to wake is the one used,
        // and it starts hidden.
        instance = this;
        HideUI();
    }

    public void ShowCard(CardID card, CardManager cardManager, bool isOwnedByPlayer)
    {
        UI.SetActive(true);
        cardImage.sprite = card.mainImage;
        RefreshStatusIcons(cardManager);

        // Old buttons are destroyed first so none carry over from the previously shown card; Unity
        // removes them at the end of the frame.
        foreach (Transform child in buttonHolder)
            Destroy(child.gameObject);

        // Opponent cards show their stats and icons but get no buttons.
        if (!isOwnedByPlayer)
            return;

        // Only cards in a Board slot get actions; cards elsewhere show no buttons.
        if (cardManager.boardPos == FirestormIDSystem.BoardSlotType.Board)
        {
            if (card.type == FirestormIDSystem.CardType.Guardian)
            {
                CreateButton("Basic Attack", "",
                    () => cardManager.SelectAttackOrAbility(-1));
            }

            if (card.specialAbilities != null && card.specialAbilities.Count > 0)
            {
                for (int i = 0; i < card.specialAbilities.Count; i++)
                {
                    // The copy keeps each button's callback bound to its own index instead of the
                    // loop variable's final value.
                    int capturedIndex = i;
                    string details = "";

                    // How much DZ does this ability cost?
                    int abilityDZCost = card.specialAbilities[i].GetAbilityDZCost(cardManager, null);
                    if (abilityDZCost > 0)
                    {
                        details += $"DZ : {abilityDZCost}";
                    }

                    // Optional: Equipment-specific extra details
                    if (card.type == FirestormIDSystem.CardType.Equipment && card.use > 0)
                    {
                        // The separator is added only after an existing DZ part, giving for
                        // example DZ : 3 | USE : 2, or USE : 2 alone.
                        details += (details == string.Empty ? "" : " | ") + $"USE : {cardManager.currentUse}";
                    }

                    CreateButton(card.specialAbilities[i].abilityName, details,
                        () => cardManager.SelectAttackOrAbility(capturedIndex));
                }
            }

        }
    }

    public void HideUI()
    {
        UI.SetActive(false);
    }

    void CreateButton(string label, string details, UnityEngine.Events.UnityAction onClick)
    {
        GameObject newButton = Instantiate(abilityButtonPrefab, buttonHolder);
        Button btn = newButton.GetComponent<Button>();

        // Set name/label
        newButton.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = label;

        // Set extra detail
        newButton.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = details;

        btn.onClick.AddListener(onClick);
    }

    public void RefreshStatusIcons(CardManager cm)
    {
        healthText.text = $"{cm.currentAttack} ATK | {cm.currentHealth} HP";
        SetIcon(shieldIcon, cm.HasStatus(FirestormIDSystem.CardStatus.Shield));
        SetIcon(exhaustedIcon, cm.HasStatus(FirestormIDSystem.CardStatus.Exhausted));
        SetIcon(stealthIcon, cm.HasStatus(FirestormIDSystem.CardStatus.Stealth));
        SetIcon(furyIcon, cm.HasStatus(FirestormIDSystem.CardStatus.Fury));
        SetIcon(poisonIcon, cm.HasStatus(FirestormIDSystem.CardStatus.Poison));
        SetIcon(confusionIcon, cm.HasStatus(FirestormIDSystem.CardStatus.Confusion));
        SetIcon(paralyzedIcon, cm.HasStatus(FirestormIDSystem.CardStatus.Paralyzed));
        SetIcon(burnedIcon, cm.HasStatus(FirestormIDSystem.CardStatus.Burned));
        // Stack counts are written on every refresh, even when the matching icon is hidden.
        exhaustedStackAmount.text = cm.GetStatusStack(FirestormIDSystem.CardStatus.Exhausted).ToString();
        burnedStackAmount.text = cm.GetStatusStack(FirestormIDSystem.CardStatus.Burned).ToString();
    }

    void SetIcon(GameObject icon, bool active)
    {
        if (icon != null) icon.SetActive(active);
    }
}
