/*
 * Heals a damaged allied Guardian, other than the user, by healAmount when activated.
 */
using UnityEngine;
using FirestormIDSystem;

[CreateAssetMenu(menuName = "Abilities/HealAllyGuardian")]
public class HealAllyGuardianAbility : CardAbilityBase
{
    public float healAmount = 10f;

    public override bool CanActivate(CardManager user, GameObject target)
    {
        CardManager allyTarget = target.GetComponent<CardManager>();
        // Every check must hold: a CardManager, not the user, same team, a Guardian, and below
        // maximum health. A Guardian at full health is refused.
        return allyTarget != null &&
            allyTarget != user &&
            allyTarget.teamIndex == user.teamIndex &&
            allyTarget.card.type == CardType.Guardian &&
            allyTarget.currentHealth < allyTarget.GetMaxHealth();
    }

    public override void Activate(CardManager user, GameObject target)
    {
        CardManager allyTarget = target.GetComponent<CardManager>();
        if (allyTarget == null) return;

        GameManager.instance.ResolveHeal(user, allyTarget, healAmount);
    }
}
