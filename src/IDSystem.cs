using System;
using UnityEngine;

namespace FirestormIDSystem
{
    public enum CardType { Guardian, Equipment, Effect, Field }

    // Names go over the network as text and are parsed back, so they must stay as they are.
    public enum CardStatus { Shield, Exhausted, Stealth, Fury, Poison, Confusion, Paralyzed, Burned }

    // Ordered from lowest to highest, so rarities compare with < and >.
    public enum CardRarity { Common, Uncommon, Rare, Epic, Legend }

    public enum CurrencyName { DZPoint, SummonPoint }

    public enum GuardianClass { Sneak, Rush, Tank }

    public enum BoardSlotType { Deck, Hand, Board, Discard }

    /// <summary>
    /// Base asset of every ID (cards, items); the asset name is the ID.
    /// </summary>
    public class IDCore : ScriptableObject
    {
    }

    [Serializable]
    public class CurrencyAmount
    {
        public CurrencyName name;
        public int amount;

        public CurrencyAmount(CurrencyName n, int a)
        {
            name = n;
            amount = a;
        }
    }

    /// <summary>
    /// Holder of the ID system's shared data types, imported with using static.
    /// </summary>
    public static class IDSystemDataStructures
    {
    }
}

public enum TriggerEvent
{
    None,
    OnSummon,
    OnEquip,
    OnUnequip,
    OnDiscard,
    OnDefeat,
    OnBasicAttack,
    OnDamageTaken,
    OnBigDamage,
    OnOwnTurnStart,
    OnOpponentTurnStart,
    OnRoundStart,
    OnStatusBreak
}

public enum AbilityType { Passive, Special }
