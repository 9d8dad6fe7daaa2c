/*
 * Ability asset that adds the configured status to the target card, but only when the target has a
 * CardManager and is on a different team from the user.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Abilities/AddStatusToEnemy")]
public class AddStatusToEnemyAbility : CardAbilityBase
{
    public FirestormIDSystem.CardStatus statusToAdd;

    public override void Activate(CardManager user, GameObject target)
    {
        var targetCard = target.GetComponent<CardManager>();
        if (targetCard != null && targetCard.teamIndex != user.teamIndex)
        {
            targetCard.AddStatus(statusToAdd);
            Debug.Log($"{user.card.name} inflicted {statusToAdd} on {targetCard.card.name}");
        }
    }
}
