/*
 * Gives one of the user's Guardians on the board extra attack until the turn changes. The
 * coroutine picks the target directly when there is only one; otherwise it asks the player through
 * the game manager's shared selectedChoice. The buff's removal runs as a separate coroutine on the
 * target.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FirestormIDSystem;

[CreateAssetMenu(menuName = "Abilities/Effect/JuicingAbility")]
public class JuicingAbility : CardAbilityBase
{
    public float buffAmount = 10f;

    void OnEnable()
    {
        abilityName = "Juicing";
        description = "Temporarily grants +10 ATK to a selected allied Guardian for one turn.";
        dzCost = 3;
        requiresTarget = false;
    }

    public override void Activate(CardManager user, GameObject context)
    {
        user.StartCoroutine(DoJuicingBuff(user));
    }

    IEnumerator DoJuicingBuff(CardManager user)
    {
        int teamIndex = user.teamIndex;
        List<CardManager> choices = GameManager.instance.allTeams[teamIndex].cardManagers
            .Where(c => c.card.type == CardType.Guardian && c.boardPos == BoardSlotType.Board)
            .ToList();

        // With no Guardian on the board, the ability ends with a message and nothing else.
        if (choices.Count == 0)
        {
            GameManager.instance.ShowGameplayMessage("No valid ally to juice up.");
            yield break;
        }

        if (choices.Count == 1)
        {
            ApplyBuff(user, choices[0]);
            yield break;
        }

        List<string> choiceNames = choices.Select(c => c.card.visualName).ToList();
        GameManager.instance.BlockTurnPlayerActions(true);
        GameManager.instance.SyncChoiceSelectionToPlayer(teamIndex, choiceNames, "Choose a Guardian to buff");

        // selectedChoice holds -1 while no answer is pending. Resetting it to -1 afterwards lets
        // the next prompt wait again.
        yield return new WaitUntil(() => GameManager.instance.selectedChoice > -1);

        int chosenIndex = GameManager.instance.selectedChoice;
        GameManager.instance.selectedChoice = -1;
        GameManager.instance.BlockTurnPlayerActions(false);

        // An index outside the list applies no buff, though actions have already been unblocked.
        if (chosenIndex >= 0 && chosenIndex < choices.Count)
        {
            ApplyBuff(user, choices[chosenIndex]);
        }
    }

    void ApplyBuff(CardManager user, CardManager target)
    {
        GameManager.instance.ResolveBuffAttack(user, target, buffAmount);
        GameManager.instance.ShowGameplayMessage($"{target.card.visualName} is juiced up (+{buffAmount} ATK for this turn)!");
        target.StartCoroutine(RemoveBuffNextTurn(target));
    }

    IEnumerator RemoveBuffNextTurn(CardManager target)
    {
        int currentTurn = GameManager.instance.currentTurnTeamIndex;

        // The wait ends at the first change of turn index after the buff. A buff applied on team
        // 0's turn is removed as soon as the turn passes to any other team.
        yield return new WaitUntil(() => GameManager.instance.currentTurnTeamIndex != currentTurn);

        GameManager.instance.ResolveDebuffAttack(target, target, buffAmount);
        GameManager.instance.ShowGameplayMessage($"{target.card.visualName} lost the Juicing buff.");
    }
}
