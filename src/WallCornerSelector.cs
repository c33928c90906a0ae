/*
 * Shows the selection handle of a wall corner as three boxes: one at the corner, one at the given
 * height above it, and a middle box at half height. SetBoxes places them and restores the
 * unselected materials. Highlighted swaps the top, bottom and middle materials together, and Hide
 * and Show toggle all three renderers and record the state in shown.
 */
using UnityEngine;
using static UGCLevel;

public class WallCornerSelector : MonoBehaviour
{
    public Renderer bottomBox;
    public Renderer middleBox;
    public Renderer topBox;
    public Material unselectedMaterialTopBottom;
    public Material unselectedMaterialMiddle;
    public Material selectedMaterialTopBottom;
    public Material selectedMaterialMiddle;

    /// <summary>
    /// Only y changes here. SetBoxes sets it to the full height, unlike the 60% used by the other
    /// wall selectors, and x and z stay 0.2.
    /// </summary>
    Vector3 middleBoxScale = new Vector3(0.2f, 0.5f, 0.2f);

    public bool shown = true;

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
    public void SetBoxes(Vector3 position, float height)
    {
        transform.position = position;
        bottomBox.transform.position = position;
        topBox.transform.position = position + JALVIRIOMath.Vector3Up * height;
        middleBox.transform.position = position + JALVIRIOMath.Vector3Up * height * 0.5f;
        middleBoxScale.y = height;
        middleBox.transform.localScale = middleBoxScale;

        Highlighted(false);
    }

    public void Highlighted(bool highlighted)
    {
        if (highlighted)
        {
            topBox.sharedMaterial = bottomBox.sharedMaterial = selectedMaterialTopBottom;
            middleBox.sharedMaterial = selectedMaterialMiddle;
        }
        else
        {
            topBox.sharedMaterial = bottomBox.sharedMaterial = unselectedMaterialTopBottom;
            middleBox.sharedMaterial = unselectedMaterialMiddle;
        }
    }
}
