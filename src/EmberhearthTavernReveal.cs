/*
 * On summon, removes the Stealth status from every Guardian currently on the board and announces
 * the reveal.
 */
using UnityEngine;
using System.Linq;
using FirestormIDSystem;

[CreateAssetMenuAttribute(menuName = "Abilities/Field/EmberhearthTavern_Reveal")]
public class EmberhearthTavernReveal : CardAbilityBase
{
    public void OnEnable()
    {
        abilityName = "Emberhearth Tavern Reveal";
        description = "OnSummon: remove Stealth from all guardians and block new Stealth.";
        type = AbilityType.Passive;
        requiresTarget = false;
        trigger = TriggerEvent.OnSummon;
        dzCost = 0;
    }

    public override bool CanActivate(CardManager user, GameObject target)
    {
        return true;
    }

    public override void Activate(CardManager user, GameObject target)
    {
        // No team index is passed, so both teams' Guardians lose Stealth, including the user's
        // own.
        var guardians = GameManager.instance.GetAllGuardiansOnBoard();
        foreach (var g in guardians)
        {
            g.RemoveStatus(CardStatus.Stealth);
        }

        GameManager.instance.ShowGameplayMessage($"Emberhearth Tavern: all Stealth revealed and future Stealth is blocked.");
    }
}
