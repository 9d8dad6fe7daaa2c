/*
 * Equipment ability that deals 5 damage through ResolveCustomAttack to each guardian that
 * GetAllGuardiansOnBoard returns with no team argument; CanActivate always reports false.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Abilities/Equipment/LightningMagicRune_DamageAbility")]
public class LightningMagicRune_DamageAbility : CardAbilityBase
{
    public override bool CanActivate(CardManager user, GameObject target)
    {
        return false;
    }

    public override void Activate(CardManager user, GameObject target)
    {
        var cards = GameManager.instance.GetAllGuardiansOnBoard();
        for (int i = 0; i < cards.Count; i++)
        {
        GameManager.instance.ResolveCustomAttack(user, cards[i], 5);
        }
    }
}
