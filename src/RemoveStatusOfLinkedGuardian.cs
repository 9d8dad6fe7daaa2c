/*
 * Equipment ability that clears statusToRemove, Exhausted by default, from the Guardian the
 * equipment is linked to; with no linked Guardian, or one without that status, nothing changes.
 */
using UnityEngine;
using FirestormIDSystem;

[CreateAssetMenuAttribute(menuName = "Abilities/Equipment/RemoveStatusOfLinkedGuardian")]
public class RemoveStatusOfLinkedGuardian: CardAbilityBase
{
    public CardStatus statusToRemove = CardStatus.Exhausted;
    public override void Activate(CardManager user, GameObject context)
    {
        if (user.linkedGuardianOfEquipment != null && user.linkedGuardianOfEquipment.HasStatus(statusToRemove))
        {
            user.linkedGuardianOfEquipment.RemoveStatus(statusToRemove);
        }
    }
}
