/*
 * After a random wait between minLifetime and maxLifetime, stops new particles from being emitted
 * so existing ones can fade. It then destroys the object after thenDestroyAfter seconds.
 */
using UnityEngine;
using System.Collections;

public class StopParticleEmission : MonoBehaviour
{
    public float minLifetime = 1;
    public float maxLifetime = 1;
    public float thenDestroyAfter = 5;

	IEnumerator Start ()
    {
        yield return new WaitForSeconds(Random.Range(minLifetime, maxLifetime));
        ParticleSystem particleSystem = GetComponent<ParticleSystem>();
        if(particleSystem)
        {
            var em = particleSystem.emission;
            // Only emission is turned off, so particles already alive finish their lifetimes.
            em.enabled = false;
        }

        // A value of 0 or less keeps the object alive after emission stops.
        if(thenDestroyAfter > 0)
        {
            yield return new WaitForSeconds(thenDestroyAfter);
            Destroy(gameObject);
        }
	}
}
