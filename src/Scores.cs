/// This class deals with UI,points and all related to score of player.
/// It also provides and updates player status 
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Photon.Pun;
using Photon.Realtime;
using ExitGames.Client.Photon;
using Com.Talmenex.MobileMultiplayerFps;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class Scores : MonoBehaviourPunCallbacks
{


    // vales related to points and death and kills
    private static int killingMasterBouns = 5;
    private static int killingNormie = 1;
    private static string playerTag = "Player";
    private static Scores instance = null;
    private static int winningScore = 20;


    /// This part of script is for showing players score in ui panel
    [Header("score panel related")]
    [SerializeField] GameObject scorePanel;
    [SerializeField] GameObject playerObjectScorePrefap;
    [SerializeField] GameObject labelContent;

    /// these are for updating ui in the game like announcements and player activity
    [Header("updating UI")]
    [SerializeField] GameObject announcementUI;
    [SerializeField] GameObject playerActivityTextObject;
    [SerializeField] GameObject myscore;


    /// only for developmeent test 
    [Header("development variables")]
    KeyCode showScoreKey;
    Dictionary<Player, GameObject> allScoresDictionary;
    static Player master = null;
    static bool isMatchFinished = false;






    /// basic functions and property to maintain the internal score 




    /// For Score Maintaining 


    private void Start()
    {
        // maintaining singelton for only this script of current player
        if (photonView.IsMine)
        {
            instance = this;
        }


        // not allowing to run score script if its another players prefap
        if (!photonView.IsMine)
        {
            gameObject.GetComponent<Scores>().enabled = false;
            return;
        }



        // establishing instances and initial real time network values
        master = null;
        allScoresDictionary = new Dictionary<Player, GameObject>();
        isMatchFinished = false;
        scorePanel.SetActive(false);
        announcementUI.SetActive(false);
        playerActivityTextObject.SetActive(false);
        showScoreKey = KeyCode.Tab;

        AddAllScores();
    }

    /// Update is called once per frame
    private void Update()
    {
        scorePanel.SetActive(Input.GetKey(showScoreKey));
        UpdatePlayersScore();
        UpdateMyScore();
    }














    /// part of all static functions from simple death and score update to master updates and refill shield

    public static void UpdateScore(Player killer, Player victim, Player functionCaller)
    {




        // changing ui and death and killing count for each players
        if (PhotonNetwork.LocalPlayer == victim)
        {
            SetTextUp(killer.NickName + " killed YOU!", "playerActivity");
            object deaths;
            victim.CustomProperties.TryGetValue("Deaths", out deaths);
            Hashtable deathIncreased = new Hashtable { { "Deaths", (((int)deaths) + 1) } };
            victim.SetCustomProperties(deathIncreased);
        }

        // the killer's own client counts the kill, so kills in quick succession all add up, then tells the killer
        if (PhotonNetwork.LocalPlayer == killer)
        {
            object kills;
            killer.CustomProperties.TryGetValue("Kills", out kills);
            Hashtable killIncreased = new Hashtable { { "Kills", (((int)kills) + 1) } };
            killer.SetCustomProperties(killIncreased);




            // getting values for ui and current score
            int killingBounce = isMaster(victim) ? killingMasterBouns : killingNormie;
            object score;
            killer.CustomProperties.TryGetValue("Score", out score);
            Hashtable scoreIncreased = new Hashtable { { "Score", (((int)score) + killingBounce) } };
            killer.SetCustomProperties(scoreIncreased);

            SetTextUp("YOU killed " + victim.NickName, "playerActivity");
            refillShield(killer);
        }



        object currentScore;
        killer.CustomProperties.TryGetValue("Score", out currentScore);
        checkMaster(killer);
        if ((int)currentScore >= winningScore)
        {
            GameObject localPlayer = null;
            localPlayer = GameObject.FindGameObjectWithTag(playerTag);

            localPlayer.GetComponent<PhotonView>().RPC("WinScene", RpcTarget.AllBuffered);
        }
    }

    [PunRPC]
    public void WinScene()
    {
        isMatchFinished = true;
        print("Winning");
        WinningStatus.Win();
    }

    public static Player GetMaster()
    {
        return master;
    }

    [PunRPC]
    public void UpdateMasterOnMasterLeaving(Player newMaster, int score)
    {
        master = newMaster;
        SetTextUp(((newMaster.IsLocal) ? "YOU" : newMaster.NickName) + " is the new MASTER ~!", "AnnounceMent");
        UpdateText(newMaster.NickName + " : " + score, "MasterScore");
    }

    void AddPlayer(Player player)
    {
        GameObject playerUi = Instantiate(playerObjectScorePrefap);
        playerUi.transform.SetParent(labelContent.transform);
        playerUi.transform.localScale = Vector3.one;




        /// making sure local player ui display is shown in top
        if (player.IsLocal)
        {
            playerUi.transform.SetSiblingIndex(0);
        }



        allScoresDictionary.Add(player, playerUi);


        foreach (Transform childTransform in playerUi.transform)
        {
            string key = childTransform.gameObject.name;
            switch (key)
            {
                case "PlayerNameText":
                    if (childTransform.GetComponent<Text>())
                    {
                        childTransform.GetComponent<Text>().text = player.NickName;
                    }
                    break;

                case "Score":
                    object score;
                    player.CustomProperties.TryGetValue("Score", out score);
                    score = score == null ? 0 : score;
                    childTransform.GetComponent<Text>().text = score.ToString();
                    break;

                case "KD":
                    if (childTransform.GetComponent<Text>())
                    {
                        object kills;
                        player.CustomProperties.TryGetValue("Kills", out kills);
                        object deaths;
                        player.CustomProperties.TryGetValue("Deaths", out deaths);
                        kills = kills == null ? 0 : kills;
                        deaths = deaths == null ? 0 : deaths;
                        childTransform.GetComponent<Text>().text = kills + "/" + deaths;
                    }
                    break;

                // enabling player indicator if its local player 
                case "PlayerIndicator":
                    childTransform.gameObject.SetActive(player.IsLocal);
                    break;

                // for listing users id when needed to identify
                case "ID":
                    childTransform.GetComponent<Text>().text = player.UserId;
                    break;
            }
        }
    }

    void RemovePlayer(Player player)
    {
        GameObject playerScoreTab;
        allScoresDictionary.TryGetValue(player, out playerScoreTab);
        if (playerScoreTab)
        {
            Destroy(playerScoreTab);
        }
        allScoresDictionary.Remove(player);
    }

    void AddAllScores()
    {
        Hashtable hashtable = new Hashtable { { "Kills", 0 } };
        PhotonNetwork.LocalPlayer.SetCustomProperties(hashtable);
        hashtable = new Hashtable { { "Deaths", 0 } };
        PhotonNetwork.LocalPlayer.SetCustomProperties(hashtable);
        hashtable = new Hashtable { { "Score", 0 } };
        PhotonNetwork.LocalPlayer.SetCustomProperties(hashtable);
        foreach (Player player in PhotonNetwork.PlayerList)
        {
            AddPlayer(player);
        }
    }

    static bool isMaster(Player player)
    {
        return player.Equals(master);
    }

    void UpdateMasterWhenMasterLeave()
    {

        if (PhotonNetwork.IsMasterClient)
        {
            Player newMaster = null;

            master = null;
            object leftMasterScore;
            int maxScore = 0;


            print("remaining players ");
            foreach (Player remaining in PhotonNetwork.PlayerList)
            {
                print("player : " + remaining.NickName);
                remaining.CustomProperties.TryGetValue("Score", out leftMasterScore);
                if ((int)leftMasterScore >= maxScore)
                {

                    ///after the old master leaves
                    /// last master value is still there , so if he has more score than newmaster
                    /// update of master doesnt happen because newMaster.score < master.score
                    /// therefore new master is null and causing update masterwhil master leave issue
                    /// therefore we need to change newMaster condition ( or ) when newMaster is null we need to firstly update master 
                    maxScore = (int)leftMasterScore;
                    newMaster = remaining;
                }
            }


            newMaster.CustomProperties.TryGetValue("Score", out leftMasterScore);
            foreach (GameObject targetPlayer in GameObject.FindGameObjectsWithTag(playerTag))
            {
                if (targetPlayer.GetComponent<PhotonView>().IsMine)
                    targetPlayer.GetComponent<PhotonView>().RPC("UpdateMasterOnMasterLeaving", RpcTarget.AllBuffered, newMaster, (int)leftMasterScore);
            }
        }
    }

    static void checkMaster(Player competitor)
    {
        object score;
        competitor.CustomProperties.TryGetValue("Score", out score);
        object masterScore;
        if (master != null)
        {
            master.CustomProperties.TryGetValue("Score", out masterScore);
            if ((int)score > (int)masterScore)
            {
                UpdateMaster(competitor, (int)score);
            }
        }
        else
        {
            UpdateMaster(competitor, (int)score);
        }
    }

    static void UpdateMaster(Player newMaster, int score)
    {
        UpdateShieldsForOldAndNewMaster(master, newMaster);
        master = newMaster;
        SetTextUp(newMaster.NickName + " is the new MASTER ~!", "AnnounceMent");
        UpdateText(newMaster.NickName + " : " + score, "MasterScore");
    }

    void UpdatePlayersScore()
    {
        foreach (Player player in allScoresDictionary.Keys)
        {
            UpdatePlayerScore(player);
        }
    }


    // this updates current player score in game ui top
    void UpdateMyScore()
    {
        if (myscore.GetComponent<Text>())
        {
            object score;
            PhotonNetwork.LocalPlayer.CustomProperties.TryGetValue("Score", out score);
            score = score == null ? 0 : score;
            myscore.GetComponent<Text>().text = "my score : " + (int)score;
        }
    }

    /// this just updates text ui in game just top left corner
    void UpdatePlayerScore(Player player)
    {
        GameObject playerScoreTab;
        allScoresDictionary.TryGetValue(player, out playerScoreTab);


        /// getting the score ui gameobject of current score need edit
        if (playerScoreTab != null)
        {
            /// getting the gameobject of all components for different values like score,kills and deaths
            foreach (Transform childTransform in playerScoreTab.transform)
            {
                string key = childTransform.gameObject.name;
                switch (key)
                {
                    /// modifiy the score value in the gameobject
                    case "Score":
                        object score;
                        player.CustomProperties.TryGetValue("Score", out score);

                        object masterScore;
                        if (master != null)
                        {
                            master.CustomProperties.TryGetValue("Score", out masterScore);
                        }
                        else
                        {
                            masterScore = 0;
                        }
                        score = score == null ? 0 : score;
                        childTransform.GetComponent<Text>().text = score.ToString();
                        //if leader count is greater than master update masters name 
                        if ((int)score > (int)masterScore)
                        {
                            UpdateMaster(player, (int)score);
                        }



                        if (master != null)
                        {
                            master.CustomProperties.TryGetValue("Score", out masterScore);
                            UpdateText(master.NickName + " : " + (int)masterScore, "MasterScore");
                        }
                        break;

                    /// modify the kills and death in the gameobject
                    case "KD":
                        if (childTransform.GetComponent<Text>())
                        {
                            object kills;
                            player.CustomProperties.TryGetValue("Kills", out kills);
                            object deaths;
                            player.CustomProperties.TryGetValue("Deaths", out deaths);
                            kills = kills == null ? 0 : kills;
                            deaths = deaths == null ? 0 : deaths;
                            childTransform.GetComponent<Text>().text = kills + "/" + deaths;
                        }
                        break;
                }
            }
        }
    }

    static void UpdateShieldsForOldAndNewMaster(Player oldMaster, Player newMaster)
    {
        if (oldMaster == PhotonNetwork.LocalPlayer || newMaster == PhotonNetwork.LocalPlayer)
        {
            print("new master is " + newMaster);
            GameObject[] players = GameObject.FindGameObjectsWithTag(playerTag);
            GameObject oldMasterPlayer = null, newMasterPlayer = null;
            foreach (GameObject player in players)
            {
                /// code to update old master shield status
                if (oldMaster == PhotonNetwork.LocalPlayer)
                {
                    oldMasterPlayer = (player.GetComponent<PhotonView>().IsMine) ? player : oldMasterPlayer;
                }

                /// code to update new master shield status
                else if (newMaster == PhotonNetwork.LocalPlayer)
                {
                    newMasterPlayer = (player.GetComponent<PhotonView>().IsMine) ? player : newMasterPlayer;
                    if (newMasterPlayer != null)
                    {
                        newMasterPlayer.transform.Find("FpsPlayer").Find("Canvas").Find("Crown").gameObject.SetActive(true);
                    }

                }
            }

            /// actual updating part updates the shield class status
            if (oldMasterPlayer != null)
            {
                if (oldMasterPlayer.GetComponent<PhotonView>())
                {
                    oldMasterPlayer.GetComponent<PhotonView>().RPC("NormalShield", RpcTarget.AllBuffered);
                }
                else
                {
                    print("couldnt find playerstatusfactory script attached to player");
                }
            }
            else
            {
                print("couldn't find local player in old");
            }

            if (newMasterPlayer != null)
            {
                print("Updating new master " + newMasterPlayer.GetComponent<PhotonView>().name);
                if (newMasterPlayer.GetComponent<PhotonView>())
                {
                    print("update in viw");
                    newMasterPlayer.GetComponent<PhotonView>().RPC("MasterShield", RpcTarget.AllBuffered);
                }
                else
                {
                    print("couldnt find playerstatusfactory script attached to player");
                }
            }
            else
            {
                print("couldn't find local player in master");
            }
        }
    }




    /// extra features 

    // get health if one player kills other player to get their shield back, only player gets health not the master
    static void refillShield(Player killer)
    {
        // updating all ui and health back to filled
        if (PhotonNetwork.LocalPlayer == killer)
        {

            GameObject[] localPlayers = GameObject.FindGameObjectsWithTag(playerTag);

            GameObject myself = null;
            foreach (GameObject player in localPlayers)
            {
                if (player.GetComponent<PhotonView>().IsMine)
                {
                    myself = player;
                    break;
                }
            }

            if (myself != null)
            {
                myself.GetComponent<PhotonView>().RPC("FillShield", RpcTarget.AllBuffered);
            }
            else
            {
                print("couldnt find the killer game object ");
            }
        }
    }







    /// UI Part

    // sets ui values rpc for all local players in game to change their text according to action naad
    private static void UpdateText(string message, string UIElementInsideCanvas)
    {
        GameObject[] localPlayers = GameObject.FindGameObjectsWithTag(playerTag);
        GameObject myself = null;
        GameObject announceMentUI = null;
        foreach (GameObject player in localPlayers)
        {
            myself = (player.GetComponent<PhotonView>().IsMine) ? player : myself;
        }

        if (myself != null)
        {
            announceMentUI = myself.transform.Find("FpsPlayer").Find("Canvas").Find(UIElementInsideCanvas).gameObject;
        }
        if (announceMentUI != null && announceMentUI.GetComponent<Text>())
        {
            announceMentUI.GetComponent<Text>().text = message;
        }

    }




    /// setting up text for master or players who are killed both master and normies
    private static void SetTextUp(string message, string UINameInsideCanvas)
    {
        GameObject localPlayer = null;
        GameObject uiElement = null;
        GameObject[] localPlayers = GameObject.FindGameObjectsWithTag(playerTag);
        foreach (GameObject player in localPlayers)
        {
            if (player.GetComponent<PhotonView>().IsMine)
            {
                localPlayer = player;
                break;
            }
        }

        if (localPlayer != null)
        {
            uiElement = localPlayer.transform.Find("FpsPlayer").Find("Canvas").Find(UINameInsideCanvas).gameObject;
        }



        if (uiElement != null)
        {
            StartShowingText(message, uiElement);
        }
    }

    private static void StartShowingText(string announcement, GameObject textObject)// for appearing text
    {
        textObject.GetComponent<Text>().text = announcement;
        Color textColor = textObject.GetComponent<Text>().color;
        textObject.GetComponent<Text>().color = new Color(textColor.r, textColor.g, textColor.b, 0);
        instance.StartCoroutine(ShowTextGradually(textObject));
    }



    static IEnumerator ShowTextGradually(GameObject textObject)
    {

        textObject.SetActive(true);

        Color textColor = textObject.GetComponent<Text>().color;

        if (textColor.a < 1)
        {
            textObject.GetComponent<Text>().color = new Color(textColor.r, textColor.g, textColor.b, textColor.a + 0.1f);
            yield return new WaitForSeconds(0.1f);
            instance.StartCoroutine(ShowTextGradually(textObject));
        }
        else
        {
            yield return new WaitForSeconds(2f);
            instance.StartCoroutine(FadeTextGradually(textObject));
        }
    }

    static IEnumerator FadeTextGradually(GameObject textObject)
    {
        Color textColor = textObject.GetComponent<Text>().color;
        if (textColor.a > 0)
        {
            textObject.GetComponent<Text>().color = new Color(textColor.r, textColor.g, textColor.b, textColor.a - 0.1f);
            yield return new WaitForSeconds(0.1f);
            instance.StartCoroutine(FadeTextGradually(textObject));
        }
        else
        {
            textObject.SetActive(false);
            yield return new WaitForSeconds(0);
        }
    }







    /// Network handlers

    /// If the player is left and the player left is master => we need to update new master
    /// important point if master leaves we dont remove the player so master is still there 
    /// but the remaining players become master
    public override void OnPlayerLeftRoom(Player otherPlayer)
    {
        RemovePlayer(otherPlayer);
        if (otherPlayer.Equals(master))
        {
            UpdateMasterWhenMasterLeave();
        }
    }

    public override void OnPlayerEnteredRoom(Player newPlayer)
    {
        Hashtable hashtable = new Hashtable { { "Kills", 0 } };
        newPlayer.SetCustomProperties(hashtable);
        hashtable = new Hashtable { { "Deaths", 0 } };
        newPlayer.SetCustomProperties(hashtable);
        hashtable = new Hashtable { { "Score", 0 } };
        newPlayer.SetCustomProperties(hashtable);
        AddPlayer(newPlayer);
    }


    /// action when player left the room play  loby
    public override void OnLeftRoom()
    {

    }






}
