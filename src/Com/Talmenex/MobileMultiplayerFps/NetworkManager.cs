/*
 * Drives the lobby screens over Photon by swapping between the login, options, create-room,
 * room-list, random-join and in-room panels, and moves the user along as Photon callbacks arrive.
 * Login saves the nickname and connects. Reaching the master server shows the options panel, and
 * joining the lobby shows the room list, which OnRoomListUpdate keeps in step through pooled row
 * objects keyed by room name. Joining a room lists its players through a second pool keyed by
 * actor number. Only the master client gets the start button, which loads the game scene for
 * everyone, and both pools hide rows for reuse rather than destroying them.
 */
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;
using Photon.Realtime;
using ExitGames.Client.Photon;


namespace Com.Talmenex.MobileMultiplayerFps
{
    public class NetworkManager : MonoBehaviourPunCallbacks
    {
        public static NetworkManager instance;


        [Header("Connection status")]
        [SerializeField]
        private Text connectionStatus;
        private Color connectedColor = new Color(0f, 176f / 255f, 41f / 255f, 1f);//Connected Color - 00B029
        private Color disconnectedColor = new Color(176f / 255f, 17f / 255f, 20f / 255f, 1f);//Disconnected Color - B01114
        private Color waitingColor = new Color(248f / 255f, 211f / 255f, 36f / 255f, 1f);//Waiting connection F8D324

        [Header("Login panel")]
        [SerializeField]
        private GameObject playerNameInputObject;
        [SerializeField]
        private Text playerNameInputText;
        [SerializeField]
        private GameObject loginPanel;

        [SerializeField]
        private GameObject welcome;

        [Header("Game options panel")]
        [SerializeField]
        private GameObject optionsPanel;


        [Header("Create room panel")]
        [SerializeField]
        private GameObject createRoomPanel;
        [SerializeField]
        private InputField roomNameInputField;
        [SerializeField]
        private InputField maxPlayerInputField;

        /// <summary>
        /// Room size used by the next CreateRoom call; it starts at 5 and changes only through the
        /// dropdown handler, which keeps it between 1 and 10.
        /// </summary>
        private byte maxPlayersInput = 5;
        private byte maxPlayersNumber = 10;




        [Header("Inside room panel")]
        [SerializeField]
        private GameObject insideRoomPanel;
        [SerializeField]
        private Text roomInfoText; //Room Name and Max Players number

        [SerializeField]
        private GameObject playerDataPrefap;
        [SerializeField]
        private GameObject playerDataParent;
        /// <summary>
        /// In-room player panels keyed by ActorNumber, so each player has at most one visible
        /// panel.
        /// </summary>
        private Dictionary<int, GameObject> playersList;
        /// <summary>
        /// Hidden player panels, reused before any new one is instantiated.
        /// </summary>
        private Queue<GameObject> availablePlayersObjects;
        [SerializeField]
        private GameObject startGameButton;



        [Header("room list panel")]
        [SerializeField]
        private GameObject roomListPanel;
        [SerializeField]
        private GameObject roomOptionsPrefap;
        [SerializeField]
        private GameObject roomOptionsParent;

        /// <summary>
        /// Visible room rows keyed by room name; every room-list change looks its row up here.
        /// </summary>
        private Dictionary<string, RoomUIandInfo> availableRooms;
        /// <summary>
        /// Hidden room rows queued by MoveToPool and MoveAllToPool, dequeued before any new row is
        /// instantiated.
        /// </summary>
        private Queue<GameObject> pooledObjects;

        [Header("random room list panel")]
        [SerializeField]
        private GameObject joinRandomRoomPanel;



        // Start is called before the first frame update
        private void Start()
        {
            // The pointer is freed so the menu buttons can be clicked, whatever cursor state this
            // scene started with.
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;

            // Picks the first panel from whether a connection already exists; the status line
            // below is then set to its initial text.
            CheckState();
            SetConnectionStatus("--", disconnectedColor);
            availableRooms = new Dictionary<string, RoomUIandInfo>();
            pooledObjects = new Queue<GameObject>();
            playersList = new Dictionary<int, GameObject>();
            availablePlayersObjects = new Queue<GameObject>();
            // With scene sync on, every client in the room loads the same scene when the master
            // client calls LoadLevel.
            PhotonNetwork.AutomaticallySyncScene = true;
        }


