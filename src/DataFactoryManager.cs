/*
 * Owns the game's saved state: the general DataBank, currency amounts, login details and decks.
 * Each is written with BinaryFormatter to its own .dat file under Application.persistentDataPath.
 * A single instance survives scene loads. On Start it loads every bank, writing a file from the
 * in-memory values wherever none exists, pads the DataBank lists to fixed sizes, and then raises
 * MainDataBankLoaded. Currency changes go through AddCurrencyAmount and DeductCurrencyAmount,
 * which save at once and announce the update, while callers such as DailyRewardManager edit
 * dataBank directly and then call SaveDataBank.
 */
using System.Collections.Generic;
using UnityEngine;
using FirestormIDSystem;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System;
using System.Runtime.Serialization;
using static FirestormIDSystem.IDSystemDataStructures;

public class DataFactoryManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake; later copies destroy themselves, so other classes reach
    /// the data through this field.
    /// </summary>
    public static DataFactoryManager instance;
    bool dataLoaded;
    /// <summary>
    /// When set, Start first writes the in-memory banks over the files, so the load that follows
    /// reads those same values back.
    /// </summary>
    public bool recordSave = false;

    public List<StatusStackInfo> statusStackSettings = new();

    /// <summary>
    /// The currency, login and deck banks are stored under their key field as the file name, so the
    /// key set in the inspector picks which file is loaded; after a load, the key comes from the
    /// file itself.
    /// </summary>
    public DataBank dataBank;
    public CurrencyDataBank currencyData;
    public LoginDataBank loginData;
    public DeckDataBank deckData;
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
        if (recordSave)
        {
            SaveDataBank();
            SaveCurrencyData();
            SaveLoginData();
            SaveDeckData();
        }


        // Order matters: alignment needs the loaded DataBank, and MainDataBankLoaded fires only
        // after every bank is in memory.
        LoadDataBank();
        LoadCurrencyData();
        LoadLoginData();
        LoadDeckData();
        DataAlignment();

        GameEvents.Trigger_MainDataBankLoaded();
    }

    public void SaveDataBank()
    {
        BinaryFormatter bf = new BinaryFormatter();
        using FileStream file = File.Create(Application.persistentDataPath + "/playerInfo.dat");
        // File.Create replaces any existing file, so each save writes the whole bank afresh.
        bf.Serialize(file, dataBank);
        file.Close();
    }

    public void LoadDataBank()
    {
        if (File.Exists(Application.persistentDataPath + "/playerInfo.dat"))
        {
            BinaryFormatter bf = new BinaryFormatter { Binder = new SaveFileBinder() };
            using FileStream file = File.Open(Application.persistentDataPath + "/playerInfo.dat", FileMode.Open);
            // A file that names any type outside SaveFileBinder's list makes Deserialize throw.
            // The exception leaves dataBank unchanged and, when raised during Start, stops Start
            // before MainDataBankLoaded fires.
            dataBank = (DataBank)(bf.Deserialize(file));
            file.Close();
        }
        else
        {
            // With no file yet, the current dataBank is written out and becomes the starting save.
            SaveDataBank();
        }
        if (!dataLoaded)
        {
            dataLoaded = true;
        }
    }

    /// <summary>
    /// Brings the DataBank lists up to at least 3 boss entries and 4 occupation entries. Example: a
    /// save with one boss entry gives length 3 - 1 = 2, so two false entries are appended. Lists
    /// already at or above the size give a zero or negative length and are left as they are,
    /// without trimming.
    /// </summary>
    private void DataAlignment()
    {
        int maxBossCount = 3;
        int maxOccupationCount = 4;
        int length = 0;

        #region Boss Status
        // A list that comes back null from the file is replaced before it is counted.
        if(dataBank.bossUnlockStatus == null)
        {
            dataBank.bossUnlockStatus = new List<bool>();
        }

        length = maxBossCount - dataBank.bossUnlockStatus.Count;

        for(int k=0; k < length; k++)
        {
            dataBank.bossUnlockStatus.Add(false);
        }
        #endregion

        #region Occupation Status
        if(dataBank.occupationUnlockStatus == null)
        {
            dataBank.occupationUnlockStatus = new List<bool>();
        }

        length = maxOccupationCount - dataBank.occupationUnlockStatus.Count;

        for(int k=0;k < length; k++)
        {
            dataBank.occupationUnlockStatus.Add(false);
        }
        #endregion

        #region Occupation Level
        if (dataBank.occupationLevel == null)
        {
            dataBank.occupationLevel = new List<int>();
        }

        length = maxOccupationCount - dataBank.occupationLevel.Count;

        for (int k = 0; k < length; k++)
        {
            dataBank.occupationLevel.Add(0);
        }
        #endregion

        // Saved at once, so the padded lists are on disk even if nothing else changes this
        // session.
        SaveDataBank();
    }


    public void SaveCurrencyData()
    {
        // An empty key stops the save with an error log, so no file is written and no update event
        // fires.
        if(currencyData.key == string.Empty)
        {
            Debug.LogError("Key not valid");
            return;
        }

        BinaryFormatter bf = new BinaryFormatter();
        using FileStream file = File.Create(Application.persistentDataPath + "/" + currencyData.key + ".dat");
        bf.Serialize(file, currencyData);
        file.Close();

        // Fires after every currency save that goes through, which includes each add and each
        // deduct.
        GameEvents.Trigger_CurrencyAmountUpdated();
    }

    public void LoadCurrencyData()
    {
        if (File.Exists(Application.persistentDataPath + "/" + currencyData.key + ".dat"))
        {
            BinaryFormatter bf = new BinaryFormatter { Binder = new SaveFileBinder() };
            using FileStream file = File.Open(Application.persistentDataPath + "/" + currencyData.key + ".dat", FileMode.Open);
            currencyData = (CurrencyDataBank)(bf.Deserialize(file));

            file.Close();

            GameEvents.Trigger_CurrencyAmountUpdated();
        }
        else
        {
            // With no file, SaveCurrencyData writes the inspector values and raises the update
            // event itself.
            SaveCurrencyData();
        }
    }

    /// <summary>
    /// List.Find returns the type's default value when no entry has name n.
    /// </summary>
    public CurrencyAmount GetCurrencyAmount(CurrencyName n)
    {
        return currencyData.currencyAmounts.Find(x => x.name == n);
    }

    /// <summary>
    /// Adds a to the first entry named n, or appends a new entry holding a; either way the bank is
    /// saved and CurrencyAmountUpdated fires.
    /// </summary>
    public void AddCurrencyAmount(CurrencyName n, int a)
    {
        if (currencyData.currencyAmounts.Exists(x => x.name == n))
        {
            currencyData.currencyAmounts.Find(x => x.name == n).amount += a;
        }
        else
        {
            CurrencyAmount ca = new CurrencyAmount(n, a);
            currencyData.currencyAmounts.Add(ca);
        }

        SaveCurrencyData();
    }

    /// <summary>
    /// Succeeds only when an entry exists holding at least a. Holding 50, deducting 30 leaves 20
    /// and returns true, while deducting 80 returns false and changes nothing. A missing currency
    /// gets a zero entry, which is saved, and the call returns false.
    /// </summary>
    public bool DeductCurrencyAmount(CurrencyName n, int a)
    {
        if (currencyData.currencyAmounts.Exists(x => x.name == n))
        {
            if (currencyData.currencyAmounts.Find(x => x.name == n).amount >= a)
            {
                currencyData.currencyAmounts.Find(x => x.name == n).amount -= a;

                SaveCurrencyData();
                return true;
            }
            else
            {
                return false;
            }
        }
        else
        {
            CurrencyAmount ca = new CurrencyAmount(n, 0);
            currencyData.currencyAmounts.Add(ca);

            SaveCurrencyData();

            return false;
        }
    }

    public void SaveLoginData()
    {
        if (loginData.key == string.Empty)
        {
            Debug.LogError("Key not valid");
            return;
        }

        BinaryFormatter bf = new BinaryFormatter();
        using FileStream file = File.Create(Application.persistentDataPath + "/" + loginData.key + ".dat");
        bf.Serialize(file, loginData);
        file.Close();
    }

    public void LoadLoginData()
    {
        if (File.Exists(Application.persistentDataPath + "/" + loginData.key + ".dat"))
        {
            BinaryFormatter bf = new BinaryFormatter { Binder = new SaveFileBinder() };
            using FileStream file = File.Open(Application.persistentDataPath + "/" + loginData.key + ".dat", FileMode.Open);
            loginData = (LoginDataBank)(bf.Deserialize(file));

            file.Close();
        }
        else
        {
            SaveLoginData();
        }
    }

    public void SaveDeckData()
    {
        if(deckData.key == string.Empty)
        {
            Debug.LogError("Deck key is not set.");
            return;
        }

        BinaryFormatter bf = new BinaryFormatter();
        using FileStream file = File.Create(Application.persistentDataPath + "/" + deckData.key + ".dat");
        bf.Serialize(file, deckData);
        file.Close();
        Debug.Log("Deck data saved.");
    }

    public void LoadDeckData()
    {
        if (File.Exists(Application.persistentDataPath + "/" + deckData.key + ".dat"))
        {
            BinaryFormatter bf = new BinaryFormatter { Binder = new SaveFileBinder() };
            using FileStream file = File.Open(Application.persistentDataPath + "/" + deckData.key + ".dat", FileMode.Open);
            deckData = (DeckDataBank)(bf.Deserialize(file));

            file.Close();
            Debug.Log("Deck data loaded.");
        }
        else
        {
            SaveDeckData();
        }
    }

    /// <summary>
    /// Returns the first deck whose active flag is set, or the default value when none is.
    /// </summary>
    public Deck GetActiveDeck()
    {
        return deckData.decks.Find(x => x.active);
    }

    /// <summary>
    /// Looks up the first settings entry for the status; a status with no entry counts as allowing
    /// a single stack.
    /// </summary>
    public int GetMaxStackForStatus(CardStatus status)
    {
        StatusStackInfo info = statusStackSettings.Find(x => x.status == status);
        if (info == null)
            return 1; // Default: non-stackable
        return info.maxStacks;
    }

    /// <summary>
    /// True only for statuses configured with maxStacks above 1.
    /// </summary>
    public bool CanStatusStack(CardStatus status)
    {
        return GetMaxStackForStatus(status) > 1;
    }

    // The save files sit in a folder the player can write to, so only the banks' own types and the
    // plain values they hold are read back from them.
    private class SaveFileBinder : SerializationBinder
    {
        static readonly Type[] saveTypes = { typeof(DataBank), typeof(CurrencyDataBank), typeof(CurrencyAmount), typeof(CurrencyName), typeof(LoginDataBank), typeof(LoginDataBank.LoginType), typeof(DeckDataBank), typeof(Deck) };

        /// <summary>
        /// Resolves the type the stream names and throws SerializationException unless it resolves
        /// and passes IsSaveType; that exception ends the whole Deserialize call.
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName)
        {
            Type type = Type.GetType(typeName + ", " + assemblyName);
            if (type != null && IsSaveType(type)) return type;
            throw new SerializationException("Not a save file type: " + typeName);
        }

        /// <summary>
        /// Arrays are checked by element type, and generics only as List&lt;T&gt; with an allowed
        /// T, so List&lt;bool&gt; passes while Dictionary&lt;string, int&gt; fails. Enums and
        /// DateTime are not primitive types, which is why CurrencyName, LoginType and DateTime are
        /// allowed by name.
        /// </summary>
        static bool IsSaveType(Type type)
        {
            if (type.IsArray) return IsSaveType(type.GetElementType());
            if (type.IsGenericType) return type.GetGenericTypeDefinition() == typeof(List<>) && IsSaveType(type.GetGenericArguments()[0]);
            return type.IsPrimitive || type == typeof(string) || type == typeof(DateTime) || Array.IndexOf(saveTypes, type) >= 0;
        }
    }
}
