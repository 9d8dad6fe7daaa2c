/*
 * Lets the player repair one of their team's damaged structures for a fixed 10 HP. Activate starts
 * a coroutine that lists the repairable structures, asks the player through the game manager's
 * shared selectedChoice, then heals the chosen one. The DZ cost is computed from the card's use
 * counts.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FirestormIDSystem;

[CreateAssetMenu(menuName = "Abilities/Equipment/RepairHammer_Ability")]
public class RepairHammer_Ability : CardAbilityBase
{
    private int healAmount = 10;

    void OnEnable()
    {
        abilityName = "Repair Hammer";
        description = "Heals a damaged structure. DZ cost increases with each use.";
        type = AbilityType.Special;
        requiresTarget = false;
    }

    public override void Activate(CardManager user, GameObject target)
    {
        user.StartCoroutine(SelectStructureToRepair(user));
    }

    IEnumerator SelectStructureToRepair(CardManager user)
    {
        // Structures at 0 HP or below, and those already at full health, are left out.
        var repairableStructures = GameManager.instance.allTeams[user.teamIndex].structures
            .Where(s => s.currentHealth > 0 && s.currentHealth < s.maxHealth).ToList();

        if (repairableStructures.Count == 0)
        {
            GameManager.instance.ShowGameplayMessage("No damaged structures to repair.");
            yield break;
        }

        List<string> choices = repairableStructures
            .Select(s => $"{s.gameObject.name} ({s.currentHealth}/{s.maxHealth})")
            .ToList();

        GameManager.instance.BlockTurnPlayerActions(true);
        GameManager.instance.SyncChoiceSelectionToPlayer(user.teamIndex, choices, "Choose a structure to repair");

        // Unlike the Guardian prompts in these abilities, this prompt is shown even when only one
        // structure qualifies.
        yield return new WaitUntil(() => GameManager.instance.selectedChoice > -1);

        int chosenIndex = GameManager.instance.selectedChoice;
        GameManager.instance.selectedChoice = -1;
        GameManager.instance.BlockTurnPlayerActions(false);

        if (chosenIndex >= 0 && chosenIndex < repairableStructures.Count)
        {
            StructureManager chosen = repairableStructures[chosenIndex];
            chosen.ReceiveHeal(healAmount);
            GameManager.instance.ShowGameplayMessage($"{chosen.gameObject.name} was repaired for {healAmount} HP!");
        }
    }

    public override int GetAbilityDZCost(CardManager user, GameObject target)
    {
        // The cost is the base cost plus the gap between card.use and currentUse. With dzCost 0
        // and use 3, a currentUse of 3 costs 0 and a currentUse of 1 costs 2.
        return dzCost + user.card.use - user.currentUse;
    }
}
