/*
 * Active ability that is never usable, because CanActivate always returns false, and Activate does
 * nothing.
 */
using UnityEngine;
using FirestormIDSystem;

[CreateAssetMenu(menuName = "Abilities/Active/LooseFormation")]
public class LooseFormationAbility : CardAbilityBase
{
    public override bool CanActivate(CardManager user, GameObject target)
    {
        return false;
    }

    public override void Activate(CardManager user, GameObject target)
    {
    }
}
