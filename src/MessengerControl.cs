/*
 * Keeps one instance alive across scene loads, reachable through the static messenger field; a
 * later copy destroys itself in Awake, so the room player ID list and the multiplayer flag are
 * shared game-wide.
 */
using System.Collections.Generic;
using UnityEngine;

public class MessengerControl : MonoBehaviour
{
    public static MessengerControl messenger;
    public List<string> playerIDListInRoom = new List<string>();

    [Header("Multiplayer")]
    public bool multiplayer;


    private void Awake()
    {
        if (messenger == null)
        {
            DontDestroyOnLoad(gameObject);
            messenger = this;
        }
        else
        {
            if (messenger != this)
            {
                Destroy(gameObject);
            }
        }
    }
}
