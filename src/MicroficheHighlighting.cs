/*
 * Highlights one of five menu controls (options, exit, prev, next, play). It puts a per-instance
 * highlighted material on the shared renderer, enables that control's overlay renderer and sets
 * the material's emission. Each Highlight call runs DeHighlightAll first, so at most one control
 * stays lit. Update only computes a pulsing colour; a material receives that value only when its
 * Highlight method runs. OnEnable creates the clones and must run before any Highlight or
 * DeHighlightAll call.
 */
using UnityEngine;
using System.Collections;

public class MicroficheHighlighting : MonoBehaviour
{
	static Color highlightColour = new Color (1f, 0.682f, 0f, 1f);
	/// <summary>
	/// highlightColour at half brightness; Update pulses between the two.
	/// </summary>
	static Color highlightColour2 = new Color (0.5f, 0.341f, 0f, 1f);
	static Color blackColour = new Color (0f, 0f, 0f, 1f);
	
	/// <summary>
	/// Slot in optionExitRenderer's material array that both options and exit replace.
	/// </summary>
	int optionExitMaterialIndex = 1;

	public Renderer optionExitRenderer;

	public Material optionsHighlightedMaterial;
	public Material exitHighlightedMaterial;

	public Renderer optionsHighlightRenderer;
	public Renderer exitHighlightRenderer;

	public Renderer prevHighlightRenderer;
	public Renderer nextHighlightRenderer;
	public Renderer playHighlightRenderer;
	public Renderer prevNextPlayRenderer;

	public Material prevHighlightedMaterial;
	public Material nextHighlightedMaterial;
	public Material playHighlightedMaterial;

	Color highlightColourLerped;
	/// <summary>
	/// Static, so every instance shares it; OnEnable and DeHighlightAll both clear it.
	/// </summary>
	public static MMButtonOptions highlightedButton;
	
	bool createdMaterials;

	static int EmissiveColourID;

	void OnEnable ()
	{
		highlightedButton = null;

		// Each field is replaced by its own copy, so the SetColor calls change only this
		// instance's materials and not the assets assigned in the inspector.
		optionsHighlightedMaterial = new Material (optionsHighlightedMaterial);
		exitHighlightedMaterial = new Material (exitHighlightedMaterial);
		
		prevHighlightedMaterial = new Material (prevHighlightedMaterial);
		nextHighlightedMaterial = new Material (nextHighlightedMaterial);
		playHighlightedMaterial = new Material (playHighlightedMaterial);

		// Emission is switched on so the _EmissionColor writes are visible.
		optionsHighlightedMaterial.EnableKeyword ("_EMISSION");
		exitHighlightedMaterial.EnableKeyword ("_EMISSION");

		prevHighlightedMaterial.EnableKeyword ("_EMISSION");
		nextHighlightedMaterial.EnableKeyword ("_EMISSION");
		playHighlightedMaterial.EnableKeyword ("_EMISSION");
		
		createdMaterials = true;
		
		// Cached property ID used by every SetColor call here.
		EmissiveColourID = Shader.PropertyToID ("_EmissionColor");
		
		DeHighlightAll ();
	}

	void OnDestroy ()
	{
		// The flag skips destruction when OnEnable never ran and no clones exist.
		if (createdMaterials)
		{
			createdMaterials = false;
			
			DestroyImmediate (optionsHighlightedMaterial);
			DestroyImmediate (exitHighlightedMaterial);

			DestroyImmediate (prevHighlightedMaterial);
			DestroyImmediate (nextHighlightedMaterial);
			DestroyImmediate (playHighlightedMaterial);
		}
	}

	public void HighlightOptions ()
	{
		DeHighlightAll ();

		// sharedMaterials returns a copy of the array, so the edited array must be assigned back.
		Material[] mats = optionExitRenderer.sharedMaterials;
		mats[optionExitMaterialIndex] = optionsHighlightedMaterial;
		optionExitRenderer.sharedMaterials = mats;

		optionsHighlightRenderer.enabled = true;
		
		optionsHighlightedMaterial.SetColor (EmissiveColourID, highlightColourLerped);
	}

	public void HighlightExit ()
	{
		DeHighlightAll ();

		Material[] mats = optionExitRenderer.sharedMaterials;
		mats[optionExitMaterialIndex] = exitHighlightedMaterial;
		optionExitRenderer.sharedMaterials = mats;

		exitHighlightRenderer.enabled = true;
		
		exitHighlightedMaterial.SetColor (EmissiveColourID, highlightColourLerped);
	}

	public void HighlightPrev ()
	{
		DeHighlightAll ();
		
		// Prev, next and play share one renderer, so only one of their materials can show at a
		// time.
		prevNextPlayRenderer.sharedMaterial = prevHighlightedMaterial;
		
		prevHighlightRenderer.enabled = true;
		
		prevHighlightedMaterial.SetColor (EmissiveColourID, highlightColourLerped);
	}

	public void HighlightNext ()
	{
		DeHighlightAll ();

		prevNextPlayRenderer.sharedMaterial = nextHighlightedMaterial;
		
		nextHighlightRenderer.enabled = true;
		
		nextHighlightedMaterial.SetColor (EmissiveColourID, highlightColourLerped);
	}

	public void HighlightPlay ()
	{
		DeHighlightAll ();

		prevNextPlayRenderer.sharedMaterial = playHighlightedMaterial;
		
		playHighlightRenderer.enabled = true;
		
		playHighlightedMaterial.SetColor (EmissiveColourID, highlightColourLerped);
	}

	public void DeHighlightAll ()
	{
		highlightedButton = null;

		optionsHighlightRenderer.enabled = false;
		exitHighlightRenderer.enabled = false;

		prevHighlightRenderer.enabled = false;
		nextHighlightRenderer.enabled = false;
		playHighlightRenderer.enabled = false;
		
		// Black emission turns the glow off on all five clones.
		optionsHighlightedMaterial.SetColor (EmissiveColourID, blackColour);
		exitHighlightedMaterial.SetColor (EmissiveColourID, blackColour);
		
		prevHighlightedMaterial.SetColor (EmissiveColourID, blackColour);
		nextHighlightedMaterial.SetColor (EmissiveColourID, blackColour);
		playHighlightedMaterial.SetColor (EmissiveColourID, blackColour);
	}

	void Update ()
	{
		// PingPong(Time.time × 0.4, 1) sweeps 0→1 in 2.5 s and back in 2.5 s, which gives a 5 s
		// pulse.
		highlightColourLerped = Color.Lerp (highlightColour, highlightColour2, Mathf.PingPong (Time.time * 0.4f, 1));
	}

	public void ReEnableButton (MMButtonOptions button)
	{
		StartCoroutine (ReEnableButtonRoutine (button));
	}

	/// <summary>
	/// Waits one frame, so the button stays disabled for the rest of the current frame.
	/// </summary>
	IEnumerator ReEnableButtonRoutine (MMButtonOptions button)
	{
		yield return null;
		button.enabled = true;
	}
}
