/*
 * Active ability that can never be used: CanActivate always returns false and Activate does
 * nothing.
 */
using UnityEngine;
using FirestormIDSystem;

[CreateAssetMenu(menuName = "Abilities/Active/GrantRushToThrustKnights")]
public class GrantRushToThrustKnightsAbility : CardAbilityBase
{
    public override bool CanActivate(CardManager user, GameObject target)
    {
        return false;
    }

    public override void Activate(CardManager user, GameObject target)
    {
    }
}
