/*
 * Once the linked door's local yaw reads above 50 degrees, grows this object from its OnEnable
 * scale to endScale with an ease-in curve, then removes the component.
 */
using System;
using UnityEngine;

public class BarToiletZone : MonoBehaviour
{
    private void OnEnable()
    {
        this.startScale = base.transform.localScale;
    }

    private void Update()
    {
        if (this.doorOpened)
        {
            this.t += UnityEngine.Time.deltaTime * this.scaleSpeed;
            if (this.t < 1f)
            {
                // Squaring t eases in: at scaleSpeed 0.2 the growth takes 5 seconds, and halfway
                // through the scale is only a quarter of the way along.
                base.transform.localScale = UnityEngine.Vector3.Lerp(this.startScale, this.endScale, this.t * this.t);
                return;
            }
            base.transform.localScale = this.endScale;
            UnityEngine.Object.Destroy(this);
            return;
        }
        else if (Mathf.Abs(this.doorTransform.localRotation.eulerAngles.y) > 50f)
        {
            this.doorOpened = true;
        }
    }

    public UnityEngine.Vector3 endScale;

    public UnityEngine.Transform doorTransform;

    public float scaleSpeed = 0.2f;

    private bool doorOpened;

    private float t;

    private UnityEngine.Vector3 startScale;
}