        /// <summary>
        /// Compares each panel with the argument, so only the matching panel stays active; an
        /// object that is none of the six hides them all.
        /// </summary>
        public void ActivatePanel(GameObject panelToBeActivated)
        {

            loginPanel.SetActive(loginPanel.Equals(panelToBeActivated));
            optionsPanel.SetActive(optionsPanel.Equals(panelToBeActivated));
            createRoomPanel.SetActive(createRoomPanel.Equals(panelToBeActivated));
            insideRoomPanel.SetActive(insideRoomPanel.Equals(panelToBeActivated));
            roomListPanel.SetActive(roomListPanel.Equals(panelToBeActivated));
            joinRandomRoomPanel.SetActive(joinRandomRoomPanel.Equals(panelToBeActivated));
        }


        /// <summary>
        /// Chooses the starting screen. When a connection still exists, the kill, death and score
        /// properties are reset, any room is left, the lobby is rejoined if needed and the options
        /// panel is shown; otherwise the saved nickname is checked and the login panel is shown.
        /// </summary>
        public void CheckState()
        {

            if (PhotonNetwork.IsConnected)
            {
                print("connected");
                ClearScore();
                if (PhotonNetwork.InRoom)
                {
                    PhotonNetwork.LeaveRoom();
                }
                if (!PhotonNetwork.InLobby)
                {
                    PhotonNetwork.JoinLobby();
                }

                ActivatePanel(optionsPanel);
            }
            else
            {
                print("not connected");

                CheckIfLogined();
                ActivatePanel(loginPanel);
            }

        }

        /// <summary>
        /// The parameter shadows the label field, so the field is reached through this; a null text
        /// leaves both the label and its color unchanged.
        /// </summary>
        private void SetConnectionStatus(string connectionStatus, Color color)
        {
            if (connectionStatus != null)
            {
                this.connectionStatus.text = connectionStatus;
                this.connectionStatus.color = color;
            }
        }


        /// <summary>
        /// Adds a panel for every player in the current room; players already in playersList are
        /// skipped, so calling it again adds no duplicates.
        /// </summary>
        void ListPlayersInRoom()
        {
            foreach (Player player in PhotonNetwork.PlayerList)
            {
                AddPlayerToList(player);
            }
        }
        /// <summary>
        /// Takes a panel from the hidden pool when one exists, otherwise instantiates one; the
        /// ActorNumber check keeps the dictionary Add in SetUpPlayerObjectPanel from throwing on a
        /// duplicate key.
        /// </summary>
        void AddPlayerToList(Player player)
        {
            if (!playersList.ContainsKey(player.ActorNumber))
            {
                if (availablePlayersObjects.Count > 0)
                {
                    ResyclePlayerPanel(player);
                }
                else
                {
                    CreatePlayerPanel(player);

                }
            }
        }

        void RemovePlayerFromList(Player player)
        {
            if (playersList.ContainsKey(player.ActorNumber))
            {

                PoolPlayerObject(player);
            }
        }
        /// <summary>
        /// Pools the panels of everyone in PhotonNetwork.PlayerList, so it has to run while the
        /// room is still joined; panels of players no longer in that list stay as they are.
        /// </summary>
        void RemoveAllPlayersFromList()
        {
            foreach (Player player in PhotonNetwork.PlayerList)
            {
                if (playersList.ContainsKey(player.ActorNumber))
                {
                    PoolPlayerObject(player);
                }
            }
        }
        private void UpdateRoomText()
        {

            roomInfoText.text = $"" + PhotonNetwork.CurrentRoom;
        }
        /// <summary>
        /// Sorts one room-list change into three cases: a known room that is closed, hidden or
        /// removed has its row pooled; a known open room has its row refreshed; an unknown open room
        /// gets a recycled or new row. For example, when room A closes, its row is hidden and
        /// queued, and when room B appears next, that same row is dequeued and filled with B's
        /// data.
        /// </summary>
        void RoomIsAddedLetsUpdate(RoomInfo room)
        {
            if (room != null)
            {
                print("room  > " + room.Name);
                if (availableRooms.ContainsKey(room.Name))
                {
                    print("was there before");
                    if (!room.IsOpen || !room.IsVisible || room.RemovedFromList)
                    {
                        print("closed or removed or hidden");

                        MoveToPool(room);
                    }
                    else
                    {
                        print("just updating value");
                        UpdateRoomInfo(room);
                    }
                }
                else if (room.IsOpen && room.IsVisible && !room.RemovedFromList)
                {
                    print("not there before");
                    if (pooledObjects.Count > 0)
                    {
                        print("there is saved values will resycle");
                        RecycleObject(room);
                    }
                    else
                    {
                        print("will create new onw");
                        CreateNewObject(room);

                    }
                }

            }
        }

