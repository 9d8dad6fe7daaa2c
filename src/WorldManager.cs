/*
 * Keeps one instance alive across scene loads through the static instance field. It holds the icon
 * sprite for each currency type and a test mode flag that logs an error-level message at Start;
 * later copies destroy themselves in Awake.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using FirestormIDSystem;

public class WorldManager : MonoBehaviour
{
    public static WorldManager instance;

    [Serializable]
    public class CurrencyDesign
    {
        public CurrencyName type;
        public Sprite icon;
    }
    public List<CurrencyDesign> currencyDesigns = new List<CurrencyDesign>();

    [Header("Debug")]
    public bool testMode;


    private void Awake()
    {
        if (instance == null)
        {
            DontDestroyOnLoad(gameObject);
            instance = this;
        }
        else
        {
            if (instance != this)
            {
                Destroy(gameObject);
            }
        }
    }

    private void Start()
    {
        if (testMode)
        {
            Debug.LogError("Test Mode Enabled!");
        }
    }

}
