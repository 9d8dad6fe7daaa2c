/*
 * Equipment ability whose CanActivate always returns false and whose Activate is empty, so calling
 * it has no effect.
 */
using UnityEngine;

[CreateAssetMenuAttribute(menuName = "Abilities/Equipment/LightningMagicRune_ParalysisAbility")]
public class LightningMagicRune_ParalysisAbility : CardAbilityBase
{
    public override bool CanActivate(CardManager user, GameObject target)
    {
        return false;
    }

    public override void Activate(CardManager user, GameObject target)
    {
        
    }
}
