/*
 * Lets the user's player pick one opposing board guardian that has Stealth, then removes that
 * Stealth. Activate starts a coroutine on the user that lists the candidates and sends their names
 * through GameManager. It blocks player actions, waits on the shared selectedChoice field, applies
 * the pick and then unblocks.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

[CreateAssetMenu(menuName = "Abilities/Special/BagOfSalt")]
public class BagOfSaltAbility : CardAbilityBase
{
    public override void Activate(CardManager user, GameObject context)
    {
        user.StartCoroutine(RemoveStealthFromChoice(user));
    }

    private IEnumerator RemoveStealthFromChoice(CardManager user)
    {
        int opponentIndex = user.GetOpponentTeamIndex();
        // The list order fixes the indexes the player chooses from, so the same list is used both
        // to send names and to resolve the choice.
        var stealthGuardians = GameManager.instance.allTeams[opponentIndex].slots
            .Where(s => s.slotType == FirestormIDSystem.BoardSlotType.Board)
            .SelectMany(s => s.inSlotCards)
            .Where(c => c.card.type == FirestormIDSystem.CardType.Guardian && c.HasStatus(FirestormIDSystem.CardStatus.Stealth))
            .ToList();

        if (stealthGuardians.Count == 0)
        {
            GameManager.instance.ShowGameplayMessage("No Stealth Guardians to reveal.");
            yield break;
        }

        // Gather names for sync
        List<string> names = stealthGuardians.Select(c => c.card.visualName).ToList();

        // Sync to player for selection
        GameManager.instance.BlockTurnPlayerActions(true);
        GameManager.instance.SyncChoiceSelectionToPlayer(user.teamIndex, names, "Choose a Stealth Guardian to reveal");

        yield return new WaitUntil(() => GameManager.instance.selectedChoice > -1);

        int index = GameManager.instance.selectedChoice;
        // Resetting to -1 frees the shared field for the next prompt; if it stayed set, the next
        // WaitUntil would pass at once.
        GameManager.instance.selectedChoice = -1;
        GameManager.instance.BlockTurnPlayerActions(false);

        // An out-of-range index reveals nothing, but actions were already unblocked above.
        if (index >= 0 && index < stealthGuardians.Count)
        {
            stealthGuardians[index].RemoveStatus(FirestormIDSystem.CardStatus.Stealth);
            GameManager.instance.ShowGameplayMessage($"{stealthGuardians[index].card.visualName} was revealed!");
        }
    }
}
