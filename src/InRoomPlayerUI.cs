/*
 * Displays a room member's nickname and user ID and can add them as a friend.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Photon.Pun;

public class InRoomPlayerUI : MonoBehaviour
{
    public Photon.Realtime.Player player;

    public TextMeshProUGUI nickName;
    public TextMeshProUGUI userID;

    public GameObject addFriendButton;
    public GameObject kickPlayerButton;

    private void Awake()
    {
    }

    public void SetPlayer(Photon.Realtime.Player p)
    {
        nickName.text = p.NickName;
        userID.text = p.UserId;
    }

    public void AddFriend()
    {
        // Uses the label text as the ID, so SetPlayer must run first.
        PhotonNetworkManager.instance.AddFriendUserID(userID.text);
    }

    public void KickPlayer()
    {

    }
}
