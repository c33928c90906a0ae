/*
 * Watches a set of transforms and starts a fight when any of them is moved. OnEnable records their
 * start positions; the Start coroutine then polls about every 0.1 seconds. Once any watched
 * transform has moved more than minDistance along any single axis, it makes the listed enemies
 * target the player first, optionally starts global combat, fires the listed trigger zones and
 * disables itself. Polling also stops early if everyoneGetsAngry is set and combat has already
 * started.
 */
using UnityEngine;
using System.Collections;

public class TransformMoveCombatTrigger : MonoBehaviour
{
    public bool everyoneGetsAngry = true;

    public Transform[] watchTransforms;
    private Vector3[] originalPositions;

    public EnemyTriggerZone[] activateTriggerZones;
    public Enemy[] enemiesAttackPlayer;

    /// <summary>
    /// Checked per axis, not as a distance: moving 0.15 on x and 0.15 on z travels about 0.21 but
    /// does not trigger.
    /// </summary>
    public float minDistance = 0.2f;

    void OnEnable()
    {
        int numTransforms = watchTransforms.Length;

        // create an array
        originalPositions = new Vector3[watchTransforms.Length];

        // Positions are recorded on every enable, so enabling again resets the baseline.
        for (int i = 0; i < numTransforms; ++i)
        {
            originalPositions[i] = watchTransforms[i].position;
        }
    }

    IEnumerator Start()
    {
        int numTransforms = watchTransforms.Length;

        // Disabling the component ends this loop at its next check; Start runs once per component,
        // so enabling it again does not resume polling.
        while (enabled)
        {
            // don't run anymore if combat has started
            if (everyoneGetsAngry && EntityManager.EveryoneIsAngry)
            {
                break;
            }

            // Counts down by frame time; with 0.03 second frames t goes 0.07, 0.04, 0.01, -0.02,
            // so the check runs after four yields.
            float t = 0.1f;

            while (t > 0.0f)
            {
                t -= Time.deltaTime;
                yield return null;
            }

            for (int i = 0; i < numTransforms; ++i)
            {
                Vector3 pos = new Vector3();
                Transform xform = watchTransforms[i];

                // Destroyed transforms compare as false and are skipped.
                if (xform)
                {
                    pos = xform.position;

                    if (Mathf.Abs(pos.x - originalPositions[i].x) > minDistance
                        || Mathf.Abs(pos.y - originalPositions[i].y) > minDistance
                        || Mathf.Abs(pos.z - originalPositions[i].z) > minDistance)
                    {
                        if (enemiesAttackPlayer != null)
                        {
                            int enemiesAttackPlayerLength = enemiesAttackPlayer.Length;
                            for (int j = 0; j < enemiesAttackPlayerLength; ++j)
                            {
                                enemiesAttackPlayer[j].attackPlayerFirst = true;
                            }
                        }

                        if (everyoneGetsAngry)
                        {
                            EntityManager.StartCombat();
                        }

                        // trigger zones
                        if (activateTriggerZones != null)
                        {
                            int length = activateTriggerZones.Length;
                            for (int j = 0; j < length; ++j)
                            {
                                activateTriggerZones[j].Trigger();
                            }
                        }


                        // Clearing enabled makes the outer loop exit after this break, so the
                        // trigger fires only once.
                        enabled = false;
                        break;
                    }
                }
            }
        }
    }
}
