/*
 * Lets the user's player pick one allied Guardian from GameManager.GetAllGuardiansOnBoard and
 * gives it both Fury and Shield. The choice runs in a coroutine on the user with turn actions
 * blocked until the statuses are applied.
 */
using System.Collections;
using System.Linq;
using FirestormIDSystem;
using UnityEngine;

[CreateAssetMenu(menuName = "Abilities/Effect/WorldRecordPaceAbility")]
public class WorldRecordPaceAbility : CardAbilityBase
{
    public override void Activate(CardManager user, GameObject ignored)
    {
        user.StartCoroutine(DoWorldRecordPace(user));
    }

    private IEnumerator DoWorldRecordPace(CardManager user)
    {
        var validTargets = GameManager.instance.GetAllGuardiansOnBoard(user.teamIndex).ToList();
        // This check comes before actions are blocked, so the empty case has nothing to release.
        if (validTargets.Count == 0)
        {
            GameManager.instance.ShowGameplayMessage("No allied Guardians to target.");
            yield break;
        }

        var options = validTargets.Select(c => c.card.visualName).ToList();
        GameManager.instance.BlockTurnPlayerActions(true);
        GameManager.instance.SyncChoiceSelectionToPlayer(user.teamIndex, options, "Choose a Guardian to boost");

        // Any non-negative value ends the wait.
        yield return new WaitUntil(() => GameManager.instance.selectedChoice >= 0);
        int selectedIndex = GameManager.instance.selectedChoice;
        // Reset to -1 so the next prompt that waits on selectedChoice does not end at once on this
        // pick.
        GameManager.instance.selectedChoice = -1;

        // The pick indexes validTargets directly, in the order the options were listed.
        var chosen = validTargets[selectedIndex];
        chosen.AddStatus(CardStatus.Fury);
        chosen.AddStatus(CardStatus.Shield);

        GameManager.instance.ShowGameplayMessage($"{chosen.card.visualName} gained Fury and a Shield from World Record Pace!");
        GameManager.instance.BlockTurnPlayerActions(false);
    }
}
