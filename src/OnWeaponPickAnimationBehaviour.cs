/*
 * Through Animator state callbacks, this activates the weapon's setup when its pick animation
 * state begins and clears the parent ShootingFactory's gun-up flag when that state ends.
 */
using UnityEngine;
using Photon.Pun;
public class OnWeaponPickAnimationBehaviour : StateMachineBehaviour
{
    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo,
        int layerIndex)
    {
        animator.gameObject.GetComponent<WeaponOnActive>().SettingWeaponOnActivate();
    }
    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo,
        int layerIndex)
    {
        animator.gameObject.transform.parent.gameObject.GetComponent<ShootingFactory>().
            SetSettingGunUp(false);
    }
}
