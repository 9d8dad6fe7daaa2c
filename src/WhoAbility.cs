/*
 * Rolls one die for the user, then has the player pick an enemy Guardian on the board: an even
 * roll deals damageAmount through ResolveCustomAttack and an odd roll gives Poison. Actions stay
 * blocked from before the roll until the effect is applied or no target is found.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(menuName = "Abilities/Special/Who")]
public class WhoAbility : CardAbilityBase
{
    public float damageAmount = 25f;

    public override bool CanActivate(CardManager user, GameObject target)
    {
        return true;
    }

    public override void Activate(CardManager user, GameObject target)
    {
        user.StartCoroutine(DoWhoAbility(user));
    }

    private IEnumerator DoWhoAbility(CardManager user)
    {
        GameManager.instance.BlockTurnPlayerActions(true);

        // Yielding on the nested coroutine waits for the roll to finish, so currentDiceNumber
        // holds the new result when it is read.
        yield return user.StartCoroutine(user.RollSingleDiceCoroutine());

        int roll = user.currentDiceNumber;
        GameManager.instance.ShowGameplayMessage($"{user.card.name} rolled a {roll}!");

        // Gather enemy guardians
        var enemyGuardians = GameManager.instance.allTeams[1 - user.teamIndex].slots
            .Where(s => s.slotType == FirestormIDSystem.BoardSlotType.Board)
            .SelectMany(s => s.inSlotCards)
            .Where(c => c.card.type == FirestormIDSystem.CardType.Guardian)
            .ToList();

        // The enemy list above takes team 1 - teamIndex, so team 0 faces team 1 and team 1 faces
        // team 0; with no Guardian there, actions are unblocked before leaving.
        if (enemyGuardians.Count == 0)
        {
            GameManager.instance.ShowGameplayMessage("No enemy Guardians available.");
            GameManager.instance.BlockTurnPlayerActions(false);
            yield break;
        }

        var choices = enemyGuardians.Select(c => c.card.visualName).ToList();
        // Parity picks the prompt here and the effect below: a roll of 4 asks for a target to
        // damage and deals 25 by default, a roll of 3 asks for one to Poison.
        string prompt = roll % 2 == 0 ? "Choose enemy to damage" : "Choose enemy to Poison";
        GameManager.instance.SyncChoiceSelectionToPlayer(user.teamIndex, choices, prompt);

        yield return new WaitUntil(() => GameManager.instance.selectedChoice > -1);

        int index = GameManager.instance.selectedChoice;
        GameManager.instance.selectedChoice = -1;

        if (index >= 0 && index < enemyGuardians.Count)
        {
            var target = enemyGuardians[index];

            if (roll % 2 == 0)
            {
                GameManager.instance.ResolveCustomAttack(user, target, damageAmount);
                GameManager.instance.ShowGameplayMessage($"{target.card.name} took {damageAmount} damage from Who!");
            }
            else
            {
                target.AddStatus(FirestormIDSystem.CardStatus.Poison);
                GameManager.instance.ShowGameplayMessage($"{target.card.name} was Poisoned by Who!");
            }
        }

        GameManager.instance.BlockTurnPlayerActions(false);
    }
}
