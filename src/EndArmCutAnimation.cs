/*
 * Clears the enemy's arm-cut flag on its Enemy component whenever the animator leaves the state
 * this behaviour is attached to.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Events;

public class EndArmCutAnimation : StateMachineBehaviour
{
    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        var enemy = animator.GetComponent<Enemy>();
        enemy.inArmCutAnimation = false;
    }
}
