/*
 * A static event hub. Each Action field is a game-wide event that other classes subscribe to with
 * += and remove with -=, and each Trigger method raises one event. The null-conditional invoke
 * makes raising an event with no subscribers a no-op. Because the fields are static, subscriptions
 * outlive scenes, so subscribers such as DailyRewardManager remove theirs in OnDisable.
 */
using UnityEngine;
using System;

public class GameEvents : MonoBehaviour
{
    #region Events
    public static System.Action<string> CheckpointTriggered;
    public static System.Action CurrencyAmountUpdated;
    public static System.Action SelectedOccupationUpdated;
    public static System.Action UnitDeathHappened;
    public static System.Action MainDataBankLoaded;
    /// <summary>
    /// DailyRewardManager rechecks reward availability each time this fires.
    /// </summary>
    public static System.Action ServerTimeSuccess;
    public static System.Action DailyRewardDetected;
    public static System.Action DailyAdRewardLimitReached;

    public static System.Action OnSuccessfulLogin;

    #region Multiplayer
    public static System.Action OnPhotonConnectedToMaster;
    #endregion

    #region Ad Rewards
    public static Action BaseRewardedAdGained;
    #endregion
    #endregion

    public static void TriggerCheckpoint(string ID)
    {
        CheckpointTriggered?.Invoke(ID);
    }

    public static void Trigger_CurrencyAmountUpdated()
    {
        CurrencyAmountUpdated?.Invoke();
    }

    public static void Trigger_SelectedOccupationUpdated()
    {
        SelectedOccupationUpdated?.Invoke();
    }

    public static void Trigger_UnitDeathHappened()
    {
        UnitDeathHappened?.Invoke();
    }

    /// <summary>
    /// DataFactoryManager raises this once every bank has loaded and been aligned.
    /// </summary>
    public static void Trigger_MainDataBankLoaded()
    {
        MainDataBankLoaded?.Invoke();
    }

    public static void Trigger_ServerTimeSuccess()
    {
        ServerTimeSuccess?.Invoke();
    }

    public static void Trigger_DailyRewardDetected()
    {
        DailyRewardDetected?.Invoke();
    }

    public static void Trigger_DailyAdRewardLimitReached()
    {
        DailyAdRewardLimitReached?.Invoke();
    }

    public static void Trigger_OnSuccessfulLogin()
    {
        OnSuccessfulLogin?.Invoke();
    }

    #region Multiplayer
    public static void Trigger_OnPhotonConnectedToMaster()
    {
        OnPhotonConnectedToMaster?.Invoke();
    }
    #endregion

    #region Trigger functions
    public static void Trigger_BaseRewardedAdGained()
    {
        BaseRewardedAdGained?.Invoke();
    }
    #endregion
}
