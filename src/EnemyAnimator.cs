/*
 * Drives looping idle behaviour for non-combat enemies by firing animator triggers on random
 * timers. Each subclass hashes its trigger names once per instance in StartAnimation and fires an
 * opening trigger. After that, UpdateAnimation counts a timer down each frame and picks the next
 * trigger when it reaches zero, until StopAnimation clears updateRequired. The bench press
 * alternates start and stop triggers and toggles showStaticWeapon around the lift, while the DJ
 * picks one of three moves at random. EnemyAnimator only holds animation layer indices and state
 * names as constants.
 */
using UnityEngine;

public class EnemyAnimator : MonoBehaviour
{
    /// <summary>
    /// Animator layer indices; the bench press code below reads layer 2 directly, the same number
    /// as AnimationLayerNonCombat.
    /// </summary>
    const int AnimationLayerCombat = 0;
    const int AnimationLayerImpact = 1;
    const int AnimationLayerNonCombat = 2;
    const int AnimationLayerNonCombatAdditive = 3;
    const string AnimationIdleUnarmed = "unarmed_idle";
    const string AnimationIdleArmedRight = "armed_idle";
    const string AnimationIdleArmedLeft = "armed_idle_left";
    const string AnimationIdleTwoHandedThin = "two_handed_thin_idle";
    const string AnimationIdleTwoHandedThick = "two_handed_thick_idle";
    const string AnimationWalk = "walk";
    const string AnimationRun = "run";
    const string AnimationAttackUnarmedRight = "unarmed_attack";
    const string AnimationAttackUnarmedLeft = "unarmed_attack_left";
    const string AnimationAttackTwoHandedThin1 = "two_handed_thin_attack_overhead";
    const string AnimationAttackTwoHandedThin2 = "two_handed_thin_attack_swipe";
    const string AnimationAttackTwoHandedThick1 = "two_handed_thick_attack_overhead";
    const string AnimationAttackTwoHandedThick2 = "two_handed_thick_attack_swipe";
    const string AnimationAttackThrowRight = "throw";
    const string AnimationAttackThrowLeft = "throw_left";
    const string AnimationImpactHeadFront = "head_impact_front_quick";
    const string AnimationImpactHeadBack = "head_impact_back_quick";
    const string AnimationImpactHeadRight = "head_impact_right_quick";
    const string AnimationImpactHeadLeft = "head_impact_left_quick";
    const string AnimationImpactBodyFront = "body_impact_front_quick";
    const string AnimationImpactBodyBack = "body_impact_back_quick";
    const string AnimationImpactBodyRight = "body_impact_right_quick";
    const string AnimationImpactBodyLeft = "body_impact_left_quick";
    const string AnimationOneHandFaceClutch = "one_hand_face_clutch";
    const string AnimationTwoHandFaceClutch = "two_hand_face_clutch";
    const string AnimationArmCutReactionRight = "arc_cut_reaction_right";
    const string AnimationArmCutReactionLeft = "arc_cut_reaction_left";
    const string AnimationPickupLowRight = "pick_up_low";
    const string AnimationPickupMiddleRight = "pick_up_middle";
    const string AnimationPickupHighRight = "pick_up_high";
    const string AnimationPickupLowLeft = "pick_up_low_left";
    const string AnimationPickupMiddleLeft = "pick_up_middle_left";
    const string AnimationPickupHighLeft = "pick_up_high_left";
    const string AnimationNCSittingCouch = "sitting_couch";
    const string AnimationNCStandupCouch = "standup_couch";
    const string AnimationNCSittingStool = "sitting_stool";
    const string AnimationNCStandupStool = "standup_stool";
    const string AnimationNCGuitar = "guitar";
    const string AnimationNCDrums = "drums";
}

public class EnemyBenchPressAnimation : EnemyNonCombatAnimation
{
    const string AnimationBenchIdle = "NCBenchIdle";
    const string AnimationBenchReps = "NCBenchReps";
    const string AnimationBenchStart = "NCBenchStart";
    const string AnimationBenchStop = "NCBenchStop";
    const string AnimationNameStart = "bench_press_liftoff";

    /// <summary>
    /// -1 marks hashes not computed yet; StartAnimation fills all four together on its first call
    /// for this instance.
    /// </summary>
    int animationBenchIdleHash = -1;
    int animationBenchRepsHash = -1;
    int animationBenchStartHash = -1;
    int animationBenchStopHash = -1;
    
    /// <summary>
    /// Seconds left before the next start or stop trigger.
    /// </summary>
    float timeUntilNextAnim;
    /// <summary>
    /// True after a start trigger, so the next timer expiry fires stop instead.
    /// </summary>
    bool isReps;
    /// <summary>
    /// Countdown after a stop trigger; while above zero the liftoff check below is skipped and
    /// showStaticWeapon keeps its current value.
    /// </summary>
    float stopCarryingIn;

