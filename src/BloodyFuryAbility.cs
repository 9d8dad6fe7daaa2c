/*
 * Passive ability that lets the user's player choose between an attack buff of attackBoost and the
 * Fury status. A coroutine on the user blocks player actions and shows the two options. It waits
 * for GameManager.selectedChoice to leave -1, resets it, applies the pick and unblocks.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[CreateAssetMenu(menuName = "Abilities/Passive/BloodyFury")]
public class BloodyFuryAbility : CardAbilityBase
{
    public float attackBoost = 10f;

    public override bool CanActivate(CardManager user, GameObject target)
    {
        return true;
    }

    public override void Activate(CardManager user, GameObject target)
    {
        user.StartCoroutine(Execute(user));
    }

    private IEnumerator Execute(CardManager user)
    {
        GameManager.instance.BlockTurnPlayerActions(true);

        GameManager.instance.SyncChoiceSelectionToPlayer(user.teamIndex, new List<string> { "Gain ATK", "Gain Fury" }, "Select Your Bloody Fury Buff");
        yield return new WaitUntil(() => GameManager.instance.selectedChoice > -1);

        int choiceIndex = GameManager.instance.selectedChoice;
        GameManager.instance.selectedChoice = -1;

        // Index 0 is the ATK option; any other index, including an out-of-range one, grants Fury.
        if (choiceIndex == 0)
        {
            GameManager.instance.ResolveBuffAttack(user, user, attackBoost);
            Debug.Log($"{user.card.name} gained +{attackBoost} ATK from Bloody Fury.");
        }
        else
        {
            user.AddStatus(FirestormIDSystem.CardStatus.Fury);
            Debug.Log($"{user.card.name} gained Fury from Bloody Fury.");
        }

        GameManager.instance.BlockTurnPlayerActions(false);
    }


}
