/*
 * Board-wide effect that sends every listed guardian without Stealth to the discard pile and
 * announces each one. It runs on GameManager, blocks player actions and waits half a second. It
 * then banishes cards one at a time with a 0.1 second pause and unblocks at the end.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[CreateAssetMenu(menuName = "Abilities/Effect/DoorToDarknessAbility")]
public class DoorToDarknessAbility : CardAbilityBase
{
    public override void Activate(CardManager user, GameObject target = null)
    {
        GameManager.instance.StartCoroutine(DoDoorToDarknessEffect());
    }

    IEnumerator DoDoorToDarknessEffect()
    {
        GameManager.instance.BlockTurnPlayerActions(true);
        yield return new WaitForSeconds(0.5f);
        List<CardManager> guardians = GameManager.instance.GetAllGuardiansOnBoard();

        foreach (CardManager card in guardians)
        {
            if (!card.HasStatus(FirestormIDSystem.CardStatus.Stealth))
            {
                GameManager.instance.ShowGameplayMessage($"{card.card.visualName} was banished by Door to Darkness!");
                yield return new WaitForSeconds(0.1f);
                GameManager.instance.MoveCardToDiscardPile(card);
            }
        }

        GameManager.instance.BlockTurnPlayerActions(false);
    }
}
