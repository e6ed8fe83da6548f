/*
 * Spawns one player for the winner when the scene starts: only a connected client whose local
 * player is WinningStatus.getWinner() instantiates the prefab over the network, so every other
 * client creates nothing here.
 */
using Photon.Pun;
using UnityEngine;

public class InstantiateOnWinning : MonoBehaviour
{
    [SerializeField] private GameObject playerPrefap;
    // Start is called before the first frame update
    void Start()
    {
        InstantiatePlayers();
    }
    private void InstantiatePlayers()
    {
        if (PhotonNetwork.IsConnected)
        {
            if (playerPrefap != null)
            {
            
                if (PhotonNetwork.LocalPlayer == WinningStatus.getWinner())
                {
                    // Photon looks the prefab up by its asset name and places it at the position
                    // stored on the prefab itself.
                    PhotonNetwork.Instantiate(playerPrefap.name,playerPrefap.GetComponent<Transform>().position,
                        Quaternion.identity);
                }
            }
            else
            {
                Debug.LogError("there is no playerprefap refrence please assign");
            }
        }
    }
    
}
