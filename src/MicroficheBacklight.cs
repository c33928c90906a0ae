/*
 * Drives a lamp's glow and a 13-LED level meter from an integer level 0–12. Start lights the LEDs,
 * launches AutoLight, then flickers the emission colour of a per-instance material clone every
 * 0.01–0.1 s. While auto is set, AutoLight moves the level one notch toward autoLevel every 0.15
 * s. The manual buttons clear auto, while the sibling MicroficheFilmPrintType sets auto and
 * autoLevel. OnEnable must run before Start, because the flicker loop writes to the clone OnEnable
 * creates.
 */
using UnityEngine;
using System.Collections;

public class MicroficheBacklight : MonoBehaviour
{
	const string SmallButtonSound = "MenuSmallButton";
	
	const float BacklightAdditionMin = -0.9f;
	const float BacklightAdditionMax = 1.5f;
	const int NumBacklightLevel = 13;
	/// <summary>
	/// Maps a level onto 0..1 for the Lerp below: level 6 gives 6 × 1/12 = 0.5.
	/// </summary>
	const float NumBacklightLevelRecip = 1f / (float)(NumBacklightLevel - 1);
	const string EmissionColorParam = "_EmissionColor";

	public Renderer backlight;

	public Material ledOff;
	public Material ledOn;
	public Renderer[] leds;
	Material backlightMaterial;
	Material originalBacklightMaterial;

	public int backlightLevel = 6;
	public int autoLevel = 6;
	public bool auto = true;

	IEnumerator Start ()
	{
		SetLEDs ();

		StartCoroutine (AutoLight ());

		while (enabled)
		{
			// Random flicker plus a level offset: level 6 gives Lerp(-0.9, 1.5, 0.5) = 0.3, so
			// 1.33–1.4; level 0 gives 0.13–0.2; level 12 gives 2.53–2.6.
			float intensity = Random.Range (1.03f, 1.1f) + Mathf.Lerp (BacklightAdditionMin, BacklightAdditionMax, backlightLevel * NumBacklightLevelRecip);

			backlightMaterial.SetColor (EmissionColorParam, new Color (intensity, intensity, intensity, 1f));

			yield return new WaitForSeconds (Random.Range (0.01f, 0.1f));
		}
	}

	/// <summary>
	/// Moves at most one level per 0.15 s tick, so going from 12 down to an autoLevel of 1 takes 11
	/// ticks, about 1.65 s.
	/// </summary>
	IEnumerator AutoLight ()
	{
		WaitForSeconds wfs = new WaitForSeconds (0.15f);
		
		while (enabled)
		{
			if (auto)
			{
				DoAutoBacklight ();
			}
			
			yield return wfs;
		}
	}

	/// <summary>
	/// Resets the target to 6 and takes the first step at once. The rest of the steps come from
	/// AutoLight, because auto is set true at the end.
	/// </summary>
	public void AutoBacklight ()
	{
		JALVIRIOSoundManager.PlayOneShot2D (SmallButtonSound, JALVIRIOMath.Vector3Zero, JALVIRIOSoundManager.SoundType.Effect);

		autoLevel = 6;

		if (backlightLevel < autoLevel)
		{
			backlightLevel++;

			if (backlightLevel >= NumBacklightLevel)
			{
				backlightLevel = (NumBacklightLevel - 1);
			}
		}
		
		if (backlightLevel > autoLevel)
		{
			backlightLevel--;
			
			if (backlightLevel < 0)
			{
				backlightLevel = 0;
			}
		}
		
		// SetFilmTypeToAuto only resets the film selector; it does not change autoLevel.
		GetComponent<MicroficheFilmPrintType>().SetFilmTypeToAuto ();
		
		SetLEDs ();
		
		auto = true;
	}

	void DoAutoBacklight ()
	{
		if (backlightLevel < autoLevel)
		{
			backlightLevel++;
			
			if (backlightLevel >= NumBacklightLevel)
			{
				backlightLevel = (NumBacklightLevel - 1);
			}
		}
		
		if (backlightLevel > autoLevel)
		{
			backlightLevel--;
			
			if (backlightLevel < 0)
			{
				backlightLevel = 0;
			}
		}
		
		SetLEDs ();
		
		auto = true;
	}

	public void IncreaseBacklight ()
	{
		JALVIRIOSoundManager.PlayOneShot2D (SmallButtonSound, JALVIRIOMath.Vector3Zero, JALVIRIOSoundManager.SoundType.Effect);

		// Clearing auto stops AutoLight from pulling the level back toward autoLevel.
		auto = false;

		backlightLevel++;
		
		if (backlightLevel >= NumBacklightLevel)
		{
			backlightLevel = (NumBacklightLevel - 1);
		}
		
		SetLEDs ();

		GetComponent<MicroficheFilmPrintType>().SetFilmTypeToAuto ();
	}

	public void DecreaseBacklight ()
	{
		JALVIRIOSoundManager.PlayOneShot2D (SmallButtonSound, JALVIRIOMath.Vector3Zero, JALVIRIOSoundManager.SoundType.Effect);

		auto = false;

		backlightLevel--;
		
		if (backlightLevel < 0)
		{
			backlightLevel = 0;
		}
		
		SetLEDs ();

		GetComponent<MicroficheFilmPrintType>().SetFilmTypeToAuto ();
	}

	void OnEnable ()
	{
		// Keeps the first shared material, so a later OnEnable clones from it and not from a clone
		// that OnDisable has destroyed.
		if (!originalBacklightMaterial)
			originalBacklightMaterial = backlight.sharedMaterial;
		backlightMaterial = new Material (originalBacklightMaterial);

		// Emission is enabled on the clone so the _EmissionColor writes in Start take effect.
		backlightMaterial.EnableKeyword ("_EMISSION");

		backlight.sharedMaterial = backlightMaterial;
	}

	void OnDisable ()
	{
		if (backlightMaterial)
		{
			DestroyImmediate (backlightMaterial);
			backlightMaterial = null;
		}
	}

	/// <summary>
	/// leds must hold at least NumBacklightLevel renderers. Every LED at or below the level lights,
	/// so level 0 lights one LED and level 12 lights all 13.
	/// </summary>
	void SetLEDs ()
	{
		for (int a = 0; a < (int)NumBacklightLevel; a++)
		{
			leds[a].sharedMaterial = (backlightLevel >= a) ? ledOn : ledOff;
		}
	}
}
