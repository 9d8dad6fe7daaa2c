using UnityEngine;
using FirestormIDSystem;

[CreateAssetMenuAttribute(menuName = "Abilities/Field/GuardianAcademy_Buff")]
public class GuardianAcademyBuff : CardAbilityBase
{
    public float hpBonus = 10f;

    public void OnEnable()
    {
        abilityName = "Guardian Academy Buff";
        description = $"OnSummon: Uncommon or lower guardians gain +{hpBonus} max HP and are fully healed.";
        type = AbilityType.Passive;
        requiresTarget = false;
        trigger = TriggerEvent.OnSummon;
        dzCost = 0;
    }

    public override bool CanActivate(CardManager user, GameObject target)
    {
        return true;
    }

    /// <summary>
    /// Affects guardians of every team whose rarity is Uncommon or lower.
    /// </summary>
    public override void Activate(CardManager user, GameObject target)
    {
        var guardians = GameManager.instance.GetAllGuardiansOnBoard();
        foreach (var g in guardians)
        {
            // Relies on CardRarity ordering so that lower rarities compare as smaller.
            if (g.card.type == CardType.Guardian && g.card.rarity <= CardRarity.Uncommon)
            {
                // A full heal: GetMaxHealth adds 10 max HP while this field card stands.
                GameManager.instance.ResolveHeal(user, g, g.GetMaxHealth());
            }
        }
    }
}
