using UnityEngine;
using System.Linq;
using FirestormIDSystem;

[CreateAssetMenuAttribute(menuName = "Abilities/Field/GuardianAcademy_Debuff")]
public class GuardianAcademyDebuff : CardAbilityBase
{
    public float hpBonus = 10f;

    public void OnEnable()
    {
        abilityName = "Guardian Academy Debuff";
        description = $"OnDiscard: remove +{hpBonus} max HP from guardians that were buffed by this field card.";
        type = AbilityType.Passive;
        requiresTarget = false;
        trigger = TriggerEvent.OnDiscard;
        dzCost = 0;
    }

    public override bool CanActivate(CardManager user, GameObject target)
    {
        return true;
    }

    /// <summary>
    /// Clamps each guardian's current HP down to its maximum without the bonus; guardians at or
    /// below it are untouched.
    /// </summary>
    public override void Activate(CardManager user, GameObject target)
    {
        var guardians = GameManager.instance.GetAllGuardiansOnBoard();
        foreach (var g in guardians)
        {
            // The field card is still on the board here, so GetMaxHealth still adds the bonus that
            // it gives Rare or lower guardians.
            float max = g.GetMaxHealth() - (g.card.rarity <= CardRarity.Rare ? hpBonus : 0);
            if (g.currentHealth > max)
            {
                g.currentHealth = max;
            }
        }
    }
}
