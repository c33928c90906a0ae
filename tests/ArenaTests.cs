// Arena challenge: waves played before the crowd to the end of the challenge, the trap grid and the wave stats.
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class ArenaTests : PlayTest
{
	/// <summary>
	/// Turns seconds into a count for Host.Run at 60 per second, rounded up: 10 s gives 600, 0.01 s
	/// gives 1.
	/// </summary>
	static void RunSeconds(float seconds)
	{
		Host.Run(Mathf.CeilToInt(seconds * 60f));
	}

	// Whether the first crowd member seated in the section was last sent to one of the given animation states.
	static bool CrowdIn(Transform section, params string[] states)
	{
		// The loop returns on its first child, so only the first seated member is looked at; a
		// section with no members gives false.
		foreach (Transform member in section)
		{
			// Layer 0 is the Animator's base layer, so a state on any other layer is not seen
			// here.
			AnimatorStateInfo state = member.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);
			return System.Array.Exists(states, s => state.IsName(s));
		}
		return false;
	}

	[Fact]
	public void ArenaChallengeRunsItsWavesBeforeTheCrowdToTheEnd()
	{
		GameScenes.StartGame();
		// Two challenges are registered, so challenge 1 has a following challenge in the list when
		// the arena looks it up.
		GameManager.Instance.arenaChallenges = new[] { GameScenes.CreateChallenge(1), GameScenes.CreateChallenge(2) };
		GameScenes.CreateEntityManager();
		GameScenes.CreateLoadingScreen();
		RunSeconds(2f); // choosing the challenge
		// Playing challenge 1 from the menu loads the Arena scene; one step is enough for it to
		// become active.
		GameScenes.CreateArenaMenu(1).Play();
		Host.Step();
		Assert.Equal("Arena", SceneManager.GetActiveScene().name);
		// The scene holds no content, so the arena is built after the load, and its stats panel
		// and crowd are looked up from it.
		Arena arena = GameScenes.CreateArena();
		ArenaStatsUI stats = arena.statsObject.GetComponent<ArenaStatsUI>();
		CanvasGroup statsPanel = stats.GetComponent<CanvasGroup>();
		Transform crowd = Object.FindObjectOfType<CrowdSection>().transform;
		Host.Run(3);
		Assert.True(GameManager.IsArena);
		Assert.True(DifficultyManager.ChallengeMode);
		Assert.Same(GameManager.GetChallenge(1), Arena.CurrentChallenge);
		Assert.Equal(0, Arena.CurrentFightIndex);
		// With one member seated, CrowdIn has exactly one animator to read.
		Assert.Equal(1, crowd.childCount);

		// A fight with nobody left standing ends its wave: the crowd cheers, then the stats offer the next wave.
		Assert.True(GameManager.ArenaEnd);
		Assert.True(CrowdIn(crowd, "CheerA", "CheerB", "ClapA"));
		// Ten seconds lets the stats panel fade fully in; after the first wave it offers the next
		// wave and hides the restart button.
		RunSeconds(10f);
		Assert.Equal(1f, statsPanel.alpha);
		Assert.True(stats.nextWaveButton.activeSelf);
		Assert.False(stats.restartChallengeButton.activeSelf);

		// NextWave advances to fight index 1 and hides the panel at once; four seconds later the
		// panel is back with the buttons swapped, so this fight counts as the challenge's last.
		stats.NextWave();
		Host.Step();
		Assert.Equal(1, Arena.CurrentFightIndex);
		Assert.Equal(0f, statsPanel.alpha);
		RunSeconds(4f);
		Assert.Equal(1f, statsPanel.alpha);
		Assert.False(stats.nextWaveButton.activeSelf);
		Assert.True(stats.restartChallengeButton.activeSelf);

		// A fresh loading screen is made before the restart, as the first load did before the
		// menu's Play.
		GameScenes.CreateLoadingScreen();
		stats.RestartChallenge();
		Host.Step();
		Assert.Equal("Arena", SceneManager.GetActiveScene().name);
		GameScenes.CreateArena();
		Host.Run(3);
		Assert.Same(GameManager.GetChallenge(1), Arena.CurrentChallenge);
		Assert.Equal(0, Arena.CurrentFightIndex);
		// Errors are gathered over the whole test; on failure the message lists each one.
		Assert.True(errors.Count == 0, string.Join("\n", errors));
	}

	[Fact]
	public void FightTrapsSitOnTheFloorGridWithTheirTypesTimings()
	{
		// Trap keys are tile numbers of a grid 30 tiles deep: x = key / 30 and z = key % 30, so 65
		// is (2, 5), 599 is (19, 29) and 30 is (1, 0).
		Arena.Challenge.Fight fight = new Arena.Challenge.Fight();
		fight.AddTrap(65, Arena.ChallengeTrap.Type.Blades);
		fight.AddTrap(599, Arena.ChallengeTrap.Type.GroundSpikes);
		fight.AddTrap(30, Arena.ChallengeTrap.Type.DirectionFlameThrower);

		Arena.ChallengeTrap blades = fight.GetTrap(65);
		Assert.Equal(Arena.ChallengeTrap.Type.Blades, blades.type);
		Assert.Equal(2, blades.positionX);
		Assert.Equal(5, blades.positionZ);
		// Each type brings its own timings: Blades wait 5 and act 11.5, GroundSpikes act 2,
		// DirectionFlameThrower acts 12.
		Assert.Equal(5f, blades.inactiveTime);
		Assert.Equal(11.5f, blades.activeTime);
		Assert.Equal(FloorGrid.GetTilePosition(2, 5), FloorGrid.GetTilePosition(65));
		Arena.ChallengeTrap spikes = fight.GetTrap(599);
		Assert.Equal(19, spikes.positionX);
		Assert.Equal(29, spikes.positionZ);
		Assert.Equal(2f, spikes.activeTime);
		Assert.Equal(12f, fight.GetTrap(30).activeTime);
		Assert.Equal(1, fight.GetTrap(30).positionX);

		// No trap is keyed 66, so GetTrap gives null and RemoveTrap leaves the three traps as they
		// were.
		Assert.Null(fight.GetTrap(66));
		fight.RemoveTrap(66);
		Assert.Equal(3, fight.traps.Count);
		fight.RemoveTrap(65);
		Assert.Null(fight.GetTrap(65));
		Assert.Equal(2, fight.traps.Count);

		// A tile outside the arena's oval is taken but gets no trap.
		FloorGrid grid = new GameObject("Floor").AddComponent<FloorGrid>();
		GameObject trap;
		// CreateTile returns false with no trap object for tile (0, 0), yet the tile is then
		// counted as holding a trap.
		Assert.False(grid.CreateTile(0, 0, 0f, Arena.ChallengeTrap.Type.Blades, out trap));
		Assert.Null(trap);
		Assert.True(grid.HasTrap(0, 0));
		// A tile never created reads as holding no trap.
		Assert.False(grid.HasTrap(10, 15));
		// Unlike the tile indices, the float position (0, 0) counts as inside the oval.
		Assert.True(FloorGrid.PositionInsideOval(0f, 0f));
	}

	[Fact]
	public void WaveStatsAndCrowdFactionsFollowTheFight()
	{
		GameObject panel = new GameObject("ArenaStats");
		EndOfArenaWaveStats waveStats = panel.AddComponent<EndOfArenaWaveStats>();
		waveStats.leftSideText = panel.AddComponent<UnityEngine.UI.Text>();
		// The left column shows wave time over total time as minutes, seconds and hundredths: 65.5
		// s gives 01:05.50 and 125.25 s gives 02:05.25.
		Arena.WaveTime = 65.5f;
		Arena.TotalTime = 125.25f;
		waveStats.ShowStats();
		Assert.Equal("01:05.50\n02:05.25", waveStats.leftSideText.text);

		// The crowd is seated by the fighters' factions; types of no faction sit with the bikers.
		Assert.Equal(Arena.CharacterFaction.Biker, Arena.GetFactionOfType(Arena.ChallengeEnemy.Type.Boxer));
		Assert.Equal(Arena.CharacterFaction.PrisonGuard, Arena.GetFactionOfType(Arena.ChallengeEnemy.Type.PrisonRiotGuard));
		Assert.Equal(Arena.CharacterFaction.Biker, Arena.GetFactionOfType(Arena.ChallengeEnemy.Type.Chef));
	}
}
