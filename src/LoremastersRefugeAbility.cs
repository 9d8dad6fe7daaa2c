/*
 * Sets up a passive field aura with no trigger event. Activate is empty, so this class does not
 * carry out the ability nullification named in the description.
 */
using UnityEngine;
using FirestormIDSystem;

[CreateAssetMenuAttribute(menuName = "Abilities/Field/LoremastersRefuge")]
public class LoremastersRefugeAbility : CardAbilityBase
{
    public override void Activate(CardManager user, GameObject target)
    {
    }

    void OnEnable()
    {
        abilityName = "Loremaster's Refuge Aura";
        description = "All abilities are nullified while this card is active.";
        type = AbilityType.Passive;
        requiresTarget = false;
        trigger = TriggerEvent.None;
        dzCost = 0;
    }
}
