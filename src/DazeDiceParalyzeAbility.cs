/*
 * Dice contest between the user and the opposing guardian in its lane, in which the lower roller
 * gets Paralyzed. Each side rolls one die through its own CardManager coroutine, one after the
 * other. A loser whose card lists a SteadfastAbility resists when its roll is 2 or more, and a tie
 * applies nothing. Player actions stay blocked from the first roll until the result is applied.
 */
using UnityEngine;
using System.Collections;
using System.Linq;

[CreateAssetMenu(menuName = "Abilities/DazeDiceParalyze")]
public class DazeDiceParalyzeAbility : CardAbilityBase
{
    public override void Activate(CardManager user, GameObject context)
    {
        user.StartCoroutine(ResolveDiceBattle(user));
    }

    private IEnumerator ResolveDiceBattle(CardManager user)
    {
        // A missing slot or a missing enemy guardian ends the routine before actions are blocked,
        // so nothing needs unblocking.
        int lane = user.currentSlot?.lane ?? -1;
        if (lane == -1) yield break;

        CardManager enemy = GameManager.instance.GetGuardianInLane(user.GetOpponentTeamIndex(), lane);
        if (enemy == null)
        {
            GameManager.instance.ShowGameplayMessage("No enemy guardian in same lane for Cheese Collector's effect.");
            yield break;
        }

        GameManager.instance.BlockTurnPlayerActions(true);

        // Self rolls dice and waits
        yield return user.StartCoroutine(user.RollSingleDiceCoroutine());
        int userRoll = user.currentDiceNumber;

        // Enemy rolls dice and waits
        yield return enemy.StartCoroutine(enemy.RollSingleDiceCoroutine());
        int enemyRoll = enemy.currentDiceNumber;

        Debug.Log($"Cheese Collector rolled {userRoll}, Enemy rolled {enemyRoll}");

        
        if (userRoll < enemyRoll)
        {
            Debug.Log($"Cheese Collector loses the roll");
            // Steadfast Protection
            bool userHasSteadfast = user.card.activeAbilities?.Any(a => a is SteadfastAbility) == true;
            // If the user rolls 2 and the enemy rolls 5, a user with Steadfast resists, but a roll
            // of 1 is paralyzed anyway.
            if (userHasSteadfast && userRoll >= 2)
            {
                GameManager.instance.ShowGameplayMessage("You resisted Paralysis via Steadfast");
            }
            else
            {
                user.AddStatus(FirestormIDSystem.CardStatus.Paralyzed);
            }
        }
        else if (enemyRoll < userRoll)
        {
            Debug.Log($"Enemy loses the roll");
            // Steadfast Protection
            bool enemyHasSteadfast = enemy.card.activeAbilities?.Any(a => a is SteadfastAbility) == true;
            if (enemyHasSteadfast && enemyRoll >= 2)
            {
                GameManager.instance.ShowGameplayMessage("Enemy resisted Paralysis via Steadfast");
            }
            else
            {
                enemy.AddStatus(FirestormIDSystem.CardStatus.Paralyzed);
            }
        }
        else
        {
            GameManager.instance.ShowGameplayMessage("Dice tied, no Paralysis applied");
        }

        GameManager.instance.BlockTurnPlayerActions(false);
    }
}
