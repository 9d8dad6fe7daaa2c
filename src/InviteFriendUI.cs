/*
 * Shows a friend's name and ID on a button that invites them, marking the label when the manager
 * reports success.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Photon.Pun;

public class InviteFriendUI : MonoBehaviour
{
    public string userID;

    public void Set(string n, string u)
    {
        userID = u;
        GetComponent<Button>().onClick.AddListener(() => { InviteFriend(); });
        transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = n;
        transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = u;
    }

    public void InviteFriend()
    {
        if (PhotonNetworkManager.instance.InviteFriendUserID(userID))
        {
            // The suffix is appended, so each further successful invite adds it again.
            transform.GetChild(0).GetComponent<TextMeshProUGUI>().text += " (Invited)";
        }
    }
}
