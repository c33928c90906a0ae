/*
 * Drives the level editor through simulated mouse and keyboard input, one frame per Host.Step,
 * then checks the level data in ugcLevel against the editor's own object lists (rooms, stairs,
 * proxies). ScreenPoint turns floor-plan metres into cursor pixels, and Drag, Click and
 * PressWithCtrl turn those into input frames. Every test builds a fresh editor with
 * LevelScenes.CreateLevelEditor and steps once before acting on it. The tests cover room drawing
 * with undo and redo, wall joins and doors, floor triangulation, history and IDs, and prop
 * placement, and each ends by asserting that nothing was logged as an error.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class LevelEditorTests : UserLevelTest
{
	// The editor's camera looks down on the floor plan: 108 pixels a metre, the screen's centre at the origin.
	static Vector3 ScreenPoint(float x, float z)
	{
		// For example, ScreenPoint(6f, -4f) gives (960 + 648, 540 - 432) = (1608, 108).
		return new Vector3(960f + x * 108f, 540f + z * 108f, 0f);
	}

	/// <summary>
	/// Each input change gets its own frame, so the editor sees the cursor at from, then the press
	/// there, then the move while held, then the release.
	/// </summary>
	static void Drag(Vector3 from, Vector3 to)
	{
		Input.mousePosition = from;
		Host.Step();
		Input.SetMouseButton(0, true);
		Host.Step();
		Input.mousePosition = to;
		Host.Step();
		Input.SetMouseButton(0, false);
		Host.Step();
	}

	/// <summary>
	/// Ctrl goes down with the key and comes up after it, so the frame with the key down also has
	/// Ctrl held; the second step lets both releases register before the next input.
	/// </summary>
	static void PressWithCtrl(KeyCode key)
	{
		Input.SetKey(KeyCode.LeftControl, true);
		Input.SetKey(key, true);
		Host.Step();
		Input.SetKey(key, false);
		Input.SetKey(KeyCode.LeftControl, false);
		Host.Step();
	}

	[Fact]
	public void ARoomDrawnWithTheMouseLiesOnTheFloorCanBeUndoneAndRedoneAndKeepsItsCornerOrderWhenReshaped()
	{
		LevelEditor editor = LevelScenes.CreateLevelEditor();
		Host.Step();
		// A new level starts with one room and a single zone, which is the end zone.
		Assert.Single(editor.ugcLevel.roomStates);
		Assert.True(editor.ugcLevel.zoneStates.Single().EndZone);

		LevelEditorUI.Instance.ButtonSubAddRooms();
		// From (6, -4) to (8.5, -1) metres, which is a 2.5 by 3 metre rectangle.
		Drag(ScreenPoint(6f, -4f), ScreenPoint(8.5f, -1f));
		Host.Step();
		Assert.Equal(2, editor.rooms.Count);
		UGCLevel.RoomState drawn = editor.ugcLevel.roomStates[1];
		// The drawn room takes ID 1, the one after the starting room's.
		Assert.Equal(1, drawn.roomID);
		Assert.Equal(6f, drawn.corners.Min(c => c.x), 2);
		Assert.Equal(8.5f, drawn.corners.Max(c => c.x), 2);
		Assert.Equal(-4f, drawn.corners.Min(c => c.y), 2);
		Assert.Equal(-1f, drawn.corners.Max(c => c.y), 2);
		Assert.Equal(0f, drawn.roomInfo.yPosition);

		// Undo removes the room from both the level data and the editor's rooms, and leaves the
		// end zone as it was.
		PressWithCtrl(KeyCode.Z);
		Assert.Single(editor.ugcLevel.roomStates);
		Assert.Single(editor.rooms);
		Assert.True(editor.ugcLevel.zoneStates.Single().EndZone);

		PressWithCtrl(KeyCode.Y);
		Assert.Equal(2, editor.ugcLevel.roomStates.Count);
		Assert.Equal(2, editor.rooms.Count);

		// Picked by its floor, its third corner dragged out: the room is not taken for inverted, so no corner changes place.
		LevelEditorUI.Instance.ButtonSubEditRooms();
		// (7, -2) lies inside the drawn room's floor, so this selects it; the drag then starts on
		// its third corner, (8.5, -1).
		Click(ScreenPoint(7f, -2f));
		Drag(ScreenPoint(8.5f, -1f), ScreenPoint(9.5f, 0f));
		Vector2[] expected = { new Vector2(6f, -4f), new Vector2(8.5f, -4f), new Vector2(9.5f, 0f), new Vector2(6f, -1f) };
		List<UGCLevel.UGCVector2> corners = editor.ugcLevel.roomStates[1].corners;
		Assert.Equal(expected.Length, corners.Count);
		for (int i = 0; i < expected.Length; ++i)
		{
			// Each corner is checked in its list position to within 0.01 metres, and the message
			// reports where it actually is.
			Assert.True(Vector2.Distance(expected[i], corners[i].AsVector2) < 0.01f, "corner " + i + " at " + corners[i].AsVector2);
		}
		Assert.Empty(errors);
	}

	/// <summary>
	/// Sets the selection directly instead of clicking, both on the editor and on the room itself.
	/// </summary>
	static LevelEditorRoom Select(LevelEditor editor, int roomIndex)
	{
		editor.selectedRoom = editor.rooms[roomIndex];
		editor.selectedRoom.Selected = true;
		return editor.selectedRoom;
	}

	/// <summary>
	/// DoorTypeOptionChanged is called by hand after the dropdown value is set in code; type 1 is
	/// "Single Door" among the options CreateLevelEditor gives the dropdown.
	/// </summary>
	static void ChooseDoorType(LevelEditor editor, int roomIndex, int wall, int doorType)
	{
		Select(editor, roomIndex).SelectWall(wall);
		LevelEditorUI.Instance.roomProperties.doorTypes.value = doorType;
		LevelEditorUI.Instance.DoorTypeOptionChanged();
	}

	[Fact]
	public void JoinedWallsShareOneDoorAndDeletingARoomCutsTheJoin()
	{
		LevelEditor editor = LevelScenes.CreateLevelEditor();
		Host.Step();
		// A second room beside the east wall (wall 1) of the first, picked by its floor; its west wall (wall 3) is Shift-dragged
		// onto the middle of that wall. The longer wall is split at the shorter one's ends, and the middle part is joined.
		editor.AddRoom(new Vector3(6f, 0f, 0f), new Vector3(9f, 0f, 5f), 4f);
		Click(ScreenPoint(7.5f, 2.5f));
		Input.SetKey(KeyCode.LeftShift, true);
		Drag(ScreenPoint(6f, 2.5f), ScreenPoint(5f, 2.5f));
		Input.SetKey(KeyCode.LeftShift, false);
		UGCLevel.RoomState first = editor.ugcLevel.roomStates[0];
		UGCLevel.RoomState second = editor.ugcLevel.roomStates[1];
		// The first room's east wall is split at z = 0 and z = 5, which become its corners 2 and
		// 3, and its wall 2 is the joined part.
		Assert.Equal(new UGCLevel.UGCVector2(5f, 0f), first.corners[2]);
		Assert.Equal(new UGCLevel.UGCVector2(5f, 5f), first.corners[3]);
		Assert.Equal(new UGCLevel.UGCVector2(5f, 5f), second.corners[3]);
		// The join is recorded on both sides, each connection naming the other room's wall.
		Assert.Equal(3, first.wallConnections[2].otherRoomWallIndex);
		Assert.Equal(2, second.wallConnections[3].otherRoomWallIndex);

		// The door is set on the second room's wall 3 and is read back from the first room's wall
		// 2, as one door in the middle of the shared wall.
		ChooseDoorType(editor, 1, 3, 1);
		Assert.Equal(1, first.wallConnections[2].doorType);
		Assert.Single(editor.proxyDoors);
		Vector3 door = editor.proxyDoors[0].transform.position;
		Assert.Equal(new Vector3(5f, 0f, 2.5f), door);

		// A door in an outside wall is a wall opened onto nothing, and gets its own door.
		ChooseDoorType(editor, 0, 0, 1);
		Assert.True(first.wallConnections[0].IsConnectedToNothing());
		Assert.Equal(2, editor.proxyDoors.Count);

		// Deleting room 1 resets the first room's connection to -1 and removes the shared door, so
		// only the outside door's proxy remains.
		Select(editor, 1);
		Input.SetKey(KeyCode.Delete, true);
		Host.Step();
		Input.SetKey(KeyCode.Delete, false);
		Host.Step();
		Assert.Single(editor.ugcLevel.roomStates);
		Assert.Equal(-1, first.wallConnections[2].otherRoomWallIndex);
		Assert.Single(editor.proxyDoors);
		Assert.Empty(errors);
	}

	[Fact]
	public void AConcaveRoomsFloorIsTriangulatedInsideItsWallsAndCrossedWallsMakeTheRoomInvalid()
	{
		LevelEditor editor = LevelScenes.CreateLevelEditor();
		Host.Step();
		// An L-shaped room, listed from a corner that cannot see the whole room.
		UGCLevel.UGCVector2[] shape =
		{
			new UGCLevel.UGCVector2(4f, 2f), new UGCLevel.UGCVector2(2f, 2f), new UGCLevel.UGCVector2(2f, 4f),
			new UGCLevel.UGCVector2(0f, 4f), new UGCLevel.UGCVector2(0f, 0f), new UGCLevel.UGCVector2(4f, 0f)
		};
		SetCorners(editor, shape);
		Mesh floor = editor.rooms[0].floorMeshFilter.sharedMesh;
		Vector3[] vertices = floor.vertices;
		int[] triangles = floor.triangles.Take(floor.triangles.Length / 2).ToArray(); // then come the back faces
		float area = 0f;
		for (int i = 0; i < triangles.Length; i += 3)
		{
			Vector3 a = vertices[triangles[i]], b = vertices[triangles[i + 1]], c = vertices[triangles[i + 2]];
			// All points lie at y = 0, so the cross product is vertical: its y is positive for a
			// triangle wound anticlockwise seen from above, and half of it is that triangle's
			// area.
			float up = Vector3.Cross(b - a, c - a).y;
			Assert.True(up > 0f, "each floor triangle faces up");
			area += up / 2f;
			Vector3 centre = (a + b + c) / 3f;
			Assert.False(centre.x > 2f && centre.z > 2f, "no triangle covers the notch of the L");
		}
		// The 4 by 4 square less the 2 by 2 notch gives 16 - 4 = 12.
		Assert.Equal(12f, area, 3);
		Assert.False(editor.rooms[0].Invalid);

		// The walls (0,0)-(4,4) and (4,0)-(0,4) cross at (2,2).
		SetCorners(editor, new[] { new UGCLevel.UGCVector2(0f, 0f), new UGCLevel.UGCVector2(4f, 4f), new UGCLevel.UGCVector2(4f, 0f), new UGCLevel.UGCVector2(0f, 4f) });
		Assert.True(editor.rooms[0].Invalid);
		Assert.Empty(errors);
	}

	/// <summary>
	/// Replaces room 0's corners, has its wall connections fitted to the new corner list, and flags
	/// the level as changed so that the step rebuilds the room before the test reads it.
	/// </summary>
	static void SetCorners(LevelEditor editor, UGCLevel.UGCVector2[] corners)
	{
		UGCLevel.RoomState room = editor.ugcLevel.roomStates[0];
		room.corners = new List<UGCLevel.UGCVector2>(corners);
		room.FixWallConnections(editor.ugcLevel);
		editor.ugcLevel.changed = true;
		Host.Step();
	}

	/// <summary>
	/// Unlike Drag, the cursor moves and the button goes down in the same frame.
	/// </summary>
	static void Click(Vector3 at)
	{
		Input.mousePosition = at;
		Input.SetMouseButton(0, true);
		Host.Step();
		Input.SetMouseButton(0, false);
		Host.Step();
	}

	[Fact]
	public void AnEditAfterAnUndoDropsTheRedoAndNewItemsTakeTheFirstFreeId()
	{
		LevelEditor editor = LevelScenes.CreateLevelEditor();
		Host.Step();
		LevelEditorUI.Instance.ButtonMainEditStairs();
		LevelEditorUI.Instance.ButtonSubAddRooms();
		Click(ScreenPoint(0f, 0f));
		Click(ScreenPoint(2f, 2f));
		// Two stairs are placed, taking IDs 0 and 1.
		Assert.Equal(new byte[] { 0, 1 }, editor.ugcLevel.stairs.Select(s => s.stairsID));

		PressWithCtrl(KeyCode.Z);
		Assert.Single(editor.stairs);
		// This new edit clears the redo step, and the new stairs take ID 1, which the undo freed.
		Click(ScreenPoint(-3f, 3f));
		PressWithCtrl(KeyCode.Y); // nothing left to redo
		Assert.Equal(2, editor.stairs.Count);
		UGCLevel.StairsInfo added = editor.ugcLevel.stairs[1];
		Assert.Equal(1, added.stairsID);
		Assert.Equal(-3f, added.positionX, 2);

		// Property edits are steps of the history too.
		editor.selectedStairs = editor.stairs[1];
		float height = added.height;
		// Undoing the height change restores only the height; the stairs added after the first
		// undo stay where they were.
		LevelEditorUI.Instance.ButtonStairsChangeHeight(-1f);
		Assert.Equal(height - 1f, editor.ugcLevel.stairs[1].height, 3);
		PressWithCtrl(KeyCode.Z);
		Assert.Equal(height, editor.ugcLevel.stairs[1].height, 3);
		Assert.Equal(-3f, editor.ugcLevel.stairs[1].positionX, 2);
		Assert.Empty(errors);
	}

	[Fact]
	public void KeyCPlacesTheChosenPropOnTheFloorUnderTheCursor()
	{
		LevelEditor editor = LevelScenes.CreateLevelEditor();
		Host.Step();
		LevelEditorUI.Instance.ButtonMainEditProps(); // the first category of props: weapons
		Input.mousePosition = ScreenPoint(2f, 3f);
		Input.SetKey(KeyCode.C, true);
		Host.Step();
		Input.SetKey(KeyCode.C, false);
		Host.Step();
		// The cursor at (2, 3) on the plan puts the weapon on the floor at (2, 0, 3).
		Assert.True(Vector3.Distance(new Vector3(2f, 0f, 3f), editor.ugcLevel.weapons.Single().position) < 0.01f);
		Assert.Single(editor.proxyWeapons);
		Assert.Empty(errors);
	}
}
