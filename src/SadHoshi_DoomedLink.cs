/*
 * HP-links the user with one visible enemy Guardian, in range and of Rare rarity or lower, then
 * discards both if both are still on the board after two turn changes. The link is made through
 * the game manager. With no targets the coroutine ends with a message, with one the target is
 * taken directly, and with several the player chooses through the shared selectedChoice. The fate
 * check runs as a second coroutine on the user and starts only after a link is made.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FirestormIDSystem;

[CreateAssetMenu(menuName = "Abilities/Special/SadHoshi_DoomedLink")]
public class SadHoshi_DoomedLink : CardAbilityBase
{
    void OnEnable()
    {
        abilityName = "Doomed";
        description = "Link HP with a visible enemy Guardian (up to Rare quality). If still alive next turn, both are discarded.";
        type = AbilityType.Special;
        dzCost = 6;
        requiresTarget = false;
    }

    public override void Activate(CardManager user, GameObject context)
    {
        user.StartCoroutine(DoDoomedLink(user));
    }

    IEnumerator DoDoomedLink(CardManager user)
    {
        GameManager.Team enemyTeam = GameManager.instance.allTeams[user.GetOpponentTeamIndex()];

        // Rarity is compared by enum order, so any rarity declared before Rare also qualifies.
        // Stealth is judged by HasEffectiveStealth rather than by the raw status.
        List<CardManager> validTargets = enemyTeam.cardManagers
            .Where(c => c.card.type == CardType.Guardian &&
                        c.boardPos == BoardSlotType.Board &&
                        !c.HasEffectiveStealth() &&
                        user.IsTargetInRange(c.currentSlot.lane) &&
                        c.card.rarity <= CardRarity.Rare)
            .ToList();

        if (validTargets.Count == 0)
        {
            GameManager.instance.ShowGameplayMessage($"{user.card.visualName} found no valid enemy Guardian to doom.");
            yield break;
        }

        CardManager chosen = null;
        if (validTargets.Count == 1)
        {
            chosen = validTargets[0];
        }
        else
        {
            List<string> choices = validTargets.Select(c => c.card.visualName).ToList();

            GameManager.instance.BlockTurnPlayerActions(true);
            GameManager.instance.SyncChoiceSelectionToPlayer(user.teamIndex, choices, "Choose an enemy Guardian to link with");

            yield return new WaitUntil(() => GameManager.instance.selectedChoice > -1);

            int chosenIndex = GameManager.instance.selectedChoice;
            GameManager.instance.selectedChoice = -1;
            GameManager.instance.BlockTurnPlayerActions(false);

            // An out-of-range answer leaves chosen null, so nothing is linked and no message is
            // shown.
            if (chosenIndex >= 0 && chosenIndex < validTargets.Count)
                chosen = validTargets[chosenIndex];
        }

        if (chosen != null)
        {
            GameManager.instance.HPLinkGuardians(user, chosen);
            GameManager.instance.ShowGameplayMessage($"{user.card.visualName} is now doomed with {chosen.card.visualName}.");
            user.StartCoroutine(CheckDoomedFate(user, chosen));
        }
    }

    IEnumerator CheckDoomedFate(CardManager user, CardManager target)
    {
        // Wait for user's turn to pass (i.e., current turn must no longer be user's team)
        int originalTurn = GameManager.instance.currentTurnTeamIndex;

        yield return new WaitUntil(() => GameManager.instance.currentTurnTeamIndex != originalTurn);

        // Now wait one more turn (enemy's turn) before resolving
        originalTurn = GameManager.instance.currentTurnTeamIndex;
        yield return new WaitUntil(() => GameManager.instance.currentTurnTeamIndex != originalTurn);

        // Example with two teams: if activated on team 0's turn, the first wait ends when team 1
        // starts and the second when team 0 is back. If either card has left the board by then,
        // neither is discarded.
        if (user.boardPos == BoardSlotType.Board && target.boardPos == BoardSlotType.Board)
        {
            GameManager.instance.MoveCardToDiscardPile(user);
            GameManager.instance.MoveCardToDiscardPile(target);
            GameManager.instance.ShowGameplayMessage("Both doomed Guardians are discarded together.");
        }
    }



}
