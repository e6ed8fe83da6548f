/*
 * Plays and stops the player's shooting, jump, walk and run sounds. Every method is a Photon RPC,
 * so a call sent through this object's PhotonView plays the same sound locally on each targeted
 * client.
 */
using Photon.Pun;
using UnityEngine;

public class SoundFactory : MonoBehaviour
{
    [Header("Sounds")]
    [SerializeField] private AudioSource shootingSound;
    [SerializeField] private AudioSource jumpSound;
    [SerializeField] private AudioSource walkSound;
    [SerializeField] private AudioSource runSound;

    [PunRPC]
    public void ShootSound()
    {
        shootingSound.Play();
    }
    
    [PunRPC]
    public void PlayWalkSound()
    {
        // Playing only when idle lets this be sent repeatedly without restarting the clip from the
        // beginning.
        if (!walkSound.isPlaying)
        {
            walkSound.Play();
        }
    }
    
    [PunRPC]
    public void PlayRunSound()
    {
        if (!runSound.isPlaying)
        {
            runSound.Play();
        }
    }

    [PunRPC]
    public void PlayJumpSound()
    {
        if (!jumpSound.isPlaying)
        {
            jumpSound.Play();
        }
    }

    [PunRPC]
    public void StopWalkSound()
    {
        walkSound.Stop();
    }
    [PunRPC]
    public void StopRunSound()
    {
        runSound.Stop();
    }
    [PunRPC]
    public void StopJumpSound()
    {
        jumpSound.Stop();
    }

    [PunRPC]
    public void PauseAllSounds()
    {
        // Stops all four sources, the shot sound included.
        shootingSound.Stop();
        jumpSound.Stop();
        walkSound.Stop();
        runSound.Stop();
    }
}
