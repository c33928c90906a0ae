/*
 * Animator state behaviour that sets the enemy's inFaceClutchAnimation flag while this state plays
 * and clears it on exit. It expects an Enemy component on the animator's own object.
 */
using UnityEngine;


public class EnemyFaceClutchStartStop : StateMachineBehaviour
{
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        Enemy e = animator.GetComponent<Enemy>();
        e.inFaceClutchAnimation = true;
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        Enemy e = animator.GetComponent<Enemy>();
        e.inFaceClutchAnimation = false;
    }
}
