/*
 * Shows a row of daily reward slots and lets the player claim one slot per day. Each time the
 * server time event fires, it compares the stored claim date with server time, sets the
 * availability flag and colours every slot's button. ClaimDailyReward then grants the current
 * slot's currency through DataFactoryManager, stamps the claim date, advances the index with
 * wraparound, saves, and hides mainUI two seconds later. The slot index and claim date live in
 * DataFactoryManager's DataBank, so they persist between sessions.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using DG.Tweening;
using System.Collections;
using FirestormIDSystem;

public class DailyRewardManager : MonoBehaviour
{
    [Serializable]
    public class DailyRewardAmount
    {
        public CurrencyName currency;
        public int amount;
    }
    /// <summary>
    /// Parallel to rewardUI: slot i shows and grants dailyRewards[i], so this list needs at least
    /// as many entries as rewardUI.
    /// </summary>
    public List<DailyRewardAmount> dailyRewards = new List<DailyRewardAmount>();

    public List<GameObject> rewardUI = new List<GameObject>();
    /// <summary>
    /// Read by index: 0 for claimed, 1 for available and 2 for not yet reachable, so at least three
    /// entries are needed.
    /// </summary>
    public List<Color> claimButtonColors = new List<Color>();

    public bool dailyRewardAvailable = false;

    public GameObject mainUI;

    private void OnEnable()
    {
        GameEvents.ServerTimeSuccess += Check_DailyAdRewardAvailability;

        for(int i=0; i < rewardUI.Count; i++)
        {
            // Each slot expects its amount text on child 1 and its claim button, carrying both an
            // Image and a Button, on child 2.
            rewardUI[i].transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = dailyRewards[i].amount.ToString();
        }
    }

    private void OnDisable()
    {
        GameEvents.ServerTimeSuccess -= Check_DailyAdRewardAvailability;
    }

    private void Check_DailyAdRewardAvailability()
    {
        // A claim on the same day as the last one leaves the flag as it is. Otherwise a true
        // NextDay check keeps the index so the run continues, and any other gap restarts the run
        // at index 0; both cases allow a claim.
        if (!ServerTimeManager.instance.IsCurrentDateTime_SameDay(DataFactoryManager.instance.dataBank.lastDailyRewardReceiveDate))
        {
            if (ServerTimeManager.instance.IsCurrentDateTime_NextDay(DataFactoryManager.instance.dataBank.lastDailyRewardReceiveDate))
            {
                dailyRewardAvailable = true;
            }
            else
            {
                dailyRewardAvailable = true;
                DataFactoryManager.instance.dataBank.dailyRewardIndex = 0;

            }
        }

        if (dailyRewardAvailable)
        {
            for(int i=0; i < rewardUI.Count; i++)
            {
                // Example with index 2: slots 0 and 1 get the claimed colour, slot 2 gets the
                // available colour and the only interactable button, and slots 3 onward get the
                // unavailable colour.
                if(i < DataFactoryManager.instance.dataBank.dailyRewardIndex)
                {
                    rewardUI[i].transform.GetChild(2).GetComponent<Image>().color = claimButtonColors[0]; //claimed color
                }
                else if(i == DataFactoryManager.instance.dataBank.dailyRewardIndex)
                {
                    rewardUI[i].transform.GetChild(2).GetComponent<Image>().color = claimButtonColors[1]; //available color
                }
                else if(i > DataFactoryManager.instance.dataBank.dailyRewardIndex)
                {
                    rewardUI[i].transform.GetChild(2).GetComponent<Image>().color = claimButtonColors[2]; //unavailable color
                }

                rewardUI[i].transform.GetChild(2).GetComponent<Button>().interactable = i == DataFactoryManager.instance.dataBank.dailyRewardIndex;
            }
        }
    }

    public void ClaimDailyReward()
    {
        if (dailyRewardAvailable)
        {
            // These visual updates use the index before it is advanced below.
            rewardUI[DataFactoryManager.instance.dataBank.dailyRewardIndex].transform.DOPunchScale(new Vector3(0.8f,0.8f,0.8f), 0.3f);
            rewardUI[DataFactoryManager.instance.dataBank.dailyRewardIndex].transform.GetChild(2).GetComponent<Image>().color = claimButtonColors[0];
            rewardUI[DataFactoryManager.instance.dataBank.dailyRewardIndex].transform.GetChild(2).GetComponent<Button>().interactable = false;

            DailyRewardAmount r = dailyRewards[DataFactoryManager.instance.dataBank.dailyRewardIndex];
            DataFactoryManager.instance.AddCurrencyAmount(r.currency, r.amount);
            DataFactoryManager.instance.dataBank.lastDailyRewardReceiveDate = ServerTimeManager.instance.GetCurrentTime();
            DataFactoryManager.instance.dataBank.dailyRewardIndex++;

            // Wraps after the last reward: with 7 rewards, claiming index 6 makes the index 7,
            // which goes back to 0.
            if (DataFactoryManager.instance.dataBank.dailyRewardIndex == dailyRewards.Count)
            {
                DataFactoryManager.instance.dataBank.dailyRewardIndex = 0;
            }

            DataFactoryManager.instance.SaveDataBank();
            // Clearing the flag makes further presses do nothing until the next availability check
            // finds a new day.
            dailyRewardAvailable = false;
            StartCoroutine(AfterClaimThread());
        }
    }

    IEnumerator AfterClaimThread()
    {
        yield return new WaitForSeconds(2f);
        mainUI.SetActive(false);
    }
}
