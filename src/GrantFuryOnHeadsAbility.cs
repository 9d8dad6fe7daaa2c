/*
 * Lets a card give Fury to another of its own team's Guardians on a coin flip. CanActivate checks
 * the target and explains any refusal in a gameplay message. Activate starts a coroutine on the
 * user that blocks player actions, waits for the flip, adds Fury on heads, then unblocks.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using FirestormIDSystem;

[CreateAssetMenu(menuName = "Abilities/Special/GrantFuryOnHeads")]
public class GrantFuryOnHeadsAbility : CardAbilityBase
{
    public override bool CanActivate(CardManager user, GameObject target)
    {
        // A missing target, or one without a CardManager, is refused without a message.
        if (target == null) return false;

        CardManager targetCard = target.GetComponent<CardManager>();
        if (targetCard == null) return false;

        if (targetCard.teamIndex != user.teamIndex)
        {
            GameManager.instance.ShowGameplayMessage("You can only target your own Guardians.");
            return false;
        }

        if (targetCard == user)
        {
            GameManager.instance.ShowGameplayMessage("You can't target yourself.");
            return false;
        }

        if (targetCard.card.type != CardType.Guardian)
        {
            GameManager.instance.ShowGameplayMessage("Only Guardians can receive Fury.");
            return false;
        }

        return true;
    }

    public override void Activate(CardManager user, GameObject target)
    {
        CardManager ally = target.GetComponent<CardManager>();
        if (ally == null) return;

        user.StartCoroutine(FlipCoinThenApplyFury(user, ally));
    }

    private IEnumerator FlipCoinThenApplyFury(CardManager user, CardManager ally)
    {
        // Actions stay blocked while the flip runs, so the player cannot act before the result is
        // applied. The unblock at the end runs on both heads and tails.
        GameManager.instance.BlockTurnPlayerActions(true);

        yield return user.StartCoroutine(user.FlipCoin());

        if (user.currentCoinIsHead)
        {
            ally.AddStatus(CardStatus.Fury);
            GameManager.instance.ShowGameplayMessage(ally.card.name + " gained Fury!");
        }
        else
        {
            GameManager.instance.ShowGameplayMessage("The coin landed Tails. No effect.");
        }

        GameManager.instance.BlockTurnPlayerActions(false);
    }
}
