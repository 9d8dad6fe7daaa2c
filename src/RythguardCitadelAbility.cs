/*
 * Defines a field ability asset whose activation changes nothing in the game state.
 */
using UnityEngine;
using FirestormIDSystem;

[CreateAssetMenuAttribute(menuName = "Abilities/Field/RythguardCitadel")]
public class RythguardCitadelAbility : CardAbilityBase
{
    public override void Activate(CardManager user, GameObject target)
    {
    }
}
