/*
 * Runs the scenario selection panel by polling the level, mode and leaderboard scrollers and
 * reacting to changes: it updates the leaderboard view, the menu background, which controls are
 * visible and the explicit gamepad navigation. While the panel's transition is showing, automatic
 * background changes are blocked and the background follows the chosen level; when it hides, they
 * resume. The modifiers sub-panel is opened and closed by swapping interactivity, raycast blocking
 * and alpha between two CanvasGroups. Play sets the difficulty mode and loads the level named by
 * the level and mode indexes.
 */
using UnityEngine;
using UnityEngine.UI;

public class FinalMenuScenarios : MonoBehaviour
{
	public CanvasGroup modifiersGroup;
	public Selectable[] transitionOrder;
	public FinalMenuScrollerButton levelScroller;
	public FinalMenuScrollerButton modeScroller;
	public FinalMenuScrollerButton leaderboardScroller;
	public GameObject modifiersButtonObject;
	public FinalMenuLeaderboardUI leaderboardUI;

	private CanvasGroup scenarioMenuGroup;
	private FinalMenuTransition transition;
	private bool wasShowing;

	/// <summary>
	/// Starting at -1 makes the first frame see a change for any non-negative scroller index.
	/// </summary>
	private int previousLevelIndex = -1;
	private int previousLeaderboardIndex = -1;
	private int previousModeIndex = -1;

	private void OnEnable()
	{
		scenarioMenuGroup = GetComponent<CanvasGroup>();
		transition = GetComponent<FinalMenuTransition>();
		// The modifiers panel starts hidden and takes no input until OpenModifiers.
		modifiersGroup.interactable = false;
		modifiersGroup.blocksRaycasts = false;
		modifiersGroup.ignoreParentGroups = false;
		modifiersGroup.alpha = 0.0f;
	}

	private void Update()
	{
		// A mode change only rebuilds navigation here; which leaderboard and modifiers controls
		// are visible is recomputed only in LateUpdate when the level changes.
		if(previousModeIndex != modeScroller.index)
		{
			previousModeIndex = modeScroller.index;
			SetButtonTransitions();
		}

		// On the frame the panel stops showing, automatic background changes resume; on every
		// frame it shows, they stay blocked.
		if(wasShowing && !transition.Showing)
		{
			MenuBackgroundManager.CanAutoChange = true;
		}
		else if(transition.Showing)
		{
			MenuBackgroundManager.CanAutoChange = false;
		}

		// On the frame the panel starts showing, the background is set to the current level.
		if(!wasShowing && transition.Showing)
		{
			MenuBackgroundManager.DesiredIndex = levelScroller.index;
		}

		wasShowing = transition.Showing;
	}

	private void LateUpdate()
	{
		if(previousLevelIndex != levelScroller.index)
		{
			previousLevelIndex = levelScroller.index;
			// Level index 4 is treated as story: it has no mode or leaderboard scroller and uses
			// background index 5 instead of its own index.
			bool isStory = (levelScroller.index == 4);

			if(!isStory)
			{
				leaderboardUI.ShowLeaderboardForLevel(levelScroller.index);
				MenuBackgroundManager.DesiredIndex = levelScroller.index;
			}
			else
			{
				MenuBackgroundManager.DesiredIndex = 5;
			}

			modeScroller.gameObject.SetActive(!isStory);
			// Example: level 2 with mode 1 shows the mode and leaderboard scrollers and hides the
			// modifiers button; level 4 hides both scrollers and shows the modifiers button.
			leaderboardScroller.gameObject.SetActive(!isStory && modeScroller.index == 1);

			modifiersButtonObject.SetActive(isStory || modeScroller.index == 0);

			// Runs after the SetActive calls so the activeInHierarchy checks in
			// SetButtonTransitions see the new visibility.
			SetButtonTransitions();
		}

		if(previousLeaderboardIndex != leaderboardScroller.index)
		{
			previousLeaderboardIndex = leaderboardScroller.index;

			// The scroller index is cast straight to DisplayType, so the scroller's positions
			// follow that enum's order; the leaderboard is reloaded only when SetDisplayType
			// returns true.
			if(leaderboardUI.SetDisplayType((FinalMenuLeaderboardUI.DisplayType)previousLeaderboardIndex))
			{
				leaderboardUI.ShowLeaderboardForLevel(levelScroller.index);
			}
		}
	}

