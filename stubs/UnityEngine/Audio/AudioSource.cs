// Stand-in for UnityEngine's AudioSource and AudioClip (Unity is not here): they keep their values and a source keeps a
// play position that runs with unscaled time; no sound is decoded or heard. Clips here hold no audio data (length 0),
// so a one-shot ends at once and only a looping source stays playing until stopped.
using System;
using UnityEngine.Audio;

namespace UnityEngine
{
	public class AudioClip : Object
	{
		internal int m_Samples;
		internal int m_Frequency;

		public float length { get { return m_Frequency > 0 ? (float)m_Samples / m_Frequency : 0f; } }
	}

	public enum FFTWindow { Rectangular, Triangle, Hamming, Hanning, Blackman, BlackmanHarris }

	// No sound is mixed here, so the spectrum is silence.
	public class AudioListener : Behaviour
	{
		public static void GetSpectrumData(float[] samples, int channel, FFTWindow window) { Array.Clear(samples, 0, samples.Length); }
	}

	public class AudioSource : Behaviour
	{
		public void GetSpectrumData(float[] samples, int channel, FFTWindow window) { Array.Clear(samples, 0, samples.Length); }

		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;
		public float spatialBlend;
		public float dopplerLevel = 1f;
		public float minDistance = 1f;
		public float maxDistance = 500f;
		public AudioMixerGroup outputAudioMixerGroup;

		// Playback state.
		bool playing, paused;
		float startTime;	// unscaled time at which the position was 'offset'
		float offset;		// play position in seconds (kept while stopped or paused)

		float Position
		{
			get
			{
				float p = offset;
				if (playing && !paused)
				{
					p += Mathf.Max(0f, Time.unscaledTime - startTime) * Mathf.Abs(pitch);
				}
				float len = clip != null ? clip.length : 0f;
				if (loop && len > 0f)
				{
					p %= len;
				}
				return p;
			}
		}

		public bool isPlaying
		{
			get { return playing && !paused && enabled && clip != null && (loop || Position < clip.length); }
		}

		public float time
		{
			get { return Position; }
			set { offset = Mathf.Max(0f, value); startTime = Time.unscaledTime; }
		}

		public void Play() { Play(0UL); }

		// delay is in samples at 44.1 kHz, as in Unity.
		public void Play(ulong delay)
		{
			if (!enabled || clip == null) return;
			playing = true;
			paused = false;
			startTime = Time.unscaledTime + delay / 44100f;
		}

		public void Stop()
		{
			playing = false;
			paused = false;
			offset = 0f;
		}

		public void Pause()
		{
			if (!playing || paused) return;
			offset = Position;
			paused = true;
		}
	}
}
