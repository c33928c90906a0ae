/*
 * Plays a collision sound whose volume scales with impact speed, then ignores further impacts for
 * a quarter second. From the fifth sound on, a weapon that was never held freezes its rigidbody
 * when the RandomWeapons modifier is set.
 */
using System.Collections;
using UnityEngine;

public class ImpactEffects : MonoBehaviour
{
    public string sounds;

    /// <summary>
    /// 0.1225 is 0.35 squared, so only relative speeds above 0.35 make a sound; comparing squares
    /// avoids a square root for quiet contacts.
    /// </summary>
    private float minImpactSqr = 0.1225f;
    private float timeBetweenSounds = 0.25f;
    private float[] soundPlayTimes = new float[4];
    private bool ignoringSound = false;
    public float volume = 0.5f;
    private int numSoundPlays = 0;
    private Weapon weapon;

    void OnEnable()
    {
        weapon = GetComponent<Weapon>();
    }

    void OnCollisionEnter(Collision collisionInfo)
    {
        // enabled is checked because Unity sends collision messages to disabled components too.
        if(enabled && !GameManager.HasWon && GameManager.AllowCollisionSounds)
        {
            if (ignoringSound || collisionInfo.contacts.Length <= 0)
            {
                return;
            }

            float impactSqr = collisionInfo.relativeVelocity.sqrMagnitude;
            if (impactSqr - minImpactSqr > 0)
            {
                float impact = Mathf.Sqrt(impactSqr);
                // For example, 2 units per second at volume 0.5 plays at 1.
                JALVIRIOSoundManager.PlayOneShot(sounds, collisionInfo.contacts[0].point, null, impact * volume);

                StartCoroutine(PostImpactIgnore());

                this.numSoundPlays++;
                if(weapon && numSoundPlays > 4 && !weapon.hasBeenHeld && LevelModifiers.IsModifierSet(LevelModifiers.Modifier.RandomWeapons)) {
                    weapon.rigidbodyKinematicBeforePickup = true;
                    Rigidbody rb = weapon.GetComponent<Rigidbody>();
                    if (rb) rb.isKinematic = true;
                }
            }
        }
    }

    private IEnumerator PostImpactIgnore()
    {
        this.ignoringSound = true;
        yield return new WaitForSeconds(timeBetweenSounds);
        this.ignoringSound = false;
    }
}
