/*
 * Builds the level editor's preview of one placed character from its saved UGCLevel.Character
 * data. Setup resolves the weapon prefab and appearance through LevelEditor.Instance and then
 * calls ApplyAppearance. ApplyAppearance scales the model, picks a spine mesh, swaps head and body
 * materials on the child renderers and mounts a weapon proxy on the right hand. The head material
 * copy held in customHeadMat belongs to this component and is destroyed when it is replaced and in
 * OnDestroy.
 */
using UnityEngine;

public class LevelEditorCharacter : MonoBehaviour
{
    public byte characterId;
    public UGCLevel.Character character;

    public Enemy.BodyType bodyType;
    public EnemyAppearance appearance;
    public Weapon weapon;

    public Transform scaleTransform;

    public Mesh normalSpine;
    public Mesh muscleSpine;
    public MeshFilter spineMeshFilter;
    
    public Transform leftHandWeaponPoint;
    public Transform rightHandWeaponPoint;
    
    void OnDestroy()
    {
        if (customHeadMat)
        {
            DestroyImmediate(customHeadMat);
        }
    }

    public void Setup()
    {
        // Enemy types of 19 and above get no setup, so bodyType, weapon and appearance keep
        // whatever they already held.
        if (character.enemyType >= 19)
        {
            return;
        }

        bodyType = (Enemy.BodyType)character.bodyType;
        
        // The stored weapon is one-based: 0 means none and leaves the weapon field unchanged,
        // while a stored 3 looks up weapon index 2.
        if (character.weapon > 0)
        {
            GameObject weapNum = LevelEditor.Instance.weapons.GetWeapon((int)character.weapon - 1);
            Weapon weaponComponent = weapNum.GetComponent<Weapon>();
            if (weaponComponent)
            {
                weapon = weaponComponent;
            }
            else
            {
                Debug.LogError("Weapon without weapon component on character");
            }
        }
        
        // The appearance is also one-based, so a stored 0 is looked up as index -1; if the lookup
        // gives null, ApplyAppearance falls back to the enemy type's default appearance.
        appearance = LevelEditor.Instance.entityManager.EnemyAppearanceFromIndex((short)(character.appearance - 1));
        ApplyAppearance(LevelEditor.Instance.entityManager);
    }

    /// <summary>
    /// A copy of the head material, made per character so that changing its shader does not alter
    /// the shared source material.
    /// </summary>
    private Material customHeadMat;

    public void ApplyAppearance(EntityManager entityManager)
    {
        Material headReplacement = null;
        Material bodyReplacement = null;
        // BigGuy gets a uniform 1.3 scale, and every other type is reset to one, so calling this
        // again after a body type change undoes the earlier scale.
        if (bodyType == Enemy.BodyType.BigGuy)
        {
            scaleTransform.localScale = new Vector3(1.3f, 1.3f, 1.3f);
        }
        else
        {
            scaleTransform.localScale = Vector3.one;
        }
        
        // Only Normal uses normalSpine; every other body type, BigGuy included, uses muscleSpine.
        if (bodyType == Enemy.BodyType.Normal)
        {
            spineMeshFilter.sharedMesh = normalSpine;
        }
        else
        {
            spineMeshFilter.sharedMesh = muscleSpine;
        }
        

        EnemyAppearance applyAppearance = appearance;
        
        if (applyAppearance == null)
        {
            applyAppearance = LevelEditor.Instance.characters.enemyTypes[(int)character.enemyType].appearance;
        }
        
        if (applyAppearance)
        {
            if (applyAppearance.overrideHeadMaterial.Length > 0 && applyAppearance.overrideHeadMaterial[0].face)
            {
                headReplacement = applyAppearance.overrideHeadMaterial[0].face;
            }
            
            // The body material comes from the first random body entry of the first head override
            // when that entry has a non-voxel material; otherwise overrideBodyMaterialNonVoxel is
            // used unchecked.
            if (applyAppearance.overrideHeadMaterial.Length > 0 && applyAppearance.overrideHeadMaterial[0].randomBodyMaterials.Length > 0 && applyAppearance.overrideHeadMaterial[0].randomBodyMaterials[0].nonVoxelMaterial)
            {
                bodyReplacement = applyAppearance.overrideHeadMaterial[0].randomBodyMaterials[0].nonVoxelMaterial;
            }
            else
            {
                bodyReplacement = applyAppearance.overrideBodyMaterialNonVoxel;
            }

            Renderer[] renderers = GetComponentsInChildren<Renderer>();
            for (int i = 0, icount = renderers.Length; i < icount; ++i)
            {
                // Renderers are matched by object name: the one named "Head" gets the head copy,
                // and every other child renderer gets bodyReplacement.
                if (renderers[i].name == "Head")
                {
                    // Without a head replacement, the head keeps its current material.
                    if (!headReplacement)
                    {
                        continue;
                    }
                    
                    // Frees the copy from an earlier call first, so repeated calls do not pile up
                    // materials.
                    if (customHeadMat)
                    {
                        DestroyImmediate(customHeadMat);
                    }
                    
                    customHeadMat = new Material(headReplacement);
                    customHeadMat.shader = Shader.Find("PTTR/CharacterVoxel-SecondTexture Simple");
                    
                    renderers[i].sharedMaterial = customHeadMat;
                }
                else
                {
                    renderers[i].sharedMaterial = bodyReplacement;
                }
            }
        }

        
        if (weapon)
        {
            GameObject proxyWeapon = (GameObject) Instantiate(LevelEditor.Instance.weapons.GetProxyForWeapon(weapon.gameObject), Vector3.zero, Quaternion.identity);
            
            LevelEditorProxy proxy = proxyWeapon.GetComponent<LevelEditorProxy>();
            if (proxy)
            {
                Destroy(proxy);
            }
            
            // The enemy-specific hold point is preferred over the generic one.
            Transform handHold = weapon.handHoldEnemy ? weapon.handHoldEnemy : weapon.handHold;
            
            // Lines the weapon up with the hand point's frame, then undoes the hold point's local
            // rotation, so the hold point itself ends up facing the hand's forward and up.
            proxyWeapon.transform.rotation = Quaternion.LookRotation(rightHandWeaponPoint.forward, rightHandWeaponPoint.up) * Quaternion.Inverse(handHold.localRotation);
            var localPosition = handHold.localPosition;
            
            proxyWeapon.transform.position = rightHandWeaponPoint.position;
            // Moves back along the weapon's own axes by the hold point's local offset, so the hold
            // point rather than the weapon origin lands on the hand point.
            proxyWeapon.transform.position -= proxyWeapon.transform.right * localPosition.x;
            proxyWeapon.transform.position -= proxyWeapon.transform.up * localPosition.y;
            proxyWeapon.transform.position -= proxyWeapon.transform.forward * localPosition.z;

            // The weapon is parented only after its world pose is set, and it then follows the
            // hand.
            proxyWeapon.transform.parent = rightHandWeaponPoint;
        }
    }
}