        /// <summary>
        /// When a nickname was saved earlier, the name input is hidden and a greeting with that
        /// name is shown, so login can go ahead without typing.
        /// </summary>
        void CheckIfLogined()
        {

            if (!string.IsNullOrEmpty(PlayerPrefs.GetString(SavedValues.playerprefNickName)))
            {
                welcome.SetActive(true);
                welcome.GetComponent<Text>().text = "Welcome " + PlayerPrefs.GetString(SavedValues.playerprefNickName);
                playerNameInputObject.SetActive(false);

            }
        }
        /// <summary>
        /// Resets the local player's Kills, Deaths and Score custom properties to 0, sending each
        /// in its own SetCustomProperties call.
        /// </summary>
        private void ClearScore()
        {
            Hashtable setScore = new Hashtable();
            setScore.Add("Kills", 0);
            PhotonNetwork.LocalPlayer.SetCustomProperties(setScore);

            setScore = new Hashtable();
            setScore.Add("Deaths", 0);
            PhotonNetwork.LocalPlayer.SetCustomProperties(setScore);

            setScore = new Hashtable();
            setScore.Add("Score", 0);
            PhotonNetwork.LocalPlayer.SetCustomProperties(setScore);
        }

        /// <summary>
        /// Hides a room's row and queues it for reuse, and removes the name from availableRooms, so
        /// a later update for that name counts as a new room.
        /// </summary>
        void MoveToPool(RoomInfo room)
        {

            if (availableRooms.ContainsKey(room.Name))
            {
                RoomUIandInfo tmpobjectContainer = availableRooms[room.Name];
                availableRooms.Remove(room.Name);
                tmpobjectContainer.GameObjectUI.SetActive(false);
                pooledObjects.Enqueue(tmpobjectContainer.GameObjectUI);
            }
            else
            {
                Debug.LogError("no such key " + room.Name + "in avaialable room dictionary");

            }
        }

        /// <summary>
        /// Pools every row at once; the dictionary is cleared only after the loop, because removing
        /// entries while enumerating it would throw.
        /// </summary>
        void MoveAllToPool()
        {

            foreach (KeyValuePair<string, RoomUIandInfo> keyValuePair in availableRooms)
            {
                RoomUIandInfo tmpContiner = keyValuePair.Value;
                tmpContiner.GameObjectUI.SetActive(false);
                pooledObjects.Enqueue(tmpContiner.GameObjectUI);

            }
            availableRooms.Clear();
        }




