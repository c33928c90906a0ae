/*
 * Runs two LED selectors. Print type cycles 0–2 on its own. Film type cycles 0 (auto), 1 and 2 and
 * also retargets the sibling MicroficheBacklight: index 1 switches every article image to the
 * inverted material and sets autoLevel 1, while 0 and 2 use the normal material and autoLevel 6.
 * The backlight's buttons call SetFilmTypeToAuto to fall back to index 0.
 */
using UnityEngine;
using UnityEngine.UI;

public class MicroficheFilmPrintType : MonoBehaviour
{
	const string SmallButtonSound = "MenuSmallButton";

	public Renderer[] printTypeLEDs;
	public Renderer[] filmTypeLEDs;
	
	public RawImage[] articleImages;
	public Material ledOff;
	public Material ledOn;
	public Material ledOnAuto;
	public Material articleNormal;
	public Material articleInverted;

	int printTypeIndex;
	public bool filmTypeAuto = true;
	int filmTypeIndex;

	MicroficheBacklight backlight;

	void Start ()
	{
		backlight = GetComponent<MicroficheBacklight>();

		SetLEDs ();
	}

	public void SetPrintType ()
	{
		JALVIRIOSoundManager.PlayOneShot2D (SmallButtonSound, JALVIRIOMath.Vector3Zero, JALVIRIOSoundManager.SoundType.Effect);

		// Wraps from 2 back to 0.
		printTypeIndex = (printTypeIndex + 1) % 3;

		SetLEDs ();
	}

	public void SetFilmTypeToAuto ()
	{
		// With the index forced to 0, the loop below always picks articleNormal.
		filmTypeIndex = 0;
		
		for (int a = 0; a < (int)articleImages.Length; a++)
		{
			articleImages[a].material = (filmTypeIndex == 1) ? articleInverted : articleNormal;
		}
		
		SetLEDs ();
	}

	public void SetFilmType ()
	{
		JALVIRIOSoundManager.PlayOneShot2D (SmallButtonSound, JALVIRIOMath.Vector3Zero, JALVIRIOSoundManager.SoundType.Effect);

		filmTypeIndex = (filmTypeIndex + 1) % 3;

		for (int a = 0; a < (int)articleImages.Length; a++)
		{
			articleImages[a].material = (filmTypeIndex == 1) ? articleInverted : articleNormal;
		}

		if (filmTypeIndex == 1)
		{
			backlight.autoLevel = 1;
		}
		else
		{
			backlight.autoLevel = 6;
		}

		// Re-enabling auto makes AutoLight walk the backlight toward the new autoLevel.
		backlight.auto = true;
		
		SetLEDs ();
	}

	/// <summary>
	/// printTypeLEDs and filmTypeLEDs each need at least three entries.
	/// </summary>
	void SetLEDs ()
	{
		for (int a = 0; a < 3; a++)
		{
			printTypeLEDs[a].sharedMaterial = (printTypeIndex == a) ? ledOn : ledOff;
		}
		
		filmTypeLEDs[0].sharedMaterial = (filmTypeIndex == 0) ? ledOn : ledOff;
		filmTypeLEDs[1].sharedMaterial = (filmTypeIndex == 1) ? ledOn : ledOff;
		// The third film LED also serves as the auto indicator: index 0 gives it ledOnAuto, and
		// index 2 gives it ledOn.
		filmTypeLEDs[2].sharedMaterial = (filmTypeIndex == 0) ? ledOnAuto : ((filmTypeIndex == 2) ? ledOn : ledOff);
	}
}
