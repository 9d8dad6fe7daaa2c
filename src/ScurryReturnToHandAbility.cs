/*
 * CanActivate returns false for any user and target, and Activate has an empty body, so running it
 * changes nothing.
 */
using UnityEngine;
using FirestormIDSystem;

[CreateAssetMenuAttribute(menuName = "Abilities/Active/ScurryReturnToHand")]
public class ScurryReturnToHandAbility : CardAbilityBase
{
    public override bool CanActivate(CardManager user, GameObject target)
    {
        return false;
    }

    public override void Activate(CardManager user, GameObject target)
    {
    }
}