    public override void StartAnimation(Enemy enemy, Animator animator)
    {
        if (animationBenchIdleHash == -1)
        {
            animationBenchIdleHash = Animator.StringToHash(AnimationBenchIdle);
            animationBenchRepsHash = Animator.StringToHash(AnimationBenchReps);
            animationBenchStartHash = Animator.StringToHash(AnimationBenchStart);
            animationBenchStopHash = Animator.StringToHash(AnimationBenchStop);
        }
        // Enables the timer in UpdateAnimation and begins in idle; the first start trigger follows
        // 6 to 12 seconds later.
        updateRequired = true;
        showStaticWeapon = true;
        enemy.SetAnimationTrigger(animationBenchIdleHash);
        timeUntilNextAnim = RandomNextAnimTime();
    }

    public override void StopAnimation(Animator animator)
    {
        // Stops the timer so no more triggers fire, turns root motion off and hides the static
        // weapon.
        animator.applyRootMotion = false;
        updateRequired = false;
        showStaticWeapon = false;
    }

    public override void UpdateAnimation(Animator animator)
    {
        if (updateRequired)
        {
            // Keeps the animator evaluating while off screen, so the liftoff state read below
            // keeps advancing.
            if (requiredWeapon && animator)
            {
                animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
            }
            timeUntilNextAnim -= Time.deltaTime;
            // After a stop trigger, the static weapon is shown again once 0.4 seconds have passed.
            if (stopCarryingIn > 0.0f)
            {
                stopCarryingIn -= Time.deltaTime;
                if(stopCarryingIn <= 0.0f)
                {
                    showStaticWeapon = true;
                }
            }
            else if (animator.GetCurrentAnimatorStateInfo(2).IsName(AnimationNameStart))
            {
                // During the liftoff clip on layer 2 the static weapon shows for the first 70% of
                // the clip and hides after, e.g. at normalizedTime 0.8 it is hidden.
                showStaticWeapon = animator.GetCurrentAnimatorStateInfo(2).normalizedTime < 0.7f;
            }
            // Timer expiry alternates: start reps, then after another 6 to 12 seconds stop them,
            // and so on.
            if (timeUntilNextAnim <= 0.0f)
            {
                if (isReps)
                {
                    isReps = false;
                    enemy.SetAnimationTrigger(animationBenchStopHash);
                    stopCarryingIn = 0.4f;
                }
                else
                {
                    isReps = true;
                    enemy.SetAnimationTrigger(animationBenchStartHash);
                }
                timeUntilNextAnim = RandomNextAnimTime();
            }
        }
    }

    float RandomNextAnimTime()
    {
        // Float Random.Range includes both ends, so waits fall between 6 and 12 seconds.
        return Random.Range(6.0f, 12.0f);
    }
}

public class EnemyDJAnimation : EnemyNonCombatAnimation
{
    const string AnimationDanceScratch = "NCDJScratch";
    const string AnimationDanceAdjust = "NCDJAdjust";
    const string AnimationDanceCheer = "NCDJCheer";

    int animationDanceScratchHash = -1;
    int animationDanceAdjustHash = -1;
    int animationDanceCheerHash = -1;
    
    float timeUntilNextAnim;
    /// <summary>
    /// Only used to choose the length of the next wait.
    /// </summary>
    bool isScratching;

    public override void StartAnimation(Enemy enemy, Animator animator)
    {
        if (animationDanceScratchHash == -1)
        {
            animationDanceScratchHash = Animator.StringToHash(AnimationDanceScratch);
            animationDanceAdjustHash = Animator.StringToHash(AnimationDanceAdjust);
            animationDanceCheerHash = Animator.StringToHash(AnimationDanceCheer);
        }
        updateRequired = true;
        // Always opens with a scratch, so the first wait uses the longer scratch range.
        enemy.SetAnimationTrigger(animationDanceScratchHash);
        timeUntilNextAnim = RandomNextAnimTime(true);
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
            if (timeUntilNextAnim <= 0.0f)
            {
                // Integer Random.Range excludes the maximum, so 0, 1 and 2 each come up about a
                // third of the time: 0 scratch, 1 cheer, 2 adjust.
                int random = Random.Range(0, 3);
                isScratching = random == 0;
                if(isScratching)
                {
                    enemy.SetAnimationTrigger(animationDanceScratchHash);
                }
                else if(random == 1)
                {
                    enemy.SetAnimationTrigger(animationDanceCheerHash);
                }
                else
                {
                    enemy.SetAnimationTrigger(animationDanceAdjustHash);
                }
                timeUntilNextAnim = RandomNextAnimTime(isScratching);
            }
        }
    }

    /// <summary>
    /// Scratches hold for 1 to 5 seconds, cheer and adjust for 0.7 to 3.5 seconds.
    /// </summary>
    float RandomNextAnimTime(bool isScratching)
    {
        if (isScratching)
        {
            return Random.Range(1.0f, 5.0f);
        }
        else
        {
            return Random.Range(0.7f, 3.5f);
        }
    }
}
