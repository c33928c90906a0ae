/*
 * Checks how level files are written and read: a save from the save menu loaded back through the
 * load menu, hand-built files in older, newer and damaged forms, and the F5 quick save.
 * WriteLevelFile assembles the compressed layout directly, so name and version reading and the
 * repairs made to version 1 files are checked without going through the editor's own writer.
 * TwoRoomsWithAOneSidedJoin provides a level with things for those repairs to mend. Files are
 * written under the test's dataPath.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class LevelFileTests : UserLevelTest
{
	/// <summary>
	/// Adds the character straight to the level data, then records a history step and rebuilds the
	/// editor's character objects from it.
	/// </summary>
	static UGCLevel.Character PlaceCharacter(LevelEditor editor)
	{
		UGCLevel.Character character = new UGCLevel.Character();
		character.id = editor.ugcLevel.GetNewCharacterID();
		character.position = new Vector3(1f, 0f, 2f);
		character.health = 150f;
		character.faction = 3;
		character.CanBeKnockedDown = true;
		editor.ugcLevel.characters.Add(character);
		editor.RecordState();
		editor.RecreateCharacters();
		return character;
	}

	[Fact]
	public void ALevelSavedFromTheSaveMenuLoadsBackFromTheLoadMenu()
	{
		LevelEditor editor = LevelScenes.CreateLevelEditor();
		LevelEditorSaveUI saveMenu = LevelScenes.CreateSaveMenu();
		Host.Step();
		// The trailing space is dropped: the name reads back from the file as "Bar Fight".
		LevelEditorUI.Instance.levelName.text = "Bar Fight ";
		LevelEditorUI.Instance.LevelNameChanged();
		PlaceCharacter(editor);
		editor.ugcLevel.version2Extra.musicMode = 2;

		saveMenu.nameInputField.text = "BarFight";
		saveMenu.Save();
		// The folder and file are named after the save menu's input, not after the level name.
		string file = Path.Combine(dataPath, "CreatedLevels", "BarFight", "BarFight.lev");
		Assert.True(File.Exists(file));
		byte version;
		Assert.Equal("Bar Fight", LevelEditor.GetLevelNameFromFile(file, out version));
		// A fresh save is written as version 3.
		Assert.Equal(3, version);
		string savedName;
		Assert.Equal(editor.ugcLevel.md5Hash, LevelEditor.GetHashFromFile(file, out savedName));

		// A new level clears the characters, so everything checked below has to come from the
		// file.
		LevelEditorUI.Instance.ButtonNewLevel();
		Host.Step();
		Assert.Empty(editor.ugcLevel.characters);
		LevelEditorUI.Instance.loadUI.LoadLevel(0);
		Host.Step();
		Assert.Equal("Bar Fight", editor.ugcLevel.levelName);
		Assert.Equal(file, LevelEditor.CurrentLevelFile);
		// The x values of the default room's corners, from a room spanning -5 to 5.
		Assert.Equal(new[] { -5f, 5f, 5f, -5f }, editor.ugcLevel.roomStates.Single().corners.Select(c => c.x));
		Assert.True(editor.ugcLevel.zoneStates.Single().EndZone);
		UGCLevel.Character loaded = editor.ugcLevel.characters.Single();
		Assert.Equal(new Vector3(1f, 0f, 2f), loaded.position);
		Assert.Equal(150f, loaded.health);
		Assert.Equal(3, loaded.faction);
		Assert.True(loaded.CanBeKnockedDown);
		Assert.Equal(2, editor.ugcLevel.version2Extra.musicMode);
		Assert.Single(editor.proxyCharacters);
		Assert.True(editor.IsLevelSavedAsCurrent());
		Assert.Empty(errors);
	}

	// A level file as the editor writes it: LZ4 (with the length) over [version][name length][name] and the level's
	// parts (version 1 had the level alone, later versions an extra block and its length before it).
	static string WriteLevelFile(string path, byte version, string name, params byte[][] parts)
	{
		byte[] nameBytes = System.Text.Encoding.UTF8.GetBytes(name);
		// The name length takes a single byte and counts UTF-8 bytes, not characters.
		byte[] total = new[] { version, (byte)nameBytes.Length }.Concat(nameBytes).Concat(parts.SelectMany(p => p)).ToArray();
		byte[] compressed = new byte[0];
		Assert.True(LZ4.compressBuffer(total, ref compressed, 9, true));
		File.WriteAllBytes(path, compressed);
		return path;
	}

	static UGCLevel TwoRoomsWithAOneSidedJoin()
	{
		// Two 10 by 10 rooms side by side; room 0 spans x 0 to 10 and room 1 spans x 10 to 20.
		UGCLevel level = new UGCLevel();
		for (byte id = 0; id < 2; ++id)
		{
			UGCLevel.RoomState room = new UGCLevel.RoomState();
			room.roomID = id;
			room.roomInfo.doBackfacesOnFloor = false;
			for (int i = 0; i < 4; ++i)
			{
				// For room 0 this gives (0,0), (10,0), (10,10), (0,10), so its wall 1 runs along x
				// = 10, which is also room 1's wall 3.
				room.corners.Add(new UGCLevel.UGCVector2(id * 10 + (i == 1 || i == 2 ? 10 : 0), i >= 2 ? 10 : 0));
				room.wallConnections.Add(new UGCLevel.WallConnection());
			}
			level.roomStates.Add(room);
		}
		// Only room 0 records the join; room 1's wall 3 keeps a default connection.
		level.roomStates[0].wallConnections[1].otherRoomID = 1;
		level.roomStates[0].wallConnections[1].otherRoomWallIndex = 3;
		// Track 9 is beyond the two tracks the test editor's music catalogue lists.
		level.combatMusic = 9;
		return level;
	}

	[Fact]
	public void OlderFileVersionsAreMendedOnLoadAndFutureOrDamagedFilesAreRefused()
	{
		LevelEditor editor = LevelScenes.CreateLevelEditor();
		Host.Step();
		// The same bytes serve as the file body and as the input for the expected hash.
		byte[] levelData = TwoRoomsWithAOneSidedJoin().SerializeToByteArray();

		// Version 1: the join the other room does not return is cut, floors get back faces, the hash is of the level alone,
		// and a music track the game does not have falls back to the first.
		string oldFile = WriteLevelFile(Path.Combine(dataPath, "old.lev"), 1, "Old", levelData);
		UGCLevel loaded = new UGCLevel();
		Assert.True(LevelEditor.LoadUGCLevelFromFile(oldFile, ref loaded));
		Assert.Equal("Old", loaded.levelName);
		Assert.Equal(1, loaded.version);
		Assert.Equal(NetUtils.Md5Sum(levelData), loaded.md5Hash);
		Assert.Equal(-1, loaded.roomStates[0].wallConnections[1].otherRoomWallIndex);
		Assert.True(loaded.roomStates.All(r => r.roomInfo.doBackfacesOnFloor));
		Assert.Equal(0, loaded.combatMusic);
		string savedName;
		Assert.Equal(loaded.md5Hash, LevelEditor.GetHashFromFile(oldFile, out savedName));

		// Version 4 comes from a newer game: its name and version are readable, the level is not loaded.
		string futureFile = WriteLevelFile(Path.Combine(dataPath, "future.lev"), 4, "Future", BitConverter.GetBytes(0u), levelData);
		byte version;
		Assert.Equal("Future", LevelEditor.GetLevelNameFromFile(futureFile, out version));
		Assert.Equal(4, version);
		// The refused load leaves loaded as it was and logs exactly one error.
		Assert.False(LevelEditor.LoadUGCLevelFromFile(futureFile, ref loaded));
		Assert.Equal("Old", loaded.levelName);
		Assert.Single(errors);

		string damagedFile = Path.Combine(dataPath, "damaged.lev");
		// Bytes that WriteLevelFile did not produce are refused as well, again leaving loaded
		// unchanged.
		File.WriteAllBytes(damagedFile, Enumerable.Range(0, 64).Select(i => (byte)(i * 37)).ToArray());
		Assert.False(LevelEditor.LoadUGCLevelFromFile(damagedFile, ref loaded));
		// A file that does not exist gives a null hash.
		Assert.Null(LevelEditor.GetHashFromFile(Path.Combine(dataPath, "missing.lev"), out savedName));
		Assert.Equal("Old", loaded.levelName);
	}

	static void PressF5()
	{
		Input.SetKey(KeyCode.F5, true);
		Host.Step();
		Input.SetKey(KeyCode.F5, false);
		Host.Step();
	}

	[Fact]
	public void F5QuickSavesOnlyALevelThatWasSavedByName()
	{
		LevelEditor editor = LevelScenes.CreateLevelEditor();
		Host.Step();
		// Before any save by name, F5 writes no file and the changes stay unsaved.
		PressF5();
		Assert.Empty(Directory.GetFiles(Path.Combine(dataPath, "CreatedLevels"), "*.lev", SearchOption.AllDirectories));
		Assert.True(LevelEditor.UnsavedChanges);

		// After a save by name, a rename leaves the file out of date until F5 writes the new name
		// into it.
		editor.SaveLevel("Quick");
		editor.ChangeLevelName("Renamed");
		Assert.False(editor.IsLevelSavedAsCurrent());
		PressF5();
		byte version;
		Assert.Equal("Renamed", LevelEditor.GetLevelNameFromFile(LevelEditor.CurrentLevelFile, out version));
		Assert.True(editor.IsLevelSavedAsCurrent());
		Assert.False(LevelEditor.UnsavedChanges);
		Assert.Empty(errors);
	}
}
