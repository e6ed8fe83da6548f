/*
 * On scene start, spawns the local player's networked copy of the player prefab through Photon,
 * but only while connected. The spawn point is random in x and z within the static bounds, at the
 * fixed height y.
 */
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;

namespace Com.Talmenex.MobileMultiplayerFps
{
    public class FpsGameManager : MonoBehaviour
    {
        // player prefaps data 
        [SerializeField] GameObject playerPrefap;
        public static float minXValue = -30f;
        public static float maxXValue = 30f;
        public static float y = 9f;
        public static float minZValue = -30f;
        public static float maxZValue = 30f;



        private void Start()
        {
            InstantiatePlayers();
        }



        void InstantiatePlayers()
        {
            if (PhotonNetwork.IsConnected)
            {
                if (playerPrefap != null)
                {
                    // With the default bounds of -30 to 30 on each axis, a spawn lands somewhere
                    // in a 60 by 60 square at height 9.
                    PhotonNetwork.Instantiate(playerPrefap.name, new Vector3(Random.Range(minXValue, maxXValue), y, Random.Range(minZValue, maxZValue)), Quaternion.identity);
                }
                else
                {
                    Debug.LogError("there is no playerprefap refrence please assign");
                }
            }
        }
    }
}
