/*
 * Waits for the plug to be pulled, then drains the water. Once the plug has moved more than 0.1
 * units from where it was at enable, or is gone, it plays the drain sound once. It then sinks this
 * object 0.5 units over five seconds and destroys it.
 */
using UnityEngine;

public class ToiletSinkWater : MonoBehaviour {

    const float plugMinDistance = 0.1f;
    const float plugMinDistanceSqr = plugMinDistance * plugMinDistance;
    public Transform plug;
    public string sinkDrainSound;
    
    Vector3 plugPosition;
    Vector3 position;
    Vector3 positionTarget;
    bool draining = false;
    float t = 0.0f;
    
    float speed = 0.2f;
    
    void OnEnable ()
    {
        position = transform.position;
        positionTarget = position;
        positionTarget.y -= 0.5f;
        if(plug)
        {
            plugPosition = plug.position;
        }
    }

    void Update () {
        if (draining) {
            t += Time.deltaTime * speed;
            if(t >= 1.0f) {
                transform.position = positionTarget;
                Destroy(gameObject);
            } else {
                // t rises 0.2 per second and the ease is t * t, e.g. after 2.5 s t = 0.5 and the
                // water has dropped 0.125.
                transform.position = Vector3.Lerp(position, positionTarget, t * t);
            }
        } else if(!plug || Vector3.SqrMagnitude(plug.position - plugPosition) > plugMinDistanceSqr) {
            draining = true;
            JALVIRIOSoundManager.PlayOneShot (sinkDrainSound, transform.position, JALVIRIOSoundManager.SoundType.Effect);
        }
    }
}
