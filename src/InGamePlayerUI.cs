/*
 * Shows a networked player's nickname in an in-game UI entry, set through SetPlayer.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Photon.Pun;

public class InGamePlayerUI : MonoBehaviour
{
    public TextMeshProUGUI nickName;

    public Image tokenImage;

    public void SetPlayer(Photon.Realtime.Player p)
    {
        nickName.text = p.NickName;
    }
}
