/*
 * An editor context menu command copies the forced bounds centre and size from the scene's recast
 * graphs. When there are several recast graphs, the last one found wins.
 */
using UnityEngine;
using Pathfinding;

public class ScenePathfindingSettings : MonoBehaviour 
{
    [ContextMenu("Copy from AStar")]
    void CopyFromAStar()
    {
        AstarPath altPath = FindObjectOfType<AstarPath>();
        if (altPath)
        {
            for (int i = 0; i < altPath.graphs.Length; ++i)
            {
                if (altPath.graphs[i] != null && altPath.graphs[i] is RecastGraph)
                {
                    RecastGraph recast = altPath.graphs[i] as RecastGraph;
                    center = recast.forcedBoundsCenter;
                    size = recast.forcedBoundsSize;
                }
            }
        }
    }

    public Vector3 center;
    public Vector3 size;
}
