/*
 * Fills a stand of five seat rows with randomly placed spectators. For each requested person,
 * CreateCrowd picks a random row and a random spot along it, and rejects the spot if it lies
 * within 2 units of an earlier person. For each accepted spot it instantiates the arena's crowd
 * prefab and picks an appearance type. It then applies no-spec materials through CrowdMember.Setup
 * and registers the animator with the arena under that type's faction. A person gets at most two
 * tries; if both fail, that person is skipped, so fewer than requested may appear.
 */
using UnityEngine;

using Type = Arena.ChallengeEnemy.Type;

public class CrowdSection : MonoBehaviour
{
    /// <summary>
    /// Local offsets of each row's centre; each row sits lower and further along the section's
    /// forward axis than the one before.
    /// </summary>
    public static Vector3[] Positions = new Vector3[]
    {
        new Vector3(0.0f, 0.0f, 1.1f),
        new Vector3(0.0f, -0.53f, 2.28f),
        new Vector3(0.0f, -1.06f, 3.5f),
        new Vector3(0.0f, -1.59f, 4.8f),
        new Vector3(0.0f, -2.12f, 6),
    };

    /// <summary>
    /// Full length of each row, indexed like Positions; it must have at least as many entries.
    /// </summary>
    public float[] SeatLengths = new float[] { 9.3f, 8.8f, 8.4f, 7.9f, 7.5f };
    /// <summary>
    /// Overwritten with Positions.Length at the start of CreateCrowd.
    /// </summary>
    public int NumSeats = 5;

    public float subtractFromSeatLength = 1.0f;
    public float characterYOffset = -1.0f;
    public float characterZOffset = 0.75f;

    private const float MinDistanceBetweenPeople = 2.0f;
    /// <summary>
    /// Distances are compared squared: 2 units becomes 4.
    /// </summary>
    private const float MinDistanceBetweenPeopleSqr = MinDistanceBetweenPeople * MinDistanceBetweenPeople;

    private const int MaxPlacementAttempts = 2;

    /// <summary>
    /// Only changes gizmo drawing; placement never reads it.
    /// </summary>
    public bool ignoreMiddle;

    public float xOffset;

    public void CreateCrowd(int numCrowdMembers, Type primaryType, float primaryTypePercentage, Arena arena)
    {
        // Entries for people who were never placed keep Vector3.zero, and the spacing check still
        // compares against them.
        Vector3[] crowdPositions = new Vector3[numCrowdMembers];
        NumSeats = Positions.Length;

        if (arena == null)
        {
            // Falls back to the scene's Arena when none is passed; crowdPrefab comes from it.
            arena = FindObjectOfType<Arena>();
        }

        Quaternion spawnRot = transform.rotation;

        Vector3 pos;
        pos = new Vector3();

        Vector3 right = transform.right;

        // With the defaults, this shifts each person 1 unit down along the section's up axis and
        // 0.75 along its forward axis.
        Vector3 yzAdjust = transform.up * characterYOffset + transform.forward * characterZOffset;

        for (int crowdMemberIndex = 0; crowdMemberIndex < numCrowdMembers; ++crowdMemberIndex)
        {
            bool placed = false;

            for (int i = 0; i < MaxPlacementAttempts && (!placed); ++i)
            {
                // Int Random.Range excludes the maximum, so the rows picked are 0 to 4.
                int posIndex = Random.Range(0, NumSeats);
                
                Vector3 seatPos = Positions[posIndex];

                pos = transform.TransformPoint(seatPos) + (right * xOffset);

                // Half the usable row length, e.g. row 0 gives (9.3 - 1) × 0.5 = 4.15, so the
                // person lands anywhere from -4.15 to 4.15 along right.
                float seatLength = (SeatLengths[posIndex] - subtractFromSeatLength) * 0.5f;
                pos = pos + (right * Random.Range(-seatLength, seatLength)) + yzAdjust;

                bool posOk = true;
                // Checks only the people placed earlier in this call; crowds from other sections
                // are not considered.
                for (int i2 = 0; i2 < crowdMemberIndex; ++i2)
                {
                    if ((crowdPositions[i2] - pos).sqrMagnitude < MinDistanceBetweenPeopleSqr)
                    {
                        posOk = false;
                    }
                }

                // We can add this pos and break
                if (posOk)
                {
                    crowdPositions[crowdMemberIndex] = pos;

                    GameObject gameObject = (GameObject)Instantiate(arena.crowdPrefab, pos, spawnRot);
                    gameObject.transform.parent = transform;

                    Material faceMaterial = null;
                    Material bodyMaterial = null;

                    // Pick appearance to use
                    Type type;
                    // With a percentage of 0.25, about a quarter of people use primaryType; at 1
                    // all of them do.
                    if (Random.value <= primaryTypePercentage)
                    {
                        type = primaryType;
                    }
                    else
                    {
                        // Int Random.Range gives values 1 to 18, which are cast straight to Type.
                        type = (Type)Random.Range(1, 19);
                    }

                    // Requires the EntityManager singleton to exist before crowds are built.
                    EntityManager entityManager = EntityManager.Instance;

                    EnemyAppearance appearance = entityManager.GetAppearanceForEnemyType(type);
                    appearance.GetRandomMaterials(out faceMaterial, out bodyMaterial);

                    faceMaterial = EntityManager.GetNoSpecMaterialReplacement(faceMaterial);
                    bodyMaterial = EntityManager.GetNoSpecMaterialReplacement(bodyMaterial);

                    // The crowd prefab must carry CrowdMember and Animator; Setup also removes the
                    // CrowdMember component after applying the materials.
                    gameObject.GetComponent<CrowdMember>().Setup(bodyMaterial, faceMaterial);

                    // Faction comes from the chosen appearance type, so a member's faction follows
                    // how the member looks.
                    arena.AddCrowdMember(gameObject.GetComponent<Animator>(), Arena.GetFactionOfType(type));

                    placed = true;
                }
                // Try again. If we hit max attempts then this person does not get placed at all.
            }
        }
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.yellow;
        // Yellow arrow from the section's origin showing its forward direction.
        Gizmos.DrawLine(transform.position, transform.position + transform.forward);

        Gizmos.DrawLine(transform.position + transform.forward, transform.position + transform.forward * 0.8f + transform.right * 0.2f);
        Gizmos.DrawLine(transform.position + transform.forward, transform.position + transform.forward * 0.8f - transform.right * 0.2f);


        Gizmos.color = Color.green;

        int positionsCount = Positions.Length;

        for (int i = 0; i < positionsCount; ++i)
        {
            Vector3 pos = transform.TransformPoint(Positions[i]) + (transform.right * xOffset);

            // Green line spanning each row's usable width, matching the random range CreateCrowd
            // uses.
            Gizmos.DrawLine(pos - transform.right * (((SeatLengths[i] - subtractFromSeatLength) * 0.5f)), pos + transform.right * (((SeatLengths[i] - subtractFromSeatLength) * 0.5f)));

            if (ignoreMiddle)
            {
                Gizmos.color = Color.red;

                // With ignoreMiddle set, the middle half of each row is overdrawn in red.
                Gizmos.DrawLine(pos - transform.right * (((SeatLengths[i] - subtractFromSeatLength) * 0.25f)), pos + transform.right * (((SeatLengths[i] - subtractFromSeatLength) * 0.25f)));
                Gizmos.color = Color.green;
            }
        }
    }
}
