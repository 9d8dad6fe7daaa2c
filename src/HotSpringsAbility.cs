/*
 * Sets up a passive field aura with no trigger event. Activate is empty, so this class does not
 * apply the Burn immunity or healing named in the description.
 */
using UnityEngine;
using FirestormIDSystem;

[CreateAssetMenuAttribute(menuName = "Abilities/Field/HotSprings")]
public class HotSpringsAbility : CardAbilityBase
{
    void OnEnable()
    {
        abilityName = "Hot Springs Aura";
        description = "While this Field card is active, guardians are immune to Burn and heal +5 HP at the start of its controller's turn.";
        type = AbilityType.Passive;
        requiresTarget = false;
        trigger = TriggerEvent.None;
        dzCost = 0;
    }

    public override void Activate(CardManager user, GameObject target)
    {
    }
}
