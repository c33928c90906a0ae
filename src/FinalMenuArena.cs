/*
 * Runs the arena challenge screen. LateUpdate watches its transition's Showing state: it blocks
 * background auto-change while the screen shows, requests background 4 on the frame it appears and
 * allows auto-change again on the frame it hides. With SteamManager initialized, a move of the
 * challenge scroller reloads the details and the leaderboard. A new display type from the
 * leaderboard scroller reloads only the leaderboard. Play starts the chosen challenge in the Arena
 * scene.
 */
using UnityEngine;
using Beebyte.Obfuscator;

public class FinalMenuArena : MonoBehaviour
{
	public ChallengeOption challengeDetails;
	public FinalMenuScrollerButton challengeScroller;
	public FinalMenuScrollerButton leaderboardScroller;
	public FinalMenuLeaderboardUI leaderboardUI;
	
	FinalMenuTransition transition;
	
	bool wasShowing = false;
	int previousChallengeIndex = -1;
	int previousLeaderboardIndex = -1;
	
	void OnEnable()
	{
		this.transition = base.GetComponent<FinalMenuTransition>();
	}

	void LateUpdate()
	{
		if (this.wasShowing && !this.transition.Showing)
		{
			MenuBackgroundManager.CanAutoChange = true;
		}
		else if (this.transition.Showing)
		{
			MenuBackgroundManager.CanAutoChange = false;
		}
		
		if (!this.wasShowing && this.transition.Showing)
		{
			MenuBackgroundManager.DesiredIndex = 4;
		}
		
		this.wasShowing = this.transition.Showing;
		
		if (SteamManager.Initialized)
		{
			if (previousChallengeIndex != challengeScroller.index)
			{
				previousChallengeIndex = challengeScroller.index;
				SetupChallengeDetails(previousChallengeIndex);
				// Leaderboards take a one-based challenge number, so scroller index 0 asks for
				// challenge 1.
				leaderboardUI.ShowLeaderboardForArenaChallenge(challengeScroller.index + 1);
			}
			
			if (previousLeaderboardIndex != leaderboardScroller.index)
			{
				previousLeaderboardIndex = leaderboardScroller.index;
				if (leaderboardUI.SetDisplayType((FinalMenuLeaderboardUI.DisplayType)previousLeaderboardIndex))
				{
					leaderboardUI.ShowLeaderboardForArenaChallenge(challengeScroller.index + 1);
				}
			}
		}
	}
	
	void SetupChallengeDetails(int challengeIndex)
	{
		this.challengeDetails.challenge = GameManager.GetChallenge(challengeIndex);
		this.challengeDetails.Setup();
	}
	
	[SkipRename]
	public void Play()
	{
		DifficultyManager.SetMode(true);
		Arena.CurrentFightIndex = 0;
		int val = this.challengeScroller.index;
		// A negative scroller index is clamped to challenge 0.
		if (val < 0) val = 0;
		Arena.CurrentChallenge = GameManager.GetChallenge(val);
		GameManager.LoadLevel("Arena", false, val, 0L);
	}

}
