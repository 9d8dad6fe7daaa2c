/*
 * Defines a field ability asset whose activation leaves the game state unchanged.
 */
using UnityEngine;
using FirestormIDSystem;

[CreateAssetMenuAttribute(menuName = "Abilities/Field/DukesBastion")]
public class DukesBastionAbility : CardAbilityBase
{
    public override void Activate(CardManager user, GameObject target)
    {
    }
}
