/*
 * Gives the user's team one Summon Point and announces it, and CanActivate returns true whatever
 * the user or target.
 */
using UnityEngine;
using FirestormIDSystem;

[CreateAssetMenuAttribute(menuName = "Abilities/Effect/SPTokenAbility")]
public class SPTokenAbility : CardAbilityBase
{
    public override void Activate(CardManager user, GameObject target)
    {
        GameManager.instance.AddTeamPoint(user.teamIndex, CurrencyName.SummonPoint, 1);
        GameManager.instance.ShowGameplayMessage("Gained +1 Summon Point!");
    }

    public override bool CanActivate(CardManager user, GameObject target)
    {
        return true;
    }
}
