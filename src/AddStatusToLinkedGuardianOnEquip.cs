/*
 * Equipment ability that adds a status, Shield unless changed in the asset, to the guardian the
 * equipment is linked to; unlinked equipment does nothing.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Abilities/Equipment/AddStatusToLinkedGuardianOnEquip")]
public class AddStatusToLinkedGuardianOnEquip : CardAbilityBase
{
    public FirestormIDSystem.CardStatus statusToAdd = FirestormIDSystem.CardStatus.Shield;

    public override void Activate(CardManager user, GameObject context)
    {
        if (user.linkedGuardianOfEquipment != null)
        {
            user.linkedGuardianOfEquipment.AddStatus(statusToAdd);
        }
    }
}
