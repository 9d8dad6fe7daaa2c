/*
 * Heals the target by healAmount when it has a CardManager on the user's team, and ignores any
 * other target without a message.
 */
using UnityEngine;
using FirestormIDSystem;

[CreateAssetMenu(menuName = "Abilities/HealTarget")]
public class HealTargetAbility : CardAbilityBase
{
    public float healAmount = 10f;

    public override void Activate(CardManager user, GameObject target)
    {
        CardManager healTarget = target.GetComponent<CardManager>();
        if (healTarget != null && healTarget.teamIndex == user.teamIndex)
        {
            GameManager.instance.ResolveHeal(user, healTarget, healAmount);
            Debug.Log($"{user.card.name} healed {healTarget.card.name} for {healAmount} HP.");
        }
    }
}
