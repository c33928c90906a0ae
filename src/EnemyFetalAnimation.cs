/*
 * Non-combat pose that holds a fetal idle and plays a hit reaction whenever FetalHit is called.
 * EnemyGuardBeatingAnimation calls FetalHit shortly after each of its strikes. Only StartAnimation
 * sets anything up; per-frame updates do nothing.
 */
using UnityEngine;
using Beebyte.Obfuscator;


public class EnemyFetalAnimation : EnemyNonCombatAnimation
{
    private const string AnimationFetalIdle = "NCFetal";
    private const string AnimationFetalHit = "NCAFetalHit";

    private Animator thisAnimator;

    private int animationFetalIdleHash = -1;
    private int animationFetalHitHash = -1;


    public override void StartAnimation(Enemy enemy, Animator animator)
    {
        // The hashes are computed once per asset and then reused; -1 marks them as not yet
        // computed.
        if (animationFetalHitHash == -1 && animationFetalIdleHash == -1)
        {
            animationFetalIdleHash = Animator.StringToHash(AnimationFetalIdle);
            animationFetalHitHash = Animator.StringToHash(AnimationFetalHit);
        }
        enemy.SetAnimationTrigger(animationFetalIdleHash);

        thisAnimator = animator;
    }

    public override void StopAnimation(Animator animator)
    {
        animator.applyRootMotion = false;
    }

    public override void UpdateAnimation(Animator animator)
    {
    }

    public void FetalHit()
    {
        enemy.SetAnimationTrigger(animationFetalHitHash);
    }
}
