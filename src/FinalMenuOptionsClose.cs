/*
 * Closes this panel on the UI cancel action or a DoClose call, plays the back sound for cancel,
 * and destroys the object once its FinalMenuTransition has finished going off.
 */
using UnityEngine;

public class FinalMenuOptionsClose : MonoBehaviour
{
	private FinalMenuTransition transition;
	private bool closing;

	private void OnEnable()
	{
		transition = GetComponent<FinalMenuTransition>();
	}

	private void Update()
	{
		// Gamepad back handling is allowed only while this panel is showing.
		GamepadBackButton.AllowBackButton = transition.Showing;

		if(transition.Showing && InputSystem.GetButtonDown(InputSystem.ActionUICancel))
		{
			DoClose();
			FinalMenu.BackSound();
		}

		// closing keeps the object alive until the off transition reports finished.
		if(closing && transition.OperationFinished)
		{
			Destroy(gameObject);
		}
	}

	[Beebyte.Obfuscator.SkipRename]
	public void DoClose()
	{
		closing = true;
		transition.TransitionOff();
	}
}
