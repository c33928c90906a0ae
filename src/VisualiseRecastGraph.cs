/*
 * Draws the first A* graph, taken as a recast graph, as coloured surface and outline meshes after
 * each camera render while the level editor's nav-mesh toggle is on. DrawNavMesh first calls
 * UpdateDebugMeshes. That method keeps one GizmoTile per graph tile in gizmoMeshes and rebuilds a
 * tile's two meshes only when a hash of its node data or of the debug settings changes. LateUpdate
 * rescans the graph when the static RequireUpdate flag is set, which changes the tiles the next
 * draw compares against. Start must run first, since it fetches the graph and copies the inspector
 * materials into the static fields the draw uses.
 */
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

public class VisualiseRecastGraph : MonoBehaviour {
    /// <summary>
    /// Set from the instance fields in Start; being static, the last instance to start decides the
    /// materials every instance draws with.
    /// </summary>
    private static Material navmeshMaterial = null;
    public Material navmeshMaterialI;
    private static Material navmeshOutlineMaterial;
    public Material navmeshOutlineMaterialI;

    private RecastGraph graph;

    /// <summary>
    /// LateUpdate clears this only after a rescan, so a request made while nav-mesh drawing is off
    /// waits until drawing is turned on.
    /// </summary>
    public static bool RequireUpdate;

    private readonly List<GizmoTile> gizmoMeshes = new List<GizmoTile>();

    /// <summary>
    /// Cached meshes for one tile, with the tile object they were built from and the hash of its
    /// data at build time.
    /// </summary>
    private struct GizmoTile {
        public RecastGraph.NavmeshTile tile;
        public int hash;
        public Mesh surfaceMesh;
        public Mesh outlineMesh;
    }

    public void Start() {
        graph = AstarPath.active.graphs[0] as RecastGraph;
        navmeshMaterial = navmeshMaterialI;
        navmeshOutlineMaterial = navmeshOutlineMaterialI;
    }

    /// <summary>
    /// Destroys every cached mesh and empties the cache, so the next UpdateDebugMeshes rebuilds all
    /// tiles.
    /// </summary>
    public void UnloadGizmoMeshes() {
        for (int i = 0; i < gizmoMeshes.Count; i++) {
            DestroyImmediate(gizmoMeshes[i].surfaceMesh);
            DestroyImmediate(gizmoMeshes[i].outlineMesh);
        }

        gizmoMeshes.Clear();
    }

    private void UpdateDebugMeshes() {
        var tiles = graph.GetTiles();

        // A change in tile count drops the whole cache rather than matching tiles up; every tile
        // below then fails the preserved test and is rebuilt.
        if (tiles == null || tiles.Length != gizmoMeshes.Count) UnloadGizmoMeshes();

        if (tiles != null)
            for (var i = 0; i < tiles.Length; i++) {
                // Reuse needs the same tile object at the same index, so a rescan that creates new
                // tile objects forces a rebuild even when their data is equal.
                var preserved = i < gizmoMeshes.Count && gizmoMeshes[i].tile == tiles[i];

                var hash = 0;
                // Mixes each node's position, connection count (-1 when null), penalty, tag and
                // area; multiplying by 31 first makes node order matter.
                foreach (var node in tiles[i].nodes) {
                    hash = hash * 31;
                    hash ^= node.position.GetHashCode();
                    hash ^= 17 * (node.connections != null ? node.connections.Length : -1);
                    hash ^= 19 * (int) node.Penalty;
                    hash ^= 41 * (int) node.Tag;
                    hash ^= 57 * (int) node.Area;
                }

                // Debug mode, floor and roof change the node colours, so they join the hash to
                // force recolouring when they change.
                hash ^= 67 * (int) AstarPath.active.debugMode;
                hash ^= 73 * AstarPath.active.debugFloor.GetHashCode();
                hash ^= 79 * AstarPath.active.debugRoof.GetHashCode();

                preserved = preserved && hash == gizmoMeshes[i].hash;

                if (!preserved) {
                    var newTile = new GizmoTile {
                        tile = tiles[i],
                        hash = hash,
                        surfaceMesh = CreateNavmeshSurfaceVisualization(tiles[i]),
                        outlineMesh = CreateNavmeshOutlineVisualization(tiles[i])
                    };
                    // Replaces in place, destroying the old meshes first. An index past the cache
                    // end only occurs after the cache was cleared, so tiles are then appended in
                    // order.
                    if (i < gizmoMeshes.Count) {
                        var oldTile = gizmoMeshes[i];
                        DestroyImmediate(oldTile.surfaceMesh);
                        DestroyImmediate(gizmoMeshes[i].outlineMesh);
                        gizmoMeshes[i] = newTile;
                    } else {
                        gizmoMeshes.Add(newTile);
                    }
                }
            }
    }

