/*
 * Lets the winning player start one of four dances. Each frame, if the local player is the winner
 * reported by WinningStatus, a number-key press writes that dance's number into the animator's
 * DanceNumber integer parameter.
 */
using UnityEngine;
using Photon.Pun;

public class WinnerAnimations : MonoBehaviour
{

    // dance variables
    [Header("Animations")]
    [SerializeField] Animator winnerAnimator;
    string danceValue = "DanceNumber";

    // animation key and value
    [Header("Dances")]
    KeyCode ymcaDanceKey = KeyCode.Alpha1;
    /// <summary>
    /// Left unset, so it is 0, and the four dances map to 0 through 3.
    /// </summary>
    int ymcaDanceValue;
    KeyCode macarenaDanceKey = KeyCode.Alpha2;
    int macerenaDanceValue = 1;
    KeyCode chickenDanceKey = KeyCode.Alpha3;
    int chickenDanceValue = 2;
    KeyCode robotDanceKey = KeyCode.Alpha4;
    int robotDanceValue = 3;





    // Update is called once per frame
    void Update()
    {
        CheckAnimations();
    }

    /// for checking winner and starting the animation
    void CheckAnimations()
    {
        // Keys are read only on the winner's client, so other players' presses set nothing.
        if (PhotonNetwork.LocalPlayer == WinningStatus.getWinner())
        {
            // If several keys go down in one frame, the later check wins: pressing 1 and 4
            // together leaves 3.
            if (Input.GetKeyDown(ymcaDanceKey))
            {
                SetYmcaDance();
            }

            if (Input.GetKeyDown(macarenaDanceKey))
            {
                SetMacarenaDanceKey();
            }

            if (Input.GetKeyDown(chickenDanceKey))
            {
                SetChickenDanceDance();
            }

            if (Input.GetKeyDown(robotDanceKey))
            {
                SetRobotDance();
            }
        }
    }



    void SetYmcaDance()
    {
        winnerAnimator.SetInteger(danceValue, ymcaDanceValue);
    }
    void SetMacarenaDanceKey()
    {
        winnerAnimator.SetInteger(danceValue, macerenaDanceValue);
    }
    void SetChickenDanceDance()
    {
        winnerAnimator.SetInteger(danceValue, chickenDanceValue);
    }
    void SetRobotDance()
    {
        winnerAnimator.SetInteger(danceValue, robotDanceValue);
    }
}
