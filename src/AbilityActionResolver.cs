/*
 * Stateless chance helpers built on UnityEngine.Random for coin flips, die rolls, threshold checks
 * and two-sided roll contests.
 */
using UnityEngine;

public static class AbilityActionResolver
{
    public static bool FlipCoin() => Random.value < 0.5f;

    /// <summary>
    /// The int Range upper bound is exclusive, so sides + 1 makes the default roll span 1 to 6.
    /// </summary>
    public static int RollDice(int sides = 6) => Random.Range(1, sides + 1);

    public static bool RollPasses(int required, int rolls = 1)
    {
        for (int i = 0; i < rolls; i++)
            if (RollDice(6) >= required) return true;
        return false;
    }

    public static int CompareTwoPlayerRolls(out int playerRoll, out int enemyRoll)
    {
        playerRoll = RollDice(6);
        enemyRoll = RollDice(6);
        return playerRoll.CompareTo(enemyRoll);
    }
}