    /// <summary>
    /// Builds one mesh from the tile's own vertex and triangle arrays, coloured per vertex by the
    /// graph's node colour for the current debug path data.
    /// </summary>
    private Mesh CreateNavmeshSurfaceVisualization(RecastGraph.NavmeshTile tile) {
        var mesh = new Mesh();
        mesh.hideFlags = HideFlags.DontSave;

        var vertices = Util.ListPool<Vector3>.Claim(tile.verts.Length);
        var colors = Util.ListPool<Color32>.Claim(tile.verts.Length);

        for (var i = 0; i < tile.verts.Length; i++) {
            vertices.Add((Vector3) tile.verts[i]);
            // Pre-fills with the default colour so the list can be indexed below; vertices used by
            // no node keep it.
            colors.Add(new Color32());
        }

        var path = AstarPath.active.debugPathData;

        for (var i = 0; i < tile.nodes.Length; i++) {
            var node = tile.nodes[i];
            for (var j = 0; j < 3; j++) {
                Color col = graph.NodeColor(node, path);

                // A vertex shared by several nodes ends up with the colour of the last node in
                // tile order that uses it.
                colors[node.GetVertexArrayIndex(j)] = col;
            }
        }

        mesh.SetVertices(vertices);
        mesh.SetTriangles(tile.tris, 0);
        mesh.SetColors(colors);
        mesh.UploadMeshData(true);

        Util.ListPool<Vector3>.Release(vertices);
        Util.ListPool<Color32>.Release(colors);

        return mesh;
    }

    /// <summary>
    /// Builds geometry for triangle edges that have no matching neighbour in the same graph,
    /// coloured by each node's area.
    /// </summary>
    private static Mesh CreateNavmeshOutlineVisualization(RecastGraph.NavmeshTile tile) {
        var connected = new[] {false, false, false};

        var mesh = new Mesh();
        mesh.hideFlags = HideFlags.DontSave;

        var colors = Util.ListPool<Color32>.Claim();
        var vertices = Util.ListPool<Int3>.Claim();

        for (var i = 0; i < tile.nodes.Length; i++) {
            connected[0] = connected[1] = connected[2] = false;
            var node = tile.nodes[i];

            for (var j = 0; j < node.connections.Length; j++) {
                var otherNode = node.connections[j] as TriangleMeshNode;

                // Two triangles share an edge when this node's edge v1→v1+1 appears in the other
                // node in reversed order. On a match connected[v1] is set and both loops end,
                // because setting v1 to 3 stops the outer loop after the break.
                if (otherNode != null && otherNode.GraphIndex == node.GraphIndex)
                    for (var v1 = 0; v1 < 3; v1++)
                    for (var v2 = 0; v2 < 3; v2++)
                        if (node.GetVertexIndex(v1) == otherNode.GetVertexIndex((v2 + 1) % 3) &&
                            node.GetVertexIndex((v1 + 1) % 3) == otherNode.GetVertexIndex(v2)) {
                            connected[v1] = true;
                            v1 = 3;
                            break;
                        }
            }

            // Each open edge adds its two end points and two copies of the area colour, so
            // vertices and colors stay in step at two entries per edge.
            for (var j = 0; j < 3; j++)
                if (!connected[j]) {
                    vertices.Add(node.GetVertex(j));
                    vertices.Add(node.GetVertex((j + 1) % 3));
                    Color32 c = AstarColor.GetAreaColor(node.Area);
                    colors.Add(c);
                    colors.Add(c);
                }
        }


        var realVertices = Util.ListPool<Vector3>.Claim(vertices.Count * 2);
        var realColors = Util.ListPool<Color32>.Claim(vertices.Count * 2);
        var normals = Util.ListPool<Vector3>.Claim(vertices.Count * 2);
        var tris = Util.ListPool<int>.Claim(vertices.Count * 3);

        // Each end point is stored twice, with alpha 0 and then 255; for one edge A→B this yields
        // A0, A255, B0, B255.
        for (var i = 0; i < vertices.Count; i++) {
            var v = (Vector3) vertices[i];
            realVertices.Add(v);
            realVertices.Add(v);
            var col = colors[i];
            realColors.Add(new Color32(col.r, col.g, col.b, 0));
            realColors.Add(new Color32(col.r, col.g, col.b, 255));
        }

        // All four vertices of an edge get the normalized edge direction as their normal.
        for (var i = 0; i < vertices.Count; i += 2) {
            var normal = (Vector3) (vertices[i + 1] - vertices[i]);
            normal.Normalize();
            normals.Add(normal);
            normals.Add(normal);
            normals.Add(normal);
            normals.Add(normal);
        }

        // Each edge gives six indices over its four vertices, (0,1,2) and (1,3,2); with two
        // entries per edge, vertices.Count*3 indices cover every edge. In positions the quad has
        // zero width, since the copies coincide.
        for (int i = 0, v = 0; i < vertices.Count * 3; i += 6, v += 4) {
            tris.Add(v + 0);
            tris.Add(v + 1);
            tris.Add(v + 2);
            tris.Add(v + 1);
            tris.Add(v + 3);
            tris.Add(v + 2);
        }

        mesh.SetVertices(realVertices);
        mesh.SetTriangles(tris, 0);
        mesh.SetColors(realColors);
        mesh.SetNormals(normals);
        mesh.UploadMeshData(true);

        Util.ListPool<Color32>.Release(colors);
        Util.ListPool<Int3>.Release(vertices);
        Util.ListPool<Vector3>.Release(realVertices);
        Util.ListPool<Color32>.Release(realColors);
        Util.ListPool<Vector3>.Release(normals);
        Util.ListPool<int>.Release(tris);

        return mesh;
    }

