/*
 * Rolls two dice through the user's card and turns the total into Windwalk targeting flags stored
 * on that card. Activate only starts the coroutine, so the flags change when the roll finishes,
 * not when Activate returns. Totals of 6 or less allow Guardian targets, and higher totals also
 * allow structure targets.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using FirestormIDSystem;

[CreateAssetMenu(menuName = "Abilities/Special/BaolanSentinel_WindwalkAbility")]
public class BaolanSentinel_WindwalkAbility : CardAbilityBase
{
    void OnEnable()
    {
        abilityName = "Windwalk";
        description = "Roll 2 dice. On 1–6: can target any visible Guardian. On 7–12: can target enemy bases or Guardians (excluding Stealth).";
        type = AbilityType.Special;
        dzCost = 0;
        requiresTarget = false;
    }

    public override void Activate(CardManager user, GameObject target)
    {
        user.StartCoroutine(ResolveWindwalk(user));
    }

    IEnumerator ResolveWindwalk(CardManager user)
    {
        yield return user.StartCoroutine(user.RollDoubleDiceCoroutine());

        int total = user.currentDiceNumber + user.currentDiceNumber_2;
        // Both flags are cleared first, so a structure permission left by an earlier high roll
        // does not survive a low one.
        user.windwalkAllowGuardianTarget = false;
        user.windwalkAllowStructureTarget = false;

        // Example: 2 and 4 give 6, which takes this branch; 3 and 4 give 7, which takes the other.
        if (total <= 6)
        {
            user.windwalkAllowGuardianTarget = true;
            user.windWalkLevel1Effect?.Play();
            GameManager.instance.ShowGameplayMessage("Windwalk: You may now target any visible Guardian.");
        }
        else
        {
            user.windwalkAllowGuardianTarget = true;
            user.windwalkAllowStructureTarget = true;
            user.windWalkLevel2Effect?.Play();
            GameManager.instance.ShowGameplayMessage("Windwalk: You may now target enemy Guardians and bases (excluding Stealth).");
        }
    }
}
