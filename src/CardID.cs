/*
 * Data asset for one card: names, type, rarity, cost, combat numbers, uses, duration, effect text,
 * art, Guardian classes and four ability lists, which CardCreateManager.ImportCards fills from the
 * CSV.
 */
using UnityEngine;
using System.Collections.Generic;
using FirestormIDSystem;

[CreateAssetMenuAttribute(fileName = "New CarID", menuName = "FS_Assets/IDs/CardID")]

public class CardID : IDCore
{
    public string visualName;
    public CardType type;
    public CardRarity rarity;
    /// <summary>
    /// Pairs a currency with an amount, read from the costCurrency and cost columns on import.
    /// </summary>
    public CurrencyAmount playCost;
    public float attack;
    public float health;
    public int use;
    [Tooltip("If 0, effect card activates once and is discarded immediately.")]
    public int duration;
    public string effect;
    public Sprite mainImage;
    public List<GuardianClass> guardianClasses = new();
    public List<CardAbilityBase> specialAbilities;
    public List<CardAbilityBase> passiveAbilities;
    public List<CardAbilityBase> activeAbilities;
    public List<CardAbilityBase> equipmentAbilities;
}
