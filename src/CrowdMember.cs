/*
 * Dresses a spectator model. On Start it randomly attaches extra props to named rig bones. When
 * autoSetup is on, it picks random face and body materials from autoEnemyAppearance, swaps them
 * for no-spec replacements, triggers a random seated animation and applies them. Setup puts the
 * materials on the body and face renderer lists and then removes this component, so it dresses the
 * model once. CrowdSection calls Setup directly with materials it has chosen itself.
 */
using UnityEngine;

public class CrowdMember : MonoBehaviour
{
    public Renderer[] bodyRenderers;
    public Renderer[] faceRenderers;

    public bool autoSetup;
    public EnemyAppearance autoEnemyAppearance;

    public Enemy.ExtraObject[] extraObjects;

    public string[] randomAnimation = new string[] { "SitA", "SitB", "SitC", "SitD" };

    void Start()
    {
        int numExtraObjects = extraObjects.Length;
        if (numExtraObjects > 0)
        {
            // Collects every transform in the hierarchy, including this one, once, so each extra
            // object can search the rig by name.
            Transform[] transforms = GetComponentsInChildren<Transform>();
            int numTransforms = transforms.Length;

            for (int extOIndex = 0; extOIndex < numExtraObjects; ++extOIndex)
            {
                // Each extra object is rolled on its own, e.g. a chance of 0.3 attaches it about
                // 30% of the time.
                if (Random.value < extraObjects[extOIndex].chance)
                {
                    // The body part enum value indexes a table of bone names, and that name is
                    // matched against transform names.
                    string bodyPartName = ExtraEnemyObject.BodyPartNames[(int)extraObjects[extOIndex].extraEnemyObject.bodypart];

                    // for this extra object we have to find the corresponding body part from the rig
                    for (int transformIndex = 0; transformIndex < numTransforms; ++transformIndex)
                    {
                        // The search does not stop at the first match, so every transform with
                        // that name gets its own copy.
                        if (bodyPartName == transforms[transformIndex].name)
                        {
                            CreateExtraObjects(extraObjects[extOIndex], transforms[transformIndex]);
                        }
                    }
                }
            }
        }

        // Skipped when autoSetup is off or no appearance is set. The component then stays until
        // someone calls Setup.
        if (autoSetup && autoEnemyAppearance != null)
        {
            Material faceMaterial;
            Material bodyMaterial;

            autoEnemyAppearance.GetRandomMaterials(out faceMaterial, out bodyMaterial);
            // Both materials go through EntityManager's no-spec replacement, just as CrowdSection
            // does for the members it spawns.
            faceMaterial = EntityManager.GetNoSpecMaterialReplacement(faceMaterial);
            bodyMaterial = EntityManager.GetNoSpecMaterialReplacement(bodyMaterial);

            if (randomAnimation != null && randomAnimation.Length > 0)
            {
                Animator animator = GetComponent<Animator>();
                // Random.Range with ints excludes the upper bound, so any of the listed triggers
                // can be picked.
                animator.SetTrigger(randomAnimation[Random.Range(0, randomAnimation.Length)]);
            }

            Setup(bodyMaterial, faceMaterial);
        }
    }

    /// <summary>
    /// Writes sharedMaterial, so the renderers use the given material assets directly.
    /// </summary>
    public void Setup(Material bodyMaterial, Material faceMaterial)
    {
        int numBodyRenderers = bodyRenderers.Length;
        for (int i = 0; i < numBodyRenderers; ++i)
        {
            bodyRenderers[i].sharedMaterial = bodyMaterial;
        }

        int numFaceRenderers = faceRenderers.Length;
        for (int i = 0; i < numFaceRenderers; ++i)
        {
            faceRenderers[i].sharedMaterial = faceMaterial;
        }

        // Don't need this anymore. It's done its job.
        Destroy(this);
    }

    /// <summary>
    /// Spawns one prop and pins it to a bone at the prop's configured local position and rotation.
    /// </summary>
    void CreateExtraObjects(Enemy.ExtraObject extraObject, Transform parent)
    {
        var extraObj = extraObject.extraEnemyObject;
        GameObject gameObject = Instantiate(extraObj.prefab);
        Transform transform = gameObject.transform;
        // worldPositionStays is true here, but the local pose is overwritten right after, so the
        // final placement is relative to the bone.
        transform.SetParent(parent, true);

        transform.localPosition = extraObj.localPosition;
        transform.localRotation = Quaternion.Euler(extraObj.localRotation);

        // There may be cloth cut/sphere collider controls immersed in mesh that need to turn off
        if (!extraObj.allowCollision)
        {
            // All colliders under the prop are turned off unless the prop allows collision.
            var colliders = gameObject.GetComponentsInChildren<Collider>();
            int s = colliders.Length;
            for (int j = 0; j < s; j++)
            {
                colliders[j].enabled = false;
            }
        }

        var rigidbodies = gameObject.GetComponentsInChildren<Rigidbody>();
        int r = rigidbodies.Length;
        for (int j = 0; j < r; j++)
        {
            // Rigidbodies are always made kinematic, so props follow the bone instead of being
            // simulated.
            rigidbodies[j].isKinematic = true;
        }
    }
}
