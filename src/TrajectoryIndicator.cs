/*
 * One marker on a ProjectileTrajectory arc. It advances its curve time by speed each second,
 * places itself on the path and faces a point lookAheadTime further along. It destroys itself once
 * past showLineForSecs. SetTrajectory must be called before its first Update because the
 * trajectory is read every frame.
 */
using UnityEngine;

public class TrajectoryIndicator : MonoBehaviour
{
    public float speed;
    public float tPosition;
    public float lookAheadTime = 0.5f;
    /// <summary>
    /// Starts true because renderers are on when spawned; the flag makes sure renderers are only
    /// toggled when the state changes.
    /// </summary>
    bool showing = true;
    Renderer[] renderers = new Renderer[0];
    ProjectileTrajectory projectileTrajectory;
    Transform thisTransform;

    private void Awake()
    {
        thisTransform = transform;
        renderers = GetComponentsInChildren<Renderer>();
    }

    void Update()
    {
        tPosition += Time.deltaTime * speed;

        if(tPosition > projectileTrajectory.showLineForSecs)
        {
            // The trajectory's LateUpdate removes the destroyed entry from its list and adds new
            // ones at the far end.
            Destroy(gameObject);
            return;
        }

        thisTransform.position = projectileTrajectory.GetPositionAtTime(tPosition);
        // Looking at a point slightly ahead tilts the marker to follow the curve as it drops.
        thisTransform.LookAt(projectileTrajectory.GetPositionAtTime(tPosition + lookAheadTime));

        // Markers with a negative curve time stay hidden until they reach the start of the path.
        if(!showing && tPosition >= 0f)
        {
            showing = true;
            for(int i = 0; i < renderers.Length; i++)
            {
                renderers[i].enabled = true;
            }
        }
        else if(showing && tPosition < 0f)
        {
            showing = false;
            for(int i = 0; i < renderers.Length; i++)
            {
                renderers[i].enabled = false;
            }
        }
    }

    public void SetTrajectory(ProjectileTrajectory projTraj, float tPos)
    {
        projectileTrajectory = projTraj;
        tPosition = tPos;
    }

    public void SetSpeed(float speed)
    {
        this.speed = speed;
    }

    public void SetWeapon(Weapon weapon)
    {
    }
}
