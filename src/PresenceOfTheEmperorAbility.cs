using UnityEngine;

[CreateAssetMenu(menuName = "Abilities/Active/PresenceOfTheEmperor")]
public class PresenceOfTheEmperorAbility : CardAbilityBase
{
    public override bool CanActivate(CardManager user, GameObject target)
    {
        return true;
    }

    /// <summary>
    /// Only logs a message; no Max HP change is applied in this method.
    /// </summary>
    public override void Activate(CardManager user, GameObject target)
    {
        Debug.Log($"{user.card.name}'s Presence of the Emperor is active. Allied Guardians gain +10 Max HP.");
    }
}
