/*
 * Special ability that, on a heads coin flip, moves one negative status from the user to an
 * opposing guardian in the same lane. CanActivate validates the target. Activate runs the flip and
 * the transfer as a coroutine hosted on GameManager, which waits for the user's FlipCoin routine
 * before reading currentCoinIsHead.
 */
using UnityEngine;
using System.Collections;

[CreateAssetMenu(menuName = "Abilities/Special/CastSneeze")]
public class CastSneezeAbility : CardAbilityBase
{
    public override bool CanActivate(CardManager user, GameObject target)
    {
        var targetCard = target.GetComponent<CardManager>();
        // Both currentSlot values are read, so the user and the target each need a slot for this
        // check.
        return targetCard != null && targetCard != user && targetCard.teamIndex != user.teamIndex &&
               targetCard.card.type == FirestormIDSystem.CardType.Guardian && targetCard.currentSlot.lane == user.currentSlot.lane;
    }

    public override void Activate(CardManager user, GameObject target)
    {
        GameManager.instance.StartCoroutine(PerformCoinFlip(user, target));
    }

    IEnumerator PerformCoinFlip(CardManager user, GameObject target)
    {
        yield return user.FlipCoin(); // wait until coin flip is complete

        if (user.currentCoinIsHead)
        {
            var targetCard = target.GetComponent<CardManager>();

            // The array order sets priority: only the first status the user has is moved, so a
            // user with Burned and Poison passes on Burned and keeps Poison.
            var negativeStatuses = new[]
            {
                FirestormIDSystem.CardStatus.Paralyzed,
                FirestormIDSystem.CardStatus.Burned,
                FirestormIDSystem.CardStatus.Poison,
                FirestormIDSystem.CardStatus.Confusion,
                FirestormIDSystem.CardStatus.Exhausted,
            };

            FirestormIDSystem.CardStatus? transferredStatus = null;

            foreach (var status in negativeStatuses)
            {
                if (user.HasStatus(status))
                {
                    transferredStatus = status;
                    break;
                }
            }

            if (transferredStatus.HasValue)
            {
                // The status leaves the user even if the target has no CardManager, because the
                // add is a null-conditional call.
                user.RemoveStatus(transferredStatus.Value);
                targetCard?.AddStatus(transferredStatus.Value);

                Debug.Log($"{user.card.name} transferred {transferredStatus.Value} to {target.name} via Cast Sneeze.");
            }
            else
            {
                Debug.Log($"{user.card.name} had no negative status to transfer via Cast Sneeze.");
            }
        }
        else
        {
            Debug.Log("Cast Sneeze failed. Tails was flipped, no effect.");
        }
    }
}
