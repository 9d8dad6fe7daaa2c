/*
 * Imports the card rows through CardCreateManager and checks the CardID assets that result. One
 * test compares every concrete CardAbilityBase subclass with the placements table, so adding or
 * renaming an ability class fails until the table says where that class must sit. The other test
 * checks counts, enum coverage and field values parsed from the rows, and checks that importing
 * again reuses the registered assets. Both tests start from ImportCards, which resets the engine
 * first, so neither depends on the other.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using FirestormIDSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class CardImportTests
{
    // Where the code looks for each ability: card type, list and trigger ("Type.list:Trigger"). Every
    // placement named here must be on some card.
    static readonly Dictionary<string, string> placements = new Dictionary<string, string>
    {
        ["AddStatusOnStatusBreakAbility"] = "Guardian.passive:OnStatusBreak",
        ["AddStatusToEnemyAbility"] = "Guardian.special:None Guardian.passive:OnBasicAttack",
        ["AddStatusToLinkedGuardianOnEquip"] = "Equipment.equipment:OnEquip",
        ["AddStatusToSameLaneEnemyAbility"] = "Guardian.passive:OnSummon",
        ["AddStatusToSelfAbility"] = "Guardian.special:None",
        ["ApexPredatorAbility"] = "Guardian.active:None",
        ["BagOfSaltAbility"] = "Equipment.special:None",
        ["BaolanSentinel_WindwalkAbility"] = "Guardian.special:None",
        ["BloodyFuryAbility"] = "Guardian.passive:OnBigDamage",
        ["BreathOfBuntzAbility"] = "Guardian.passive:OnDefeat",
        ["BuffAttackLinkedGuardian"] = "Equipment.equipment:OnEquip",
        ["CastSneezeAbility"] = "Guardian.special:None",
        ["CrabJuiceAbility"] = "Effect.passive:OnSummon",
        ["DazeDiceParalyzeAbility"] = "Guardian.special:None",
        ["DontYouHaveCardsAbility"] = "Effect.passive:OnSummon",
        ["DoorToDarknessAbility"] = "Effect.passive:OnSummon",
        ["DreamersRealmAbility"] = "Field.passive:OnSummon",
        ["DreamersRealmDebuffAbility"] = "Field.passive:OnDiscard",
        ["DukesBastionAbility"] = "Field.passive:None",
        ["EmberhearthTavernHeal"] = "Field.passive:OnRoundStart",
        ["EmberhearthTavernReveal"] = "Field.passive:OnSummon",
        ["GainSummonPointOnDefeat"] = "Guardian.passive:OnDefeat",
        ["GrantFuryOnHeadsAbility"] = "Guardian.special:None",
        ["GrantRushToThrustKnightsAbility"] = "Guardian.active:None",
        ["GuardianAcademyBuff"] = "Field.passive:OnSummon",
        ["GuardianAcademyDebuff"] = "Field.passive:OnDiscard",
        ["HealAllyGuardianAbility"] = "Guardian.special:None",
        ["HealLinkedGuardianAbility"] = "Equipment.equipment:OnEquip",
        ["HealTargetAbility"] = "Guardian.special:None",
        ["HighBeamAbility"] = "Guardian.active:None",
        ["HolyMagicRune_Ability"] = "Equipment.active:None",
        ["HotSpringsAbility"] = "Field.passive:None",
        ["JuicingAbility"] = "Effect.passive:OnSummon",
        ["JuicingDebuffAbility"] = "Effect.passive:OnDiscard",
        ["LightningMagicRune_DamageAbility"] = "Equipment.equipment:OnEquip",
        ["LightningMagicRune_ParalysisAbility"] = "Equipment.active:None",
        ["LooseFormationAbility"] = "Guardian.active:None",
        ["LordsBannerAbility"] = "Equipment.active:None",
        ["LoremastersRefugeAbility"] = "Field.passive:None",
        ["LurkerLurkAbility"] = "Guardian.special:None",
        ["LurkerUnlurkAbility"] = "Guardian.special:None",
        ["ParasocialFan_ObsessiveBond"] = "Guardian.passive:OnSummon",
        ["PresenceOfTheEmperorAbility"] = "Guardian.active:None",
        ["ProtectorOfBuntzAbility"] = "Guardian.passive:OnSummon",
        ["RageMagicRune_OnDiscardDamage"] = "Equipment.equipment:OnUnequip",
        ["ReadTheManualAbility"] = "Effect.passive:OnSummon",
        ["RemoveStatusOfLinkedGuardian"] = "Equipment.equipment:OnEquip",
        ["RepairHammer_Ability"] = "Equipment.special:None",
        ["RuneDeckAbility"] = "Equipment.equipment:OnEquip Equipment.passive:OnOwnTurnStart Equipment.passive:OnOpponentTurnStart",
        ["RythguardCitadelAbility"] = "Field.passive:None",
        ["SPTokenAbility"] = "Effect.passive:OnSummon",
        ["SadHoshi_DoomedLink"] = "Guardian.special:None",
        ["SaltMinesAbility"] = "Field.passive:None",
        ["ScurryReturnToHandAbility"] = "Guardian.active:None",
        ["ShieldWallAbility"] = "Guardian.special:None",
        ["ShieldWallOnDamageAbility"] = "Guardian.passive:OnDamageTaken",
        ["SteadfastAbility"] = "Guardian.active:None",
        ["VoiceOfTheEmperorAbility"] = "Guardian.special:None",
        ["WhoAbility"] = "Guardian.special:None",
        ["WorldRecordPaceAbility"] = "Effect.passive:OnSummon",
    };

    // Special abilities used by dragging onto a target; the others act when their button is pressed.
    static readonly string[] targeted = { "AddStatusToEnemyAbility", "CastSneezeAbility", "GrantFuryOnHeadsAbility", "HealAllyGuardianAbility", "HealTargetAbility" };

    // A legal deck: 14 Guardians; of one type at most 5 Common, 4 Uncommon, 3 Rare, 1 Epic and 1
    // Legend card; 2 copies of a Common card, 1 of any other.
    public static readonly string[] Deck =
    {
        "Thrust_Knight", "Thrust_Knight", "Cheese_Collector", "Shield_Bearer", "Squire",
        "Call_to_Arms", "Lurker", "Steadfast", "High_Beam",
        "Shieldmaster_Turt", "Baolan_Sentinel", "Who", "Apex_Predator", "Emperor",
        "Iron_Sword", "Iron_Sword", "Wooden_Shield", "Holy_Magic_Rune",
        "Read_the_Manual", "Read_the_Manual", "Crab_Juice", "SP_Token",
        "Salt_Mines", "Hot_Springs", "Guardian_Academy",
    };

    /// <summary>
    /// Resets the engine so every import starts from an empty world, then runs the import on a new
    /// CardCreateManager while capturing standard error. It fails on any logged error and returns
    /// every CardID under the Cards resource path.
    /// </summary>
    static CardID[] ImportCards()
    {
        Engine.Reset();
        // The import logs an error for a class or field name it cannot find.
        string log = Logs.During(() => new GameObject("CardCreateManager").AddComponent<CardCreateManager>().ImportCards());
        // Any such line fails the test here, so a misspelt row cannot pass as a card that is
        // silently missing an ability.
        Assert.DoesNotContain("Error:", log);
        return Resources.LoadAll<CardID>("Cards");
    }

    /// <summary>
    /// Yields one "Type.list:Trigger" string for each ability of exactly that class name, in the
    /// same format as the placements values. For example, a Guardian with AddStatusToEnemyAbility
    /// in its passive list on OnBasicAttack yields "Guardian.passive:OnBasicAttack". Matching uses
    /// GetType().Name, so a subclass does not count, and a card holding the class twice yields the
    /// string twice.
    /// </summary>
    static IEnumerable<string> PlacementsOf(CardID card, string className)
    {
        // Each tuple pairs a list's label with the list itself, so one loop covers all four lists.
        var lists = new[] { ("special", card.specialAbilities), ("passive", card.passiveAbilities), ("active", card.activeAbilities), ("equipment", card.equipmentAbilities) };
        foreach (var (list, abilities) in lists)
            foreach (CardAbilityBase a in abilities.Where(a => a.GetType().Name == className))
                yield return $"{card.type}.{list}:{a.trigger}";
    }

    [Fact]
    public void EveryAbilityClassIsOnACardWhereTheCodeLooksForIt()
    {
        CardID[] cards = ImportCards();
        // Only non-abstract subclasses from the assembly that holds CardAbilityBase count;
        // abstract bases need no placement.
        Type[] abilityClasses = typeof(CardAbilityBase).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(CardAbilityBase)) && !t.IsAbstract).ToArray();
        // Both name sequences are sorted before they are compared, so the table and the class set
        // must match exactly. An unlisted class and a listed name with no class both fail here,
        // before any placement is checked.
        Assert.Equal(placements.Keys.OrderBy(k => k), abilityClasses.Select(t => t.Name).OrderBy(k => k));

        foreach (Type t in abilityClasses)
        {
            // Placements from all cards go into one set, so a single card is enough for each
            // needed placement and duplicates do not matter.
            HashSet<string> found = cards.SelectMany(c => PlacementsOf(c, t.Name)).ToHashSet();
            // A value with several space-separated placements, such as the three for
            // RuneDeckAbility, needs every one of them to be found.
            foreach (string needed in placements[t.Name].Split(' '))
                Assert.True(found.Contains(needed), $"{t.Name} needs {needed}; found {string.Join(", ", found)}");
        }

        // Every special ability, whatever its class, must have a name and be typed Special.
        foreach (CardAbilityBase a in cards.SelectMany(c => c.specialAbilities))
        {
            Assert.False(string.IsNullOrEmpty(a.abilityName));
            Assert.Equal(AbilityType.Special, a.type);
            // Comparing two bools makes this check two-sided: a targeted class without
            // requiresTarget fails, and so does an untargeted class with it.
            Assert.Equal(targeted.Contains(a.GetType().Name), a.requiresTarget);
        }
    }

    [Fact]
    public void EveryRowBecomesACardWithItsFieldsAndAbilityValues()
    {
        CardID[] cards = ImportCards();
        // The same count is checked again after the second import below, to show that nothing was
        // duplicated.
        Assert.Equal(53, cards.Length);
        // Each enum value must appear on at least one card, so a new CardType, CardRarity or
        // GuardianClass value fails here until some row uses it.
        foreach (CardType t in Enum.GetValues<CardType>()) Assert.Contains(cards, c => c.type == t);
        foreach (CardRarity r in Enum.GetValues<CardRarity>()) Assert.Contains(cards, c => c.rarity == r);
        foreach (GuardianClass g in Enum.GetValues<GuardianClass>()) Assert.Contains(cards, c => c.guardianClasses.Contains(g));
        Assert.All(cards, c => Assert.NotNull(c.mainImage));
        // Guardians cost SummonPoint; every other card type costs DZPoint.
        Assert.All(cards, c => Assert.Equal(c.type == CardType.Guardian ? CurrencyName.SummonPoint : CurrencyName.DZPoint, c.playCost.name));

        // The name CardManager compares against, and a Guardian's fields.
        CardID knight = Resources.Load<CardID>("Cards/Thrust_Knight");
        // The visual name has a space where the asset name has an underscore.
        Assert.Equal("Thrust Knight", knight.visualName);
        // Comparing tuples lets one Equal check five fields and show all of them on failure.
        Assert.Equal((CardType.Guardian, CardRarity.Common, 1, 10f, 20f), (knight.type, knight.rarity, knight.playCost.amount, knight.attack, knight.health));
        Assert.Empty(knight.passiveAbilities);

        // Values the row gives to the class's own fields, in a quoted cell with commas and a dash.
        Assert.Equal(25f, ((WhoAbility)Resources.Load<CardID>("Cards/Who").specialAbilities[0]).damageAmount);
        var striker = (AddStatusOnStatusBreakAbility)Resources.Load<CardID>("Cards/Shadow_Striker").passiveAbilities[0];
        Assert.Equal((CardStatus.Stealth, CardStatus.Fury), (striker.statusToWatch, striker.statusToAdd));
        CardID lurker = Resources.Load<CardID>("Cards/Lurker");
        // The two special abilities keep their row order, with Lurk before Unlurk.
        Assert.Equal(new[] { "Lurk", "Unlurk" }, lurker.specialAbilities.Select(a => a.abilityName));
        Assert.Contains(GuardianClass.Sneak, lurker.guardianClasses);
        CardID hammer = Resources.Load<CardID>("Cards/Repair_Hammer");
        // The card's own use count is 3, and its special ability's dzCost is 2.
        Assert.Equal((3, 2), (hammer.use, hammer.specialAbilities[0].dzCost));
        Assert.Equal(1, Resources.Load<CardID>("Cards/Juicing").duration);
        Assert.StartsWith("Roll 2 dice. On 1–6", Resources.Load<CardID>("Cards/Baolan_Sentinel").specialAbilities[0].description);

        // Each list entry is its own asset, so one trigger per RuneDeckAbility.
        CardID runeDeck = Resources.Load<CardID>("Cards/Rune_Deck");
        // Distinct compares object references, so three distinct objects across the passive and
        // equipment lists show that each trigger entry got its own ability object.
        Assert.Equal(3, runeDeck.passiveAbilities.Concat(runeDeck.equipmentAbilities).Distinct().Count());

        // A second import keeps the cards already registered.
        new GameObject("Again").AddComponent<CardCreateManager>().ImportCards();
        // Same checks reference identity, so the reimport must hand back the instance loaded
        // before it, not a new one.
        Assert.Same(knight, Resources.Load<CardID>("Cards/Thrust_Knight"));
        // The count staying at 53 shows the reimport added no duplicate assets.
        Assert.Equal(53, Resources.LoadAll<CardID>("Cards").Length);
    }
}
