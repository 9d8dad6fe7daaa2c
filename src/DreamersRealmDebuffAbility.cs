/*
 * On discard, removes attack from the user's team Guardians that the summon ability recorded on
 * the same card, and leaves all others as they are.
 */
using UnityEngine;
using System.Linq;
using FirestormIDSystem;

[CreateAssetMenuAttribute(menuName = "Abilities/Field/DreamersRealm_Debuff")]
public class DreamersRealmDebuffAbility : CardAbilityBase
{
    /// <summary>
    /// This amount is set separately from the summon ability's amount. Both default to 10, and they
    /// must match for a Guardian to end where it started.
    /// </summary>
    [Tooltip("Attack amount that will be removed from previously buffed guardians")]
    public float buffAmount = 10f;

    void OnEnable()
    {
        abilityName = "Dreamers Realm Debuff";
        description = $"When Dreamers Realm is discarded, allied guardians that were boosted lose {buffAmount} ATK.";
        type = AbilityType.Passive;
        requiresTarget = false;
        trigger = TriggerEvent.OnDiscard;
        dzCost = 0;
    }

    public override bool CanActivate(CardManager user, GameObject target)
    {
        return true;
    }

    public override void Activate(CardManager user, GameObject target)
    {
        // Recorded Guardians that are no longer on the board are not in this list and are skipped.
        var guardians = GameManager.instance.GetAllGuardiansOnBoard(user.teamIndex);
        foreach (var c in guardians)
        {
            // Only the guardians this Dreamers Realm buffed lose the buff.
            if (user.dreamersRealmBuffedGuardians.Contains(c))
            {
                GameManager.instance.ResolveDebuffAttack(user, c, buffAmount);
            }
        }

        GameManager.instance.ShowGameplayMessage($"Dreamers Realm expired: boosted allies lost {buffAmount} ATK.");
    }
}
