/*
 * Base asset for an enemy's idle pose outside combat. SetupWeapon sets handedness and any required
 * weapon. StartAnimation attaches hand props and fires the main trigger, then UpdateAnimation
 * repeatedly fires the optional additive trigger at random intervals. StopAnimation drops the
 * props. Subclasses override these steps and share the enemy reference, hashes and update flag.
 */
using System;
using Beebyte.Obfuscator;
using UnityEngine;
using Random = UnityEngine.Random;

public class EnemyNonCombatAnimation : ScriptableObject
{
    /// <summary>
    /// StartAnimation hashes each value's name via ToString, so every name must match an animator
    /// trigger exactly; renaming a value breaks that lookup.
    /// </summary>
    [Beebyte.Obfuscator.Skip]
    public enum AnimationTriggers
    {
        NCBarLean,
        NCBarLeanDrink,
        NCBarLeanDrinkRight,
        NCSittingStool,
        NCStandDrink,
        NCStandDrinkRight,
        NCGuitar,
        NCDrums,
        NCDanceIdle,
        NCPoolIdle,
        NCPoolLineUp,
        NCSittingChair,
        NCSittingBossChair,
        NCSittingCouch,
        NCToughGuyIdle1,
        NCToughGuyIdle2,
        NCGuitar2,
        NCTableLean,
        NCTableLeanDrinkLeft,
        NCTableLeanDrinkRight,
        NCRailLean,
        NCCookChop,
        NCCookSniff,
        NCStandardIdle,
        NCWallLean,
        NCTreadmill,
        NCThreatenChoke,
        NCThreatenChoked,
        NCStandDrinkDrunk,
        NCUprightSit
    }

    [Beebyte.Obfuscator.Skip]
    public enum AdditiveAnimationTriggers
    {
        /// <summary>
        /// None disables the additive layer, and StartAnimation then switches updates off.
        /// </summary>
        None,
        NCADrink,
        NCADrinkRight,
        NCPoolComplain,
        NCASmoking,
        NCASmokingSittingCouch,
        NCAStayBack,
        NCADrinkDrunk
    }

    public AnimationTriggers mainAnimation;
    public AdditiveAnimationTriggers additiveAnimation;

    /// <summary>
    /// When false, the additive trigger fires only once and updates stop.
    /// </summary>
    public bool reTriggerAdditiveAnimation = true;

    /// <summary>
    /// Bounds in seconds for the random wait before each additive trigger, 1 to 3 s by default.
    /// </summary>
    public float additiveAnimationFrequencyMin = 1f;
    public float additiveAnimationFrequencyMax = 3f;

    public Weapon requiredWeapon;

    public bool forceLeftHanded;
    public bool forceRightHanded;

    public bool canHeadLook = true;

    [Serializable]
    public class HandProp
    {
        public GameObject prop;
        public Vector3 localPosition;
        public Vector3 localRotation;
        public bool attachToFingers;
        /// <summary>
        /// When true, this prop only appears if the enemy's handedness matches this hand.
        /// </summary>
        public bool handednessDependant = true;
    }
    public HandProp leftHandProp;
    public HandProp rightHandProp;

    /// <summary>
    /// Instances spawned by AddHandProps, kept so that DropHandProps can release them.
    /// </summary>
    private GameObject leftHandPropInstance;
    private GameObject rightHandPropInstance;
    
    public bool dontUseNonCombatHold;
    public bool showStaticWeapon;
    public bool dontUseIfNoSittingWeapon;

    public Enemy.ExtraObject[] extraObjects;

    /// <summary>
    /// Gates UpdateAnimation. StartAnimation sets it from whether an additive animation exists.
    /// </summary>
    protected bool updateRequired = true;

    protected float timeUntilAdditiveAnimation;

    protected Enemy enemy;

    /// <summary>
    /// Stay -1 until StartAnimation hashes the enum names.
    /// </summary>
    protected int mainAnimationHash = -1;
    protected int additiveAnimationHash = -1;

    /// <summary>
    /// Each prop is instantiated under its hand or finger bone at the set local offset. Its impact
    /// effects are disabled and its physics made kinematic so it follows the hand. A
    /// handedness-dependant left prop appears only for a left-handed enemy, and a right one only
    /// for a right-handed enemy.
    /// </summary>
    public virtual void AddHandProps(Transform leftHand, Transform rightHand, Transform leftFingers, Transform rightFingers, bool isLeftHanded)
    {
        if (leftHandProp != null && leftHandProp.prop != null)
        {
            if (!leftHandProp.handednessDependant || isLeftHanded)
            {
                leftHandPropInstance = Instantiate(leftHandProp.prop) as GameObject;
                Transform t = leftHandPropInstance.transform;
                t.parent = leftHandProp.attachToFingers ? leftFingers : leftHand;
                t.localPosition = leftHandProp.localPosition;
                t.localRotation = Quaternion.Euler(leftHandProp.localRotation);
                ImpactEffects ie = leftHandPropInstance.GetComponent<ImpactEffects>();
                if (ie)
                {
                    ie.enabled = false;
                }
                Rigidbody r = leftHandPropInstance.GetComponent<Rigidbody>();
                if (r)
                {
                    r.isKinematic = true;
                }
            }
        }

        if (rightHandProp != null && rightHandProp.prop != null)
        {
            if (!rightHandProp.handednessDependant || !isLeftHanded)
            {
                rightHandPropInstance = Instantiate(rightHandProp.prop) as GameObject;
                Transform t = rightHandPropInstance.transform;
                t.parent = rightHandProp.attachToFingers ? rightFingers : rightHand;
                t.localPosition = rightHandProp.localPosition;
                t.localRotation = Quaternion.Euler(rightHandProp.localRotation);
                ImpactEffects ie = rightHandPropInstance.GetComponent<ImpactEffects>();
                if (ie)
                {
                    ie.enabled = false;
                }
                Rigidbody r = rightHandPropInstance.GetComponent<Rigidbody>();
                if (r)
                {
                    r.isKinematic = true;
                }
            }
        }
    }

