/*
 * Passive ability that lets the user's team pick another of its Guardians on the board and gives
 * it Shield. Activate hands the work to a coroutine on the user, which blocks turn actions while
 * the player chooses.
 */
using UnityEngine;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

[CreateAssetMenu(menuName = "Abilities/Passive/ProtectorOfBuntz")]
public class ProtectorOfBuntzAbility : CardAbilityBase
{
    public override void Activate(CardManager user, GameObject context)
    {
        // The coroutine runs on the user's MonoBehaviour, because an ability asset has no
        // StartCoroutine of its own.
        user.StartCoroutine(ApplyShieldToChoice(user));
    }

    private IEnumerator ApplyShieldToChoice(CardManager user)
    {
        // The user itself is left out, and the order of this list is the order of the choices
        // shown.
        var allies = GameManager.instance.allTeams[user.teamIndex].slots
            .Where(s => s.slotType == FirestormIDSystem.BoardSlotType.Board)
            .SelectMany(s => s.inSlotCards)
            .Where(c => c != user && c.card.type == FirestormIDSystem.CardType.Guardian)
            .ToList();

        if (allies.Count == 0)
            yield break;

        var choices = allies.Select(c => c.card.visualName).ToList();

        GameManager.instance.BlockTurnPlayerActions(true);
        GameManager.instance.SyncChoiceSelectionToPlayer(user.teamIndex, choices, "Choose a Guardian to Shield");

        // selectedChoice is shared GameManager state that stays -1 until a pick arrives; resetting
        // it below keeps the next prompt from ending at once.
        yield return new WaitUntil(() => GameManager.instance.selectedChoice > -1);

        int index = GameManager.instance.selectedChoice;
        GameManager.instance.selectedChoice = -1;
        GameManager.instance.BlockTurnPlayerActions(false);

        // An index outside the list gives no Shield, but actions were already unblocked above.
        if (index >= 0 && index < allies.Count)
        {
            CardManager target = allies[index];
            target.AddStatus(FirestormIDSystem.CardStatus.Shield);
            GameManager.instance.ShowGameplayMessage($"{target.card.visualName} gains Shield from Protector of Büntz.");
        }
    }
}
