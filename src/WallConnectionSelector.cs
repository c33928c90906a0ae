/*
 * Shows a single stretched box as the selection handle of a wall connection. SetBoxes places the
 * box at half height and scales it to the given width in x and 60% of the height in y, then
 * unhighlights it. Highlighted swaps its shared material, and Hide and Show toggle its renderer
 * and the shown flag.
 */
using UnityEngine;
using static UGCLevel;

public class WallConnectionSelector : MonoBehaviour
{
    public Renderer middleBox;
    public Material unselectedMaterialMiddle;
    public Material selectedMaterialMiddle;

    /// <summary>
    /// Reused scale whose z stays 0.2; x and y are overwritten on every SetBoxes call.
    /// </summary>
    Vector3 middleBoxScale = new Vector3(0.2f, 0.5f, 0.2f);

    public bool shown = true;

    public UGCVector2 position2D = new UGCVector2();

    public void Hide()
    {
        shown = false;
        middleBox.enabled = false;
    }
    public void Show()
    {
        shown = true;
        middleBox.enabled = true;
    }

    public void SetBoxes(UGCVector2 position2DRelative, Vector3 position, float width, float height)
    {
        position2D = position2DRelative;
        transform.position = position;

        middleBox.transform.position = position + JALVIRIOMath.Vector3Up * height * 0.5f;
        middleBoxScale.x = width;
        middleBoxScale.y = height * 0.6f;
        middleBox.transform.localScale = middleBoxScale;

        Highlighted(false);
    }

    public void Highlighted(bool highlighted)
    {
        if (highlighted)
        {
            middleBox.sharedMaterial = selectedMaterialMiddle;
        }
        else
        {
            middleBox.sharedMaterial = unselectedMaterialMiddle;
        }
    }
}
