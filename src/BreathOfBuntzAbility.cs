/*
 * Passive ability that heals each guardian in the user's own board slots by healAmount through
 * GameManager.ResolveHeal, leaving out the user itself.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Abilities/Passive/BreathOfBuntz")]
public class BreathOfBuntzAbility : CardAbilityBase
{
    public int healAmount = 20;

    public override void Activate(CardManager user, GameObject context)
    {
        // Get all cards on the player's side
        var team = GameManager.instance.allTeams[user.teamIndex];
        foreach (var slot in team.slots)
        {
            if (slot.slotType == FirestormIDSystem.BoardSlotType.Board)
            {
                foreach (CardManager card in slot.inSlotCards)
                {
                    // Non-guardians and the user are skipped; for example, three board guardians
                    // including the user receive two heals of 20.
                    if (card.card.type == FirestormIDSystem.CardType.Guardian &&
                        card != null && card != user)  // Skip null cards and self
                    {
                        GameManager.instance.ResolveHeal(user, card, healAmount);
                    }
                }
            }
        }
        
    }
}
