using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LeaveGame : MonoBehaviourPunCallbacks
{
    private static string playerTag = "Player";
    public static void LeaveGameFunction()
    {
        GameObject[] players = GameObject.FindGameObjectsWithTag(playerTag);
        foreach (GameObject p in players) //deactivating players
        {
            Destroy(p); 
        }
        
        LeaveRoom();
        
    }

    private static void LeaveRoom()
    {
       PhotonNetwork.LeaveRoom();
    }
    //after the player left room
    //i make sure that the LeaveGameFunction is called from elsewhere
    public override void OnLeftRoom()
    {
        SceneManager.LoadScene("LobbyScene");
    }
    
}
