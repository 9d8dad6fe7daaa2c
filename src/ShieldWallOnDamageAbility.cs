/*
 * Passive ability that prompts the user's team to pick one of its Guardians on the board, the user
 * included, and gives it Shield; the prompt runs in a coroutine on the user.
 */
using UnityEngine;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

[CreateAssetMenu(menuName = "Abilities/Passive/ShieldWallOnDamage")]
public class ShieldWallOnDamageAbility : CardAbilityBase
{
    public override void Activate(CardManager user, GameObject context)
    {
        user.StartCoroutine(SelectAllyToShield(user));
    }

    private IEnumerator SelectAllyToShield(CardManager user)
    {
        var allies = GameManager.instance.allTeams[user.teamIndex].slots
            .Where(s => s.slotType == FirestormIDSystem.BoardSlotType.Board)
            .SelectMany(s => s.inSlotCards)
            .Where(c => c.card.type == FirestormIDSystem.CardType.Guardian)
            .ToList();

        // With no Guardian on the board the coroutine ends silently, before actions are blocked,
        // so nothing needs to be released.
        if (allies.Count == 0) yield break;

        var choices = allies.Select(c => c.card.visualName).ToList();

        GameManager.instance.BlockTurnPlayerActions(true);
        GameManager.instance.SyncChoiceSelectionToPlayer(user.teamIndex, choices, "Choose a Guardian to Shield");

        // selectedChoice is shared GameManager state: the wait ends once a pick is set, and the
        // value goes back to -1 right after it is read.
        yield return new WaitUntil(() => GameManager.instance.selectedChoice > -1);

        int selectedIndex = GameManager.instance.selectedChoice;
        GameManager.instance.selectedChoice = -1;
        GameManager.instance.BlockTurnPlayerActions(false);

        if (selectedIndex >= 0 && selectedIndex < allies.Count)
        {
            var chosen = allies[selectedIndex];
            chosen.AddStatus(FirestormIDSystem.CardStatus.Shield);
            GameManager.instance.ShowGameplayMessage($"{chosen.card.name} was Shielded by Shieldmaster Turt.");
        }
    }
}
