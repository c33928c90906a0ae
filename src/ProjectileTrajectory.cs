/*
 * Draws an aiming arc as a stream of indicator objects moving along a fixed ballistic path. The
 * path starts at this transform and leaves along its forward direction at speed 20 with no upward
 * angle, falling under gravity. Indicators are kept in order by their curve time: a new one at
 * time 0 goes in front every indicatorSpacing seconds. Each frame, LateUpdate drops destroyed
 * indicators and tops up the far end of the line up to showLineForSecs. With spacing 0.4 and speed
 * 0.1, indicators are 0.04 curve seconds apart, so a 10-second line holds about 250 of them.
 */
using UnityEngine;
using System.Collections.Generic;

public class ProjectileTrajectory : MonoBehaviour
{
	public GameObject trajectoryIndicatorGraphics;
    public float showLineForSecs = 10f;
    public int lineSegments = 100;
    public float indicatorSpeed = 0.1f;
    public float indicatorSpacing = 0.4f;
    /// <summary>
    /// Counts down to the next spawn at the start of the line; it starts at indicatorSpacing so
    /// Start's full line is not followed straight away by an extra one.
    /// </summary>
    private float timeSinceIndicatorSpawned;
    /// <summary>
    /// Set every Update so LateUpdate cleans up and extends the line once per frame.
    /// </summary>
    private bool rebuildLineThisFrame;

    /// <summary>
    /// Ordered by tPosition, with the newest at index 0 and the one furthest along the curve last.
    /// </summary>
    List<TrajectoryIndicator> trajectoryIndicators = new List<TrajectoryIndicator>();
    
    void Start()
    {
        timeSinceIndicatorSpawned = indicatorSpacing;
        CreateFullIndicatorLine();
    }

    private void Update()
    {
        rebuildLineThisFrame = true;

        timeSinceIndicatorSpawned -= Time.deltaTime;
        if(timeSinceIndicatorSpawned <= 0f)
        {
            timeSinceIndicatorSpawned = indicatorSpacing;
            // Indicators move indicatorSpeed curve seconds per real second, so in 0.4 seconds at
            // speed 0.1 they cover 0.04, exactly the spawn gap, which keeps the line evenly
            // spaced.
            CreateIndicatorGraphic(0);
        }
    }

    private void LateUpdate()
    {
        if(rebuildLineThisFrame)
        {
            rebuildLineThisFrame = false;
            for(int i = trajectoryIndicators.Count - 1; i >= 0; i--)
            {
                // Indicators destroy themselves at the end of the curve, and Unity's null test
                // finds them so they can be removed.
                if(trajectoryIndicators[i] == null)
                {
                    trajectoryIndicators.RemoveAt(i);
                }
            }
            CreateFullIndicatorLine();
        }
    }

    void CreateIndicatorGraphic(float tPos)
    {
		GameObject indicatorGraphic = (GameObject)Instantiate(trajectoryIndicatorGraphics, transform.position, Quaternion.identity);
        TrajectoryIndicator trajectoryIndicator = indicatorGraphic.GetComponent<TrajectoryIndicator>();
        trajectoryIndicator.SetTrajectory(this, tPos);
        trajectoryIndicator.SetSpeed(indicatorSpeed);
        // Only the spawn at the line's start uses time 0; the extension loop adds later times, so
        // appending keeps the list in order.
        if(tPos == 0f)
        {
            trajectoryIndicators.Insert(0, trajectoryIndicator);
        }
        else
        {
            trajectoryIndicators.Add(trajectoryIndicator);
        }
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.red;
        // With showLineForSecs 10 and 100 segments each segment covers 0.1 seconds of the path.
        float ts = showLineForSecs / Mathf.Min(lineSegments, 1000);
        Vector3 curPos = GetPositionAtTime(0);
        for(int i = 0; i < lineSegments; i++)
        {
            Vector3 newPos = GetPositionAtTime((i + 1) * ts);
            Gizmos.DrawLine(curPos, newPos);
            curPos = newPos;
        }
    }

    public Vector2 GetDisplacementAtTime(float time)
    {
        float initialSpeed = 20f;
        float initialAngle = 0f;

        float velocityX = initialSpeed * Mathf.Cos(initialAngle);
        float velocityY = initialSpeed * Mathf.Sin(initialAngle);

        float displacementX = velocityX * time;
        // At t = 1 with gravity -9.81 this gives x = 20 and y = -4.905, because the fixed angle of
        // 0 gives no upward speed.
        float displacementY = velocityY * time - 0.5f * Mathf.Abs(Physics.gravity.y) * (time * time);

        return new Vector2(displacementX, displacementY);
    }

    public Vector3 GetPositionAtTime(float time)
    {
        var displacement = GetDisplacementAtTime(time);

        // Forward travel follows the transform's forward axis, while the drop is always along
        // world up.
        return transform.position + transform.forward * displacement.x + Vector3.up * displacement.y;
    }

    public float GetTimeToReachGround()
    {
        float initialSpeed = 20f;
        float initialAngle = 0f;

        float velocityY = initialSpeed * Mathf.Sin(initialAngle);
        // With the fixed angle of 0 the vertical speed is 0, so this returns 0.
        return 2 * velocityY / Mathf.Abs(Physics.gravity.y);
    }

    public void CreateFullIndicatorLine()
    {
        float curTs = 0;
        if(trajectoryIndicators.Count > 0)
        {
            // The line continues one gap past the last indicator, so only the missing tail is
            // added.
            curTs = trajectoryIndicators[trajectoryIndicators.Count - 1].tPosition;
            curTs += indicatorSpacing * indicatorSpeed;
        }
        while(curTs < showLineForSecs)
        {
            CreateIndicatorGraphic(curTs);
            curTs += indicatorSpacing * indicatorSpeed;
        }
    }
}
