/*
 * Button visual whose SetButtonState ignores the state and changes nothing.
 */
using UnityEngine;

public class MicroficheButtonClickButton : MicroficheButton
{
	public override void SetButtonState (int buttonState)
	{

	}
}
