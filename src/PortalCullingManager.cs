/*
 * Keeps a static registry of culling rooms and, each LateUpdate, drives visibility from the rooms
 * whose trigger volumes have been entered. Those rooms are flagged current and shown through the
 * main camera frustum and their portals, then every room updates its contents and resets for the
 * next frame.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;



public class PortalCullingManager : MonoBehaviour {


	public static List<PortalCullingRoom> rooms = new List<PortalCullingRoom>();
	public static List<PortalCullingRoom> CurrentRooms = new List<PortalCullingRoom>(4);
	public static PortalCullingFrustum mainCameraFrustum = new PortalCullingFrustum();

	private static int nextID = 1;


	/// <summary>
	/// Returns -1 for an already registered room, otherwise ids 1, 2, 3 in registration order.
	/// </summary>
	public static int AddRoom( PortalCullingRoom room)
	{
		if (rooms.Contains(room))
			return -1;

		rooms.Add(room);


		nextID++;

		return nextID - 1;
	}

	public static void RemoveRoom( PortalCullingRoom room)
	{
		if (!rooms.Contains(room))
			return;

		rooms.Remove(room);
	}
	
	
	void LateUpdate()
	{
		int currentRoomsNum = CurrentRooms.Count;

		if (currentRoomsNum == 0)
			return;


		int i = 0;
		for (; i < currentRoomsNum;i++ ) {
			CurrentRooms[i].isCurrentRoom = true;
		}



		UU.Geometry.GetCameraFrustumPlanes(Camera.main, ref mainCameraFrustum.planes);

		i = 0;
		for (; i < currentRoomsNum; i++)
		{
			if (!CurrentRooms[i].visible)
			{
				CurrentRooms[i].isPrimaryCurrentRoom = true;
				CurrentRooms[i].ShowRoom(true, null, mainCameraFrustum);
				// Cleared at once, so only the recursion started from this room treats it as
				// primary, which portals use to skip sending visibility back into it.
				CurrentRooms[i].isPrimaryCurrentRoom = false;
			}
		}
		UpdateRoomVisibilities();

		i = 0;
		for (; i < currentRoomsNum; i++)
		{
			CurrentRooms[i].isCurrentRoom = false;
		}

	}

	void UpdateRoomVisibilities()
	{
		int num = rooms.Count;

		int i = 0;
		while (i < num)
		{
			rooms[i].UpdateVisibility();
			++i;
		}
	}


}
