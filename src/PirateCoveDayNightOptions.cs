/*
 * Shows the day/night panel only while the main menu is on level index 3 and the microfiche
 * scroller is not scrolling. It does this by switching the CanvasGroup's alpha, interactivity and
 * raycast blocking. OnEnable finds MainMenu and MicroficheScroller in the scene and syncs
 * dayToggle with PirateCove.Night.
 */
using UnityEngine;
using UnityEngine.UI;

public class PirateCoveDayNightOptions : MonoBehaviour
{
	public CanvasGroup uiObject;
	public Toggle dayToggle;

	MainMenu mainMenu;
	MicroficheScroller scroller;
	bool isShowing;

	void OnEnable ()
	{
		mainMenu = FindObjectOfType (typeof(MainMenu)) as MainMenu;
		scroller = FindObjectOfType (typeof(MicroficheScroller)) as MicroficheScroller;

		// Starts as the opposite of the at-rest answer, so a first Update off level 3 runs Hide,
		// and one on level 3 at rest runs Show.
		isShowing = mainMenu.levelIndex != 3;

		dayToggle.isOn = !PirateCove.Night;
	}

	void Update ()
	{
		bool shouldBeShowing = !scroller.isScrolling && mainMenu.levelIndex == 3;

		// Show and Hide run only on a change of state, not every frame.
		if (shouldBeShowing != isShowing)
		{
			isShowing = !isShowing;
			if (isShowing)
			{
				Show ();
			}
			else
			{
				Hide ();
			}
		}
	}

	public void Show()
	{
		uiObject.alpha = 1f;
		uiObject.interactable = true;
		uiObject.blocksRaycasts = true;
	}

	public void Hide()
	{
		uiObject.alpha = 0f;
		uiObject.interactable = false;
		uiObject.blocksRaycasts = false;
	}

	public void DayCheckboxPressed ()
	{
	}
}
