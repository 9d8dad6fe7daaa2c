/*
 * Instance loads the GameSettings asset from Resources on first access; while none is found, it
 * returns null and tries again on the next access.
 */
using UnityEngine;

[System.Serializable]
public class GameSettings : ScriptableObject
{
    public static GameSettings instance;
    public static GameSettings Instance
    {
        get
        {
            if (instance == null)
            {
                instance = Resources.Load("GameSettings") as GameSettings;
            }
            return instance;
        }
    }
}
