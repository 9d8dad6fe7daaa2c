/*
 * Special ability that lets the user's team pick one of its Guardians on the board and gives it
 * Shield. Activate hands the work to a coroutine on the user, which blocks turn actions while the
 * player chooses and releases them once the choice is read.
 */
using UnityEngine;
using System.Linq;
using FirestormIDSystem;

[CreateAssetMenu(menuName = "Abilities/Special/ShieldWall")]
public class ShieldWallAbility : CardAbilityBase
{
    public override bool CanActivate(CardManager user, GameObject target)
    {
        return true;
    }

    public override void Activate(CardManager user, GameObject target)
    {
        user.StartCoroutine(DoShieldChoice(user));
    }

    private System.Collections.IEnumerator DoShieldChoice(CardManager user)
    {
        var team = GameManager.instance.allTeams[user.teamIndex];
        // The user is not filtered out here, so a Guardian can shield itself.
        var allies = team.slots
            .Where(s => s.slotType == BoardSlotType.Board)
            .SelectMany(s => s.inSlotCards)
            .Where(c => c.card.type == CardType.Guardian)
            .ToList();

        // With no Guardian on the board the coroutine ends before blocking actions, so nothing
        // needs releasing.
        if (allies.Count == 0)
        {
            GameManager.instance.ShowGameplayMessage("No valid Guardians to Shield.");
            yield break;
        }

        var choices = allies.Select(c => c.card.visualName).ToList();

        GameManager.instance.BlockTurnPlayerActions(true);
        GameManager.instance.SyncChoiceSelectionToPlayer(user.teamIndex, choices, "Choose a Guardian to Shield");

        yield return new WaitUntil(() => GameManager.instance.selectedChoice > -1);

        int choice = GameManager.instance.selectedChoice;
        // Reset to -1 so the next prompt waits for a fresh pick.
        GameManager.instance.selectedChoice = -1;
        GameManager.instance.BlockTurnPlayerActions(false);

        if (choice >= 0 && choice < allies.Count)
        {
            allies[choice].AddStatus(CardStatus.Shield);
            GameManager.instance.ShowGameplayMessage($"{allies[choice].card.name} is now Shielded!");
        }
    }

}
