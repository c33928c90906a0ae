/*
 * Base type for a button visual; subclasses turn an integer state into how the button looks.
 */
using UnityEngine;

public abstract class MicroficheButton : MonoBehaviour
{
	public abstract void SetButtonState (int buttonState);
}
