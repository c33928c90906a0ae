/*
 * Holds the table of named sounds and the helpers that pick a clip, pitch and volume for them.
 * InitRuntime copies the inspector array into the static Sounds once and maps each main and
 * alternative name, case-insensitively, to its index. Every lookup by name or index reads those
 * statics, so InitRuntime has to run first. PrepareSourceForSound writes a random clip, pitch and
 * volume onto a sound source. AddSoundToLibrary appends a new entry to the instance array.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SoundLibrary : MonoBehaviour
{
    [Serializable]
    public class Sound
    {
        public string soundName;
        public string[] altSoundNames;
        [Range(0, 1)]
        public float volume = 1f;
        [Range(-0.5f, 0.5f)]
        public float pitchShift = 0f;
        [Range(0, 1)]
        public float maxRandomPitchChange = 0f;
        public AudioClip[] clips;
        [NonSerialized]
        public int clipCount = 0;

        public AudioClip GetRandomClip()
        {
            if (clipCount == 0)
                return null;

            return clips[UnityEngine.Random.Range(0, clipCount)];
        }

        /// <summary>
        /// Returns 1 plus or minus up to maxRandomPitchChange, so 0.1 gives 0.9 to 1.1.
        /// </summary>
        public float GetRandomPitch()
        {
            return (1f + UnityEngine.Random.Range(-maxRandomPitchChange, maxRandomPitchChange));
        }
    }

    public static Sound[] Sounds;
    /// <summary>
    /// Names match case-insensitively, and later entries overwrite earlier ones, so a duplicate
    /// name resolves to the last sound that carries it.
    /// </summary>
    public static Dictionary<string, int> SoundsMap = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

    public Sound[] sounds;

    [HideInInspector]
    public int nothing = 0;

    static bool Initialized = false;
    /// <summary>
    /// Runs only while Initialized is false, so a second library passed in later is ignored until
    /// ReInitRuntime clears the flag. Sounds holds the same Sound objects as the inspector array,
    /// and each entry's clipCount is set here.
    /// </summary>
    public static void InitRuntime(SoundLibrary soundLibrary)
    {
        if (!Initialized)
        {
            Initialized = true;

            int length = soundLibrary.sounds.Length;

            Sounds = new Sound[soundLibrary.sounds.Length];
            for (int i = 0; i < length; i++)
            {
                Sounds[i] = soundLibrary.sounds[i];

                SoundsMap[Sounds[i].soundName] = i;
                if (Sounds[i].altSoundNames != null)
                {
                    for (int j = 0, jLength = Sounds[i].altSoundNames.Length; j < jLength; j++)
                    {
                        SoundsMap[Sounds[i].altSoundNames[j]] = i;
                    }
                }

                if (Sounds[i].clips != null)
                {
                    Sounds[i].clipCount = Sounds[i].clips.Length;
                }
            }
        }
    }
    
    /// <summary>
    /// An unknown name logs an error and returns 0, the default TryGetValue leaves, so callers get
    /// the first sound instead of an exception.
    /// </summary>
    public static int SoundIndexFromName(string soundName)
    {
        int soundIndex = 0;

        if (!SoundsMap.TryGetValue(soundName, out soundIndex))
        {
            Debug.LogError("Could not find sound with name " + soundName + " in Sound Library");
        }

        return soundIndex;
    }

    public static Sound GetSound(int index)
    {
        Sound sound = Sounds[index];

        return sound;
    }

    public static Sound GetSound(string soundName)
    {
        Sound sound = Sounds[SoundIndexFromName(soundName)];

        return sound;
    }

    public static AudioClip GetClip(int index)
    {
        var sound = Sounds[index];

        if (sound.clipCount > 0)
        {
            return sound.clips[UnityEngine.Random.Range(0, sound.clipCount)];
        }

        return null;
    }

    /// <summary>
    /// The volume output is 0 when the sound has no clips.
    /// </summary>
    public static AudioClip GetClip(int index, out float volume)
    {
        var sound = Sounds[index];

        if (sound.clipCount > 0)
        {
            volume = sound.volume;

            return sound.clips[UnityEngine.Random.Range(0, sound.clipCount)];
        }

        volume = 0;
        return null;
    }

    public static AudioClip GetClip(string soundName)
    {
        var sound = Sounds[SoundIndexFromName(soundName)];

        if (sound.clipCount > 0)
        {
            return sound.clips[UnityEngine.Random.Range(0, sound.clipCount)];
        }

        return null;
    }

    public static AudioClip GetClip(string soundName, out float volume)
    {
        var sound = Sounds[SoundIndexFromName(soundName)];

        if (sound.clipCount > 0)
        {
            volume = sound.volume;

            return sound.clips[UnityEngine.Random.Range(0, sound.clipCount)];
        }

        volume = 0;
        return null;
    }

    public static bool PrepareSourceForSound(int soundIndex, JALVIRIOSoundSource soundSource)
    {
        return PrepareSourceForSound(GetSound(soundIndex), soundSource);
    }

    /// <summary>
    /// The pitch is pitchShift plus the random pitch, so a shift of -0.2 with a max change of 0.1
    /// gives 0.7 to 0.9. The volume modifier is set to the sound's volume, which callers may
    /// overwrite. It always returns true.
    /// </summary>
    public static bool PrepareSourceForSound(Sound sound, JALVIRIOSoundSource soundSource)
    {
        bool canPlay = true;
        
        soundSource.thisAudioSource.clip = sound.GetRandomClip();
        soundSource.thisAudioSource.pitch = sound.pitchShift + sound.GetRandomPitch();
        soundSource.SetSourceVolume(sound.volume);

        return canPlay;
    }

    /// <summary>
    /// Runs only in play mode. It rebuilds from this library, and the existing name entries are
    /// overwritten rather than cleared.
    /// </summary>
    [ContextMenu("Re Initialise")]
    void ReInitRuntime()
    {
        if (Application.isPlaying)
        {
            Initialized = false;
            InitRuntime(this);
        }
    }

    /// <summary>
    /// Main names are compared case-insensitively through ToLower; alternative names are compared
    /// exactly. A miss appends a new Sound with default settings and this name.
    /// </summary>
    public void AddSoundToLibrary(string soundName)
    {
        if (!string.IsNullOrEmpty(soundName))
        {
            bool found = false;

            // Check to see if sound is already in library
            for (int i = 0, length = sounds.Length; i < length; i++)
            {
                if (sounds[i].soundName.ToLower() == soundName.ToLower())
                {
                    found = true;
                }
                else if (sounds[i].altSoundNames != null)
                {
                    for (int j = 0, jLength = sounds[i].altSoundNames.Length; j < jLength; j++)
                    {
                        if (sounds[i].altSoundNames[j] == soundName)
                        {
                            found = true;
                            break;
                        }
                    }
                }

                if (found)
                {
                    break;
                }
            }

            // Add it if we didn't find pre-existing sound file
            if (!found)
            {
                Array.Resize(ref sounds, sounds.Length + 1);
                sounds[sounds.Length - 1] = new Sound();
                sounds[sounds.Length - 1].soundName = soundName;
            }
        }
    }
}
