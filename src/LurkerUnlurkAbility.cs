/*
 * Lets a stealthed card give up Stealth to Confuse the opposing Guardian in its own lane, and
 * CanActivate allows this only while the user has Stealth.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Abilities/Special/Unlurk")]
public class LurkerUnlurkAbility : CardAbilityBase
{
    public override bool CanActivate(CardManager user, GameObject target)
    {
        return user.HasStatus(FirestormIDSystem.CardStatus.Stealth);
    }

    public override void Activate(CardManager user, GameObject target)
    {
        // Stealth goes first, so it is removed even when the card has no slot and the method
        // returns below.
        user.RemoveStatus(FirestormIDSystem.CardStatus.Stealth);

        // A card with no current slot gets lane -1, which ends the activation.
        int lane = user.currentSlot?.lane ?? -1;
        if (lane == -1) return;

        CardManager enemy = GameManager.instance.GetGuardianInLane(user.GetOpponentTeamIndex(), lane);
        if (enemy != null)
        {
            enemy.AddStatus(FirestormIDSystem.CardStatus.Confusion);
            GameManager.instance.ShowGameplayMessage($"{enemy.card.name} was Confused by Lurker!");
        }
        else
        {
            GameManager.instance.ShowGameplayMessage("No enemy Guardian to Confuse.");
        }
    }
}
