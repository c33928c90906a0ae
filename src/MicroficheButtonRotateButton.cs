/*
 * Button visual whose SetButtonState ignores the state and changes nothing.
 */
using UnityEngine;

public class MicroficheButtonRotateButton : MicroficheButton
{
	public override void SetButtonState (int buttonState)
	{
		
	}
}
