/*
 * At start, gets the team index of its PhotonView's owner and registers itself with GameManager
 * under that team.
 */
using UnityEngine;
using Photon.Pun;
using UnityEngine.SceneManagement;

public class PlayerManager : MonoBehaviour
{
    public int teamIndex;

    public PhotonView PV;

    void Start()
    {
        

        teamIndex = PhotonNetworkManager.instance.GetPlayerIndex(PV.Owner);

        GameManager.instance.AssignInTeam(this, teamIndex);

    }
}
