/*
 * Places the player at a spawn point, using the level editor's spawn list when a LevelEditorPlay
 * instance exists and otherwise the scene's own spawn markers. Awake copies each marker's pose
 * into arrays and destroys the markers, so later calls read the cached positions and rotations. In
 * editor levels each spawn is checked with a downward raycast against static geometry. A spawn
 * with nothing beneath is retried from height 1, then from spawn 0, then from GetSafePosition.
 */
using UnityEngine;

public class PlayerStartPositions : MonoBehaviour
{
    public static int StartPositionIndex = 0;
    public Transform[] playerSpawnPoints;
    public Vector3[] positions;
    public Quaternion[] rotations;

    private static PlayerStartPositions _Instance = null;
    /// <summary>
    /// Returns the instance set in Awake, or searches the scene for one if none is set yet.
    /// </summary>
    public static PlayerStartPositions Instance
    {
        get
        {
            if(!_Instance)
            {
                _Instance = FindObjectOfType<PlayerStartPositions>();
            }

            return _Instance;
        }
    }

    void Awake()
    {
        _Instance = this;

        positions = new Vector3[playerSpawnPoints.Length];
        rotations = new Quaternion[playerSpawnPoints.Length];

        for(int i = 0; i < playerSpawnPoints.Length; i ++)
        {
            positions[i] = playerSpawnPoints[i].position;
            // Raised 0.745 above the marker; the marker GameObjects are destroyed below, so only
            // the cached arrays and the array length stay usable.
            positions[i].y += 0.745f;
            rotations[i] = playerSpawnPoints[i].rotation;

            Destroy(playerSpawnPoints[i].gameObject);
        }
    }

    public static void SetToPosition(Transform transform, int positionIndex)
    {
        if(LevelEditorPlay.Instance)
        {
            // Indices past the end fall back to spawn 0 rather than failing.
            if(positionIndex >= LevelEditorPlay.Instance.ugcLevel.playerSpawns.Length)
            {
                positionIndex = 0;
            }

            Vector3 vec = LevelEditorPlay.Instance.ugcLevel.playerSpawns[positionIndex].position;

            RaycastHit hit;

            // The hit point is not used; the raycast only checks that static ground lies below.
            // Example: a spawn at (3, -2, 5) with no floor beneath is retried from (3, 1, 5), and
            // if that hits, the transform ends at (3, 1.5, 5).
            if(!Physics.Raycast(vec, JALVIRIOMath.Vector3Down, out hit, Mathf.Infinity, LayerManager.StaticDefaultMask))
            {
                vec.y = 1f;

                Debug.Log("Fix?" + vec);

                if(!Physics.Raycast(vec, JALVIRIOMath.Vector3Down, out hit, Mathf.Infinity, LayerManager.StaticDefaultMask))
                {
                    // Recursion goes at most one level, since the call with index 0 ends at
                    // GetSafePosition instead of recursing.
                    if(positionIndex > 0)
                    {
                        SetToPosition(transform, 0);
                        return;
                    }

                    vec = LevelEditorPlay.Instance.GetSafePosition();
                    vec.y = 1f;
                    Debug.Log("Get safe position!" + vec);
                }
            }

            vec.y += 0.5f;

            transform.position = vec;
            transform.rotation = LevelEditorPlay.Instance.ugcLevel.playerSpawns[positionIndex].rotation;
            
            return;
        }
        if (PlayerStartPositions.Instance)
        {
            if (positionIndex >= Instance.playerSpawnPoints.Length)
            {
                positionIndex = 0;
            }

            if(positionIndex < Instance.playerSpawnPoints.Length)
            {
                transform.position = Instance.positions[positionIndex];
                transform.rotation = Instance.rotations[positionIndex];
            }
        }
    }

    public static void SetToPosition(PTTRPlayer player, int positionIndex)
    {
        // Records the requested index before it is clamped.
        StartPositionIndex = positionIndex;

        if(LevelEditorPlay.Instance && LevelEditorPlay.Instance.ugcLevel != null)
        {
            if(positionIndex >= LevelEditorPlay.Instance.ugcLevel.playerSpawns.Length)
            {
                positionIndex = 0;
            }

            Vector3 vec = LevelEditorPlay.Instance.ugcLevel.playerSpawns[positionIndex].position;
            // Same checks as the Transform overload, but starting 0.2 above the spawn and
            // finishing 1.5 above, and it moves EntityManager's main player.
            vec.y += 0.2f;

            RaycastHit hit;

            if(!Physics.Raycast(vec, JALVIRIOMath.Vector3Down, out hit, Mathf.Infinity, LayerManager.StaticDefaultMask))
            {
                vec.y = 1f;

                if(!Physics.Raycast(vec, JALVIRIOMath.Vector3Down, out hit, Mathf.Infinity, LayerManager.StaticDefaultMask))
                {
                    if(positionIndex > 0)
                    {
                        SetToPosition(player, 0);
                        return;
                    }


                    vec = LevelEditorPlay.Instance.GetSafePosition();
                    vec.y = 1f;
                }
            }

            

            vec.y += 1.5f;

            EntityManager.MainPlayerTransform.position = vec;
            EntityManager.MainPlayer.SetRotation(LevelEditorPlay.Instance.ugcLevel.playerSpawns[positionIndex].rotation);

            return;
        }
        if(PlayerStartPositions.Instance)
        {
            if(positionIndex >= Instance.playerSpawnPoints.Length)
            {
                positionIndex = 0;
            }
            
            if(positionIndex < PlayerStartPositions.Instance.playerSpawnPoints.Length)
            {
                EntityManager.MainPlayerTransform.position = Instance.positions[positionIndex];
                EntityManager.MainPlayer.SetRotation(Instance.rotations[positionIndex]);
            }
        }
    }
}
