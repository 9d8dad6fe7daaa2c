/*
 * Removes debuffAmount attack from every Guardian on the board of the user's team through the game
 * manager, whether or not that Guardian was juiced.
 */
using UnityEngine;
using FirestormIDSystem;

[CreateAssetMenu(menuName = "Abilities/Effect/JuicingDebuffAbility")]
public class JuicingDebuffAbility : CardAbilityBase
{
    public float debuffAmount = 10f;

    public override void Activate(CardManager user, GameObject target)
    {
        foreach (var c in GameManager.instance.allTeams[user.teamIndex].cardManagers)
        {
            if (c.card.type == CardType.Guardian && c.boardPos == BoardSlotType.Board)
            {
                GameManager.instance.ResolveDebuffAttack(user, c, debuffAmount);
            }
        }
    }
}
