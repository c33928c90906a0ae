/*
 * These tests run the game with a Steam manager that finds no authorised user. They check the
 * microfiche readout and the piracy overlay: the readout names the missing user at once. The
 * overlay starts at alpha 0 with its canvas group handed over, then fades up to 0.4 on a fixed
 * cycle, and the cycle keeps running while game time is stopped.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LicenceTests : GameTest
{
	const int FramesPerSecond = 60;

	/// <summary>
	/// Converts seconds to whole steps at 60 per second, so 53 s is 3180 steps and 2 s is 120.
	/// </summary>
	static void RunSeconds(float seconds)
	{
		Host.Run(Mathf.RoundToInt(seconds * FramesPerSecond));
	}

	[Fact]
	public void WithSteamRefusingTheNagShowsFiveSecondsEveryFiftyFive()
	{
		CollectErrors(true);
		new GameObject("Steam").AddComponent<SteamManager>();
		GameObject hud = new GameObject("PiracyUI");
		CanvasGroup group = hud.AddComponent<CanvasGroup>();
		group.alpha = 0f;
		hud.AddComponent<PiracyUI>().canvasGroup = group;
		GameObject microfiche = new GameObject("Readout");
		MicroficheReadout readout = microfiche.AddComponent<MicroficheReadout>();
		readout.readoutText = GameScenes.UIChild(microfiche, "Text").AddComponent<Text>();

		RunSeconds(1f);
		Assert.False(GameManager.IsUserAuthorized());
		Assert.Contains("No authorised Steam user detected", readout.readoutText.text);
		Assert.Equal(230f, readout.screenHeight);

		RunSeconds(53f);
		Assert.Equal(0f, group.alpha);
		RunSeconds(2f);
		Assert.Equal(0.4f, group.alpha);
		RunSeconds(4f);
		Assert.Equal(0.4f, group.alpha);
		RunSeconds(2f);
		Assert.Equal(0f, group.alpha);

		// It comes back, game time stopped or not.
		TimeScaleManager.SetTimeScale(0f);
		RunSeconds(53f);
		Assert.Equal(0f, group.alpha);
		RunSeconds(2f);
		Assert.Equal(0.4f, group.alpha);
		Assert.True(errors.Count == 0, string.Join("\n", errors));
	}
}
