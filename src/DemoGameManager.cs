/*
 * Leaves the current Photon room, waits frame by frame until the client is no longer in a room,
 * then loads the scene at build index 0.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using Photon.Pun;

public class DemoGameManager : MonoBehaviour
{
    public void DisconnectFromGame()
    {
        StartCoroutine(DisconnectFromRoom());
    }

    IEnumerator DisconnectFromRoom()
    {
        PhotonNetwork.LeaveRoom(true);

        while (PhotonNetwork.InRoom)
        {
            yield return null;
        }

        SceneManager.LoadScene(0);
    }
}
