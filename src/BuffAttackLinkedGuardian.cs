/*
 * Equipment ability that raises the linked guardian's attack by attackIncrease through
 * GameManager.ResolveBuffAttack, with the equipment as the source; unlinked equipment does
 * nothing.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Abilities/Equipment/BuffAttackLinkedGuardian")]
public class BuffAttackLinkedGuardian : CardAbilityBase
{
    public float attackIncrease = 5f;

    public override void Activate(CardManager user, GameObject context)
    {
        if (user.linkedGuardianOfEquipment != null)
        {
            GameManager.instance.ResolveBuffAttack(user, user.linkedGuardianOfEquipment, attackIncrease);
        }
    }
}
