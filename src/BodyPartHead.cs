/*
 * Head part that runs the shared hit handling first, then may make a living, standing enemy clutch
 * its face and spawns mouth blood at one of two anchors chosen by the side the hit came from.
 */
using UnityEngine;

public class BodyPartHead : Bodypart
{
    private const float MinTimeBetweenFaceClutch = 30.0f;
    public GameObject neckBlood;
    public GameObject explodeBlood;
    public Transform mouthBloodLeft;
    public Transform mouthBloodRight;
    public float knockOffForce = 500.0f;

    /// <summary>
    /// Negative infinity lets the first timed clutch pass the cooldown.
    /// </summary>
    private float faceClutchTime = float.NegativeInfinity;

    protected override void OnEnable()
    {
        base.OnEnable();
        isHead = true;
    }

    public override void CopyFrom(Bodypart copyPart)
    {
        base.CopyFrom(copyPart);

        BodyPartHead bph = (BodyPartHead)copyPart;

        neckBlood = bph.neckBlood;
        explodeBlood = bph.explodeBlood;
        knockOffForce = bph.knockOffForce;
        severed = bph.severed;
    }

    public override void Hit(float damage, Vector3 hitFromPoint, Vector3 hitPoint, Vector3 hitNormal, float knockbackForce, float impactAnimationAmount, WeaponBase weapon)
    {
        base.Hit(damage, hitFromPoint, hitPoint, hitNormal, knockbackForce, impactAnimationAmount, weapon);

        // Checked after the base hit applies damage, so a hit that leaves the enemy dead triggers
        // neither reaction.
        if (!severed && !enemy.isDead && !enemy.IsKnockedDown)
        {
            Vector3 localHit = transform.InverseTransformPoint(hitFromPoint);
            // A non-thrown face-hurting weapon skips the cooldown; otherwise the source must lie
            // below local y -0.3, 30 seconds must have passed, and a 20% roll must pass.
            if ((!weapon.thrown && weapon.hurtsFace) || ((Time.time - faceClutchTime > MinTimeBetweenFaceClutch) && localHit.y < -.3f && Random.value < .2f))
            {
                faceClutchTime = Time.time;
                enemy.FaceClutchReaction();
            }
            
            
            if (localHit.x > 0)
                Instantiate(EntityManager.Instance.mouthBloodParticles, mouthBloodLeft.position, mouthBloodLeft.rotation);
            else
                Instantiate(EntityManager.Instance.mouthBloodParticles, mouthBloodRight.position, mouthBloodRight.rotation);
        }
    }

}
