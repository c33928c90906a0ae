/*
 * Runs the per-frame update and late update of every live enemy from one place, and on the host or
 * in single player also advances burning enemies. Both passes wrap the enemy calls in forced
 * reliable buffering. In multiplayer they then send a blank reliable packet to the other peers.
 * Awake fills the static locomotion hashes for other code to read.
 */
using Beebyte.Obfuscator;
using UnityEngine;


public class EnemyManager : MonoBehaviour
{
    public const string AnimationNameLocomotion = "Locomotion";
    public const string AnimationNameLocomotionBoxer = "Locomotion Boxer";

    public static int LocomotionHash;
    public static int LocomotionBoxerHash;

    private void Awake()
    {
        LocomotionHash = Animator.StringToHash(AnimationNameLocomotion);
        LocomotionBoxerHash = Animator.StringToHash(AnimationNameLocomotionBoxer);
    }

    private void Update()
    {
        NetworkManager.ForceReliableBuffering = true;

        // The count is cached in i. When DoUpdate leaves the enemy destroyed, disabled or dead,
        // the list may have changed, so the count is re-read and j steps back to revisit the same
        // index. After a removal, that index holds the next enemy.
        for (int i = CharacterManager.enemies.Count, j = 0; j < i; ++j)
        {
            Enemy e = CharacterManager.enemies[j];
            if (e != null && !e.isDead)
            {
                e.DoUpdate();

                if (e == null || !e.enabled || e.isDead)
                {
                    i = CharacterManager.enemies.Count;
                    --j;
                }
            }
        }

        if (NetworkManager.IsSinglePlayerOrHost)
        {
            // When an enemy stops burning, index and count both step back by one, as for an entry
            // that has left the list. Null entries are removed right here in the same way.
            for (int i = CharacterManager.enemiesOnFire.Count, j = 0; j < i; ++j)
            {
                Enemy e = CharacterManager.enemiesOnFire[j];
                if (e != null)
                {
                    e.FireUpdate();
                    if (!e.onFire)
                    {
                        --j;
                        --i;
                    }
                }
                else
                {
                    CharacterManager.enemiesOnFire.RemoveAt(j);
                    --j;
                    --i;
                }
            }
        }

        // Buffering is switched off before the blank packet is sent.
        NetworkManager.ForceReliableBuffering = false;

        if (NetworkManager.IsMultiplayer)
        {
            NetworkManager.Instance.SendBlankPacket(true, NetworkManager.SendTarget.Others, null);
        }
    }

    /// <summary>
    /// Mirrors Update for the late-update pass, with the same re-read of the list after an enemy
    /// dies or is disabled.
    /// </summary>
    private void LateUpdate()
    {
        NetworkManager.ForceReliableBuffering = true;

        for (int i = CharacterManager.enemies.Count, j = 0; j < i; ++j)
        {
            Enemy e = CharacterManager.enemies[j];
            if (e != null && !e.isDead)
            {
                e.DoLateUpdate();
                if (e == null || !e.enabled || e.isDead)
                {
                    i = CharacterManager.enemies.Count;
                    --j;
                }
            }
        }

        NetworkManager.ForceReliableBuffering = false;

        if (NetworkManager.IsMultiplayer)
        {
            NetworkManager.Instance.SendBlankPacket(true, NetworkManager.SendTarget.Others, null);
        }
    }
}
