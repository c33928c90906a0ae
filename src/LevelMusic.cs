/*
 * Picks and plays background music for three phases (pre-combat, combat and ambient) on every
 * source in musicSources. Update waits until source 0 falls silent or SetMusicType flags a new
 * phase, then after that phase's gap picks a clip and starts it on all sources. Ambient hands
 * control to a coroutine by setting OverrideMusicCheck, which keeps Update idle until the first
 * ambient clip starts. Phase, chosen clip and index are static and reached through Instance.
 */
using UnityEngine;
using System;
using System.Collections;

public class LevelMusic : MonoBehaviour
{
    private const float WaitTimeBetweenMusic = 1f;
    [Serializable]
    public class Music
    {
        public AudioClip clip;
        /// <summary>
        /// When set, sources with spatialBlend 0.5 or more play clipAlt and the others play clip,
        /// all at altVolume rather than volume.
        /// </summary>
        public bool useAltFor3DSources = false;
        public AudioClip clipAlt;
        [Range(0f, 1f)]
        public float volume = 1f;
        [Range(0f, 1f)]
        public float altVolume = 1f;
    }

    public enum MusicType { PreCombat, Combat, Ambient }
    public static Music CurrentLevelMusic;
    public static bool HasNewMusicType;
    public static int CurrentMusicIndex = -1;
    public static bool OverrideMusicCheck;
    public static LevelMusic Instance;
    public static MusicType CurrentMusicType;

    public Music[] preCombatMusic;
    public float timeBetweenPreCombatSongs = 10f;
    public bool playFirstCombatMusicSong = false;
    /// <summary>
    /// Lowest combatMusic index that random combat picks use; PlayFirstCombatSong can still play
    /// index 0.
    /// </summary>
    public int onlyUseCombatSongsAboveIndex = 0;
    public Music[] combatMusic;
    public float timeBetweenCombatSongs = 1f;
    public Music[] ambientMusic;
    public float timeBeforeFirstAmbientSong = 30f;
    public bool playFirstAmbientMusicSong = true;
    public float timeBetweenAmbientSongs = 1f;

    public JALVIRIOSoundSource[] musicSources;
    /// <summary>
    /// Seconds of silence counted in Update. Awake starts it at 100, so the first check passes
    /// without waiting unless a gap above 100 is set.
    /// </summary>
    protected float timeMusicHasNotBeenPlaying;

    protected virtual void Awake()
    {
        Instance = this;
        HasNewMusicType = false;
        CurrentMusicIndex = -1;
        CurrentMusicType = MusicType.PreCombat;
        OverrideMusicCheck = false;
        timeMusicHasNotBeenPlaying = 100f;
    }

    protected virtual void Update()
    {
        // Only source 0 is checked. PlayMusicOnSources turns looping off, so this check becomes
        // true when a clip ends.
        if (!OverrideMusicCheck && (HasNewMusicType || !musicSources[0].thisAudioSource.isPlaying))
        {
            timeMusicHasNotBeenPlaying += Time.deltaTime;
            float timeBeforeNextSong = WaitTimeBetweenMusic;
            if(CurrentMusicType == MusicType.PreCombat) {
                timeBeforeNextSong = timeBetweenPreCombatSongs;
            }
            else if(CurrentMusicType == MusicType.Combat) {
                timeBeforeNextSong = timeBetweenCombatSongs;
            }
            else if (CurrentMusicType == MusicType.Ambient) {
                timeBeforeNextSong = timeBetweenAmbientSongs;
            }
            // A phase change skips the gap. With a 1 second combat gap, a new clip is picked on
            // the first frame the silence passes 1 second.
            if (HasNewMusicType || timeMusicHasNotBeenPlaying > timeBeforeNextSong)
            {
                HasNewMusicType = false;
                timeMusicHasNotBeenPlaying = 0f;
                switch(CurrentMusicType)
                {
                    case MusicType.PreCombat:
                        StartPreCombatMusic();
                        break;
                    case MusicType.Combat:
                        StartCombatMusic();
                        break;
                    case MusicType.Ambient:
                        StartAmbientMusic();
                        break;
                }
                PlayMusicOnSources();
            }
        }
    }