        /// <summary>
        /// Writes the room's name and player count into the row, so 3 players of 8 shows 3/8. Old
        /// click listeners are removed first, so a recycled row joins only this room and not the
        /// one it showed before.
        /// </summary>
        void UpdateRoomInfo(RoomInfo room)
        {
            if (availableRooms.ContainsKey(room.Name))
            {
                RoomUIandInfo tmpObjectContainer = availableRooms[room.Name];
                print("editing game object of room  " + room.Name);
                // Find looks children up by these exact names, so the row prefab must contain
                // RoomNameText, RoomPlayersText and JoinRoomButton.
                tmpObjectContainer.GameObjectUI.transform.Find("RoomNameText").GetComponent<Text>().text = room.Name;
                tmpObjectContainer.GameObjectUI.transform.Find("RoomPlayersText").GetComponent<Text>().text = room.PlayerCount + "/" + room.MaxPlayers;
                tmpObjectContainer.GameObjectUI.transform.Find("JoinRoomButton").GetComponent<Button>().onClick.RemoveAllListeners();
                tmpObjectContainer.GameObjectUI.transform.Find("JoinRoomButton").GetComponent<Button>().onClick.AddListener(delegate { OnjoinedRoomButtonClicked(room.Name); });
                tmpObjectContainer.RoomInformation = room;
                availableRooms[room.Name] = tmpObjectContainer;
            }
            else
            {
                Debug.LogError(" avaialable rooms dictionary doesnt contain key " + room.Name);

            }
        }
        /// <summary>
        /// The name is added to availableRooms before UpdateRoomInfo is called, because that method
        /// logs an error and fills nothing when the key is missing; the row is shown only after it
        /// holds the new data.
        /// </summary>
        void RecycleObject(RoomInfo room)
        {
            if (pooledObjects.Count > 0)
            {
                GameObject obj = pooledObjects.Dequeue();
                availableRooms.Add(room.Name, new RoomUIandInfo(obj, room));
                UpdateRoomInfo(room);
                obj.SetActive(true);
            }
            else
            {
                Debug.LogError("your pooledObjects queue is empty");
            }

        }
        /// <summary>
        /// SetParent keeps the world transform by default, so the local scale is reset to one
        /// afterwards; the entry is added before UpdateRoomInfo for the same reason as in
        /// RecycleObject.
        /// </summary>
        void CreateNewObject(RoomInfo room)
        {

            GameObject objectVisuals = Instantiate(roomOptionsPrefap);
            objectVisuals.transform.SetParent(roomOptionsParent.transform);
            objectVisuals.transform.localScale = Vector3.one;
            RoomUIandInfo objectContainer = new RoomUIandInfo(objectVisuals, room);
            availableRooms.Add(room.Name, objectContainer);
            UpdateRoomInfo(room);

        }
        /// <summary>
        /// Instantiates a panel under the player list and resets its local scale after parenting,
        /// as is done for room rows.
        /// </summary>
        void CreatePlayerPanel(Player player)
        {
            GameObject playerDataPanel = Instantiate(playerDataPrefap);
            playerDataPanel.transform.SetParent(playerDataParent.transform);
            playerDataPanel.transform.localScale = Vector3.one;
            SetUpPlayerObjectPanel(playerDataPanel, player);

        }


        /// <summary>
        /// Falls back to creating a panel when the pool is empty, so a caller does not have to
        /// check the pool first.
        /// </summary>
        void ResyclePlayerPanel(Player player)
        {
            if (availablePlayersObjects.Count > 0)
            {
                GameObject playerDataPanel = availablePlayersObjects.Dequeue();
                playerDataPanel.SetActive(true);
                SetUpPlayerObjectPanel(playerDataPanel, player);
            }
            else
            {
                CreatePlayerPanel(player);
            }


        }



        /// <summary>
        /// Fills in the nickname and shows the indicator only on the local player's panel, matched
        /// by ActorNumber; the panel is then registered under that number, and Add throws if the
        /// number is already present.
        /// </summary>
        void SetUpPlayerObjectPanel(GameObject playerDataPanel, Player player)
        {
            playerDataPanel.transform.Find("PlayerNameText").GetComponent<Text>().text = player.NickName;

            GameObject indicator = playerDataPanel.transform.Find("PlayerIndicator").gameObject;
            bool playerIsMyself = ((player.ActorNumber == PhotonNetwork.LocalPlayer.ActorNumber) ? true : false);
            indicator.SetActive(playerIsMyself);
            playersList.Add(player.ActorNumber, playerDataPanel);
        }
        /// <summary>
        /// The steps run in this order: hide, queue, then remove the key; the panel is read from
        /// the dictionary twice, so the key has to exist until the last step.
        /// </summary>
        void PoolPlayerObject(Player player)
        {
            if (playersList.ContainsKey(player.ActorNumber))
            {
                playersList[player.ActorNumber].SetActive(false);
                availablePlayersObjects.Enqueue(playersList[player.ActorNumber]);
                playersList.Remove(player.ActorNumber);
            }
        }
        /// <summary>
        /// First stage of connecting; OnConnectedToMaster follows once the master server is
        /// reached.
        /// </summary>
        public override void OnConnected()
        {
            print("Iam connected to Internet " + PhotonNetwork.NickName);
            SetConnectionStatus("Connecting to server..", waitingColor);
        }