    /// <summary>
    /// LateUpdate runs before rendering, so the post-render draw in the same frame already sees the
    /// rescanned tiles; the bounds are snapped to the scene first.
    /// </summary>
    private void LateUpdate() {
        if (RequireUpdate && LevelEditorUI.DrawNavMesh) {
            var rg = ((RecastGraph) AstarPath.active.graphs[0]);
            rg.SnapForceBoundsToScene();
            AstarPath.active.Scan();
            RequireUpdate = false;
        }
    }

    /// <summary>
    /// Makes the node unwalkable when its v0 vertex lies inside any platform, or inside stairs that
    /// are not open underneath; each loop stops once the node is unwalkable. It returns true in
    /// every case.
    /// </summary>
    private bool SetupNode(GraphNode node) {
        node.Walkable = true;
        var pos = (Vector3) ((TriangleMeshNode) node).GetVertex(((TriangleMeshNode) node).v0);
        for (var i = 0; i < LevelEditor.Instance.platforms.Count && node.Walkable; i++) {
            if (LevelEditor.Instance.platforms[i].ContainsWorldSpacePoint(pos)) node.Walkable = false;
        }

        for (var i = 0; i < LevelEditor.Instance.stairs.Count && node.Walkable; i++) {
            if (!LevelEditor.Instance.stairs[i].stairsInfo.openUnder &&
                LevelEditor.Instance.stairs[i].ContainsWorldSpacePoint(pos)) node.Walkable = false;
        }

        return true;
    }

    /// <summary>
    /// Unity calls this only on scripts attached to a camera, after that camera renders.
    /// </summary>
    private void OnPostRender() {
        DrawNavMesh();
    }

    public void DrawNavMesh() {
        if (!LevelEditorUI.DrawNavMesh) return;

        UpdateDebugMeshes();

        // Draws every surface mesh once for each of passes 0, 1 and 2 of the surface material,
        // then draws the outlines with the outline material's first pass.
        for (var pass = 0; pass <= 2; pass++) {
            navmeshMaterial.SetPass(pass);
            for (var i = 0; i < gizmoMeshes.Count; i++)
                Graphics.DrawMeshNow(gizmoMeshes[i].surfaceMesh, Matrix4x4.identity);
        }

        navmeshOutlineMaterial.SetPass(0);
        for (var i = 0; i < gizmoMeshes.Count; i++) Graphics.DrawMeshNow(gizmoMeshes[i].outlineMesh, Matrix4x4.identity);
    }
}
