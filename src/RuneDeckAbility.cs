/*
 * Gives one Summon Point on equip, then a chance of one more from a roll at turn starts. The
 * asset's trigger field, not the call, decides which branch runs.
 */
using UnityEngine;
using FirestormIDSystem;
using System.Collections;

[CreateAssetMenu(menuName = "Abilities/Equipment/RuneDeckAbility")]
public class RuneDeckAbility : CardAbilityBase
{
    public override void Activate(CardManager user, GameObject target)
    {
        if (trigger == TriggerEvent.OnEquip)
        {
            GameManager.instance.AddTeamPoint(user.teamIndex, CurrencyName.SummonPoint, 1);
            user.runeDeckTurnSkipper = 0;
            return;
        }

        if (trigger == TriggerEvent.OnOwnTurnStart)
        {
            GameManager.instance.StartCoroutine(RollAndCheckSPGain(user));
            return;
        }

        // The counter is set to 0 on equip, so the first opponent turn start only raises it to 1.
        // Rolling begins from the second one.
        if (trigger == TriggerEvent.OnOpponentTurnStart)
        {
            if (user.runeDeckTurnSkipper >= 1)
            {
                GameManager.instance.StartCoroutine(RollAndCheckSPGain(user));
            }
            user.runeDeckTurnSkipper++;
        }
    }

    private IEnumerator RollAndCheckSPGain(CardManager user)
    {
        yield return user.StartCoroutine(user.RollSingleDiceCoroutine());

        // Only a roll of exactly 6 gives the point.
        if (user.currentDiceNumber == 6)
        {
            GameManager.instance.AddTeamPoint(user.teamIndex, CurrencyName.SummonPoint, 1);
        }
    }
}
