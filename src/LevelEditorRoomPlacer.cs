/*
 * Sizes and tints a flat placement preview stretched between two drag points, and reports whether
 * that footprint may be placed. Set builds a min/max box from the points, moves and scales the
 * transform over it, and swaps the plane's shared material between the valid and invalid ones.
 * Show and Hide only toggle the renderer.
 */
using UnityEngine;

public class LevelEditorRoomPlacer : MonoBehaviour
{
    public Renderer planeRenderer;
    public Material invalidMaterial;
    public Material validMaterial;

    // These are the bounds of the outer walls
    [System.NonSerialized]
    public Vector3 min;
    [System.NonSerialized]
    public Vector3 max;

    void Start()
    {
        Valid();
    }

    public void Valid()
    {
        planeRenderer.sharedMaterial = validMaterial;
    }

    public void Invalid()
    {
        planeRenderer.sharedMaterial = invalidMaterial;
    }

    public bool Set(Vector3 start, Vector3 end, bool creating = true, bool isPlatform = false)
    {
        bool retVal = false;

        min = new Vector3(Mathf.Min(start.x, end.x), start.y, Mathf.Min(start.z, end.z));
        // The box always rises 4 units above start.y and end.y is ignored; e.g. start (3,0,5) and
        // end (1,0,9) give min (1,0,5) and max (3,4,9).
        max = new Vector3(Mathf.Max(start.x, end.x), start.y + 4, Mathf.Max(start.z, end.z));

        bool invalid = false;
        // Either side under 1 unit (0.25 for platforms) is rejected; the example above is 2 by 4,
        // so it passes.
        if ((max.x - min.x < (isPlatform ? 0.25f : 1)) || (max.z - min.z < (isPlatform ? 0.25f : 1)))
        {
            if (creating)
                LevelEditorUI.WarningText(isPlatform ? "Platform must be created larger" : "Room must be created larger");
            invalid = true;
        }

        transform.position = min;
        transform.localScale = new Vector3(max.x - min.x, 1, max.z - min.z);

        // Platforms skip the room-intersection test, and a size failure suppresses the
        // intersection warning so only one warning shows.
        if (invalid || (!isPlatform && LevelEditor.Instance.DoesBoxIntersectARoom(min, max, true)))
        {
            if (!invalid)
                LevelEditorUI.WarningText("Room cannot intersect another room");
            Invalid();
        }
        else
        {
            Valid();
            retVal = true;
        }

        return retVal;
    }

    public void Show()
    {
        planeRenderer.enabled = true;
    }

    public void Hide()
    {
        planeRenderer.enabled = false;
    }
}
