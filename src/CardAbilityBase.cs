/*
 * Abstract ScriptableObject base for card abilities that stores name, description, type, trigger,
 * DZ cost and whether a target is needed; subclasses implement Activate and may override the
 * activation check and cost.
 */
using UnityEngine;

public abstract class CardAbilityBase : ScriptableObject
{
    public string abilityName;
    public string description;
    public AbilityType type;
    public TriggerEvent trigger;
    public int dzCost;

    public abstract void Activate(CardManager user, GameObject target);
    public virtual bool CanActivate(CardManager user, GameObject target) => true;
    public virtual int GetAbilityDZCost(CardManager user, GameObject target) => dzCost;

    public bool requiresTarget = true;
}
