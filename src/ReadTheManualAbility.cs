/*
 * Adds bonusDZ DZ Points to the user's team, 3 unless the asset or an import row sets another
 * value, and shows the amount gained.
 */
using UnityEngine;
using FirestormIDSystem;

[CreateAssetMenuAttribute(menuName = "Abilities/Effect/ReadTheManualAbility")]
public class ReadTheManualAbility : CardAbilityBase
{
    public int bonusDZ = 3;

    public override void Activate(CardManager user, GameObject target)
    {
        GameManager.instance.AddTeamPoint(user.teamIndex, CurrencyName.DZPoint, bonusDZ);
        GameManager.instance.ShowGameplayMessage($"Gained {bonusDZ} DZ Points from Read the Manual.");
    }
}
