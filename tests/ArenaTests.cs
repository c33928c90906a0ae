using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class ArenaTests : PlayTest
{
	static void RunSeconds(float seconds)
	{
		Host.Run(Mathf.CeilToInt(seconds * 60f));
	}

	// Whether the first crowd member seated in the section was last sent to one of the given animation states.
	static bool CrowdIn(Transform section, params string[] states)
	{
		foreach (Transform member in section)
		{
			AnimatorStateInfo state = member.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);
			return System.Array.Exists(states, s => state.IsName(s));
		}
		return false;
	}

	[Fact]
	public void ArenaChallengeRunsItsWavesBeforeTheCrowdToTheEnd()
	{
		GameScenes.StartGame();
		GameManager.Instance.arenaChallenges = new[] { GameScenes.CreateChallenge(1), GameScenes.CreateChallenge(2) };
		GameScenes.CreateEntityManager();
		GameScenes.CreateLoadingScreen();
		RunSeconds(2f); // choosing the challenge
		GameScenes.CreateArenaMenu(1).Play();
		Host.Step();
		Assert.Equal("Arena", SceneManager.GetActiveScene().name);
		Arena arena = GameScenes.CreateArena();
		ArenaStatsUI stats = arena.statsObject.GetComponent<ArenaStatsUI>();
		CanvasGroup statsPanel = stats.GetComponent<CanvasGroup>();
		Transform crowd = Object.FindObjectOfType<CrowdSection>().transform;
		Host.Run(3);
		Assert.True(GameManager.IsArena);
		Assert.True(DifficultyManager.ChallengeMode);
		Assert.Same(GameManager.GetChallenge(1), Arena.CurrentChallenge);
		Assert.Equal(0, Arena.CurrentFightIndex);
		Assert.Equal(1, crowd.childCount);

		// A fight with nobody left standing ends its wave: the crowd cheers, then the stats offer the next wave.
		Assert.True(GameManager.ArenaEnd);
		Assert.True(CrowdIn(crowd, "CheerA", "CheerB", "ClapA"));
		RunSeconds(10f);
		Assert.Equal(1f, statsPanel.alpha);
		Assert.True(stats.nextWaveButton.activeSelf);
		Assert.False(stats.restartChallengeButton.activeSelf);

		stats.NextWave();
		Host.Step();
		Assert.Equal(1, Arena.CurrentFightIndex);
		Assert.Equal(0f, statsPanel.alpha);
		RunSeconds(4f);
		Assert.Equal(1f, statsPanel.alpha);
		Assert.False(stats.nextWaveButton.activeSelf);
		Assert.True(stats.restartChallengeButton.activeSelf);

		GameScenes.CreateLoadingScreen();
		stats.RestartChallenge();
		Host.Step();
		Assert.Equal("Arena", SceneManager.GetActiveScene().name);
		GameScenes.CreateArena();
		Host.Run(3);
		Assert.Same(GameManager.GetChallenge(1), Arena.CurrentChallenge);
		Assert.Equal(0, Arena.CurrentFightIndex);
		Assert.True(errors.Count == 0, string.Join("\n", errors));
	}
}
