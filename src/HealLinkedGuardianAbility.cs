/*
 * Heals the Guardian this equipment is linked to by healAmount, and does nothing while no Guardian
 * is linked.
 */
using UnityEngine;
using FirestormIDSystem;

[CreateAssetMenu(menuName = "Abilities/Equipment/HealLinkedGuardian")]
public class HealLinkedGuardianAbility : CardAbilityBase
{
    public float healAmount = 5f;

    public override void Activate(CardManager user, GameObject context)
    {
        if (user.linkedGuardianOfEquipment != null)
        {
            GameManager.instance.ResolveHeal(user, user.linkedGuardianOfEquipment, healAmount);
        }
    }
}
