/*
 * Attached to the reload state in an Animator. Entering the state marks the parent's
 * ShootingFactory as reloading, and leaving it clears that flag and then calls Reload.
 */
using UnityEngine;

public class smallScriptForReload : StateMachineBehaviour
{
    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.gameObject.transform.parent.gameObject.GetComponent<ShootingFactory>().isReloading = true;
    }

    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        ShootingFactory shootingFactory= animator.gameObject.transform.parent.gameObject.GetComponent<ShootingFactory>();
        shootingFactory.isReloading = false;
        shootingFactory.Reload();
    }
}