    /// <summary>
    /// Reverses AddHandProps: it re-enables impact effects and physics and unparents each prop so
    /// it falls freely. The instance references are kept.
    /// </summary>
    public virtual void DropHandProps()
    {
        if (leftHandPropInstance)
        {
            ImpactEffects ie = leftHandPropInstance.GetComponent<ImpactEffects>();
            if (ie)
            {
                ie.enabled = true;
            }
            Rigidbody r = leftHandPropInstance.GetComponent<Rigidbody>();
            if (r)
            {
                r.isKinematic = false;
            }
            leftHandPropInstance.transform.parent = null;
        }
        if (rightHandPropInstance)
        {
            ImpactEffects ie = rightHandPropInstance.GetComponent<ImpactEffects>();
            if (ie)
            {
                ie.enabled = true;
            }
            Rigidbody r = rightHandPropInstance.GetComponent<Rigidbody>();
            if (r)
            {
                r.isKinematic = false;
            }
            rightHandPropInstance.transform.parent = null;
        }
    }

    public virtual void SetupWeapon(Enemy enemy)
    {
        this.enemy = enemy;

        // The MacheteTime modifier replaces this asset's weapon with the machete. User-generated
        // levels override even that with the enemy's default weapon.
        if (LevelModifiers.IsModifierSet(LevelModifiers.Modifier.MacheteTime)) {
            requiredWeapon = EntityManager.GetMachete();
        }

        if (GameManager.IsUGC) {
            requiredWeapon = enemy.defaultWeapon;
        }

        // Both branches set handedness in the same way: forcing left passes false and forcing
        // right passes true, so true means right-handed. The default passes the negation of
        // leftHanded. Only a required weapon is then added.
        if (requiredWeapon) {
            if (forceLeftHanded)
            {
                enemy.SetHandedness(false);
            }
            else if (forceRightHanded)
            {
                enemy.SetHandedness(true);
            }
            else
            {
                enemy.SetHandedness(!enemy.leftHanded);
            }

            enemy.AddWeapon(requiredWeapon);
        } else {
            if (forceLeftHanded)
            {
                enemy.SetHandedness(false);
            }
            else if (forceRightHanded)
            {
                enemy.SetHandedness(true);
            }
            else
            {
                enemy.SetHandedness(!enemy.leftHanded);
            }
        }
    }

    public virtual void StartAnimation(Enemy enemy, Animator animator)
    {
        this.enemy = enemy;

        AddHandProps(enemy.handTransformLeft, enemy.handTransformRight, enemy.fingerTransformLeft, enemy.fingerTransformRight, enemy.leftHanded);

        // The hash comes from the enum value's name; for example, NCBarLean hashes the string
        // "NCBarLean".
        mainAnimationHash = Animator.StringToHash(mainAnimation.ToString());

        if (additiveAnimation != AdditiveAnimationTriggers.None)
        {
            additiveAnimationHash = Animator.StringToHash(additiveAnimation.ToString());
            updateRequired = true;
        }
        else
        {
            updateRequired = false;
        }

        enemy.SetAnimationTrigger(mainAnimationHash);

        // Sets the first wait before the additive trigger.
        timeUntilAdditiveAnimation = Random.Range(additiveAnimationFrequencyMin, additiveAnimationFrequencyMax);
        timeUntilAdditiveAnimation = Random.Range(additiveAnimationFrequencyMin, additiveAnimationFrequencyMax);

        // Animators with a required weapon keep animating even when off screen.
        if (requiredWeapon && animator) {
            animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
        }
    }

    public virtual void StopAnimation(Animator animator)
    {
        DropHandProps();

        updateRequired = false;
    }

    public virtual void UpdateAnimation(Animator animator)
    {
        if (updateRequired)
        {
            timeUntilAdditiveAnimation -= Time.deltaTime;
            // Fires once the countdown drops below zero. It then either draws a new wait or, with
            // re-triggering off, stops updates for good.
            if (timeUntilAdditiveAnimation < 0)
            {
                enemy.SetAnimationTrigger(additiveAnimationHash);

                if (reTriggerAdditiveAnimation)
                {
                    timeUntilAdditiveAnimation = Random.Range(additiveAnimationFrequencyMin, additiveAnimationFrequencyMax);
                }
                else
                {
                    updateRequired = false;
                }
            }
        }
    }
}
