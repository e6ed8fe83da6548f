/*
 * Holds static end-of-match results shared across scenes: players sorted by their Score custom
 * property, with the winner first. Win starts a countdown on the stored instance, shown on a child
 * text object, after which the master client loads the winner scene. Results are filled right
 * away, and filled again lazily when read while empty. Start must have run on an instance before
 * Win, since the countdown coroutine runs on that instance.
 */
using UnityEngine;
using Photon.Pun;
using System.Collections.Generic;
using System.Collections;
using Photon.Realtime;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

//this class is just can be called when a player killed enough times
public class WinningStatus : MonoBehaviour
{
    [Header("results related")]
    private static Player winner;
    private static List<Player> playersSorted;
    [Header("Variables")] private static string matchendanceName = "MatchEndanace";
    private static GameObject matchEndanceObject;
    /// <summary>
    /// Countdown length in seconds, stepped one second at a time.
    /// </summary>
    private static float endanceTime = 5;
    /// <summary>
    /// The first instance to start is kept. Later instances leave it unchanged but still clear the
    /// results.
    /// </summary>
    private static WinningStatus instance; //my singleton

    private void Start()
    {
        
        SetMatchEndanceObject(); 
        if (WinningStatus.instance == null)
        {
            WinningStatus.instance = this;
        }
        // Each started instance clears the static results, discarding any earlier match's data.
        winner = null;
        if (playersSorted != null) //because we have normal instancish way not a static one
        {
            playersSorted.Clear();
        }
        // Keeps this object through the scene load that WinScene triggers.
        DontDestroyOnLoad(this);
    }
    
    public static void Win()
    {
        // StartCoroutine runs up to the first yield at once, and that part only touches the
        // countdown text, so results are filled before anything reads them.
        instance.StartCoroutine(PrepateForMatchEnding()); //delay 
        FillResults(); //here we got a sorted list together with results
    }

    public static Player getWinner()
    {
        if (winner == null)
        {
            print("No winner existed let me check");
            // If no winner is stored, the list is rebuilt and sorted from the players currently in
            // the room.
            FillResults();
        }
        return WinningStatus.winner;
    }
    
    public static List<Player> getResualts()
    {
        if (playersSorted == null || playersSorted.Count <= 0)
        {
            print("No playerlist there ");
            FillResults();
        }
        return playersSorted;
    }
    
    
    private static void FillResults()
    {
        // The new List holds its own copy of the entries, so sorting leaves
        // PhotonNetwork.PlayerList's order alone.
        playersSorted = new List<Player>(PhotonNetwork.PlayerList); //copy constructor
        SortResults();
    }

    private static void SortResults()
    {
        // Sort then Reverse gives descending order: scores 3, 7 and missing end up as 7, 3, then
        // the missing one counted as 0. List.Sort is unstable, so the order of tied players is not
        // fixed.
        playersSorted.Sort((a, b) => ((int)(a.CustomProperties["Score"] ?? 0)).CompareTo((int)(b.CustomProperties["Score"] ?? 0)));//ascending by "Score", missing counts as 0
        playersSorted.Reverse(); //from chatting website 
        print("after sorting");
        foreach (Player p in playersSorted)
        {
            p.CustomProperties.TryGetValue("Score", out object tempCount);
            tempCount = tempCount ==null ? 0 : tempCount;//tenary operator is like ? :
            print("player is "+p.NickName + "with score "+tempCount);
        }
        // Reads element 0, so at least one player must be in the room.
        winner = playersSorted[0];
    }

    private static void WinScene()
    {
        print("win scene");
        // Only the master client calls LoadLevel.
        if (PhotonNetwork.IsMasterClient)
        {
            print("master client");
            PhotonNetwork.LoadLevel("WinnerScene");
        }
    }

    private static IEnumerator PrepateForMatchEnding()
    {
        if (matchEndanceObject != null) //matchendance should be there
        {
            matchEndanceObject.SetActive(true);
        }
        UpdateEndanceText(endanceTime);
        float waitedTime = 0;
        // With endanceTime 5 the text reads 5, then 4, 3, 2, 1 and 0 a second apart, and the
        // winner scene loads after about five seconds.
        while (waitedTime < endanceTime)
        {
            yield return new WaitForSeconds(1);
            waitedTime += 1;
            UpdateEndanceText(endanceTime-waitedTime);
        }
        WinScene();
    }

    private static void UpdateEndanceText(float counter)
    {
        if (matchEndanceObject != null) //matchendance should be there
        {
            matchEndanceObject.GetComponent<Text>().text = "Match ends in " + counter;
        }
    }

    private void SetMatchEndanceObject() //works in begining because of canvasIsNotIndetroyAble
    {
        // Searches only direct children named Canvas, and their direct children, for the countdown
        // object. If nothing matches, the static field keeps its previous value, and text updates
        // are skipped while it is null.
        foreach (Transform child in gameObject.transform)
        {
            if (child.name.Equals("Canvas"))
            {
                print("child name canvas");
                foreach (Transform innerchild in child)
                {
                    if (innerchild.name.Equals(matchendanceName))
                    {
                        print("child name is "+matchendanceName);
                        matchEndanceObject = innerchild.gameObject;
                    }
                }
            }
        }
    }
}
