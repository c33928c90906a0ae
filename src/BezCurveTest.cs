/*
 * Draws editor gizmos for a cubic Bézier curve set by four Transforms: first the control polygon,
 * then 31 samples along the curve, each with its tangent, second-derivative, normal and binormal
 * marked. Each sample is joined to the one kept from the previous iteration, giving a polyline of
 * the curve and two rails offset to either side along the normal.
 */
using UnityEngine;

public class BezCurveTest : MonoBehaviour {
    public Transform start;
    public Transform end;
    public Transform cp1;
    public Transform cp2;

    void OnDrawGizmos() {
        Vector3 p0 = start.position;
        Vector3 p1 = cp1.position;
        Vector3 p2 = cp2.position;
        Vector3 p3 = end.position;

        Gizmos.color = new Color(0.0f, 0.2f, 0.9f, 0.4f);
        // Blue lines join each endpoint to its own control point; the red line joins the two
        // control points.
        Gizmos.DrawLine(start.position, cp1.position);
        Gizmos.DrawLine(cp2.position, end.position);
        Gizmos.color = new Color(1.0f, 0.2f, 0.2f, 0.4f);
        Gizmos.DrawLine(cp1.position, cp2.position);

        // These are seeded with the start point, but nothing is drawn from them until i > 0, so
        // the first sample only records positions.
        Vector3 oldPos = start.position;
        Vector3 oldNormOffset = start.position;
        Vector3 oldNormNegOffset = start.position;

        float NormalSize = 0.1f;

        int NormalStep = 30;

        for(int i = 0; i <= NormalStep; i++) {
            // t steps by 1/30, e.g. i = 15 gives t = 0.5, where the weights for p0..p3 are 0.125,
            // 0.375, 0.375 and 0.125.
            float t = (float) i / (float) NormalStep;

            Vector3 point = (Mathf.Pow(1 - t, 3) * p0) + (3 * Mathf.Pow(1 - t, 2) * t * p1) + (3 * (1 - t) * Mathf.Pow(t, 2) * p2) + (Mathf.Pow(t, 3) * p3);

            //What are the first and secomds derivatives of a bezier cubic for flick's sake
            Vector3 tangent = ((3 * Mathf.Pow(1 - t, 2)) * (p1 - p0)) + ((6 * (1 - t) * t) * (p2 - p1)) + ((3 * Mathf.Pow(t, 2)) * (p3 - p2));
            Vector3 secondTangent = (6 * (1 - t) * (p2 - 2 * p1 + p0)) + (6 * t * (p3 - 2 * p2 + p1));

            tangent.Normalize();
            secondTangent.Normalize();

            Gizmos.color = Color.red;
            Gizmos.DrawLine(point, point + tangent * NormalSize);

            Gizmos.color = Color.yellow;
            Gizmos.DrawLine(point, point + secondTangent * NormalSize);

            //To get Binormal we ortho normalize the two tangents.
            Gizmos.color = Color.blue;
            // OrthoNormalize keeps the tangent's direction and turns secondTangent into the unit
            // vector perpendicular to it in their shared plane.
            Vector3.OrthoNormalize(ref tangent, ref secondTangent);
            Gizmos.DrawLine(point, point + secondTangent * NormalSize);


            Gizmos.color = Color.green;
            Vector3 cross = Vector3.Cross(tangent, secondTangent);
            Gizmos.DrawLine(point, point + cross * NormalSize);

            Gizmos.color = Color.white;

            // Rail points sit 0.2 units, twice NormalSize, either side of the curve along that
            // perpendicular.
            Vector3 normOffset = point + secondTangent * NormalSize * 2;
            Vector3 negNormOffset = point - secondTangent * NormalSize * 2;

            if(i > 0) {
                Gizmos.DrawLine(oldPos, point);
                Gizmos.color = new Color(0.5f, 0.5f, 0.5f, 1);
                Gizmos.DrawLine(oldNormOffset, normOffset);
                Gizmos.DrawLine(oldNormNegOffset, negNormOffset);
            }

            oldPos = point;
            oldNormOffset = normOffset;
            oldNormNegOffset = negNormOffset;
        }

    }

}
