/*
 * On summon, raises the attack of the user's team Guardians that have no attack. It records each
 * one on the user card, so the matching discard ability can later take the buff back from exactly
 * those Guardians.
 */
using UnityEngine;
using FirestormIDSystem;

[CreateAssetMenu(menuName = "Abilities/Field/DreamersRealm")]
public class DreamersRealmAbility : CardAbilityBase
{
    [Tooltip("Attack granted to 0 ATK guardians")]
    public float buffAmount = 10f;

    void OnEnable()
    {
        abilityName = "Dreamers Realm";
        // The text is built from buffAmount when OnEnable runs, so a later change to buffAmount
        // does not update it until the asset is enabled again.
        description = $"All 0 ATK guardians gain +{buffAmount} ATK.";
        type = AbilityType.Passive;
        requiresTarget = false;
        trigger = TriggerEvent.OnSummon;
        dzCost = 0;
    }

    public override bool CanActivate(CardManager user, GameObject target)
    {
        return true;
    }

    public override void Activate(CardManager user, GameObject target)
    {
        var guardians = GameManager.instance.GetAllGuardiansOnBoard(user.teamIndex);
        foreach (var c in guardians)
        {
            // The test is at most zero, so a Guardian pushed below zero attack is also buffed.
            if (c.currentAttack <= 0)
            {
                GameManager.instance.ResolveBuffAttack(user, c, buffAmount);
                user.dreamersRealmBuffedGuardians.Add(c);
            }
        }

        GameManager.instance.ShowGameplayMessage($"Dreamers Realm: empowered all 0 ATK guardians with +{buffAmount} ATK!");
    }
}
