/*
 * Shows the winner's nickname on start and adds one score row per player from WinningStatus. It
 * then unlocks and shows the cursor and starts a 15-second timer. When the timer ends, every
 * client sets Kills, Deaths and Score to 0 for all players, and only the master client loads
 * LobbyScene. Rows are filled by matching the names of the row prefab's child objects.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Photon.Realtime;
using Photon.Pun;
using Hashtable = ExitGames.Client.Photon.Hashtable;

// this method handles the part where the scores get updated when players get the results screen
public class Results : MonoBehaviour
{
    [Header("score panel related")]
    [SerializeField]
    private GameObject playerObjectScorePrefap = null;
    [SerializeField]
    private GameObject labelContent;
    [SerializeField]
    private Text winnerName;

    private void Start()
    {
        winnerName.text = WinningStatus.getWinner().NickName;

        AddResults();

        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;

        StartCoroutine(FinishGame());

    }
    private void AddResults()
    {
        object kills;// kills variable gets the kills value of a player.
        object deaths;// deaths variable gets the deaths value of a player.
        object score;// score variable gets the score value of a player.
        foreach (Player player in WinningStatus.getResualts())
        {
            GameObject item = Instantiate(playerObjectScorePrefap);
            item.transform.SetParent(labelContent.transform);
            // SetParent keeps the world scale by default, so the local scale is set back to one to
            // show the row at prefab size.
            item.transform.localScale = Vector3.one;

            // Only direct children are visited, and any child whose name matches none of these
            // cases keeps the prefab's content.
            foreach (Transform child in item.transform)
            {
                string value = child.gameObject.name;
                if (value == "PlayerNameText")
                {
                    if (child.GetComponent<Text>())
                    {
                        child.GetComponent<Text>().text = player.NickName;
                    }
                }
                else if (value == "Score")
                {
                    player.CustomProperties.TryGetValue("Score", out score);
                    // A missing key leaves score null, so it becomes 0 and the text shows "0".
                    score = (score == null) ? 0 : score;
                    child.GetComponent<Text>().text = score.ToString();

                }
                else if (value == "KD")
                {
                    if (child.GetComponent<Text>())
                    {
                        player.CustomProperties.TryGetValue("Kills", out kills);
                        player.CustomProperties.TryGetValue("Deaths", out deaths);
                        kills = (kills == null) ? 0 : kills;
                        deaths = (deaths == null) ? 0 : deaths;
                        // For example, 3 kills and 1 death show as "3/1".
                        child.GetComponent<Text>().text = kills + "/" + deaths;
                    }
                }
                else if (value == "PlayerIndicator")
                {
                    // The indicator is shown only on the local player's own row.
                    child.gameObject.SetActive(player.IsLocal);
                }
                else if (value == "ID")
                {
                    child.GetComponent<Text>().text = player.UserId;
                }
            }

        }
    }
   
    IEnumerator FinishGame()
    {
        yield return new WaitForSeconds(15f);
        LeaveGame();
    }
    private void LeaveGame()
    {
       ResetScores();
       // Non-master clients call no level load here, and only the master client calls LoadLevel.
       if (PhotonNetwork.IsMasterClient)
        {
            PhotonNetwork.LoadLevel("LobbyScene");
            print("master client");
        }
        

    }
    private void ResetScores()
    {
        foreach (Player player in PhotonNetwork.PlayerList)
        {
            // Each counter is set to 0 in its own SetCustomProperties call with a fresh table.
            Hashtable hash = new Hashtable();
            hash.Add("Kills", 0);
            player.SetCustomProperties(hash);

            hash = new Hashtable();
            hash.Add("Deaths", 0);
            player.SetCustomProperties(hash);

            hash = new Hashtable();
            hash.Add("Score", 0);
            player.SetCustomProperties(hash);
        }
    }
}
