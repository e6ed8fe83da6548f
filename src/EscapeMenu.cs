/*
 * Toggles a pause panel with the Escape key. The cursor is unlocked and shown while the panel is
 * open and relocked when it closes, and the open state is passed to ShootingFactory.SetEscapeMenu.
 * The leave button calls the shared LeaveGame routine.
 */
using UnityEngine;
using UnityEngine.UI;
using Photon.Pun;
using Photon.Realtime;

public class EscapeMenu : MonoBehaviourPunCallbacks
{
    [Header("Main panel")]
    [SerializeField]
    GameObject escapePanel;
    bool isOpened;
    [Header("leaveButton")]
    [SerializeField]
    Button leaveButton;
    [Header("Related scripts")]
    [SerializeField]
    ShootingFactory shootingFactoryScript;
    private KeyCode escapeKey = KeyCode.Escape;

    void Start()
    {
        leaveButton.onClick.AddListener(LeaveRoom);
    }

    void Update()
    {
        if (Input.GetKeyDown(escapeKey))
        {
            ToggleEscapePanel();
        }
    }

    void ToggleEscapePanel(){
        // isOpened starts false, so the first press opens the panel.
        isOpened = !isOpened;
        escapePanel.SetActive(isOpened);
        ToggleCursor();
    }

    void ToggleCursor()
    {
        Cursor.lockState = isOpened ? CursorLockMode.None : CursorLockMode.Locked;
        Cursor.visible = isOpened;
        shootingFactoryScript.SetEscapeMenu(isOpened);
    }
    
    void LeaveRoom()
    {
        LeaveGame.LeaveGameFunction();
    }

}
