using System;
using System.Diagnostics;
using UnityEngine;
using PlayFab;
using PlayFab.ClientModels;

/// <summary>
/// Persistent singleton that asks PlayFab for the server's time after each login and keeps it
/// running, so daily checks do not depend on the device clock.
/// </summary>
public class ServerTimeManager : MonoBehaviour
{
    public static ServerTimeManager instance;

    DateTime serverTime;
    // Measures real time since the server's answer, whatever the game's time scale is.
    Stopwatch sinceServerTime = new Stopwatch();

    private void Awake()
    {
        if (instance == null)
        {
            DontDestroyOnLoad(gameObject);
            instance = this;
            GameEvents.OnSuccessfulLogin += GetServerTime;
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            GameEvents.OnSuccessfulLogin -= GetServerTime;
        }
    }

    void GetServerTime()
    {
        PlayFabClientAPI.GetTime(new GetTimeRequest(), (GetTimeResult result) =>
        {
            serverTime = result.Time;
            sinceServerTime.Restart();
            GameEvents.Trigger_ServerTimeSuccess();
        }, (PlayFabError error) =>
        {
            UnityEngine.Debug.LogWarning("Server time failed: " + error.GenerateErrorReport());
        });
    }

    public DateTime GetCurrentTime()
    {
        return serverTime + sinceServerTime.Elapsed;
    }

    // Days are compared on the server's (UTC) calendar, the same clock the claim dates are saved from.
    public bool IsCurrentDateTime_SameDay(DateTime d)
    {
        return GetCurrentTime().Date == d.Date;
    }

    public bool IsCurrentDateTime_NextDay(DateTime d)
    {
        return GetCurrentTime().Date == d.Date.AddDays(1);
    }
}
