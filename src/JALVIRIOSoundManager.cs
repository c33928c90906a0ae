/*
 * Plays one-shot sounds from a pool of reusable audio sources, pushes the stored volume settings
 * to the audio mixer as decibels, and picks impact sounds by an unordered pair of surface types.
 * Awake has to run before any play call: it sets the static Instance and SoundTypeMixers, starts
 * the SoundLibrary, fills the pool with 100 disabled sources and builds the impact map. Each
 * PlayOneShot overload pops a pooled source, or creates one when the pool is empty, sets its
 * position, range, blend and mixer, then calls that source's PlayOnce. When a source finishes, it
 * gives itself back through PushAudioSourceToCache.
 */
using Beebyte.Obfuscator;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class JALVIRIOSoundManager : MonoBehaviour
{
    /// <summary>
    /// The music setting is scaled by this before the decibel conversion, so a music setting of 1
    /// becomes 0.75, which is about -2.5 dB.
    /// </summary>
    const float MusicVolumeMod = 0.75f;
    /// <summary>
    /// Number of sources created in Awake, and the starting capacity of the pool stack.
    /// </summary>
    const int StartingCachedAudioSources = 100;

    /// <summary>
    /// SetMixer uses (int)type as an index into SoundTypeMixers, so the order of this enum must
    /// match the order of the soundTypeMixers array.
    /// </summary>
    public enum SoundType
    {
        Effect,
        Music,
        Notification,
    }

    /// <summary>
    /// Awake casts loop indices 0..n-1 to this enum to build the map keys, so the values must stay
    /// contiguous from zero; the integer order also decides which member goes first in a pair key.
    /// </summary>
    public enum SurfaceType
    {
        Default,
        MetalHard,
        MetalSoft,
        MetalGrate,
        Wood,
        Carpet,
        China,
        Glass,
        Shoe,
        Dirt,
        Rock,
        Flesh
    }

    /// <summary>
    /// Inspector entry in which several clips share one surface pair and one volume; Awake splits
    /// it into one ImpactSound per clip.
    /// </summary>
    [System.Serializable]
    public class ImpactSoundArray
    {
        public SurfaceType surfaceType1 = SurfaceType.MetalHard;
        public SurfaceType surfaceType2 = SurfaceType.Shoe;
        public AudioClip[] audioClip;
        public float volume = 1f;

        public ImpactSoundArray(SurfaceType p_surfaceType1, SurfaceType p_surfaceType2, AudioClip[] p_audioClip, float p_volume)
        {
            surfaceType1 = p_surfaceType1;
            surfaceType2 = p_surfaceType2;
            audioClip = p_audioClip;
            volume = p_volume;
        }
    }

    [System.Serializable]
    public class ImpactSound
    {
        public SurfaceType surfaceType1 = SurfaceType.MetalHard;
        public SurfaceType surfaceType2 = SurfaceType.Shoe;
        public AudioClip audioClip;
        public float volume = 1f;

        public ImpactSound(SurfaceType p_surfaceType1, SurfaceType p_surfaceType2, AudioClip p_audioClip, float p_volume)
        {
            surfaceType1 = p_surfaceType1;
            surfaceType2 = p_surfaceType2;
            audioClip = p_audioClip;
            volume = p_volume;
        }
    }

    /// <summary>
    /// Dictionary key; the default struct equality compares both fields, so lookups must always put
    /// the lower surface value in type1.
    /// </summary>
    [System.Serializable]
    public struct SurfaceTypePair
    {
        public SurfaceType type1;
        public SurfaceType type2;

        public SurfaceTypePair(SurfaceType p_type1, SurfaceType p_type2)
        {
            type1 = p_type1;
            type2 = p_type2;
        }
    }

    public SurfaceType defaultSurfaceType = SurfaceType.Dirt;
    public AudioMixerGroup defaultAudioMixerGroup;
    public AudioMixerGroup[] soundTypeMixers;
    /// <summary>
    /// Static copy of the inspector array, so sources can pick their mixer group without holding a
    /// manager reference.
    /// </summary>
    public static AudioMixerGroup[] SoundTypeMixers;
    public ImpactSoundArray[] impactSounds;

    /// <summary>
    /// Idle sources waiting for reuse; PlayOneShot pops from it and PushAudioSourceToCache pushes
    /// back onto it.
    /// </summary>
    private Stack<JALVIRIOSoundSource> CachedAudioSources = new Stack<JALVIRIOSoundSource>(StartingCachedAudioSources);

    public SoundLibrary soundLibrary;

    /// <summary>
    /// Each setting name is also passed to SettingsChanged as the mixer parameter name it sets.
    /// </summary>
    public static string[] SoundVolumeSettingNames = { "VolumeMaster", "VolumeEffects", "VolumeMusic", "VolumeNotifications" };

    /// <summary>
    /// Static, so it outlives this component; Awake clears and rebuilds it.
    /// </summary>
    static Dictionary<SurfaceTypePair, List<ImpactSound>> ImpactSoundsMap = new Dictionary<SurfaceTypePair, List<ImpactSound>>(100);
    static JALVIRIOSoundManager Instance;

    void Awake()
    {
        Instance = this;
        SoundTypeMixers = soundTypeMixers;

        // For each volume setting, default it to 1, subscribe to later changes, and apply the
        // current value at once so the mixer matches the stored settings before any change event.
        for (int i = 0, length = SoundVolumeSettingNames.Length; i < length; i++)
        {
            SettingsManager.SetDefaultSetting(SoundVolumeSettingNames[i], 1f);
            SettingsManager.RegisterHandler(SoundVolumeSettingNames[i], SettingsChanged);
            SettingsChanged(SoundVolumeSettingNames[i], null, SettingsManager.GetFloat(SoundVolumeSettingNames[i]));
        }

        if (soundLibrary)
        {
            SoundLibrary.InitRuntime(soundLibrary);
        }

        ImpactSoundsMap.Clear();

        // Pre-creates child objects whose AudioSource and sound source are both disabled; they
        // stay silent until PlayOneShot enables them.
        for (int i = 0; i < StartingCachedAudioSources; i++)
        {
            GameObject clonedSource = new GameObject();
            clonedSource.transform.parent = transform;

            AudioSource aSource = clonedSource.AddComponent<AudioSource>();
            JALVIRIOSoundSource soundSource = clonedSource.AddComponent<JALVIRIOSoundSource>();

            aSource.enabled = false;
            soundSource.enabled = false;

            CachedAudioSources.Push(soundSource);
        }

        // Creates an empty list for every pair with i <= j, which gives 78 keys for the 12
        // surfaces, so every lookup with sorted members finds a key even when no clips were
        // assigned.
        Array values = Enum.GetValues(typeof(SurfaceType));
        for (int i = 0; i < values.Length; i++)
        {
            for (int j = 0; j < values.Length; j++)
            {
                if (j < i)
                    continue;

                ImpactSoundsMap[new SurfaceTypePair((SurfaceType)i, (SurfaceType)j)] = new List<ImpactSound>(16);
            }
        }

        // Each clip becomes its own ImpactSound filed under the (min, max) key. For example, an
        // entry of (Shoe, MetalHard) with 3 clips adds 3 sounds under (MetalHard, Shoe), while
        // each stored sound keeps the entry's own order.
        for (int i = 0; i < impactSounds.Length; i++)
        {
            for (int j = 0; j < impactSounds[i].audioClip.Length; j++)
            {
                ImpactSoundsMap[new SurfaceTypePair((SurfaceType)Mathf.Min((int)impactSounds[i].surfaceType1, (int)impactSounds[i].surfaceType2),
                                                   (SurfaceType)Mathf.Max((int)impactSounds[i].surfaceType1, (int)impactSounds[i].surfaceType2))].Add(new ImpactSound(impactSounds[i].surfaceType1,
                                                                                       impactSounds[i].surfaceType2,
                                                                                       impactSounds[i].audioClip[j],
                                                                                       impactSounds[i].volume));
            }
        }
    }

    void OnEnable()
    {
        Instance = this;
    }

    /// <summary>
    /// Waits one frame, then applies the volume settings to the mixer again.
    /// </summary>
    IEnumerator Start()
    {
        yield return null;
        NewLevel();
    }

    /// <summary>
    /// Pushes every stored volume setting to the mixer again; does nothing when no manager exists.
    /// </summary>
    public static void NewLevel()
    {
        if (Instance)
        {
            for (int i = 0, length = SoundVolumeSettingNames.Length; i < length; i++)
            {
                Instance.SettingsChanged(SoundVolumeSettingNames[i], null, SettingsManager.GetFloat(SoundVolumeSettingNames[i]));
            }
        }
    }

    /// <summary>
    /// Reads the instance set in Awake or OnEnable; it needs a live manager.
    /// </summary>
    public static SurfaceType DefaultSurfaceType
    {
        get
        {
            return Instance.defaultSurfaceType;
        }
    }

    /// <summary>
    /// Sorts the pair so that, for example, (Flesh, Wood) looks up (Wood, Flesh). Returns null when
    /// that pair has no clips, otherwise a uniformly random entry.
    /// </summary>
    public static ImpactSound GetRandomImpactSound(SurfaceType surfaceType1, SurfaceType surfaceType2)
    {
        if (surfaceType2 < surfaceType1)
        {
            SurfaceType tempType = surfaceType1;
            surfaceType1 = surfaceType2;
            surfaceType2 = tempType;
        }

        List<ImpactSound> impactSounds = ImpactSoundsMap[new SurfaceTypePair(surfaceType1, surfaceType2)];

        if (impactSounds.Count == 0)
            return null;

        return impactSounds[UnityEngine.Random.Range(0, impactSounds.Count)];
    }

    /// <summary>
    /// These overloads fill in volume 1, min distance 1 and max distance 200; the 2D variants pass
    /// spatialBlend 0, so the position does not pan or attenuate the sound.
    /// </summary>
    public static JALVIRIOSoundSource PlayOneShot(string soundName, Vector3 position, SoundType soundType = SoundType.Effect)
    {
        return PlayOneShot(SoundLibrary.GetSound(soundName), position, null, 1f, 1f, 200f, 1f, false, soundType);
    }

    public static JALVIRIOSoundSource PlayOneShot2D(string soundName, SoundType soundType = SoundType.Effect)
    {
        return PlayOneShot(SoundLibrary.GetSound(soundName), JALVIRIOMath.Vector3Zero, null, 1f, 1f, 200f, 0f, false, soundType);
    }

    public static JALVIRIOSoundSource PlayOneShot2D(string soundName, Vector3 position, SoundType soundType = SoundType.Effect)
    {
        return PlayOneShot(SoundLibrary.GetSound(soundName), position, null, 1f, 1f, 200f, 0f, false, soundType);
    }

    public static JALVIRIOSoundSource PlayOneShot(AudioClip clip, Vector3 position, SoundType soundType = SoundType.Effect)
    {
        return PlayOneShot(clip, position, null, 1f, 1f, 200f, 1f, false, soundType);
    }

    public static JALVIRIOSoundSource PlayOneShot2D(AudioClip clip, Vector3 position, SoundType soundType = SoundType.Effect)
    {
        return PlayOneShot(clip, position, null, 1f, 1f, 200f, 0f, false, soundType);
    }

    public static JALVIRIOSoundSource PlayOneShot(string soundName, Vector3 position, Transform attachTo, float volume = 1f, float minDistance = 1f, float maxDistance = 200f, float spatialBlend = 1f, bool soundOcclusion = false, SoundType soundType = SoundType.Effect)
    {
        float timeScale = 1f;

        return PlayOneShot(SoundLibrary.GetSound(soundName), position, attachTo, volume * timeScale, minDistance, maxDistance, spatialBlend, soundOcclusion, soundType);
    }

    /// <summary>
    /// Returns null when no manager exists. When the pool is empty, a new object is created; it
    /// enters the pool only when it is pushed back later, so the pool can grow past its starting
    /// size.
    /// </summary>
    public static JALVIRIOSoundSource PlayOneShot(SoundLibrary.Sound sound, Vector3 position, Transform attachTo, float volume = 1f, float minDistance = 1f, float maxDistance = 200f, float spatialBlend = 1f, bool soundOcclusion = false, SoundType soundType = SoundType.Effect)
    {
        if (Instance == null)
            return null;

        AudioSource audioSource = null;
        JALVIRIOSoundSource soundSource = null;
        if (Instance.CachedAudioSources.Count > 0)
        {
            soundSource = Instance.CachedAudioSources.Pop();
            audioSource = soundSource.thisAudioSource;
        }
        else
        {
            GameObject clonedSource = new GameObject();
            clonedSource.transform.parent = Instance.transform;

            audioSource = clonedSource.AddComponent<AudioSource>();
            soundSource = clonedSource.AddComponent<JALVIRIOSoundSource>();
        }

        audioSource.transform.position = position;
        audioSource.minDistance = minDistance;
        audioSource.maxDistance = maxDistance;
        audioSource.spatialBlend = spatialBlend;
        // SetMixer below replaces this with the group that belongs to soundType.
        audioSource.outputAudioMixerGroup = Instance.defaultAudioMixerGroup;
        // Resets the pitch left over from an earlier use; PlayOnce with a library sound then sets
        // the sound's own pitch.
        audioSource.pitch = 1f;

        audioSource.enabled = true;
        soundSource.enabled = true;
        soundSource.type = soundType;
        soundSource.SetMixer();

        soundSource.PlayOnce(volume, attachTo, sound);

        return soundSource;
    }

    /// <summary>
    /// Same steps as the Sound overload, but the raw clip plays at the given volume, with no
    /// library volume or pitch applied.
    /// </summary>
    public static JALVIRIOSoundSource PlayOneShot(AudioClip clip, Vector3 position, Transform attachTo, float volume = 1f, float minDistance = 1f, float maxDistance = 200f, float spatialBlend = 1f, bool soundOcclusion = false, SoundType soundType = SoundType.Effect)
    {
        if (Instance == null)
            return null;

        AudioSource audioSource = null;
        JALVIRIOSoundSource soundSource = null;
        if (Instance.CachedAudioSources.Count > 0)
        {
            soundSource = Instance.CachedAudioSources.Pop();

            audioSource = soundSource.thisAudioSource;
        }
        else
        {
            GameObject clonedSource = new GameObject();
            clonedSource.transform.parent = Instance.transform;

            audioSource = clonedSource.AddComponent<AudioSource>();
            soundSource = clonedSource.AddComponent<JALVIRIOSoundSource>();
        }

        audioSource.transform.position = position;
        audioSource.minDistance = minDistance;
        audioSource.maxDistance = maxDistance;
        audioSource.spatialBlend = spatialBlend;
        audioSource.outputAudioMixerGroup = Instance.defaultAudioMixerGroup;
        audioSource.pitch = 1f;

        audioSource.enabled = true;
        soundSource.enabled = true;
        soundSource.type = soundType;
        soundSource.SetMixer();

        soundSource.PlayOnce(volume, attachTo, clip);

        return soundSource;
    }

    /// <summary>
    /// Clears followTransform so an idle source stops tracking its target; the caller or the
    /// source's own stop ramp disables the components. Requires a live manager.
    /// </summary>
    public static void PushAudioSourceToCache(JALVIRIOSoundSource jalvirioSoundSource)
    {
        jalvirioSoundSource.followTransform = null;

        Instance.CachedAudioSources.Push(jalvirioSoundSource);
    }

    [SkipRename]
    public void SettingsChanged(string settingName, object oldValue, object newValue)
    {
        if (settingName == "VolumeMusic")
        {
            defaultAudioMixerGroup.audioMixer.SetFloat(settingName, LinearToDb((float)newValue * MusicVolumeMod));
        }
        else
        {
            defaultAudioMixerGroup.audioMixer.SetFloat(settingName, LinearToDb((float)newValue));
        }
    }

    /// <summary>
    /// Returns 20·log10(linear), so 0.5 gives about -6.02 dB. Anything at or below 0.01 (-40 dB)
    /// drops straight to the -80 dB floor.
    /// </summary>
    public static float LinearToDb(float linearVolume)
    {
        float decibelVolume;

        if (linearVolume <= 0.01f)
        {
            decibelVolume = -80f;
        }
        else
        {
            decibelVolume = 20f * Mathf.Log10(linearVolume);
        }

        return decibelVolume;
    }

    /// <summary>
    /// Inverse of LinearToDb, 10^(dB/20), so -6 gives about 0.501; -80 dB or lower returns 0.
    /// </summary>
    public static float DbToLinear(float decibels)
    {
        float linearVolume;

        if (decibels <= -80f)
        {
            linearVolume = 0f;
        }
        else
        {
            linearVolume = Mathf.Pow(10f, decibels / 20f);
        }

        return linearVolume;
    }
}
