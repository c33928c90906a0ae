/*
 * Blocks the enemy's head look while the animator is in this state and allows it again on exit. It
 * expects the Enemy component on the animator's own object.
 */
using UnityEngine;
using Beebyte.Obfuscator;


public class StopHeadLookAnimation : StateMachineBehaviour
{
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        Enemy e = animator.GetComponent<Enemy>();
        e.allowHeadLook = false;
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        Enemy e = animator.GetComponent<Enemy>();
        e.allowHeadLook = true;
    }
}
