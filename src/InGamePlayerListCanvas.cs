/*
 * Rebuilds the on-screen player entries from Photon's current player list each time Refresh is
 * called.
 */
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;

public class InGamePlayerListCanvas : MonoBehaviour
{
    [Space]
    public Transform playerUIParent;
    public GameObject otherPlayerUIPrefab;
    public GameObject localPlayerUIPrefab;
    private List<GameObject> playerUIInstances = new List<GameObject>();

    public void Refresh()
    {
        // Earlier entries are destroyed first; the null check skips any that were already
        // destroyed elsewhere.
        for (int i = 0; i < playerUIInstances.Count; i++)
        {
            if (playerUIInstances[i] != null)
                Destroy(playerUIInstances[i]);
        }
        playerUIInstances.Clear();

        for (int i = 0; i < PhotonNetwork.PlayerList.Length; i++)
        {
            // The local player gets its own prefab. Both prefabs need an InGamePlayerUI component.
            GameObject p = Instantiate(PhotonNetwork.PlayerList[i] == PhotonNetwork.LocalPlayer ? localPlayerUIPrefab : otherPlayerUIPrefab, playerUIParent);
            p.GetComponent<InGamePlayerUI>().SetPlayer(PhotonNetwork.PlayerList[i]);

            playerUIInstances.Add(p);
        }
    }
}
