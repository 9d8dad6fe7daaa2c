/*
 * At round start, heals every Guardian on the board by healAmount through the game manager, then
 * announces the amount.
 */
using UnityEngine;
using FirestormIDSystem;

[CreateAssetMenu(menuName = "Abilities/Field/EmberhearthTavern_Heal")]
public class EmberhearthTavernHeal : CardAbilityBase
{
    public float healAmount = 10f;

    public void OnEnable()
    {
        abilityName = "Emberhearth Tavern Heal";
        description = "OnRoundStart: heal all guardians for +10 HP.";
        type = AbilityType.Passive;
        requiresTarget = false;
        trigger = TriggerEvent.OnRoundStart;
        dzCost = 0;
    }

    public override bool CanActivate(CardManager user, GameObject target)
    {
        return true;
    }

    public override void Activate(CardManager user, GameObject target)
    {
        // No team index is passed, so Guardians of both teams are healed, not just the user's.
        var guardians = GameManager.instance.GetAllGuardiansOnBoard();
        foreach (var g in guardians)
        {
            GameManager.instance.ResolveHeal(user, g, healAmount);
        }

        GameManager.instance.ShowGameplayMessage($"Emberhearth Tavern: all guardians healed for +{healAmount} HP.");
    }
}
