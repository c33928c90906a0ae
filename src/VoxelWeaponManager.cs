/*
 * Collects in a static array of 100 slots the weapons that queued hits during the frame.
 * LateUpdate applies them by calling each weapon's HandleHitObjects, then empties the queue.
 */
using UnityEngine;

public class VoxelWeaponManager : MonoBehaviour
{
    private const int VoxelWeaponHitsLength = 100;

    public static VoxelWeapon[] VoxelWeaponHits = new VoxelWeapon[VoxelWeaponHitsLength];
    
    private static int VoxelWeaponHitsCount = 0;

    private void OnEnable()
    {
        // Static state outlives any one manager, so enabling a manager discards any leftover
        // entries.
        Clear();
    }

    public static void Clear()
    {
        for (int i = 0; i < VoxelWeaponManager.VoxelWeaponHitsLength; ++i)
        {
            VoxelWeaponManager.VoxelWeaponHits[i] = null;
        }
        VoxelWeaponManager.VoxelWeaponHitsCount = 0;
    }

    public static void RegisterVoxelWeaponHit(VoxelWeapon voxelWeapon)
    {
        // A weapon appends itself here at most once per frame, guarded by its registeredHit flag.
        VoxelWeaponManager.VoxelWeaponHits[VoxelWeaponManager.VoxelWeaponHitsCount] = voxelWeapon;
        ++VoxelWeaponManager.VoxelWeaponHitsCount;
    }

    private void LateUpdate()
    {
        for (int i = 0; i < VoxelWeaponManager.VoxelWeaponHitsCount; ++i)
        {
            // Weapons destroyed since they registered read as null and are skipped.
            if (VoxelWeaponManager.VoxelWeaponHits[i])
            {
                VoxelWeaponManager.VoxelWeaponHits[i].HandleHitObjects();
            }
            VoxelWeaponManager.VoxelWeaponHits[i] = null;
        }
        VoxelWeaponManager.VoxelWeaponHitsCount = 0;
    }
}
