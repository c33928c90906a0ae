/*
 * When the animator leaves this state, the Enemy on the same object starts its combat animation
 * with arguments 0.3 and true.
 */
using UnityEngine;
using Beebyte.Obfuscator;


public class TransitionToCombat : StateMachineBehaviour
{
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        Enemy e = animator.GetComponent<Enemy>();
        e.StartCombatAnimation(0.3f, true);
    }
}
