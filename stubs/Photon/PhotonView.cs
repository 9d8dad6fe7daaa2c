// Stand-in for PUN 2's PhotonView and its RPC and serialization types (PunRPC, RpcTarget, IPunObservable, PhotonStream,
// PhotonMessageInfo). A scene view gets its ViewID (1..999) from the scene; PhotonNetwork.Instantiate gives the others theirs.
using System.Collections.Generic;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun
{
    [System.AttributeUsage(System.AttributeTargets.Method)]
    public class PunRPC : System.Attribute
    {
    }

    public enum RpcTarget
    {
        All, Others, MasterClient, AllBuffered, OthersBuffered, AllViaServer, AllBufferedViaServer
    }

    public interface IPunObservable
    {
        void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
    }

    public struct PhotonMessageInfo
    {
        public readonly Player Sender;
        public readonly PhotonView photonView;
        public readonly double SentServerTime;

        public PhotonMessageInfo(Player sender, double sentServerTime, PhotonView view)
        {
            Sender = sender;
            SentServerTime = sentServerTime;
            photonView = view;
        }
    }

    public class PhotonStream
    {
        readonly List<object> data;
        int next;

        public PhotonStream(bool write, List<object> incoming)
        {
            IsWriting = write;
            data = incoming ?? new List<object>();
        }

        public bool IsWriting { get; }
        public int Count => data.Count;
        internal List<object> Data => data;

        public void SendNext(object obj)
        {
            if (IsWriting) data.Add(obj);
            else Debug.LogError("This stream is being read; nothing can be written to it now");
        }

        public object ReceiveNext()
        {
            if (IsWriting)
            {
                Debug.LogError("This stream is being written; nothing can be read from it now");
                return null;
            }
            return next < data.Count ? data[next++] : null;
        }
    }

    public class PhotonView : MonoBehaviour
    {
        // The components whose OnPhotonSerializeView the owner writes and the others read (empty: every IPunObservable here)
        public List<Component> ObservedComponents = new List<Component>();

        int viewId;

        public int ViewID
        {
            get { return viewId; }
            set
            {
                PhotonNetwork.RegisterView(this, viewId, value);
                viewId = value;
            }
        }

        // 0 for a scene view, which the master client controls
        public int OwnerActorNr { get; internal set; }
        internal bool instantiated;

        // Scene objects have no owner
        public Player Owner => OwnerActorNr == 0 ? null : PhotonNetwork.CurrentRoom?.GetPlayer(OwnerActorNr);
        public bool IsMine => OwnerActorNr == 0 ? PhotonNetwork.IsMasterClient : OwnerActorNr == PhotonNetwork.LocalPlayer.ActorNumber;

        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            PhotonNetwork.SendRpc(this, methodName, target, parameters);
        }

        private void OnDestroy()
        {
            PhotonNetwork.RegisterView(this, viewId, 0);
        }
    }
}
