/*
 * Effect ability that removes every Poison entry from each card in the user's team cardManagers
 * list and reports how many cards were cured.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu(menuName = "Abilities/Effect/CrabJuiceAbility")]
public class CrabJuiceAbility : CardAbilityBase
{
    

    public override void Activate(CardManager user, GameObject target)
    {
        
        List<CardManager> playerGuardians = GameManager.instance.allTeams[user.teamIndex].cardManagers;
        int guardiansCured = 0;

        foreach (CardManager card in playerGuardians)
        {
            bool wasPoisoned = card.HasStatus(FirestormIDSystem.CardStatus.Poison);
            // RemoveStatus repeats until HasStatus is false, so stacked Poison is fully cleared; a
            // card counts once if it had Poison and now has none.
            while (card.HasStatus(FirestormIDSystem.CardStatus.Poison))
            {
                card.RemoveStatus(FirestormIDSystem.CardStatus.Poison);
            }
            if (wasPoisoned && !card.HasStatus(FirestormIDSystem.CardStatus.Poison))
            {
                guardiansCured++;
            }
        }

        GameManager.instance.ShowGameplayMessage($"Crab Juice cured Poison from {guardiansCured} Guardian{(guardiansCured != 1 ? "s" : "")}!");
    }
    public override bool CanActivate(CardManager user, GameObject target) => true;
}
