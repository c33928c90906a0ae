/*
 * Destroys its GameObject after a random wait between minLifetime and maxLifetime seconds; with
 * equal bounds the wait is exact.
 */
using UnityEngine;
using System.Collections;

public class DestroySelf : MonoBehaviour
{
    public float minLifetime = 1;
    public float maxLifetime = 1;

	IEnumerator Start ()
    {
        yield return new WaitForSeconds(Random.Range(minLifetime, maxLifetime));
        Destroy(gameObject);
	}
}
