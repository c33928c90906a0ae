// The pause menu and the time scale.
using UnityEngine;
using Xunit;

public class PauseTests : PlayTest
{
	[Fact]
	public void PauseKeyStopsTimeAndOpensThePauseMenuUntilPressedAgain()
	{
		GameScenes.LoadFromMenu("BikerBar-Standard");
		GameScenes.CreateLevel();
		BrawlScenes.CreatePlayer();
		PauseMenu pauseMenu = GameScenes.CreatePauseMenu();
		Host.Run(3);
		// Three frames after loading the level, the time scale must still be the normal 1.
		Assert.Equal(1f, Time.timeScale);

		GameScenes.Press(InputSystem.ActionPause);
		Assert.True(GameManager.Paused);
		Assert.Equal(0f, Time.timeScale);
		CanvasGroup group = pauseMenu.GetComponent<CanvasGroup>();
		Assert.Equal(1f, group.alpha);
		Assert.True(group.interactable);
		Assert.Equal(1f, pauseMenu.gifMakerGroup.alpha);
		// Level time read during the pause must not move over the next ten frames.
		float levelTime = GameManager.LevelTime;
		Host.Run(10);
		Assert.Equal(levelTime, GameManager.LevelTime);

		GameScenes.Press(InputSystem.ActionPause);
		Assert.False(GameManager.Paused);
		Assert.Equal(1f, Time.timeScale);
		Assert.False(group.interactable);
		Assert.Equal(0f, pauseMenu.gifMakerGroup.alpha);
		// One step after unpausing is enough for level time to advance again.
		Host.Step();
		Assert.True(GameManager.LevelTime > levelTime);
		// errors gathers the errors logged during the test, and joining them as the message lists
		// them all if this fails.
		Assert.True(errors.Count == 0, string.Join("\n", errors));
	}

	[Fact]
	public void TimeScaleBlendsAndEasesInRealTimeAndPausesAtZero()
	{
		GameScenes.StartGame();
		GameScenes.CreateEntityManager();
		int slowed = 0;
		int normal = 0;
		// The counters are plain locals that the static callbacks increment, and the finally block
		// removes both handlers so later tests don't keep adding to them.
		System.Action onSlow = () => slowed++;
		System.Action onNormal = () => normal++;
		TimeScaleManager.TimeSlowCallbacks += onSlow;
		TimeScaleManager.TimeNormalCallbacks += onNormal;
		try
		{
			TimeScaleManager.SetTimeScale(0.5f, 1f);
			Host.Run(30);
			// These windows fit a one-second blend at 60 frames a second: after 30 frames it is
			// halfway, 1 − 0.5 × 0.5 = 0.75, and after 61 frames the 0.5 target is reached.
			Assert.InRange(Time.timeScale, 0.73f, 0.77f);
			Host.Run(31);
			Assert.Equal(0.5f, Time.timeScale);
			Assert.Equal(1, slowed);

			// Back to normal at 4 a second.
			TimeScaleManager.DesiredTimeScale = 1f;
			// At 60 frames a second, four frames raise 0.5 by about 4/60 × 4 ≈ 0.27, to near 0.77;
			// four more would pass 1, where the scale stops.
			Host.Run(4);
			Assert.InRange(Time.timeScale, 0.7f, 0.8f);
			Host.Run(4);
			Assert.Equal(1f, Time.timeScale);
			Assert.Equal(1, normal);

			// Pausing sets both the time scale and the unscaled unpaused delta to 0, and each
			// counter rises to 2, so pausing counts as a slow-down and unpausing as a return to
			// normal.
			GameManager.Pause();
			Host.Run(10);
			Assert.Equal(0f, Time.timeScale);
			Assert.Equal(0f, TimeScaleManager.UnscaledUnPausedDeltaTime);
			Assert.True(GameManager.UnPause());
			Assert.Equal(1f, Time.timeScale);
			Assert.Equal(2, slowed);
			Assert.Equal(2, normal);
		}
		finally
		{
			TimeScaleManager.TimeSlowCallbacks -= onSlow;
			TimeScaleManager.TimeNormalCallbacks -= onNormal;
		}
	}

	[Fact]
	public void ResumingReturnsToBerserkSlowMotionUnlessSlowMotionIsOff()
	{
		GameScenes.LoadFromMenu("BikerBar-Standard");
		GameScenes.CreateLevel();
		PTTRPlayer player = BrawlScenes.CreatePlayer();
		BrawlScenes.CreatePowerHUD();
		PauseMenu pauseMenu = GameScenes.CreatePauseMenu();
		Host.Step();
		// With 50 special, the second power starts the berserk rage, and 150 frames give its slow
		// motion time to reach BerserkTimeScale.
		player.SetSpecial(50f);
		GameScenes.Press(InputSystem.ActionPower2);
		Host.Run(150);
		Assert.True(player.raging);
		Assert.Equal(PTTRPlayer.BerserkTimeScale, Time.timeScale, 3);

		GameScenes.Press(InputSystem.ActionPause);
		Assert.Equal(0f, Time.timeScale);
		// Resuming returns to the berserk scale, not to 1.
		pauseMenu.ResumeGame();
		Assert.False(GameManager.Paused);
		Assert.Equal(PTTRPlayer.BerserkTimeScale, Time.timeScale, 3);

		Host.Step();
		GameScenes.Press(InputSystem.ActionPause);
		Assert.True(GameManager.Paused);
		// With NoSlowMo added while paused, resuming gives a time scale of 1 even though the rage
		// was running.
		LevelModifiers.AddModifier(LevelModifiers.Modifier.NoSlowMo);
		pauseMenu.ResumeGame();
		Assert.Equal(1f, Time.timeScale);
		Assert.True(errors.Count == 0, string.Join("\n", errors));
	}
}
