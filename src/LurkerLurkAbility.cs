/*
 * Puts the user into Stealth. CanActivate refuses only when the user already has the Stealth
 * status, so the status cannot be added twice.
 */
using UnityEngine;
using FirestormIDSystem;

[CreateAssetMenu(menuName = "Abilities/Special/Lurk")]
public class LurkerLurkAbility : CardAbilityBase
{
    public override bool CanActivate(CardManager user, GameObject target)
    {
        return !user.HasStatus(CardStatus.Stealth);
    }

    public override void Activate(CardManager user, GameObject target)
    {
        user.AddStatus(CardStatus.Stealth);
        GameManager.instance.ShowGameplayMessage($"{user.card.name} entered Stealth.");
    }
}
