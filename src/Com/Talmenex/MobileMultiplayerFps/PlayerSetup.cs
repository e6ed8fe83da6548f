/*
 * Chooses which body visuals a networked player shows, based on whether this client owns its
 * PhotonView. The owner sees only the first-person view. On other players' copies the two
 * third-person parts are shown instead and the AudioListener is turned off, so only the local
 * player's listener stays active.
 */
using Photon.Pun;
using UnityEngine;


namespace Com.Talmenex.MobileMultiplayerFps
{
    public class PlayerSetup : MonoBehaviourPunCallbacks
    {

        [SerializeField]
        private GameObject firstPersonView;
        [SerializeField]
        private GameObject thirdPersonViewPartOne;
        [SerializeField]
        private GameObject thirdPersonViewPartTwo;



        // Start is called before the first frame update
        void Start()
        {
            SetupPlayer();
        }

        void SetupPlayer()
        {
            print(photonView.IsMine);
            ViewToBeActivated(photonView.IsMine);
        }

        void ViewToBeActivated(bool isMine)
        {

            if (isMine)
            {
                firstPersonView.SetActive(true);
                thirdPersonViewPartOne.SetActive(false);
                thirdPersonViewPartTwo.SetActive(false);
            }
            else
            {
                firstPersonView.SetActive(false);
                thirdPersonViewPartOne.SetActive(true);
                thirdPersonViewPartTwo.SetActive(true);
                this.gameObject.GetComponent<AudioListener>().enabled = false;
            }

        }



    }

}
