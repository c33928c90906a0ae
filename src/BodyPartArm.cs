/*
 * Arm part that forwards hits to its parent part while attached, and when severed makes a living
 * enemy react on that side or a dying one drop its weapon.
 */
using UnityEngine;

public class BodyPartArm : Bodypart
{
    public Bodypart parentBodyPart;
    public bool leftArm;
    protected override void OnEnable()
    {
        base.OnEnable();
    }
    public override void CopyFrom(Bodypart copyPart)
    {
        base.CopyFrom(copyPart);

        // The cast throws if the source part is not also an arm.
        BodyPartArm bpa = (BodyPartArm)copyPart;

        parentBodyPart = bpa.parentBodyPart;
    }

    public override void Hit(float damage, Vector3 hitFromPoint, Vector3 hitPoint, Vector3 hitNormal, float knockbackForce, float impactAnimationAmount, WeaponBase weapon)
    {
        // Once severed or without a parent, the arm takes the hit itself, with half the enemy's
        // velocity passed as the hit-from point.
        if (!severed && parentBodyPart != null)
        {
            parentBodyPart.Hit(damage, hitFromPoint, hitPoint, hitNormal, knockbackForce, impactAnimationAmount, weapon);
        }
        else
            base.Hit(damage, enemy.Velocity * .5f, hitPoint, hitNormal, knockbackForce, impactAnimationAmount, weapon);
    }

    public override void Severing()
    {
        if (severed)
            return;

        severed = true;

        if(enemy)
        {
            if(!enemy.IsDeadOrWillDie())
                enemy.ArmCutReaction(leftArm);
            else
                enemy.DropWeapon();

        }
    }
}