        /// <summary>
        /// The options panel appears after login only here, because room creation and lobby calls
        /// need a master-server connection.
        /// </summary>
        public override void OnConnectedToMaster()
        {
            print("Connected to master " + PhotonNetwork.NickName);
            SetConnectionStatus("Connected to " + PhotonNetwork.ServerAddress, connectedColor);
            ActivatePanel(optionsPanel);

        }


        public override void OnDisconnected(DisconnectCause cause)
        {
            SetConnectionStatus("Disconnected : " + cause, disconnectedColor);

        }

        public override void OnCreatedRoom()
        {
            print("Room created on " + PhotonNetwork.CurrentRoom.Name);
            print("max players " + PhotonNetwork.CurrentRoom.MaxPlayers);



        }

        /// <summary>
        /// Only the master client is shown the start button; the room text and player panels are
        /// filled once the in-room panel is active.
        /// </summary>
        public override void OnJoinedRoom()
        {
            print("player " + PhotonNetwork.NickName + " to " + PhotonNetwork.CurrentRoom);
            SetConnectionStatus("Connected to " + PhotonNetwork.CurrentRoom, connectedColor);
            startGameButton.SetActive(PhotonNetwork.LocalPlayer.IsMasterClient);
            UpdateRoomText();
            ActivatePanel(insideRoomPanel);
            ListPlayersInRoom();



        }

        /// <summary>
        /// Photon passes only the rooms that changed, so each one is sorted into add, refresh or
        /// pool instead of the whole list being rebuilt.
        /// </summary>
        public override void OnRoomListUpdate(List<RoomInfo> roomList)
        {
            foreach (RoomInfo room in roomList)
            {
                RoomIsAddedLetsUpdate(room);
            }

        }


        public override void OnPlayerEnteredRoom(Player newPlayer)
        {
            AddPlayerToList(newPlayer);
            UpdateRoomText();
        }

        /// <summary>
        /// The start button is checked again here because when the master client leaves, another
        /// player becomes master, and that player may be this one.
        /// </summary>
        public override void OnPlayerLeftRoom(Player otherPlayer)
        {
            RemovePlayerFromList(otherPlayer);
            startGameButton.SetActive(PhotonNetwork.LocalPlayer.IsMasterClient);
            UpdateRoomText();
        }

        /// <summary>
        /// Removes only the local player's panel; OnLeaveButtonClicked pools the other panels
        /// before the room is left.
        /// </summary>
        public override void OnLeftRoom()
        {
            RemovePlayerFromList(PhotonNetwork.LocalPlayer);

        }


        /// <summary>
        /// Reached after JoinLobby from CheckState or from the room-list button; pools the rows of the
        /// last visit, whose rooms may be gone, and switches to the room list, which OnRoomListUpdate
        /// then fills.
        /// </summary>
        public override void OnJoinedLobby()
        {
            MoveAllToPool();

            SetConnectionStatus("Connected", connectedColor);
            ActivatePanel(roomListPanel);


        }


        /// <summary>
        /// When there is no room to join at random, a room is created through the create-room
        /// handler, using the name field or a random name and the current size. The failure text is
        /// replaced in the same call, so only the creating message is seen.
        /// </summary>
        public override void OnJoinRandomFailed(short returnCode, string message)
        {
            SetConnectionStatus("Joining random room failed " + message, disconnectedColor);
            OnCreatedRoomButtonClicked();
            SetConnectionStatus("Creating new room and joining " + message, waitingColor);
        }


        /// <summary>
        /// A typed name takes priority, and an empty field falls back to the saved nickname. The
        /// chosen name is saved, set on the local player and used to connect; when both are empty,
        /// no connection is made.
        /// </summary>
        public void OnLoginButtonClicked()
        {
            string playerName = playerNameInputText.text;
            if (!string.IsNullOrEmpty(playerName) || !string.IsNullOrEmpty(PlayerPrefs.GetString(SavedValues.playerprefNickName)))
            {
                playerName = string.IsNullOrEmpty(playerName) ? PlayerPrefs.GetString(SavedValues.playerprefNickName) : playerName;
                PlayerPrefs.SetString(SavedValues.playerprefNickName, playerName);
                PhotonNetwork.LocalPlayer.NickName = playerName;
                PhotonNetwork.ConnectUsingSettings();
                SetConnectionStatus("Connecting to internet..", waitingColor);
            }
            else
            {
                print("player name is empty or null");
            }

        }

