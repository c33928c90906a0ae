/*
 * Drives one AudioSource: it plays library sounds or raw clips, fades and stops them, queues a
 * follow-up sound, and returns itself to the manager's pool after a one-shot. Each frame,
 * LateUpdate follows a target transform, ramps the volume down after Stop until both components
 * are disabled, starts the queued sound once playback ends, and steps any fade. The volume field
 * is a base multiplier: SetSourceVolume writes volume × modifier, and the fades recover the
 * modifier by dividing it back out. The two counters, numPlays and playCount, let coroutines
 * detect that a newer play or a destroy has replaced the one they were started for.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class JALVIRIOSoundSource : MonoBehaviour
{
    /// <summary>
    /// stopSoundT falls by 50 per unscaled second. Stop starts it at 30% of the current volume, so
    /// from full volume, 0.3 reaches zero in about 6 ms.
    /// </summary>
    const float SoundStopSpeed = 50;

    public enum PlayState
    {
        Playing,
        FadeIn,
        FadeOut,
    }

    public JALVIRIOSoundManager.SoundType type = JALVIRIOSoundManager.SoundType.Effect;
    public float volume = 1f;
    public string soundName;
    /// <summary>
    /// Incremented by DestroySound; CheckForDestroy compares it with the value it captured to learn
    /// whether its play was already handed back.
    /// </summary>
    [System.NonSerialized] public int playCount;
    /// <summary>
    /// Incremented by every Play and PlayOnce; DelayFadeIn drops its fade when this changed during
    /// the delay.
    /// </summary>
    int numPlays;
    PlayState playState;
    public bool stopSound = false;
    public Transform followTransform;
    public bool playOnAwake = false;
    public bool randomiseStartPlayPosition = false;
    public AudioSource thisAudioSource;

    /// <summary>
    /// -1 means no library sound is set; Awake resolves soundName into this once.
    /// </summary>
    private int soundIndex = -1;
    public int stoppingSoundCount = -1;

    public float stopSoundT = 1f;

    /// <summary>
    /// Sound queued by PlayNext; LateUpdate starts it once the current clip stops playing.
    /// </summary>
    private SoundLibrary.Sound playNext;
    private float playNextVolume = 1f;
    private bool playNextLoop = false;

    private float targetVolume = 1f;
    private float fadeSpeed = 0.3f;
    /// <summary>
    /// Start offset used by FadeIn; the delayed path clears it once used.
    /// </summary>
    private float startSoundAtTime = 0;

    void Awake()
    {
        thisAudioSource = GetComponent<AudioSource>();

        // The name is resolved once and then cleared, so a later Awake on the same object does not
        // look it up again. A random start position leaves a 0.02 s margin before the end of the
        // clip.
        if (!string.IsNullOrEmpty(soundName))
        {
            soundIndex = SoundLibrary.SoundIndexFromName(soundName);
            soundName = null;

            if (playOnAwake)
            {
                Play();

                if (randomiseStartPlayPosition && thisAudioSource.clip)
                {
                    thisAudioSource.time = Random.Range(0f, thisAudioSource.clip.length - 0.02f);
                }
            }
        }
    }

    protected virtual void OnEnable()
    {
        SetMixer();
    }

    /// <summary>
    /// Needs the manager's Awake to have filled SoundTypeMixers, with an entry for every SoundType.
    /// </summary>
    public void SetMixer()
    {
        thisAudioSource.outputAudioMixerGroup = JALVIRIOSoundManager.SoundTypeMixers[(int)type];
    }

    void LateUpdate()
    {
        if (followTransform)
        {
            transform.position = followTransform.position;
        }

        // The ramp runs on unscaled time, so the time scale does not affect it. At zero both
        // components are disabled, and the source then sits idle in whatever state the pool holds
        // it.
        if (stopSound)
        {
            // Reuse this SoundSource now
            if (stopSoundT <= 0)
            {
                thisAudioSource.enabled = false;
                this.enabled = false;
            }
            else
            {
                stopSoundT -= Time.unscaledDeltaTime * SoundStopSpeed;
                thisAudioSource.volume = Mathf.Clamp01(stopSoundT);
            }
        }

        // Play clears playNext, so the queued sound starts only once.
        if (playNext != null && !thisAudioSource.isPlaying)
        {
            Play(playNext, playNextVolume, playNextLoop);
        }

        if (playState == PlayState.FadeIn)
        {
            // Divides out the base volume to get the current modifier, adds fadeSpeed per second
            // and caps it at the target. For example, volume 0.5 and a source volume of 0.2 give a
            // modifier of 0.4; with dt 0.1 that becomes 0.43, which is written back as 0.215. A
            // base volume of 0 jumps straight to the target.
            float newVolume = (volume > 0 ? thisAudioSource.volume / volume : targetVolume) + fadeSpeed * Time.deltaTime;

            if (newVolume >= targetVolume)
            {
                newVolume = targetVolume;
                playState = PlayState.Playing;
            }

            SetSourceVolume(newVolume);
        }
        else if (playState == PlayState.FadeOut)
        {
            // Once the modifier reaches zero, Stop starts the stop ramp, which then disables the
            // source.
            float newVolume = (volume > 0 ? thisAudioSource.volume / volume : 0f) - fadeSpeed * Time.deltaTime;

            if (newVolume <= 0)
            {
                newVolume = 0;

                Stop();
            }

            SetSourceVolume(newVolume);
        }
    }

    /// <summary>
    /// Stores the offset and, if a clip is already playing, seeks now, clamped to 0.02 s before the
    /// clip ends; playing without a clip would fail here.
    /// </summary>
    public void SetPlayTime(float time)
    {
        startSoundAtTime = time;

        if (thisAudioSource.isPlaying)
        {
            thisAudioSource.time = Mathf.Min(time, thisAudioSource.clip.length - 0.02f);
        }
    }

    /// <summary>
    /// Every Play variant re-enables the source, drops any queued sound, counts the play, applies
    /// the library sound's random clip, pitch and volume, and restarts from time 0.
    /// </summary>
    public void Play()
    {
        UnStop();

        playNext = null;
        numPlays++;
        playState = PlayState.Playing;

        if (soundIndex >= 0)
        {
            SoundLibrary.PrepareSourceForSound(soundIndex, this);
        }

        thisAudioSource.time = 0;
        thisAudioSource.Play();
    }

    public void Play(ulong delay)
    {
        UnStop();

        playNext = null;
        numPlays++;
        playState = PlayState.Playing;

        if (soundIndex >= 0)
        {
            SoundLibrary.PrepareSourceForSound(soundIndex, this);
        }

        thisAudioSource.time = 0;
        thisAudioSource.Play(delay);
    }

    /// <summary>
    /// The requested volume is multiplied by the sound's own volume, so 0.5 on a sound with volume
    /// 0.8 gives a modifier of 0.4.
    /// </summary>
    public void Play(float volume)
    {
        UnStop();

        playNext = null;
        numPlays++;
        playState = PlayState.Playing;
        var sound = SoundLibrary.GetSound(soundIndex);

        if (soundIndex >= 0)
        {
            SoundLibrary.PrepareSourceForSound(sound, this);
        }

        SetSourceVolume(volume * sound.volume);
        thisAudioSource.time = 0;
        thisAudioSource.Play();
    }

    /// <summary>
    /// A null sound falls back to soundIndex; the volume is the requested one multiplied by
    /// whichever sound's volume applies.
    /// </summary>
    public void Play(SoundLibrary.Sound sound, float volume, bool loop)
    {
        UnStop();

        playNext = null;
        numPlays++;
        playState = PlayState.Playing;

        if (sound != null)
        {
            SoundLibrary.PrepareSourceForSound(sound, this);
        }
        else if (soundIndex >= 0)
        {
            SoundLibrary.PrepareSourceForSound(soundIndex, this);
        }

        SetSourceVolume(SoundVolume(sound) * volume);
        thisAudioSource.dopplerLevel = 0.2f;
        thisAudioSource.loop = loop;
        thisAudioSource.time = 0;
        thisAudioSource.Play();
    }

    /// <summary>
    /// Only one sound can be queued, so a second call while playing replaces the first.
    /// </summary>
    public void PlayNext(SoundLibrary.Sound sound, float volume, bool loop)
    {
        if (thisAudioSource.clip != null && thisAudioSource.isPlaying)
        {
            playNext = sound;
            playNextVolume = volume;
            playNextLoop = loop;
        }
        else
        {
            Play(sound, volume, loop);
        }
    }

    /// <summary>
    /// Starts at startVolume and ramps the modifier to endVolume × the sound's volume at fadeSpeed
    /// per second, so 0 to 1 at 0.3 takes about 3.3 s. A positive delay hands the work to
    /// DelayFadeIn.
    /// </summary>
    public void FadeIn(SoundLibrary.Sound sound, float delay, float startVolume, float endVolume, bool loop, float fadeSpeed = 0.3f)
    {
        if (delay <= 0)
        {
            Play(sound, startVolume, loop);

            if (startSoundAtTime > 0)
            {
                SetPlayTime(startSoundAtTime);
            }

            playState = PlayState.FadeIn;
            targetVolume = endVolume * SoundVolume(sound);
            this.fadeSpeed = fadeSpeed;
        }
        else
        {
            StartCoroutine(DelayFadeIn(sound, delay, startVolume, endVolume, loop, fadeSpeed));
        }
    }

    public void FadeOut(float fadeSpeed = 0.3f)
    {
        playState = PlayState.FadeOut;
        targetVolume = 0;
        this.fadeSpeed = fadeSpeed;
    }

    /// <summary>
    /// Counts the delay down in scaled time, then calls FadeIn with the leftover delay, which is
    /// zero or less, so it plays at once. It does nothing if another play started meanwhile.
    /// </summary>
    IEnumerator DelayFadeIn(SoundLibrary.Sound sound, float delay, float startVolume, float endVolume, bool loop, float fadeSpeed)
    {
        int expectedPlayCount = numPlays;

        while (delay > 0)
        {
            delay -= Time.deltaTime;

            yield return null;
        }

        if (expectedPlayCount == numPlays)
        {
            FadeIn(sound, delay, startVolume, endVolume, loop, fadeSpeed);
            startSoundAtTime = 0;
        }
    }

    public void Pause()
    {
        thisAudioSource.Pause();
    }

    void UnStop()
    {
        thisAudioSource.enabled = true;
        this.enabled = true;

        stopSound = false;
    }

    /// <summary>
    /// Records the current playCount, cuts the volume to 30%, and starts the LateUpdate ramp from
    /// there.
    /// </summary>
    public void Stop()
    {
        stoppingSoundCount = playCount;

        thisAudioSource.volume *= 0.3f;
        stopSoundT = thisAudioSource.volume;
        stopSound = true;
    }

    public bool IsPlaying
    {
        get
        {
            if (!thisAudioSource)
            {
                thisAudioSource = GetComponent<AudioSource>();
            }

            return thisAudioSource.isPlaying;
        }
    }

    public void PlayOnce(SoundLibrary.Sound sound = null)
    {
        UnStop();

        playNext = null;

        PlayOnce(1f, null, sound);
    }

    /// <summary>
    /// followTransform is tracked by LateUpdate, not by parenting. CheckForDestroy starts only when
    /// a clip was actually assigned.
    /// </summary>
    public void PlayOnce(float volume, Transform parentTo, SoundLibrary.Sound sound = null)
    {
        UnStop();

        playNext = null;
        numPlays++;
        playState = PlayState.Playing;

        if (sound != null)
        {
            SoundLibrary.PrepareSourceForSound(sound, this);
        }
        else if (soundIndex >= 0)
        {
            SoundLibrary.PrepareSourceForSound(soundIndex, this);
        }

        SetSourceVolume(SoundVolume(sound) * volume);
        thisAudioSource.dopplerLevel = 0.2f;
        thisAudioSource.loop = false;
        followTransform = parentTo;

        if (thisAudioSource.clip != null)
        {
            thisAudioSource.time = 0;
            thisAudioSource.Play();

            StartCoroutine(CheckForDestroy());
        }
    }

    public void PlayOnce(AudioClip clip = null)
    {
        UnStop();

        playNext = null;

        PlayOnce(1f, null, clip);
    }

    /// <summary>
    /// With no clip given, a random clip from soundIndex is used; the volume is not scaled by any
    /// library volume.
    /// </summary>
    public void PlayOnce(float volume, Transform parentTo, AudioClip clip = null)
    {
        UnStop();

        playNext = null;
        numPlays++;
        playState = PlayState.Playing;

        if (clip != null)
        {
            thisAudioSource.clip = clip;
        }
        else
        {
            thisAudioSource.clip = SoundLibrary.GetClip(soundIndex);
        }

        SetSourceVolume(volume);
        thisAudioSource.dopplerLevel = 0.2f;
        thisAudioSource.loop = false;
        followTransform = parentTo;

        if (thisAudioSource.clip != null)
        {
            thisAudioSource.time = 0;
            thisAudioSource.Play();

            StartCoroutine(CheckForDestroy());
        }
    }

    // The given sound's volume, or with none given the volume of the sound index it falls back to
    float SoundVolume(SoundLibrary.Sound sound)
    {
        return sound != null ? sound.volume : (soundIndex >= 0 ? SoundLibrary.GetSound(soundIndex).volume : 1f);
    }

    /// <summary>
    /// The AudioSource volume ends up as base volume × modifier. The component is fetched if Awake
    /// has not run yet.
    /// </summary>
    public void SetSourceVolume(float modifiedVolume)
    {
        if (!thisAudioSource)
        {
            thisAudioSource = GetComponent<AudioSource>();
        }

        thisAudioSource.volume = volume * modifiedVolume;
    }

    /// <summary>
    /// Incrementing playCount makes any pending CheckForDestroy for this play exit. A playing clip
    /// gets the stop ramp. The source always goes back to the pool; the result is true when nothing
    /// was playing, so the caller can disable it right away.
    /// </summary>
    public bool DestroySound()
    {
        playCount++;

        bool soundClipWasNotPlaying = false;
        if (thisAudioSource.isPlaying)
        {
            //reuse this soundSource now
            Stop();
        }
        else
        {
            soundClipWasNotPlaying = true;
        }

        JALVIRIOSoundManager.PushAudioSourceToCache(this);

        return soundClipWasNotPlaying;
    }

    /// <summary>
    /// Waits the clip length plus 1 s of scaled time, leaving early if playCount changes. It then
    /// hands the source back, disabling it at once only when it was already silent; otherwise the
    /// stop ramp disables it.
    /// </summary>
    IEnumerator CheckForDestroy()
    {
        int wasPlayCount = playCount;
        float t = thisAudioSource.clip.length + 1f;

        while(t > 0)
        {
            if (wasPlayCount != playCount)
            {
                break;
            }

            yield return null;
            t -= Time.deltaTime;
        }

        if (wasPlayCount == playCount)
        {
            if (DestroySound())
            {
                thisAudioSource.enabled = false;
                this.enabled = false;
            }
        }
    }
}
