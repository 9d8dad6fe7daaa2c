/*
 * Equipment ability whose CanActivate always returns false and whose Activate performs no action.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Abilities/Equipment/HolyMagicRuneAbility")]
public class HolyMagicRune_Ability : CardAbilityBase
{
    public override bool CanActivate(CardManager user, GameObject target)
    {
        return false;
    }

    public override void Activate(CardManager user, GameObject target)
    {
    
    }
}
