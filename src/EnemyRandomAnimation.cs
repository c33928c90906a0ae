/*
 * Non-combat pose that fires a random trigger from randomAnimations at start, then again after
 * each random wait of randomMin to randomMax seconds (5 to 10 by default). It sets triggers by
 * name directly on the animator and attaches no hand props.
 */
using UnityEngine;
using Beebyte.Obfuscator;


public class EnemyRandomAnimation : EnemyNonCombatAnimation
{
    public AnimationTriggers[] randomAnimations;

    public float randomMin = 5f, randomMax = 10f;

    private float timeUntilNextAnim;

    public override void StartAnimation(Enemy enemy, Animator animator)
    {
        updateRequired = true;

        // Integer Random.Range excludes its upper bound, so every entry can be picked. The array
        // must not be empty.
        int anim = Random.Range(0, randomAnimations.Length);
        animator.SetTrigger(randomAnimations[anim].ToString());

        timeUntilNextAnim = RandomNextAnimTime();
    }

    public override void StopAnimation(Animator animator)
    {
        updateRequired = false;
    }

    public override void UpdateAnimation(Animator animator)
    {
        if (updateRequired)
        {
            timeUntilNextAnim -= Time.deltaTime;
            if (timeUntilNextAnim <= 0)
            {
                int anim = Random.Range(0, randomAnimations.Length);
                animator.SetTrigger(randomAnimations[anim].ToString());

                timeUntilNextAnim = RandomNextAnimTime();
            }
        }
    }

    private float RandomNextAnimTime()
    {
        return Random.Range(randomMin, randomMax);
    }
}
