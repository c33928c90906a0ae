/*
 * Slides a gate between an open and a closed position, both fixed as offsets from where it sits at
 * Awake. A NavmeshCut on the same object tells pathfinding that the gate blocks. Open and Close
 * start coroutines that play a sound, wait the delay, then move the gate along an animation curve
 * over the set length. SnapOpen and SnapClosed jump straight to the end state. Opening switches
 * the cut off only after the motion ends, while closing switches it on before the motion starts,
 * so agents never route through a gate that is not fully open.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Pathfinding;

public class ArenaGate : MonoBehaviour
{
    public Vector3 openPositionOffset;
    public Vector3 closedPositionOffset;

    public bool startClosed = true;
    public float openDelay = 1.0f;
    public float openLength = 5.0f;
    public AnimationCurve openCurve = AnimationCurve.Linear(0.0f, 0.0f, 1.0f, 1.0f);
    public float closeDelay = 1.0f;
    public float closeLength = 5.0f;
    public AnimationCurve closeCurve = AnimationCurve.Linear(0.0f, 0.0f, 1.0f, 1.0f);

    public string openSound;
    public string closeSound;

    private Vector3 openPosition;
    private Vector3 closedPosition;

    NavmeshCut navmeshCut;

    void Awake()
    {
        // A NavmeshCut is required on this object, because the Snap methods and both routines
        // toggle it.
        navmeshCut = GetComponent<NavmeshCut>();

        // Both targets are computed once here, so moving the gate's transform later does not shift
        // them.
        openPosition = transform.position + openPositionOffset;
        closedPosition = transform.position + closedPositionOffset;

        if (startClosed)
        {
            // Snapping on Awake also puts the navmesh cut in the matching state from the first
            // frame.
            SnapClosed();
        }
        else
        {
            SnapOpen();
        }
    }

    [ContextMenu("Open")]
    public void Open()
    {
        StartCoroutine(OpenRoutine());
    }

    [ContextMenu("Close")]
    public void Close()
    {
        StartCoroutine(CloseRoutine());
    }

    public void SnapOpen()
    {
        transform.position = openPosition;
        navmeshCut.enabled = false;
    }

    public void SnapClosed()
    {
        transform.position = closedPosition;
        navmeshCut.enabled = true;
    }

    IEnumerator OpenRoutine()
    {
        // Both the open and the close sound play at closedPosition.
        JALVIRIOSoundManager.PlayOneShot(openSound, closedPosition);

        // Counts the delay down in real frame time; a delay of 0 or less skips the wait entirely.
        float t = openDelay;
        while (t > 0.0f)
        {
            t -= Time.deltaTime;
            yield return null;
        }

        // Progress t runs from 0 to 1 at 1/openLength per second, e.g. openLength 5 at 60 fps adds
        // about 0.0033 a frame and finishes in 5 seconds.
        float openSpeed = 1.0f / openLength;
        t = 0.0f;

        while (t < 1.0f)
        {
            t += Time.deltaTime * openSpeed;
            // Clamping makes the last frame evaluate the curve exactly at 1, so the gate ends on
            // its target.
            if (t > 1.0f) t = 1.0f;

            // LerpUnclamped lets curve values outside 0 to 1 overshoot past either end position.
            transform.position = Vector3.LerpUnclamped(closedPosition, openPosition, openCurve.Evaluate(t));

            yield return null;
        }

        // The cut is released only once the gate is fully open.
        navmeshCut.enabled = false;
    }

    IEnumerator CloseRoutine()
    {
        JALVIRIOSoundManager.PlayOneShot(closeSound, closedPosition);

        float t = closeDelay;
        while (t > 0.0f)
        {
            t -= Time.deltaTime;
            yield return null;
        }

        // The cut blocks pathing as soon as closing motion begins, the reverse of the order used
        // when opening.
        navmeshCut.enabled = true;

        float closeSpeed = 1.0f / closeLength;
        t = 0.0f;

        while (t < 1.0f)
        {
            t += Time.deltaTime * closeSpeed;
            if (t > 1.0f) t = 1.0f;

            transform.position = Vector3.LerpUnclamped(openPosition, closedPosition, closeCurve.Evaluate(t));

            yield return null;
        }
    }
}
