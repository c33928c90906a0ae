/*
 * Holds the grid's shared state: the spacing is chosen from a fixed table by GridSpacingIndex and
 * used by the snapping helpers. The active instance draws lines around the mouse's floor position
 * each LateUpdate while ShowGrid is on.
 */
using static UGCLevel;
using UnityEngine;

public class LevelEditorGrid : MonoBehaviour
{
    /// <summary>
    /// Half-width in world units of the area drawn around the cursor.
    /// </summary>
    private const float GridRangeFromCursor = 5f;
    public static LevelEditorGrid Instance;

    public Color linesColour = new Color(1f, 1f, 1f, 0.2f);

    /// <summary>
    /// Index into GridSpacings shared by all snapping and drawing; the default 2 selects a spacing
    /// of 1.0.
    /// </summary>
    public static int GridSpacingIndex = 2;
    public static float[] GridSpacings = new float[] { 0.25f, 0.5f, 1.0f, 2.5f, 5.0f };
    public static bool ShowGrid;

    /// <summary>
    /// Floor snaps to the lower cell corner, not the nearest line: with spacing 0.5, x 1.3 gives
    /// floor(2.6)=2, so 1.0, and x -0.2 gives floor(-0.4)=-1, so -0.5. Y is untouched.
    /// </summary>
    public static Vector3 SnapToGrid(Vector3 position)
    {
        position.x = Mathf.Floor(position.x / GridSpacings[GridSpacingIndex]) * GridSpacings[GridSpacingIndex];
        position.z = Mathf.Floor(position.z / GridSpacings[GridSpacingIndex]) * GridSpacings[GridSpacingIndex];
        return position;
    }

    public static Vector2 SnapToGrid(Vector2 position)
    {
        position.x = Mathf.Floor(position.x / GridSpacings[GridSpacingIndex]) * GridSpacings[GridSpacingIndex];
        position.y = Mathf.Floor(position.y / GridSpacings[GridSpacingIndex]) * GridSpacings[GridSpacingIndex];
        return position;
    }

    public static UGCVector2 SnapToGrid(UGCVector2 position)
    {
        position.x = Mathf.Floor(position.x / GridSpacings[GridSpacingIndex]) * GridSpacings[GridSpacingIndex];
        position.y = Mathf.Floor(position.y / GridSpacings[GridSpacingIndex]) * GridSpacings[GridSpacingIndex];
        return position;
    }

    public static void IncreaseGridSize()
    {
        // Clamps at the largest spacing; DecreaseGridSize clamps at the smallest.
        GridSpacingIndex++;
        if (GridSpacingIndex >= GridSpacings.Length)
        {
            GridSpacingIndex = GridSpacings.Length - 1;
            return;
        }
    }

    public static void DecreaseGridSize()
    {
        GridSpacingIndex--;
        if (GridSpacingIndex < 0)
        {
            GridSpacingIndex = 0;
            return;
        }
    }

    void OnEnable()
    {
        Instance = this;
    }


    void LateUpdate()
    {
        if (ShowGrid)
        {
            Vector3 mousePos = InputSystem.GetMousePosition();
            Vector3 worldPos = IsoCamera.Current.GetFloorPositionAtScreenPoint(mousePos.x, mousePos.y);

            // For spacing 1, ceil(10/1)+1 gives 11, so the range is 11 units; for spacing 2.5,
            // ceil(4)+1 gives 5, so the range is 12.5.
            int numLines = Mathf.CeilToInt(GridRangeFromCursor*2f / GridSpacings[GridSpacingIndex]) + 1;
            float gridRange = numLines * GridSpacings[GridSpacingIndex];
            
            // The start corner is snapped, so the lines stay fixed in the world as the cursor
            // moves.
            float snapX = worldPos.x - GridRangeFromCursor;
            snapX = Mathf.Floor(snapX / GridSpacings[GridSpacingIndex]) * GridSpacings[GridSpacingIndex];
            float snapZ = worldPos.z - GridRangeFromCursor;
            snapZ = Mathf.Floor(snapZ / GridSpacings[GridSpacingIndex]) * GridSpacings[GridSpacingIndex];

            Vector3 start = new Vector3(snapX, 0f, snapZ);
            Vector3 end = new Vector3(snapX, 0f, snapZ + gridRange);

            // Draws numLines+1 lines; at spacing 1 that is 12 lines from snapX to snapX+11.
            for (int i = 0; i < numLines + 1; i++)
            {
                GLRendering.DrawLine(start, end, linesColour);
                start.x += GridSpacings[GridSpacingIndex];
                end.x += GridSpacings[GridSpacingIndex];
            }
            
            // Resets to the corner to draw the lines that run along X.
            start.Set(snapX, 0f, snapZ);
            end.Set(snapX + gridRange, 0f, snapZ);

            for (int i = 0; i < numLines + 1; i++)
            {
                GLRendering.DrawLine(start, end, linesColour);
                start.z += GridSpacings[GridSpacingIndex];
                end.z += GridSpacings[GridSpacingIndex];
            }
        }
    }
}
