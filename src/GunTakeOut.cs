using UnityEngine;

public class GunTakeOut : StateMachineBehaviour
{
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.gameObject.transform.parent.GetComponent<AnimationControllerFactory>().SetWeaponTakeOut(false);
        animator.gameObject.transform.root.gameObject.GetComponent<WeaponChanger>().DeActivateValues();
        //done here from deactivating weapon because it wants setting it from the reloading
        //finished taking out 
        animator.gameObject.transform.root.gameObject.GetComponent<WeaponChanger>().SetNewWeapon();
    }
}
