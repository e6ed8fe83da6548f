/*
 * Sets an Animator's bool parameters for aiming, walking, running, crouching, jumping and
 * reloading. Each setter goes through SetAnimation, which resets the five movement flags so that
 * only the requested one can stay true. Turning reloading on or off also starts a poll, repeated
 * every 0.1 seconds, that clears the reload flag once base layer 0 is in the Reload state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AnimationControllerFactory : MonoBehaviour
{
    [SerializeField] Animator animator;

    public void SetIdleAnimation()
    {
        SetAimingAnimation(false);
        SetWalkingAnimation(false);
        SetRunningAnimation(false);
    }

    public void SetAimingAnimation(bool toSet)
    {
        SetAnimation("IsAiming",toSet);
    }

    public void SetWalkingAnimation(bool toSet)
    {
        SetAnimation("IsWalking", toSet);
    }

    public void SetRunningAnimation(bool toSet)
    {
        SetAnimation("IsRunning", toSet);
    }

    public void SetCrouchAnimation(bool toSet)
    {
        SetAnimation("IsCrouching", toSet);
    }

    public void SetReloadingAnimation(bool toSet)
    {
        SetAnimation("IsReloading", toSet);
        StartCoroutine(DeActivateAfterStarting());
    }

    public void SetJumpingAnimation(bool toSet)
    {
        SetIdleAnimation();
        SetAnimation("IsJumping", toSet);
    }

    public bool isReloading()
    {
        return animator.GetCurrentAnimatorStateInfo(0).IsName("Reload");
    }

    public void SetWeaponTakeOut(bool Activate)
    {
        print("making weapon take out " + Activate);
        animator.SetBool("GunTakeOut", Activate);
    }

    void SetOnlyActive(string animationToBeActive)
    {
        animator.SetBool("IsAiming", "IsAiming".Equals(animationToBeActive));
        animator.SetBool("IsWalking", "IsWalking".Equals(animationToBeActive));
        animator.SetBool("IsRunning", "IsRunning".Equals(animationToBeActive));
        animator.SetBool("IsCrouching", "IsCrouching".Equals(animationToBeActive));
        animator.SetBool("IsJumping", "IsJumping".Equals(animationToBeActive));
    }

    void SetAnimation(string animationName,bool toSet)
    {
        // Example: SetWalkingAnimation(true) leaves only IsWalking true.
        // SetReloadingAnimation(true) clears all five movement flags, because IsReloading is not
        // in that list, and then sets IsReloading.
        SetOnlyActive(animationName);
        animator.SetBool(animationName,toSet);
    }

    IEnumerator DeActivateAfterStarting()
    {
        yield return new WaitForSeconds(0.1f);
        if (isReloading())
        {
            SetReloadingAnimation(false);
            // The SetReloadingAnimation(false) call above starts another poll, and stopping all
            // coroutines here ends it, so the polling loop finishes.
            StopAllCoroutines();
        }
        else
        {
            StartCoroutine(DeActivateAfterStarting());
        }
    }
}
