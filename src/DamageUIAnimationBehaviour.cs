/*
 * Destroys the animated GameObject once the animator exits the state that holds this behaviour.
 */
using UnityEngine;

public class DamageUIAnimationBehaviour : StateMachineBehaviour
{
    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        Destroy(animator.gameObject);
    }
}
