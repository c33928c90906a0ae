using UnityEngine;
using System.Collections.Generic;
using System.Linq;


/// <summary>
/// The room's collider is forced to be a trigger, and entering it makes this a current room.
/// </summary>
[RequireComponent(typeof(BoxCollider))]
public class PortalCullingRoom : MonoBehaviour
{
	public List<PortalCullingPortal> portals = new List<PortalCullingPortal>();
	public List<ObjectVisibility> containedObjects = new List<ObjectVisibility>();

	private int id;

	private List<PortalCullingFrustum> frustumsThisFrame = new List<PortalCullingFrustum>();

	// VIS STATUS
	[System.NonSerialized]
	public Bounds roomBounds;
	[System.NonSerialized]
	public bool visible = false;
	bool visibleLastFrame = false;
	[System.NonSerialized]
	public bool isPrimaryCurrentRoom = false;
	[System.NonSerialized]
	public bool isCurrentRoom = false;
	[System.NonSerialized]
	public BoxCollider boxCollider;
	bool forceThisFrame = false;

	void OnEnable()
	{
		boxCollider = GetComponent<BoxCollider>();
		boxCollider.isTrigger = true;
		UpdateBounds();

		// The id is passed to ObjectVisibility.Show, and re-enabling the room assigns a new id.
		id = PortalCullingManager.AddRoom(this);

	}

	void OnDisable()
	{
		PortalCullingManager.RemoveRoom(this);
	}

	public void UpdateBounds()
	{
		roomBounds = boxCollider.bounds;
	}

	public void AddObjects(ObjectVisibility[] objectVisibilities)
	{
		containedObjects.AddRange(objectVisibilities);
	}



	/// <summary>
	/// Visibility is only ever raised here. UpdateVisibility clears it each frame, so a room must
	/// be reached again every frame to stay shown.
	/// </summary>
	public void ShowRoom(bool show, PortalCullingRoom fromRoom, PortalCullingFrustum checkFrustum)
	{
		if (show) {


			// When asking the room to make itself visibile (regardless of its current visibility status)
			// The flag 'isCurrentRoom' means the room is ignoring portal limitations (since it's the current room the player is in)
			if (isCurrentRoom) {
				checkFrustum = PortalCullingManager.mainCameraFrustum;
			}


			// If we've already been asked to check this frustum (viewing direction) this frame, leave the fuction
			if (frustumsThisFrame.Contains(checkFrustum))
				return;

			frustumsThisFrame.Add(checkFrustum);



			CheckPortalVisibility(fromRoom, checkFrustum);

			visible = show;
		}
	}

	public void CheckPortalVisibility( PortalCullingRoom fromRoom, PortalCullingFrustum frustum) {

		int numPortals = portals.Count;
		for (int i = 0; i < numPortals; i++) {


			int numConnectedRooms = portals[i].connectedRooms.Count;

			// Portals whose only room is the caller are skipped so the traversal does not bounce
			// straight back.
			if (numConnectedRooms == 0 || (numConnectedRooms == 1 && portals[i].connectedRooms[0] == fromRoom))
				continue;

	
			if (GeometryUtility.TestPlanesAABB(frustum.planes, portals[i].portalBounds))
			{
				// set rooms to visible
				portals[i].ShowConnectedRooms(true, fromRoom, this, frustum);
			}
			else
			{
				// set rooms to invisible
				portals[i].ShowConnectedRooms(false, fromRoom, this, frustum);
			}
		}
	}

	public void UpdateVisibility()
	{
		UpdateVisibility(forceThisFrame);
	}


	// Entire Room is Visible, but not necessarily all of its contents
	public void UpdateVisibility(bool forceUpdate)
	{


		if (!isCurrentRoom)
		{
			// Whole objects toggle only when room visibility changes. Sub-culled objects are
			// tested every visible frame against every frustum that reached the room.
			bool forced = visibleLastFrame != visible;

			int num = containedObjects.Count;
			if (visible) {

				// If the room's visible, show individual objects depending on if they intersect any of the render frustums
				int frustumsNum = frustumsThisFrame.Count;

				for (int i = 0; i < num; i++) {

					ObjectVisibility o = containedObjects[i];

					if (o.allowSubObjectCulling) {
						// assume false
						bool containedInFrustum = false;

						o.UpdateBounds();
		
						for (int j = 0; j < frustumsNum; j++) {


							if (GeometryUtility.TestPlanesAABB(frustumsThisFrame[j].planes, o.objectBounds )) {
								containedInFrustum = true;
								o.Show(true, id);
								break;
							}
						}

						if (!containedInFrustum)
							o.Show(false, id);
					}
					else {
						if (forced)
                        {
							o.Show(true);
						}
					}
				}



			} else {
				for (int i = 0; i < num; i++) {

					ObjectVisibility o = containedObjects[i];

					if (o.allowSubObjectCulling)
                    {
						o.Show(false, id);
					}
					else if (forced)
                    {
						o.Show(false);
					}

				}
			}
		}
		else
		{
			// Ignore sub object viz -- The current room is visible, everything in it is also visible
			if (visibleLastFrame != visible)
			{
				int num = containedObjects.Count;
				for (int i = 0; i < num; i++)
				{
					containedObjects[i].Show( visible );
				}
			}
		}

		// Call this once per frame, after all ShowRoom calls, because it resets the per-frame
		// state.
		visibleLastFrame = visible;
		visible = false;
		forceThisFrame = false;

		frustumsThisFrame.Clear();
	}



	/// <summary>
	/// Any collider entering adds the room with no duplicate check. Two colliders add it twice, and
	/// each exit removes one entry.
	/// </summary>
	void OnTriggerEnter()
	{
		PortalCullingManager.CurrentRooms.Add(this);
	}

	void OnTriggerExit()
	{
		PortalCullingManager.CurrentRooms.Remove(this);
	}

}
