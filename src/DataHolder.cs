/*
 * Plain serializable data classes. DataBank, CurrencyDataBank, LoginDataBank and DeckDataBank are
 * the objects DataFactoryManager writes to disk and reads back. StatusStackInfo entries fill its
 * stacking settings, and the remaining classes hold their values as simple fields.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using FirestormIDSystem;
using static FirestormIDSystem.IDSystemDataStructures;

#region Data Banks
[Serializable]
public class DataBank 
{
    public bool alphaSetup;

    public DateTime lastGameSessionTime;

    /// <summary>
    /// DataFactoryManager pads these lists to at least 3, 4 and 4 entries after loading.
    /// </summary>
    public List<bool> bossUnlockStatus = new List<bool>();
    public List<bool> occupationUnlockStatus = new List<bool>();
    public List<int> occupationLevel = new List<int>();

    /// <summary>
    /// Together these track the daily reward run: DailyRewardManager compares the date with server
    /// time and uses the index as the next slot to claim.
    /// </summary>
    public DateTime lastDailyRewardReceiveDate;
    public int dailyRewardIndex;

    public DateTime lastJazzyCoinRechargeTime;

    public DateTime baseRewardedAdAvailableTime;
}

[Serializable]
public class CurrencyDataBank
{
    /// <summary>
    /// DataFactoryManager uses this as the save file's name.
    /// </summary>
    public string key;
    public List<CurrencyAmount> currencyAmounts = new List<CurrencyAmount>();
}

[Serializable]
public class LoginDataBank
{
    public enum LoginType {None,Guest,Email,Gmail,Facebook }

    public string key;

    public LoginType selectedLoginType;
    public string credential_1;
    public string credential_2;
    public string credential_3;

    public LoginDataBank()
    {
        selectedLoginType = LoginType.None;
    }
}

[Serializable]
public class DeckDataBank
{
    public string key;
    /// <summary>
    /// GetActiveDeck returns the first deck here that has active set.
    /// </summary>
    public List<Deck> decks = new List<Deck>();
}

[Serializable]
public class Deck
{
    public List<string> cards = new List<string>();
    public bool active;
}
#endregion

[Serializable]
public class StatusStackInfo
{
    public CardStatus status;
    public int maxStacks = 1; // 1 = no stacking; >1 = stackable
}

[Serializable]
public class QuestDataStructure
{
    public bool questSceneComplete;
    public int currentQuestIndex;
    public int currentQuestStepIndex;
    public Vector3DataStructure playerLastPosition;
    public List<Vector3DataStructure> npcObjectPositions = new List<Vector3DataStructure>();
    public List<bool> npcLoopBehavePermits = new List<bool>();
}

[Serializable]
public class SettingsDataStructure
{
    public int controlType;  
    public int camViewType;
}

#region Vector3Structure
[Serializable]
public class Vector3DataStructure
{
    public float x, y, z;
    /// <summary>
    /// Copies the components into plain floats; GetVector3 rebuilds the Vector3 from them.
    /// </summary>
    public Vector3DataStructure(Vector3 v)
    {
        x = v.x;
        y = v.y;
        z = v.z;
    }

    public Vector3 GetVector3()
    {
        return new Vector3(x, y, z);
    }
}
#endregion