    /// <summary>
    /// Does nothing if the type is unchanged. Ambient suspends Update and starts the delayed
    /// ambient routine, and combat with playFirstCombatMusicSong starts clip 0 at once. Any other
    /// change resets the index and flags Update to pick a clip on its next frame.
    /// </summary>
    public static void SetMusicType(MusicType newType)
    {
        if(CurrentMusicType != newType)
        {
            CurrentMusicType = newType;
            if (newType == MusicType.Ambient)
            {
                OverrideMusicCheck = true;
                Instance.BeginAmbientMusic();
            }
            else if (Instance && newType == MusicType.Combat && Instance.playFirstCombatMusicSong)
            {
                Instance.PlayFirstCombatSong();
            }
            else
            {
                OverrideMusicCheck = false;
                CurrentMusicIndex = -1;
                HasNewMusicType = true;
            }
        }
    }

    public virtual void PlayFirstCombatSong()
    {
        StopMusicOnSources();
        OverrideMusicCheck = false;
        // Recording index 0 also makes the next random combat pick avoid clip 0 when another index
        // is available.
        CurrentMusicIndex = 0;
        CurrentLevelMusic = combatMusic[0];
        PlayMusicOnSources();
    }

    public virtual void BeginAmbientMusic()
    {
        StartCoroutine(AmbientMusicRoutine());
    }

    /// <summary>
    /// Stops music and waits timeBeforeFirstAmbientSong seconds in silence, then plays ambient clip
    /// 0 or a random one. Only then is OverrideMusicCheck cleared so Update takes over.
    /// </summary>
    private IEnumerator AmbientMusicRoutine()
    {
        StopMusicOnSources();

        yield return new WaitForSeconds(timeBeforeFirstAmbientSong);

        if (playFirstAmbientMusicSong)
        {
            CurrentMusicIndex = 0;
            CurrentLevelMusic = ambientMusic[0];
        }
        else
        {
            StartAmbientMusic();
        }
        PlayMusicOnSources();
        OverrideMusicCheck = false;
    }

    public virtual void StartAmbientMusic()
    {
        if (ambientMusic.Length == 0)
        {
            CurrentLevelMusic = null;
        }
        // SelectRandomMusic returns null for an empty array, which leaves nothing for
        // PlayMusicOnSources to play.
        CurrentLevelMusic = SelectRandomMusic(ambientMusic);
    }

    public virtual void StartPreCombatMusic()
    {
        if (preCombatMusic.Length == 0)
        {
            CurrentLevelMusic = null;
        }
        else
        {
            CurrentLevelMusic = SelectRandomMusic(preCombatMusic);
        }
    }

    public virtual void StartCombatMusic()
    {
        CurrentLevelMusic = SelectRandomMusic(combatMusic, onlyUseCombatSongsAboveIndex);
    }

    protected virtual void PlayMusicOnSources()
    {
        if (CurrentLevelMusic != null)
        {
            for (int count = musicSources.Length, i = 0; i < count; i++)
            {
                musicSources[i].thisAudioSource.loop = false;
                if (CurrentLevelMusic.useAltFor3DSources)
                {
                    musicSources[i].thisAudioSource.clip = musicSources[i].thisAudioSource.spatialBlend < 0.5f ? CurrentLevelMusic.clip : CurrentLevelMusic.clipAlt;
                    musicSources[i].thisAudioSource.volume = CurrentLevelMusic.altVolume * musicSources[i].volume;
                }
                else
                {
                    musicSources[i].thisAudioSource.clip = CurrentLevelMusic.clip;
                    // The source's own volume scales the clip volume: 0.8 on a source at 0.5 gives
                    // 0.4.
                    musicSources[i].thisAudioSource.volume = CurrentLevelMusic.volume * musicSources[i].volume;
                }
                musicSources[i].Play();
            }
        }
    }

    public virtual void StopMusicOnSources()
    {
        for (int count = musicSources.Length, i = 0; i < count; i++)
        {
            musicSources[i].thisAudioSource.Stop();
        }
    }

    /// <summary>
    /// Returns null for no clips and clip 0 for one. Otherwise it rerolls within startIndex..max−1
    /// until the pick differs from CurrentMusicIndex, unless only one index is in range, and stores
    /// the pick. CurrentMusicIndex is shared by all phases, so a combat pick also avoids the index
    /// last used for ambient music.
    /// </summary>
    protected virtual Music SelectRandomMusic(Music[] clips, int startIndex = 0)
    {
        int index = 0;
        int max = clips.Length;
        if (max == 0)
        {
            return null;
        }
        else if (max == 1)
        {
            return clips[0];
        }
        else
        {
            UnityEngine.Random.InitState((int)DateTime.Now.Ticks);
            do
            {
                index = UnityEngine.Random.Range(startIndex, max);
            } while (index == CurrentMusicIndex && max - startIndex > 1);
            CurrentMusicIndex = index;
            return clips[CurrentMusicIndex];
        }
    }

}
