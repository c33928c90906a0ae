/*
 * Shows a button state by setting the cached renderer's material to ledStateMaterials[state]; the
 * state must be a valid index into that array.
 */
using UnityEngine;

public class MicroficheButtonLED : MicroficheButton
{
	Renderer thisRenderer;

	public Material[] ledStateMaterials;

	void OnEnable ()
	{
		thisRenderer = GetComponent<Renderer>();
	}

	public override void SetButtonState (int buttonState)
	{
		thisRenderer.sharedMaterial = ledStateMaterials[buttonState];
	}
}
