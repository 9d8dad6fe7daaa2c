/*
 * Gives the user's team one Summon Point through the game manager when activated, and logs the
 * defeat.
 */
using UnityEngine;
using FirestormIDSystem;

[CreateAssetMenuAttribute(menuName = "Abilities/GainSummonPointOnDefeat")]
public class GainSummonPointOnDefeat : CardAbilityBase {
    public override void Activate(CardManager user, GameObject context) {
        GameManager.instance.AddTeamPoint(user.teamIndex, CurrencyName.SummonPoint, 1);
        Debug.Log($"{user.card.name} was defeated — {user.teamIndex} gains +1 Summon Point!");
    }
}
