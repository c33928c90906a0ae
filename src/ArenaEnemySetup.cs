/*
 * Marks one enemy spawn in an arena scene and holds what it needs: body type, appearance,
 * settings, weapon, faction and enemy type. ApplyAppearance previews the enemy by putting face and
 * body materials on this object's child renderers. OnDrawGizmos draws a flat disc coloured by
 * faction, so spawns can be told apart in the editor.
 */
using UnityEngine;

using Type = Arena.ChallengeEnemy.Type;

public class ArenaEnemySetup : MonoBehaviour
{
    public Enemy.BodyType bodyType;
	public EnemyAppearance appearance;
    public EnemySettings settings;
    public Enemy.EnemyInstanceSettings settingsInstance;
    public Weapon weapon;

    public int faction;

    public Type type = Type.Biker;

    public bool dontAttackPlayerFirst = true;

	/// <summary>
	/// Indexed by faction in OnDrawGizmos. Factions 0 to 5 use these colours, faction 26 draws
	/// green, and any other value draws white.
	/// </summary>
	public static Color[] FactionColours = new Color[] { Color.red, Color.blue, Color.magenta, Color.yellow, Color.cyan, new Color(0.2f, 0.2f, 0.2f, 1.0f) };

    public void ApplyAppearance(EntityManager entityManager)
    {
        Material faceMaterial = null;
		Material bodyMaterial = null;
        
		// An appearance assigned in the inspector wins; otherwise EntityManager supplies the
		// default appearance for this enemy type.
		EnemyAppearance appearanceToUse = appearance;
		if (appearanceToUse == null)
        {
            appearanceToUse = entityManager.GetAppearanceForEnemyType(type);
        }

        if (appearanceToUse)
        {
			// Only the first override head entry is read. If it has no face material, faceMaterial
			// stays null and the head renderer gets null.
			if (appearanceToUse.overrideHeadMaterial.Length > 0 && appearanceToUse.overrideHeadMaterial[0].face)
			{
				faceMaterial = appearanceToUse.overrideHeadMaterial[0].face;
			}

            // The first random body material's non-voxel variant takes precedence; otherwise the
            // appearance-wide overrideBodyMaterialNonVoxel is used.
            if (appearanceToUse.overrideHeadMaterial.Length > 0 && appearanceToUse.overrideHeadMaterial[0].randomBodyMaterials.Length > 0 && appearanceToUse.overrideHeadMaterial[0].randomBodyMaterials[0].nonVoxelMaterial)
            {
                bodyMaterial = appearanceToUse.overrideHeadMaterial[0].randomBodyMaterials[0].nonVoxelMaterial;
            }
            else
            {
                bodyMaterial = appearanceToUse.overrideBodyMaterialNonVoxel;
            }
            


            Renderer[] renderers = GetComponentsInChildren<Renderer>();
            int s = renderers.Length;
            for (int i = 0; i < s; i++)
            {
                // A renderer named exactly "Head" gets the face material. Every other renderer
                // found, including one on this object itself, gets the body material.
                if (renderers[i].name == "Head")
                {
                    renderers[i].sharedMaterial = faceMaterial;
                }
                else
                {
                    renderers[i].sharedMaterial = bodyMaterial;
                }
            }
        }
    }


    private void OnDrawGizmos()
    {
        if (faction == 26) Gizmos.color = Color.green;
        else if (faction >= 0 && faction < FactionColours.Length) Gizmos.color = FactionColours[faction];
        else Gizmos.color = Color.white;

        // The matrix squashes Y to 0.1 so the sphere draws as a flat disc. The position's Y is
        // first scaled by 10, so after the matrix it lands back at the real height, e.g. y 2
        // becomes 20 and then 2.
        Gizmos.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(1, 0.1f, 1));
        Vector3 pos = transform.position;
        pos.Scale(new Vector3(1,10,1));
        Gizmos.DrawSphere(pos, 0.5f);
    }
}
