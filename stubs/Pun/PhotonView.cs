// Stand-in for PUN 2's view components: PhotonView, MonoBehaviourPun(Callbacks), [PunRPC], RpcTarget, PhotonTransformView, PhotonAnimatorView.
using System;
using System.Collections.Generic;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class PunRPC : Attribute { }

    public enum RpcTarget { All, AllBuffered }

    /// <summary>Identifies a network object: its view ID and owner; RPCs go through it.</summary>
    public class PhotonView : MonoBehaviour
    {
        public int ViewID { get; set; }
        public Player Owner { get; internal set; }
        internal PhotonTransformView transformView;
        internal PhotonAnimatorView animatorView;

        public bool IsMine => Owner != null ? ReferenceEquals(Owner, PhotonNetwork.LocalPlayer) : PhotonNetwork.IsMasterClient;

        /// <summary>Runs here at once; the room's other clients get it through the server.</summary>
        public void RPC(string methodName, RpcTarget target, params object[] parameters) =>
            PhotonNetwork.Rpc(this, methodName, target, parameters ?? new object[0]);
    }

    public class MonoBehaviourPun : MonoBehaviour
    {
        PhotonView pvCache;

        public PhotonView photonView
        {
            get
            {
                if (pvCache == null) pvCache = GetComponentInParent<PhotonView>();
                return pvCache;
            }
        }
    }

    /// <summary>Gets PUN's callbacks while enabled; all of them come in the frame loop.</summary>
    public class MonoBehaviourPunCallbacks : MonoBehaviourPun
    {
        public virtual void OnEnable() => PhotonNetwork.AddCallbackTarget(this);
        public virtual void OnDisable() => PhotonNetwork.RemoveCallbackTarget(this);

        public virtual void OnConnected() { }
        public virtual void OnConnectedToMaster() { }
        public virtual void OnDisconnected(DisconnectCause cause) { }
        public virtual void OnCreatedRoom() { }
        public virtual void OnCreateRoomFailed(short returnCode, string message) { }
        public virtual void OnJoinedRoom() { }
        public virtual void OnJoinRoomFailed(short returnCode, string message) { }
        public virtual void OnJoinRandomFailed(short returnCode, string message) { }
        public virtual void OnJoinedLobby() { }
        public virtual void OnLeftLobby() { }
        public virtual void OnRoomListUpdate(List<RoomInfo> roomList) { }
        public virtual void OnPlayerEnteredRoom(Player newPlayer) { }
        public virtual void OnPlayerLeftRoom(Player otherPlayer) { }
        public virtual void OnLeftRoom() { }
    }

    /// <summary>Carries the owner's position and rotation to the other clients' copies (driven by PhotonNetwork each frame).</summary>
    public class PhotonTransformView : MonoBehaviourPun
    {
        internal string lastSent;
        internal bool hasNetwork;
        internal Vector3 networkPosition;
        internal Quaternion networkRotation;
    }

    /// <summary>Carries the owner's animator parameters to the other clients' copies (driven by PhotonNetwork each frame).</summary>
    public class PhotonAnimatorView : MonoBehaviourPun
    {
        internal string lastSent;
        Animator animator;

        internal Animator Animator => animator != null ? animator : (animator = GetComponent<Animator>());
    }
}
