/*
 * Static holders for dice and coin sprites, set once through Initialize and readable from anywhere
 * afterwards.
 */
using UnityEngine;

public static class DiceSpriteLibrary
{
    private static Sprite[] diceSprites;

    // Call this once at the start to assign all sprites manually
    public static void Initialize(Sprite[] sprites)
    {
        diceSprites = sprites;
    }

    public static Sprite GetSprite(int number)
    {
        // Die faces 1 to 6 map to slots 0 to 5, so 4 returns diceSprites[3]; a missing or short
        // array, or a number outside that range, logs a warning and returns null.
        if (diceSprites == null || diceSprites.Length < 6 || number < 1 || number > 6)
        {
            Debug.LogWarning("DiceSpriteLibrary not initialized correctly or invalid dice number.");
            return null;
        }

        return diceSprites[number - 1];
    }
}

public static class CoinSpriteLibrary
{
    public static Sprite Head { get; private set; }
    public static Sprite Tail { get; private set; }

    public static void Initialize(Sprite head, Sprite tail)
    {
        Head = head;
        Tail = tail;
    }
}
