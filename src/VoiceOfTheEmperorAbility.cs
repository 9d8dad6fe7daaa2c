/*
 * Special ability that lets the user's player pick any Guardian on the board, from either team but
 * not the user itself, and passes it with attackReduction to GameManager.ResolveDebuffAttack, then
 * reports the attack before and after.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(menuName = "Abilities/Special/VoiceOfTheEmperor")]
public class VoiceOfTheEmperorAbility : CardAbilityBase
{
    public float attackReduction = 10f;

    public override bool CanActivate(CardManager user, GameObject target)
    {
        return true;
    }

    public override void Activate(CardManager user, GameObject target)
    {
        user.StartCoroutine(DoVoice(user));
    }

    private IEnumerator DoVoice(CardManager user)
    {
        // Actions are blocked before the target search, so every exit below, including the empty
        // case, must unblock them.
        GameManager.instance.BlockTurnPlayerActions(true);

        // Choice indices follow this list's order: each team's board slots in turn, then the cards
        // in each slot.
        var validTargets = GameManager.instance.allTeams
            .SelectMany(t => t.slots)
            .Where(s => s.slotType == FirestormIDSystem.BoardSlotType.Board)
            .SelectMany(s => s.inSlotCards)
            .Where(c => c.card.type == FirestormIDSystem.CardType.Guardian && c != user)
            .ToList();

        if (validTargets.Count == 0)
        {
            GameManager.instance.ShowGameplayMessage("No valid targets for Voice of the Emperor.");
            GameManager.instance.BlockTurnPlayerActions(false);
            yield break;
        }

        var choices = validTargets.Select(c => c.card.visualName).ToList();
        GameManager.instance.SyncChoiceSelectionToPlayer(user.teamIndex, choices, "Select a Guardian to silence");

        yield return new WaitUntil(() => GameManager.instance.selectedChoice > -1);

        int index = GameManager.instance.selectedChoice;
        GameManager.instance.selectedChoice = -1;

        if (index >= 0 && index < validTargets.Count)
        {
            var target = validTargets[index];
            // Read before the debuff so the message can show both values; how far the attack drops
            // is decided inside ResolveDebuffAttack.
            float originalAttack = target.currentAttack;

            GameManager.instance.ResolveDebuffAttack(user, target, attackReduction);

            GameManager.instance.ShowGameplayMessage(
                $"{target.card.name}'s attack reduced from {originalAttack} to {target.currentAttack} by Voice of the Emperor."
            );
        }


        GameManager.instance.BlockTurnPlayerActions(false);
    }
}
