/*
 * Lays out elements in a grid when run from the editor context menu. Element i goes to column i
 * mod columns, and each column starts at xOffsetLeft plus its index times (column width + gap).
 * Each element stacks below the last by the amount Place returns plus offsetBetweenY. With 2
 * columns, width 10 and gap 10, elements 0, 2 and 4 sit at x 10, and elements 1, 3 and 5 at x 30.
 */
using System.Collections.Generic;
using UnityEngine;

public class FinalMenuLayoutElements : MonoBehaviour 
{
    public List<FinalMenuElement> elements = new List<FinalMenuElement>();
    public float xOffsetLeft = 10f;
    public float yOffsetTop = 10f;
    public float offsetBetweenX = 10f;
    public float offsetBetweenY = 10f;
    public int columns = 1;
    public float desiredColumnWidth = 10f;

    [ContextMenu("Layout")]
    void LayoutElements()
    {
        float yPos = this.yOffsetTop;

        float offsetX = xOffsetLeft;
        float totalY = 0;

        for (int c = 0; c < this.columns; c++)
        {
            offsetX = xOffsetLeft + c * (this.desiredColumnWidth + this.offsetBetweenX);
            yPos = this.yOffsetTop;
            float bottom = 0;
            for (int i = c; i < this.elements.Count; i += this.columns)
            {
                float elementBottom;
                yPos += elements[i].Place(offsetX, yPos, this.desiredColumnWidth, out elementBottom) + this.offsetBetweenY;
                if (bottom < elementBottom)
                    bottom = elementBottom;
            }
            totalY += bottom;
        }


    }
}
