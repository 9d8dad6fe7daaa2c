/*
 * Ability asset that adds a status, Exhausted by default, to the first guardian found on the
 * opposing board in the user's lane.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Abilities/AddStatusToSameLaneEnemy")]
public class AddStatusToSameLaneEnemyAbility : CardAbilityBase
{
    public FirestormIDSystem.CardStatus statusToAdd = FirestormIDSystem.CardStatus.Exhausted;

    public override void Activate(CardManager user, GameObject context)
    {
        // A user with no current slot gets lane -1 and the ability stops.
        int lane = user.currentSlot?.lane ?? -1;
        if (lane == -1) return;

        // 1 - teamIndex picks the other side, which works for two teams indexed 0 and 1.
        var opponentSide = GameManager.instance.allTeams[1 - user.teamIndex];
        foreach (var slot in opponentSide.slots)
        {
            if (slot.slotType != FirestormIDSystem.BoardSlotType.Board || slot.lane != lane) continue;

            foreach (var card in slot.inSlotCards)
            {
                if (card.card.type == FirestormIDSystem.CardType.Guardian)
                {
                    card.AddStatus(statusToAdd);
                    Debug.Log($"{user.card.name} applied {statusToAdd} to {card.card.name} in lane {lane}");
                    // Returning here limits the effect to one guardian even if several share the
                    // lane.
                    return;
                }
            }
        }
    }
}
