using UnityEngine;

/// <summary>
/// Splits the music heard into frequency bands for the disco props (mixer sliders, strip lights, neon lights).
/// Each frame it reads the spectrum of the sound heard by the listener (or of one source, if set), sums it per
/// band and follows each band's level with an envelope (fast attack, slow release) that the props read.
/// </summary>
public class AudioEqualizer : MonoBehaviour
{
	public class Band
	{
		public float lowFrequency;
		public float highFrequency;

		// Sum of the spectrum between the two frequencies this frame
		public float level;

		// The level followed with attack and release: what the props show
		public float env;

		public Band(float lowFrequency, float highFrequency)
		{
			this.lowFrequency = lowFrequency;
			this.highFrequency = highFrequency;
		}
	}

	// Band edges in Hz: bass, low mids, high mids, highs
	static readonly float[] DefaultBandEdges = { 20f, 250f, 1000f, 4000f, 16000f };

	public static Band[] bands = CreateBands(DefaultBandEdges);

	// Scale the props apply to the envelopes
	public static float EnvMultiplier = 1f;

	// The largest envelope value the props show
	public float envClipping = 1f;

	public float envMultiplier = 1f;

	// The source analysed; the whole mix heard by the listener when none
	public AudioSource source;

	// Spectrum resolution (a power of two, 64 to 8192) and the mixer's output rate
	public int numberOfSamples = 1024;
	public int sampleRate = 48000;
	public FFTWindow window = FFTWindow.BlackmanHarris;

	// How fast the envelope rises to a louder level and falls back (per second)
	public float attack = 30f;
	public float release = 3f;

	// Gain from the raw spectrum sum to the envelope scale
	public float gain = 10f;

	private float[] spectrum;

	void OnEnable()
	{
		EnvMultiplier = envMultiplier;
		int samples = 64;
		while (samples < numberOfSamples && samples < 8192)
		{
			samples *= 2;
		}
		numberOfSamples = samples;
		spectrum = new float[numberOfSamples];
	}

	void OnDisable()
	{
		for (int i = 0; i < bands.Length; i++)
		{
			bands[i].level = 0f;
			bands[i].env = 0f;
		}
	}

	void Update()
	{
		EnvMultiplier = envMultiplier;

		if (source != null)
		{
			source.GetSpectrumData(spectrum, 0, window);
		}
		else
		{
			AudioListener.GetSpectrumData(spectrum, 0, window);
		}

		// Each sample covers an equal slice of 0 .. half the sample rate
		float hzPerSample = sampleRate * 0.5f / numberOfSamples;
		float dt = Time.unscaledDeltaTime;

		for (int b = 0; b < bands.Length; b++)
		{
			Band band = bands[b];
			int first = Mathf.Clamp(Mathf.FloorToInt(band.lowFrequency / hzPerSample), 0, numberOfSamples - 1);
			int last = Mathf.Clamp(Mathf.CeilToInt(band.highFrequency / hzPerSample), first + 1, numberOfSamples);
			float sum = 0f;
			for (int i = first; i < last; i++)
			{
				sum += spectrum[i];
			}
			band.level = sum * gain;

			float speed = band.level > band.env ? attack : release;
			band.env = Mathf.Lerp(band.env, band.level, Mathf.Clamp01(speed * dt));
		}
	}

	static Band[] CreateBands(float[] edges)
	{
		Band[] result = new Band[edges.Length - 1];
		for (int i = 0; i < result.Length; i++)
		{
			result[i] = new Band(edges[i], edges[i + 1]);
		}
		return result;
	}
}
