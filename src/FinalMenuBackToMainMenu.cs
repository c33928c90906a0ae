/*
 * Handles going back from a menu panel, either through the UI cancel button while its transition
 * shows or through a direct DoClose call. DoClose tries one action, in order: close the scenario
 * modifiers if configured, hide a nested panel that is open, disconnect from a multiplayer session
 * if configured, and otherwise show the main menu.
 */
using UnityEngine;
using Beebyte.Obfuscator;

public class FinalMenuBackToMainMenu : MonoBehaviour
{
	FinalMenuTransition transition;
	public bool closeModifiers;
	public bool disconnectIfMP;
	public FinalMenuTransition closeFirstIfOpen;
	
	void OnEnable()
	{
		this.transition = GetComponent<FinalMenuTransition>();
	}

	void Update()
	{
		// Gamepad back is allowed only while this panel's transition reports Showing.
		GamepadBackButton.AllowBackButton = transition.Showing;
		if (transition.Showing && InputSystem.GetButtonDown(InputSystem.ActionUICancel))
		{
			DoClose();
			FinalMenu.BackSound();
		}
	}

	[SkipRename]
	public void DoClose()
	{
		if (this.closeModifiers)
		{
			FinalMenuScenarios scenario = Object.FindObjectOfType<FinalMenuScenarios>();
			
			// With closeModifiers set, an open modifiers group is closed first; a second back then
			// returns to the main menu.
			if (scenario.modifiersGroup.interactable)
			{
				scenario.CloseModifiers();
			}
			else
			{
				Object.FindObjectOfType<FinalMenuMainMenu>().Show();
			}
		}
		else if (closeFirstIfOpen != null && closeFirstIfOpen.Showing)
		{
			closeFirstIfOpen.GetComponent<CanvasGroup>().alpha = 0f;
			closeFirstIfOpen.GetComponent<CanvasGroup>().interactable = false;
			closeFirstIfOpen.GetComponent<CanvasGroup>().blocksRaycasts = false;
			closeFirstIfOpen.TransitionOff();
		}
		else if (disconnectIfMP)
		{
			if (NetworkManager.IsMultiplayer)
			{
				NetworkManager.Instance.Disconnect();
			}
			else
			{
				Object.FindObjectOfType<FinalMenuMainMenu>().Show();
			}
		}
		else
		{
			Object.FindObjectOfType<FinalMenuMainMenu>().Show();
		}
	}
}
