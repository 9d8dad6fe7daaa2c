/*
 * Ability asset that reacts when a status is broken: if the context object carries a
 * StatusBreakContext naming the watched status, the user gains the configured status.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Abilities/AddStatusOnStatusBreak")]
public class AddStatusOnStatusBreakAbility : CardAbilityBase
{
    public FirestormIDSystem.CardStatus statusToWatch;
    public FirestormIDSystem.CardStatus statusToAdd;

    public override bool CanActivate(CardManager user, GameObject target) => true;

    public override void Activate(CardManager user, GameObject context)
    {
        var breakContext = context.GetComponent<StatusBreakContext>();
        // A context without that component, or one that names a different broken status, does
        // nothing.
        if (breakContext != null && breakContext.brokenStatus == statusToWatch)
        {
            user.AddStatus(statusToAdd);
            Debug.Log($"{user.card.name} gained {statusToAdd} because {statusToWatch} was broken.");
        }
    }
}