        /// <summary>
        /// An empty name field gives a name such as Room : 4821, from Random.Range over 0 to 9999.
        /// The field is then cleared, and the room is created with maxPlayersInput as its size.
        /// </summary>
        public void OnCreatedRoomButtonClicked()
        {
            string roomName = !string.IsNullOrEmpty(roomNameInputField.text) ? roomNameInputField.text :
                "Room : " + Random.Range(0, 10000);
            roomNameInputField.text = null;
            RoomOptions options = new RoomOptions();
            options.MaxPlayers = maxPlayersInput;
            PhotonNetwork.CreateRoom(roomName, options);

        }


        /// <summary>
        /// Only starts joining the lobby; the room list panel appears when OnJoinedLobby fires.
        /// </summary>
        public void OnShowRoomListButtonClicked()
        {

            if (!PhotonNetwork.InLobby)
            {
                PhotonNetwork.JoinLobby();
            }
            SetConnectionStatus("Joining lobby", waitingColor);
        }

        /// <summary>
        /// Called by each room row's button with that row's room name; the lobby is left before the
        /// join.
        /// </summary>
        public void OnjoinedRoomButtonClicked(string roomName)
        {
            print("trying to connect to " + roomName);
            if (PhotonNetwork.InLobby)
            {
                PhotonNetwork.LeaveLobby();
            }
            PhotonNetwork.JoinRoom(roomName);
        }




        /// <summary>
        /// If the current room has a row in the list, that row is pooled. Then the local panel and
        /// every other player's panel are pooled while PlayerList still holds them, and only after
        /// that is the room left.
        /// </summary>
        public void OnLeaveButtonClicked()
        {

            if (PhotonNetwork.CurrentRoom != null)
            {
                if (availableRooms.ContainsKey(PhotonNetwork.CurrentRoom.Name))
                {
                    print("moving room : " + PhotonNetwork.CurrentRoom + "to pool");

                    MoveToPool(PhotonNetwork.CurrentRoom);

                }
            }
            else
            {
                print("there is no current room NIIII");
            }



            RemovePlayerFromList(PhotonNetwork.LocalPlayer);
            RemoveAllPlayersFromList();
            PhotonNetwork.LeaveRoom();





        }
        /// <summary>
        /// Leaves the lobby if it is joined and returns to the options panel without waiting for a
        /// callback.
        /// </summary>
        public void OnBackButtonClicked()
        {

            if (PhotonNetwork.InLobby)
            {
                PhotonNetwork.LeaveLobby();

            }
            SetConnectionStatus("Connected", connectedColor);
            ActivatePanel(optionsPanel);
        }

        /// <summary>
        /// Success arrives in OnJoinedRoom; failure arrives in OnJoinRandomFailed, which creates a
        /// room instead.
        /// </summary>
        public void OnJoinRandomRoomClicked()
        {
            ActivatePanel(joinRandomRoomPanel);
            SetConnectionStatus("Trying to join random room .. ", waitingColor);
            PhotonNetwork.JoinRandomRoom();
        }


        /// <summary>
        /// Only the master client loads the scene; the scene sync set in Start brings the other
        /// clients along.
        /// </summary>
        public void OnStartButtonClicked()
        {
            if (PhotonNetwork.IsMasterClient)
            {
                PhotonNetwork.LoadLevel("GameScene");

            }
        }
        /// <summary>
        /// Accepts only 1 to 10; an out-of-range value such as 0 or 12 is ignored and the previous
        /// size stays.
        /// </summary>
        public void MaxPlayersDropDownValueChanged(byte value)
        {

            if (value > 0 && value
                <= maxPlayersNumber)
            {
                maxPlayersInput = value;
            }
        }


        public void QuitGame()
        {
            Application.Quit();
        }


        /// <summary>
        /// Pairs a room row with the last RoomInfo received for it and is stored in availableRooms
        /// under the room name.
        /// </summary>
        private class RoomUIandInfo

        {
            public GameObject GameObjectUI { get; set; }
            public RoomInfo RoomInformation { get; set; }

            public RoomUIandInfo(GameObject roomOptionsObjectUI, RoomInfo roomInfo)
            {
                GameObjectUI = roomOptionsObjectUI;
                RoomInformation = roomInfo;
            }

        }


    }


}
