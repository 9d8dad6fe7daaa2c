/*
 * Passive rune ability that lets its user's player pick an opposing guardian and deals 10 damage
 * to it. OnEnable fills in the asset's name, description, type, OnUnequip trigger and no-target
 * flag. Activate starts a coroutine on the user that prompts through GameManager and waits on
 * selectedChoice.
 */
using UnityEngine;
using System.Collections;
using System.Linq;

[CreateAssetMenu(menuName = "Abilities/Passive/RageMagicRune_OnDiscardDamage")]
public class RageMagicRune_OnDiscardDamage : CardAbilityBase
{
    /// <summary>
    /// OnEnable runs whenever the asset is loaded, so these values replace whatever was set in the
    /// inspector.
    /// </summary>
    void OnEnable()
    {
        abilityName = "Final Outburst";
        description = "When discarded, deal 10 damage to a chosen Guardian on the board.";
        type = AbilityType.Passive;
        trigger = TriggerEvent.OnUnequip;
        requiresTarget = false;
    }

    public override void Activate(CardManager user, GameObject context)
    {
        user.StartCoroutine(SelectAndDamageGuardian(user));
    }

    private IEnumerator SelectAndDamageGuardian(CardManager user)
    {
        var allGuardians = GameManager.instance.GetAllGuardiansOnBoard(user.GetOpponentTeamIndex());
        if (allGuardians.Count == 0)
        {
            GameManager.instance.ShowGameplayMessage("No Guardians on the board to damage.");
            yield break;
        }

        var names = allGuardians.Select(c => c.card.visualName).ToList();
        GameManager.instance.BlockTurnPlayerActions(true);
        GameManager.instance.SyncChoiceSelectionToPlayer(user.teamIndex, names, "Choose a Guardian to damage (10)");

        yield return new WaitUntil(() => GameManager.instance.selectedChoice > -1);
        int indexPick = GameManager.instance.selectedChoice;

        GameManager.instance.selectedChoice = -1;

        // An out-of-range pick deals no damage but still unblocks actions; picking index 1 from
        // two names hits the second guardian.
        if (indexPick >= 0 && indexPick < allGuardians.Count)
        {
            var target = allGuardians[indexPick];
            GameManager.instance.ResolveCustomAttack(user, target, 10f);
            GameManager.instance.ShowGameplayMessage($"{target.card.visualName} was hit by the Rage Rune’s outburst!");
        }

        GameManager.instance.BlockTurnPlayerActions(false);
    }


}
