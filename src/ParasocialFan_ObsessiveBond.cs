/*
 * On summon, HP-links the user with one allied Guardian chosen from those that qualify. The
 * candidate list is built once. With no candidates the coroutine ends with a message, and with one
 * the link is made without asking. Two or more are offered to the player through the game
 * manager's shared selectedChoice, with actions blocked until an answer arrives.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FirestormIDSystem;

[CreateAssetMenu(menuName = "Abilities/Passive/ParasocialFan_ObsessiveBond")]
public class ParasocialFan_ObsessiveBond : CardAbilityBase
{
    void OnEnable()
    {
        abilityName = "Obsessive Bond";
        description = "On summon, HP link with a visible allied Guardian in range.";
        type = AbilityType.Passive;
        trigger = TriggerEvent.OnSummon;
        requiresTarget = false;
    }

    public override void Activate(CardManager user, GameObject context)
    {
        user.StartCoroutine(DoHPLink(user));
    }

    IEnumerator DoHPLink(CardManager user)
    {
        int teamIndex = user.teamIndex;
        List<CardManager> teamCards = GameManager.instance.allTeams[teamIndex].cardManagers;

        // A candidate must be another card, a Guardian, on the board, in a lane IsTargetInRange
        // accepts, and one for which IsThisLocalPlayersCard is true. currentSlot is read only for
        // cards that pass the board check.
        List<CardManager> candidates = teamCards.Where(c =>
            c != user &&
            c.card.type == CardType.Guardian &&
            c.boardPos == BoardSlotType.Board &&
            user.IsTargetInRange(c.currentSlot.lane) && c.IsThisLocalPlayersCard()
        ).ToList();

        if (candidates.Count == 0)
        {
            GameManager.instance.ShowGameplayMessage($"{user.card.visualName} found no ally to obsess over.");
            yield break;
        }

        if (candidates.Count == 1)
        {
            GameManager.instance.HPLinkGuardians(user, candidates[0]);
            GameManager.instance.ShowGameplayMessage($"{user.card.visualName} obsessively linked with {candidates[0].card.visualName}.");
            yield break;
        }

        List<string> choiceNames = candidates.Select(c => c.card.visualName).ToList();

        GameManager.instance.BlockTurnPlayerActions(true);
        GameManager.instance.SyncChoiceSelectionToPlayer(teamIndex, choiceNames, "Choose a Guardian to HP Link with");

        yield return new WaitUntil(() => GameManager.instance.selectedChoice > -1);

        int chosenIndex = GameManager.instance.selectedChoice;
        // Reset to -1, so a later prompt waits for a new answer instead of reusing this one.
        GameManager.instance.selectedChoice = -1;

        GameManager.instance.BlockTurnPlayerActions(false);

        // An out-of-range answer links nothing and shows no message.
        if (chosenIndex >= 0 && chosenIndex < candidates.Count)
        {
            GameManager.instance.HPLinkGuardians(user, candidates[chosenIndex]);
            GameManager.instance.ShowGameplayMessage($"{user.card.visualName} obsessively linked with {candidates[chosenIndex].card.visualName}.");
        }
    }
}
