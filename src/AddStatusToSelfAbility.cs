/*
 * Ability asset that gives the user a configured status; CanActivate refuses when the user is
 * immune to it, while Activate adds it without checking.
 */
using UnityEngine;

[CreateAssetMenuAttribute(menuName = "Abilities/AddStatusToSelf")]
public class AddStatusToSelfAbility : CardAbilityBase
{
    public FirestormIDSystem.CardStatus statusToAdd;

    public override bool CanActivate(CardManager user, GameObject target)
    {
        return !user.IsImmuneTo(statusToAdd);
    }

    public override void Activate(CardManager user, GameObject target)
    {
        user.AddStatus(statusToAdd);
        Debug.Log($"{user.card.name} gained {statusToAdd} via AddStatusToSelfAbility.");
    }
}
