/*
 * Guard pose that stands over the nearest fetal-posed enemy and strikes at it at random intervals.
 * StartAnimation stores the closest enemy whose non-combat animation is an EnemyFetalAnimation in
 * fetal. Each strike sets fetalHit to a half-second delay, after which that enemy plays its hit
 * reaction.
 */
using UnityEngine;
using Beebyte.Obfuscator;


public class EnemyGuardBeatingAnimation : EnemyNonCombatAnimation
{
    private const string AnimationFetalIdle = "NCArmedLookGround";
    private const string AnimationFetalHit = "NCAArmedAttackGround";

    private float timeUntilNextAnim;

    public EnemyFetalAnimation fetal;

    public float fetalHit;

    private int animationFetalIdleHash = -1;
    private int animationFetalHitHash = -1;


    public override void StartAnimation(Enemy enemy, Animator animator)
    {
        if (animationFetalHitHash == -1 && animationFetalIdleHash == -1)
        {
            animationFetalIdleHash = Animator.StringToHash(AnimationFetalIdle);
            animationFetalHitHash = Animator.StringToHash(AnimationFetalHit);
        }

        Vector3 pos = enemy.transform.position;

        // Scans every Enemy in the scene once, at start. If several are fetal the closest wins; if
        // none is, fetal keeps its previous value.
        Enemy[] allEnemies = Object.FindObjectsOfType<Enemy>();
        float closest = float.PositiveInfinity;
        for (int i = 0; i < allEnemies.Length; ++i)
        {
            if (allEnemies[i].nonCombatAnimaton && allEnemies[i].nonCombatAnimaton is EnemyFetalAnimation)
            {
                float dis = Vector3.Distance(allEnemies[i].transform.position, pos);
                if (closest > dis)
                {
                    closest = dis;
                    fetal = allEnemies[i].nonCombatAnimaton as EnemyFetalAnimation;
                }
            }
        }

        updateRequired = true;

        enemy.SetAnimationTrigger(animationFetalIdleHash);

        timeUntilNextAnim = RandomNextAnimTime();
    }

    public override void StopAnimation(Animator animator)
    {
        animator.applyRootMotion = false;

        updateRequired = false;
    }

    public override void UpdateAnimation(Animator animator)
    {
        if (updateRequired)
        {
            timeUntilNextAnim -= Time.deltaTime;

            // Counts the reaction delay down separately from the strike timer. The reaction fires
            // on the frame fetalHit crosses zero, and only once, because a value at or below zero
            // stops the countdown.
            if (fetalHit > 0f)
            {
                fetalHit -= Time.deltaTime;
                if (fetalHit <= 0f && fetal != null)
                {
                    fetal.FetalHit();
                }
            }

            if (timeUntilNextAnim <= 0)
            {
                enemy.SetAnimationTrigger(animationFetalHitHash);

                // The victim reacts 0.5 s after the strike trigger. Strikes are at least 0.7 s
                // apart, so each delay ends before the next strike begins.
                fetalHit = 0.5f;

                timeUntilNextAnim = RandomNextAnimTime();
            }
        }
    }

    private float RandomNextAnimTime()
    {
        return Random.Range(0.7f, 3.5f);
    }
}
