/*
 * Equipment ability that always reports it cannot activate and has an empty Activate.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Abilities/Equipment/LordsBannerAbility")]
public class LordsBannerAbility : CardAbilityBase
{
    public override bool CanActivate(CardManager user, GameObject target)
    {
        return false;
    }

    public override void Activate(CardManager user, GameObject target)
    {
    }
}
