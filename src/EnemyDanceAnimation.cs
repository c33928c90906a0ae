/*
 * Drives a dancing enemy by firing animator triggers at random intervals. StartAnimation caches
 * all seven trigger hashes and starts the idle. UpdateAnimation counts down and, for levels above
 * Basic, fires a random non-idle move. The two spin moves turn on root motion and shift
 * spinPosition, which keeps the dancer within one spin of centre in either direction.
 */
using Beebyte.Obfuscator;
using UnityEngine;


public class EnemyDanceAnimation : EnemyNonCombatAnimation
{
    private const string AnimationDanceIdle = "NCDanceIdle";
    private const string AnimationDancePointLeft = "NCDancePointLeft";
    private const string AnimationDancePointRight = "NCDancePointRight";
    private const string AnimationDanceSpinLeft = "NCDanceSpinLeft";
    private const string AnimationDanceSpinRight = "NCDanceSpinRight";
    private const string AnimationDanceHandCircles = "NCDanceHandCircles";
    private const string AnimationDanceSideSwipes = "NCDanceSideSwipes";

    public enum Danciness
    {
        Basic,
        IntoIt,
        Travolta
    }

    /// <summary>
    /// Stays within 0 to 2: a left spin subtracts one, a right spin adds one, and UpdateAnimation
    /// refuses any spin that would leave that range.
    /// </summary>
    private byte spinPosition = 1; // 0=left,1=idle/center,2=right

    [Header("Ignore everything above")]

    public Danciness danciness;

    private const int NumDanceAnimations = 7;
    private int[] danceHashes = new int[NumDanceAnimations];

    private float timeUntilNextDance;

    public override void StartAnimation(Enemy enemy, Animator animator)
    {
        this.enemy = enemy;

        // Basic dancers only ever hold the idle, so they skip per-frame updates; the other levels
        // need updates to pick new moves.
        if (danciness == Danciness.Basic)
        {
            updateRequired = false;
        }
        else
        {
            updateRequired = true;
        }

        danceHashes[0] = Animator.StringToHash(AnimationDanceIdle);
        danceHashes[1] = Animator.StringToHash(AnimationDancePointLeft);
        danceHashes[2] = Animator.StringToHash(AnimationDancePointRight);
        danceHashes[3] = Animator.StringToHash(AnimationDanceSpinLeft);
        danceHashes[4] = Animator.StringToHash(AnimationDanceSpinRight);
        danceHashes[5] = Animator.StringToHash(AnimationDanceHandCircles);
        danceHashes[6] = Animator.StringToHash(AnimationDanceSideSwipes);

        enemy.SetAnimationTrigger(danceHashes[0]);

        timeUntilNextDance = RandomNextDanceTime();
    }

    public override void StopAnimation(Animator animator)
    {
        animator.applyRootMotion = false;

        updateRequired = false;
    }

    public override void UpdateAnimation(Animator animator)
    {
        if (updateRequired) {
            timeUntilNextDance -= Time.deltaTime;
            if (timeUntilNextDance <= 0)
            {
                timeUntilNextDance = RandomNextDanceTime();

                // Integer Random.Range excludes the maximum, so r is 1 to 6 and index 0, the idle,
                // is never picked here.
                int r = Random.Range(1, NumDanceAnimations);
                // Rerolls a left spin when already at the left end, or a right spin at the right
                // end. For example, after one left spin from centre, spinPosition is 0 and r == 3
                // is rejected until another value comes up.
                while (r == 3 && spinPosition == 0 || r == 4 && spinPosition == 2)
                {
                    r = Random.Range(1, NumDanceAnimations);
                }

                // Spins move the body through root motion; every other move switches it off so the
                // dancer stays in place.
                if (r == 3)
                {
                    spinPosition--;
                    animator.applyRootMotion = true;
                }
                else if (r == 4)
                {
                    spinPosition++;
                    animator.applyRootMotion = true;
                }
                else
                {
                    animator.applyRootMotion = false;
                }

                enemy.SetAnimationTrigger(danceHashes[r]);
            }
        }
    }

    private float RandomNextDanceTime()
    {
        switch (danciness) {
            case Danciness.Basic:
                // Basic gets a very long wait, although its updates are already switched off in
                // StartAnimation.
                return 10000f;
            case Danciness.IntoIt:
                return Random.Range(1f, 5f);
            case Danciness.Travolta:
                return Random.Range(0.7f, 3f);
            default:
                return 1f;
        }
    }
}