	/// <summary>
	/// Rebuilds gamepad navigation: element 0 goes down to element 1 and up to the first usable
	/// entry from index 2 on, and each interactable entry from index 2 on goes down to element 0.
	/// </summary>
	private void SetButtonTransitions()
	{
		// Takes the first of entries 2, 3 and 4 that is interactable and active, then entry 5 if
		// it is interactable (its active state is not checked), and otherwise entry 2. Example: if
		// 2 and 3 are hidden and 4 is active, up is 4.
		Selectable up = transitionOrder.Length > 2 && transitionOrder[2].interactable && transitionOrder[2].gameObject.activeInHierarchy ? transitionOrder[2] :
			(transitionOrder.Length > 3 && transitionOrder[3].interactable && transitionOrder[3].gameObject.activeInHierarchy ? transitionOrder[3] :
			(transitionOrder.Length > 4 && transitionOrder[4].interactable && transitionOrder[4].gameObject.activeInHierarchy ? transitionOrder[4] :
			(transitionOrder.Length > 5 && transitionOrder[5].interactable ? transitionOrder[5] : transitionOrder[2])));

		// Left and right are cleared, so element 0 navigates only vertically.
		transitionOrder[0].navigation = new Navigation{mode = Navigation.Mode.Explicit, selectOnUp = up, selectOnDown = transitionOrder[1], selectOnLeft = null, selectOnRight = null};

		for(int i = 2; i < transitionOrder.Length; i++)
		{
			if(transitionOrder[i].interactable)
			{
				// Navigation is a struct, so it is copied, edited and assigned back.
				Navigation nav = transitionOrder[i].navigation;
				nav.selectOnDown = transitionOrder[0];
				transitionOrder[i].navigation = nav;
			}
		}
	}

	[Beebyte.Obfuscator.SkipRename]
	public void OpenModifiers()
	{
		// The scenario group stops taking input while the modifiers panel is open;
		// ignoreParentGroups makes the modifiers group ignore any parent CanvasGroup settings.
		scenarioMenuGroup.interactable = false;
		scenarioMenuGroup.blocksRaycasts = false;

		modifiersGroup.interactable = true;
		modifiersGroup.blocksRaycasts = true;
		modifiersGroup.ignoreParentGroups = true;
		modifiersGroup.alpha = 1.0f;
		modifiersGroup.GetComponent<FinalMenuTransition>().TransitionOn();

		InputSystem.SelectUIObject(null);
	}

	[Beebyte.Obfuscator.SkipRename]
	public void CloseModifiers()
	{
		scenarioMenuGroup.interactable = true;
		scenarioMenuGroup.blocksRaycasts = true;

		modifiersGroup.interactable = false;
		modifiersGroup.blocksRaycasts = false;
		modifiersGroup.ignoreParentGroups = false;
		modifiersGroup.alpha = 0.0f;
		modifiersGroup.GetComponent<FinalMenuTransition>().TransitionOff();

		// Gamepad focus goes back to the modifiers button.
		InputSystem.SelectUIObject(modifiersButtonObject);
	}

	[Beebyte.Obfuscator.SkipRename]
	public void Play()
	{
		// Challenge mode is on only when the level supports it and mode index 1 is chosen; the
		// level name is looked up from both indexes.
		DifficultyManager.SetMode(PaintTheTownRed.DoesLevelHaveChallengeMode(levelScroller.index) && modeScroller.index == 1);
		GameManager.LoadLevel(PaintTheTownRed.GetLevelName(levelScroller.index, modeScroller.index));
	}
}
