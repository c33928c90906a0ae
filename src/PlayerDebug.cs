/*
 * Each LateUpdate draws a screen-centred diagram through GLRendering: a 60-segment reference ring,
 * a yellow curve scaled by SpeedModificationForAngle, and red and blue lines along
 * PlayerMoveVector at full and scaled length; only PlayerMoveVector is read here.
 */
using UnityEngine;

public class PlayerDebug : MonoBehaviour {
    public static Vector3 PlayerForward = Vector3.forward;
    public static Vector3 PlayerMoveVector = Vector3.forward;

    void LateUpdate () {
        DrawRunSpeedCircle(new Vector3(0.5f, 0.5f, 0.1f), 0.1f);
    }

    

    private const float PIRecip = 1f / Mathf.PI;
    void DrawRunSpeedCircle(Vector3 viewportPosition, float radius) {
        Camera cam = GLRendering.DrawCamera;

        float x = radius;
        // Viewport units differ per axis, so y is scaled by aspect ratio to keep the ring round:
        // at 1920x1080 a radius of 0.1 is 192 pixels both ways.
        float y = x * ((float)Screen.width / Screen.height);
        int count = 60;
        float radAmount = 1f / count * Mathf.PI * 2f;

        for (int i = 0; i < count; i++) {
            float angle = i * radAmount;
            float angle2;
            // The last segment ends exactly at angle 0 to close the loop.
            if (i == count - 1) angle2 = 0;
            else angle2 = (i+1) * radAmount;

            float speedAtAngle = SpeedModificationForAngle(angle);
            float speedAtAngle2 = SpeedModificationForAngle(angle2);

            // Sin on x and Cos on y put angle 0 straight up, increasing clockwise; moveAngle below
            // uses Atan2(x, y) in the same convention.
            GLRendering.DrawLine(
                cam.ViewportToWorldPoint(viewportPosition + new Vector3(Mathf.Sin(angle) * x, Mathf.Cos(angle) * y, 0)),
                cam.ViewportToWorldPoint(viewportPosition + new Vector3(Mathf.Sin(angle2) * x, Mathf.Cos(angle2) * y, 0))
            );

            GLRendering.DrawLine(
                cam.ViewportToWorldPoint(viewportPosition + new Vector3(Mathf.Sin(angle) * x * speedAtAngle, Mathf.Cos(angle) * y * speedAtAngle, 0)),
                cam.ViewportToWorldPoint(viewportPosition + new Vector3(Mathf.Sin(angle2) * x * speedAtAngle2, Mathf.Cos(angle2) * y * speedAtAngle2, 0)),
                Color.yellow
            );
        }

        float moveAngle = Mathf.Atan2(PlayerMoveVector.x, PlayerMoveVector.y);
        float moveAngleSpeed = SpeedModificationForAngle(moveAngle);
        GLRendering.DrawLine(
            cam.ViewportToWorldPoint(viewportPosition),
            cam.ViewportToWorldPoint(viewportPosition + new Vector3(Mathf.Sin(moveAngle) * x, Mathf.Cos(moveAngle) * y, 0)),
            Color.red
        );
        GLRendering.DrawLine(
            cam.ViewportToWorldPoint(viewportPosition),
            cam.ViewportToWorldPoint(viewportPosition + new Vector3(Mathf.Sin(moveAngle) * x * moveAngleSpeed, Mathf.Cos(moveAngle) * y * moveAngleSpeed, 0)),
            Color.blue
        );
    }

    private float SpeedModificationForAngle(float angle) {
        if (angle > Mathf.PI) angle = Mathf.PI * 2 - angle;
        // Folding and Abs make the result symmetric: 1 at angle 0, 0.5 at pi, and at pi/2 it is 1
        // - 0.5 * 0.5^1.4, about 0.81.
        return Mathf.LerpUnclamped(1, 0.5f, Mathf.Pow(Mathf.Abs(angle) * PIRecip, 1.4f));
    }
}
