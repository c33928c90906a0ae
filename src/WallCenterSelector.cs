/*
 * Places and colours the selection handle for one wall point: a bottom box at the point, a top box
 * at its height, and a stretched middle box between them. SetBoxes positions and scales the boxes,
 * turns the handle relative to the wall direction, and resets it to the unselected look.
 * Highlighted swaps shared materials, using separate middle materials when isConnection is set.
 * Hide and Show toggle all three renderers and record the state in shown.
 */
using UnityEngine;
using static UGCLevel;

public class WallCenterSelector : MonoBehaviour
{
    public Renderer bottomBox;
    public Renderer middleBox;
    public Renderer topBox;
    public Material unselectedMaterialTopBottom;
    public Material unselectedMaterialMiddle;
    public Material selectedMaterialTopBottom;
    public Material selectedMaterialMiddle;
    public Material unselectedMaterialMiddleConnection;
    public Material selectedMaterialMiddleConnection;
    public bool isConnection;

    /// <summary>
    /// Reused scale: SetBoxes sets x from isConnection and y from the height, while z stays 0.2.
    /// </summary>
    Vector3 middleBoxScale = new Vector3(0.2f, 0.5f, 0.2f);

    public bool shown = true;

    public UGCVector2 position2D = new UGCVector2();

    public void Hide()
    {
        shown = false;
        bottomBox.enabled = false;
        middleBox.enabled = false;
        topBox.enabled = false;
    }
    public void Show()
    {
        shown = true;
        bottomBox.enabled = true;
        middleBox.enabled = true;
        topBox.enabled = true;
    }

    public void SetBoxes(UGCVector2 position2DRelative, Vector3 position, float height, Vector3 rightDir)
    {
        position2D = position2DRelative;
        transform.position = position;
        // Looks along rightDir and then turns 90 degrees about the up axis, so the handle's
        // forward runs across that direction.
        transform.rotation = Quaternion.LookRotation(rightDir);
        transform.Rotate(0, 90, 0);

        bottomBox.transform.position = position;
        topBox.transform.position = position + JALVIRIOMath.Vector3Up * height;
        middleBox.transform.position = position + JALVIRIOMath.Vector3Up * height * 0.5f;
        middleBoxScale.x = isConnection ? 1f : 0.2f;
        // The middle box's y scale is 60% of the wall height, e.g. 0.6 for a height of 1, and it
        // is centred at half height.
        middleBoxScale.y = height * 0.6f;
        middleBox.transform.localScale = middleBoxScale;

        Highlighted(false);
    }

    public void Highlighted(bool highlighted)
    {
        if (highlighted)
        {
            // Assigning sharedMaterial swaps in the shared asset without creating a per-renderer
            // material copy.
            topBox.sharedMaterial = bottomBox.sharedMaterial = selectedMaterialTopBottom;
            middleBox.sharedMaterial = isConnection ? selectedMaterialMiddleConnection : selectedMaterialMiddle;
        }
        else
        {
            topBox.sharedMaterial = bottomBox.sharedMaterial = unselectedMaterialTopBottom;
            middleBox.sharedMaterial = isConnection ? unselectedMaterialMiddleConnection : unselectedMaterialMiddle;
        }
    }
}
