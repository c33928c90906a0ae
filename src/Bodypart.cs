/*
 * Base enemy body part: a hit becomes scaled damage and an impact animation on the owning enemy,
 * severing sets a one-time flag, and an explosion kills a living enemy and breaks the voxel body
 * into chunks. OnEnable finds the enemy and voxel object these steps rely on.
 */
using System.Collections;
using UnityEngine;

public class Bodypart : MonoBehaviour
{
    public Enemy enemy;
    public Animator enemyAnimator;

    public bool impactAnimationHead;
    public bool impactAnimationBody;

    public float damageMultiplier = 1.0f;

    public bool fartA;
    public bool fartB;
    public bool fartC;
    public bool fartD;
    public bool fartZ;
    public bool dieOnSever = true;
    public bool severed;

    [System.NonSerialized] public bool isHead;

    public bool largeFire = false;

    private VoxelObject voxelObject;

    protected virtual void OnEnable()
    {
        if (enemy == null)
        {
            enemy = GetComponentInParent<Enemy>();
        }

        voxelObject = GetComponent<VoxelObject>();
    }

    public virtual void CopyFrom(Bodypart copyPart)
    {
        enemy = copyPart.enemy;
        enemyAnimator = copyPart.enemyAnimator;
        impactAnimationBody = copyPart.impactAnimationBody;
        impactAnimationHead = copyPart.impactAnimationHead;
    }

    public virtual void Hit(float damage, Vector3 hitFromPoint, Vector3 hitPoint, Vector3 hitDirection, float knockbackForce, float impactAnimationAmount, WeaponBase weapon)
    {
        if (!severed && !enemy.isDead)
        {
            // Damage lands only if the player last held the weapon, the cheat lets enemies kill
            // each other, or the target or the holder's enemy likes the player; the impact
            // animation below plays either way.
            if (weapon.wasLastHeldByPlayer || CheatsManager.EnemiesKillEachother || enemy.LikesPlayer() || (weapon.characterHolding != null && weapon.characterHolding.GetEnemy().LikesPlayer()))
            {
                // Example: damage 10 on a part with multiplier 2 deals 20, and knockback is the
                // direction scaled by knockbackForce; with no holder, the player is named as the
                // attacker.
                this.enemy.Damage(damage * this.damageMultiplier, hitPoint, hitDirection * knockbackForce, weapon.characterHolding == null ? (IEnemyTarget)CharacterManager.player : weapon.characterHolding);
            }

            if (impactAnimationHead || impactAnimationBody)
            {
                this.enemy.AnimateImpact(impactAnimationHead, impactAnimationBody, impactAnimationAmount, hitFromPoint, damage);
            }
        }
    }

    /// <summary>
    /// Destroy(this) removes only this component, not the game object.
    /// </summary>
    public virtual void DoDestroy(bool immediate)
    {
        if (immediate)
        {
            Destroy(this);
        }else{
            StartCoroutine(DestroyRoutine());
        }
    }

    /// <summary>
    /// Restores the position saved before the one-frame wait on both the transform and the
    /// rigidbody, then removes the component.
    /// </summary>
    IEnumerator DestroyRoutine()
    {
        Vector3 pos = transform.position;
        yield return null;
        transform.position = pos;
        GetComponent<Rigidbody>().position = pos;
        Destroy(this);
    }

    public virtual void Severing()
    {
        if (severed)
            return;

        severed = true;
    }

    public virtual void Explode(float forceMin, float forceMax, Vector3 explosionCenter, bool keepSkeleton = false, bool keepBrain = false, float sizeModifier = 1.0f, float keepAmount = 0.0f)
    {
        // Only a voxel body that is still connected can explode; otherwise the call does nothing.
        if (voxelObject && voxelObject.isConnected)
        {
            if (enemy && !enemy.isDead && !severed)
            {
                // A non-host multiplayer client uses the client kill path instead of killing
                // directly.
                if (NetworkManager.IsMultiplayerAndNotHost)
                {
                    enemy.KillByClient();
                }
                else
                {
                    enemy.Kill();
                }
            }

            voxelObject.ExplodeIntoChunks(forceMin, forceMax, explosionCenter, keepSkeleton, keepBrain, sizeModifier, keepAmount);

            Arena.BigCheer();
        }
    }
}
