/*
 * Plays a blood-spurt sound, and may spawn a random prefab, at a fixed interval for as long as the
 * attached particle system keeps emitting; OnEnable caches the sound and particle system that the
 * Start coroutine then uses.
 */
using System.Collections;
using UnityEngine;

public class BloodSpurtSound : MonoBehaviour
{
    private const string BloodSpurtSoundName = "BloodSpurt"; 
    public AudioClip[] sounds;
    public GameObject[] createOnSpurtRandom;
    public float burstFrequency = 1f;
    public float volume = 0.3f;
    public bool disableMotionVectors = true;
    private SoundLibrary.Sound sound;
    private ParticleSystem thisParticleSystem;

    private void OnEnable()
    {
        sound = SoundLibrary.GetSound(BloodSpurtSoundName);
        thisParticleSystem = GetComponent<ParticleSystem>();
        if(disableMotionVectors)
            GetComponent<ParticleSystemRenderer>().motionVectors = false;
    }

    /// <summary>
    /// Waits one frame, then repeats until emission is switched off; if emission is already off,
    /// nothing plays at all.
    /// </summary>
    IEnumerator Start()
    {
        yield return null;
        ParticleSystem.EmissionModule em = thisParticleSystem.emission;
        while (em.enabled)
        {
            JALVIRIOSoundManager.PlayOneShot(sound, transform.position, null, volume: volume);
            if(createOnSpurtRandom.Length > 0)
                Instantiate(createOnSpurtRandom[Random.Range(0,createOnSpurtRandom.Length)], transform.position + (transform.forward * Random.Range(0.1f,0.2f)), transform.rotation);
            yield return new WaitForSeconds(burstFrequency);
        }
    }
}
