using System.IO;
using Rewired;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class PlayTestTests : UserLevelTest
{
	[Fact]
	public void APlayTestRunsTheSavedTempLevelAndItsScreenshotBecomesThePreview()
	{
		StartGame();
		LevelEditor editor = LevelScenes.OpenLevelEditorFromMenu();
		editor.ChangeLevelName("Test Run");
		string simpleName = LevelEditor.CurrentLevelSimpleName;

		GameScenes.CreateLoadingScreen();
		// The scene change requested by the play button is seen only after the next step.
		LevelEditorUI.Instance.ButtonDoPlay();
		Host.Step();
		Assert.Equal("LevelEditorPlay", SceneManager.GetActiveScene().name);
		// The level is played from the temp file under TempFiles, not from a saved level file, and
		// reading the name back from it shows it was written before the scene changed.
		string tempFile = Path.Combine(dataPath, "TempFiles", "_TempLevel.tmp.lev");
		Assert.Equal(tempFile, LevelEditor.LevelFileToPlay);
		byte version;
		Assert.Equal("Test Run", LevelEditor.GetLevelNameFromFile(tempFile, out version));
		Assert.True(LevelEditor.TestingLevel);
		Assert.False(LevelEditor.TestingWithCheats);

		// In the played level F8 takes the preview shot.
		new GameObject("AddMissingManagers").AddComponent<AddMissingManagers>();
		PauseMenu pauseMenu = GameScenes.CreatePauseMenu();
		Host.Step();
		GameScenes.Press(KeyCode.F8);
		// The shot is written under the level's simple name with a .png.tmp suffix, next to where
		// the final preview will go.
		string screenshot = Path.Combine(dataPath, "CreatedLevelPreviews", simpleName + ".png.tmp");
		Assert.True(File.Exists(screenshot));

		// The pause button is held for exactly one step through player 0 and then released.
		ReInput.players.GetPlayer(0).SetButton(InputSystem.ActionPause, true);
		Host.Step();
		ReInput.players.GetPlayer(0).SetButton(InputSystem.ActionPause, false);
		Assert.True(GameManager.Paused);
		pauseMenu.QuitToMenu();
		Host.Step();
		Assert.Equal("LevelEditor", SceneManager.GetActiveScene().name);
		editor = LevelScenes.CreateLevelEditor();
		Host.Step();

		Assert.Equal("Test Run", editor.ugcLevel.levelName);
		Assert.Equal(simpleName, LevelEditor.CurrentLevelSimpleName);
		string preview = Path.Combine(dataPath, "CreatedLevelPreviews", simpleName + ".jpg");
		// Reopening the editor replaces the .tmp shot with a JPEG, whose first two bytes are the
		// JPEG start-of-image marker FF D8.
		Assert.False(File.Exists(screenshot));
		byte[] jpg = File.ReadAllBytes(preview);
		Assert.Equal(new byte[] { 0xFF, 0xD8 }, new[] { jpg[0], jpg[1] });
		// The 2×2 size is only a starting size; LoadImage resizes the texture to the decoded
		// image, which must be 640×360.
		Texture2D image = new Texture2D(2, 2);
		image.LoadImage(jpg);
		Assert.Equal(new[] { 640, 360 }, new[] { image.width, image.height });
		Assert.Empty(errors);
	}

	[Fact]
	public void AnEasyPlayTestIsPlayedWithCheatsAndAPlainOneWithout()
	{
		StartGame();
		LevelScenes.OpenLevelEditorFromMenu();
		GameScenes.CreateLoadingScreen();
		LevelEditorUI.Instance.ButtonDoPlayEasy();
		Host.Step();
		new GameObject("AddMissingManagers").AddComponent<AddMissingManagers>();
		Host.Step();
		// The easy button turns on all three cheats checked here.
		Assert.True(LevelEditor.TestingWithCheats);
		Assert.True(CheatsManager.Invincibility);
		Assert.True(CheatsManager.WeakEnemies);
		Assert.True(CheatsManager.UnlimitedPower);

		// Going back to the editor and using the plain play button must clear all three, so no
		// cheat state carries over from the earlier play test.
		GameManager.LoadLevelEditor();
		Host.Step();
		LevelScenes.CreateLevelEditor();
		Host.Step();
		GameScenes.CreateLoadingScreen();
		LevelEditorUI.Instance.ButtonDoPlay();
		Host.Step();
		new GameObject("AddMissingManagers").AddComponent<AddMissingManagers>();
		Host.Step();
		Assert.False(LevelEditor.TestingWithCheats);
		Assert.False(CheatsManager.Invincibility);
		Assert.False(CheatsManager.WeakEnemies);
		Assert.False(CheatsManager.UnlimitedPower);
	}

	[Fact]
	public void SavingUnderANameCarriesThePreviewAlong()
	{
		LevelEditor editor = LevelScenes.CreateLevelEditor();
		Host.Step();
		Assert.False(editor.DoesCurrentPreviewImageExist());
		// A blank JPEG at the preview size written to the current preview path makes a preview
		// exist before the first save.
		Texture2D shot = new Texture2D(LevelEditor.PreviewImageWidth, LevelEditor.PreviewImageHeight);
		File.WriteAllBytes(editor.GetCurrentPreviewImagePath(), shot.EncodeToJPG(78));

		editor.SaveLevel("Named");
		// Saving under "Named" moves the preview to Named.jpg and loads it into
		// ugcLevel.previewImage at the preview height.
		Assert.Equal(Path.Combine(dataPath, "CreatedLevelPreviews", "Named.jpg"), editor.GetCurrentPreviewImagePath());
		Assert.True(editor.DoesCurrentPreviewImageExist());
		Assert.Equal(LevelEditor.PreviewImageHeight, editor.ugcLevel.previewImage.height);

		// Saving again under the same name keeps the preview where it is.
		editor.ChangeLevelName("Named Again");
		editor.SaveLevel("Named");
		Assert.True(File.Exists(LevelEditor.CurrentLevelFile));
		Assert.False(LevelEditor.UnsavedChanges);
		Assert.Empty(errors);
	}

	/// <summary>
	/// Steps until Time.time has gained the given seconds; Time.time is scaled, so a time scale
	/// below 1 needs more steps, and at 0 the loop would not end.
	/// </summary>
	static void PlayFor(float seconds)
	{
		float start = Time.time;
		while (Time.time - start < seconds)
		{
			Host.Step();
		}
	}

	[Fact]
	public void APlayTestWithoutAnEndZoneIsWonOnceNoEnemyIsLeftAndMarksTheLevelCompleted()
	{
		StartGame();
		LevelEditor editor = LevelScenes.OpenLevelEditorFromMenu();

		// With its end zone the level is won only by reaching it.
		GameScenes.CreateLoadingScreen();
		LevelEditorUI.Instance.ButtonDoPlay();
		Host.Step();
		LevelScenes.CreateLevelEditorPlay();
		// Six seconds of play with the end zone in place start the level but do not win it.
		PlayFor(6f);
		Assert.True(LevelEditorPlay.StartedPlaying);
		Assert.False(GameManager.HasWon);

		GameManager.LoadLevelEditor();
		Host.Step();
		editor = LevelScenes.CreateLevelEditor();
		Host.Step();
		Assert.False(LevelEditor.HasLevelBeenCompleted(editor.ugcLevel));
		// Deleting the first zone leaves the level with no zones, as the empty zoneStates checked
		// later shows.
		editor.DeleteZone(editor.zones[0]);
		GameScenes.CreateLoadingScreen();
		LevelEditorUI.Instance.ButtonDoPlay();
		Host.Step();
		LevelScenes.CreateLevelEditorPlay();
		// The win comes between four and six seconds of play.
		PlayFor(4f);
		Assert.False(GameManager.HasWon);
		PlayFor(2f);
		Assert.True(GameManager.HasWon);

		GameManager.LoadLevelEditor();
		Host.Step();
		editor = LevelScenes.CreateLevelEditor();
		Host.Step();
		// The win is recorded on the level, so the reopened editor reports it as completed.
		Assert.Empty(editor.ugcLevel.zoneStates);
		Assert.True(LevelEditor.HasLevelBeenCompleted(editor.ugcLevel));
		Assert.Empty(errors);
	}
}
