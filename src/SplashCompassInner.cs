/*
 * Jitters an object around its z axis, picking a new random angle every 0.1 to 0.3 seconds and
 * easing from the old angle toward it.
 */
using UnityEngine;

public class SplashCompassInner : MonoBehaviour
{
    private float t;

    private float tRec = 1f;

    private Vector3 r = default(Vector3);

    private Vector3 rO = default(Vector3);

    private void Update()
    {
        this.t -= Time.deltaTime;
        if (this.t <= 0f)
        {
            this.t = Random.Range(0.1f, 0.3f);
            this.tRec = 1f / this.t;
            this.rO.z = this.r.z;
            this.r.z = Random.Range(-10f, 10f);
        }
        // t * tRec falls from 1 to 0, so the rotation slides from rO, the old angle, to r, the new
        // one.
        base.transform.localRotation = Quaternion.Euler(Vector3.Slerp(this.r, this.rO, this.t * this.tRec));
    }
}
