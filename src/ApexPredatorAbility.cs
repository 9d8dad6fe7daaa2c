/*
 * Ability asset whose CanActivate always returns false and whose Activate does nothing.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Abilities/Active/ApexPredator")]
public class ApexPredatorAbility : CardAbilityBase
{

    public override bool CanActivate(CardManager user, GameObject target)
    {
        return false;
    }

    public override void Activate(CardManager user, GameObject target)
    {

    }
}
