/*
 * Turns a button into a room invitation that joins the named room when clicked.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Photon.Pun;

public class InvitationUI : MonoBehaviour
{
    public string roomName;

    public void Set(string pn, string rn)
    {
        roomName = rn;
        // Each call adds a listener, and earlier listeners stay attached.
        GetComponent<Button>().onClick.AddListener(() => { AcceptInvitation(); });
        transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = "You are invited to Join Room : " + rn;
    }

    public void AcceptInvitation()
    {
        PhotonNetwork.JoinRoom(roomName);
    }
}
