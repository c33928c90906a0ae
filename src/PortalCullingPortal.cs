using UnityEngine;
using System.Collections.Generic;
using System.Linq;


public class PortalCullingPortal : MonoBehaviour {

	public List<PortalCullingRoom> connectedRooms = new List<PortalCullingRoom>();

	[System.NonSerialized]
	public Bounds portalBounds;
	[System.NonSerialized]
	public Collider portalCollision;
	[System.NonSerialized]
	public Transform thisTransform;

	public float radius = 1f;

	private PortalCullingFrustum portalFrustum = new PortalCullingFrustum();


	void OnEnable()
	{

		thisTransform = GetComponent<Transform>();

		portalCollision = GetComponent<BoxCollider>();

		UpdateBounds();
	}

	public void UpdateBounds()
	{
		// A BoxCollider is forced to be a trigger, and its extents overwrite radius. For example,
		// extents of (1,2,2) give a radius of 3. Without a collider, thisTransform must already be
		// set by OnEnable.
		portalCollision = GetComponent<BoxCollider>();
		// if the edges of the portal are curved, this generated value will be the outer limit of the bounds
		if (portalCollision)
		{
			portalCollision.isTrigger = true;
			portalBounds = portalCollision.bounds;
			radius = portalBounds.extents.magnitude;
		}
		else
		{
			portalBounds = new Bounds(thisTransform.position, new Vector3(radius, radius, radius));
		}
	}


	/// <summary>
	/// The portal frustum is built at most once per call and only when showing. When hiding,
	/// ShowRoom does nothing with show false.
	/// </summary>
	public void ShowConnectedRooms( bool show, PortalCullingRoom fromRoom, PortalCullingRoom thisRoom, PortalCullingFrustum parentFrustum ) {

		bool frustumCalculated = false;

		int i = 0, l = connectedRooms.Count;
		for (; i < l; i++) {


			// AGRESSIVE ROOM CHECK :: Don't tell a room to show or hide when it's the current room
			if (!connectedRooms[i].isPrimaryCurrentRoom && connectedRooms[i] != fromRoom)
			{
				if (show && !frustumCalculated)
				{
					frustumCalculated = true;
					// calculate the frustum of this portal to show the connected rooms
					UpdatePortalFrustum(parentFrustum);
				}
				// Each portal reuses one frustum object, and ShowRoom dedups by that reference. A
				// room reached twice through this portal in a frame is therefore checked once.
				connectedRooms[i].ShowRoom(show, thisRoom, portalFrustum); // make connected room visible (and those they're connected to as well)
			}
	
		}
	}

	void UpdatePortalFrustum( PortalCullingFrustum parentFrustum) {

		Camera cam = Camera.main;
		Transform camT = cam.transform;

		Vector3 camPos = camT.position;

		// calc the Normal: get the vector from the cam to this Portal and normalize to get the direction
		// get the plane vectors - use the Right vector as a basis for the left/right planes, and get the local up direction for the top/bottom planes

		Vector3 screenUp = camT.up;

		Vector3 camPortalVect = thisTransform.position - camPos;
		float camPortalMag = camPortalVect.magnitude;

		// A camera sitting exactly on the portal position gives a zero magnitude and a NaN normal.
		var normal = camPortalVect / camPortalMag;

		// the right normal is a perpendicular to the camera's up
		Vector3 rightNormal = Vector3.Cross(screenUp, normal);

		// the position of the frustum end plane is the portal position
		var posEndPlane = camPos + camPortalVect;

		var posFarPlane = camPos + normal * cam.farClipPlane;

		// set positions of side planes
		var posLRightLeftPlane = posEndPlane + rightNormal * -radius;
		var posRLeftRightPlane = posEndPlane + rightNormal * radius;
		var posLTopBottomPlane = posEndPlane + screenUp * -radius;
		var posRBottomTopPlane = posEndPlane + screenUp * radius;


		// is the left plane in shot of the current camera view?

		if (parentFrustum.planes[0].GetSide(posLRightLeftPlane) == true) {

			var leftRight = Vector3.Cross(screenUp, (posLRightLeftPlane - camPos).normalized);
			portalFrustum.planes[0].SetNormalAndPosition(leftRight, posLRightLeftPlane);

		} else {
			// use the parent's plane to provide consistent bounds
			portalFrustum.planes[0] = parentFrustum.planes[0];
		}

		if (parentFrustum.planes[1].GetSide(posRLeftRightPlane) == true) {

			// use the inverted cross to give us the inward vector
			var rightLeft = -Vector3.Cross(screenUp, (posRLeftRightPlane - camPos).normalized);
			portalFrustum.planes[1].SetNormalAndPosition(rightLeft, posRLeftRightPlane);

		}
		else {
			portalFrustum.planes[1] = parentFrustum.planes[1];
		}

		if (parentFrustum.planes[2].GetSide(posLTopBottomPlane) == true) {

			// use the inverted cross to give us the inward vector
			var topBottom = -Vector3.Cross(rightNormal, (posLTopBottomPlane - camPos).normalized);
			portalFrustum.planes[2].SetNormalAndPosition(topBottom, posLTopBottomPlane);

		} else {
			portalFrustum.planes[2] = parentFrustum.planes[2];
		}

		if (parentFrustum.planes[3].GetSide(posRBottomTopPlane) == true) {

			var bottomTop = Vector3.Cross(rightNormal, (posRBottomTopPlane - camPos).normalized);
			portalFrustum.planes[3].SetNormalAndPosition(bottomTop, posRBottomTopPlane);

		} else {
			portalFrustum.planes[3] = parentFrustum.planes[3];
		}

		// the end plane sits at the portal, the far plane at the camera's far clip distance along the camera -> portal line
		portalFrustum.planes[4].SetNormalAndPosition(normal, posEndPlane);
		portalFrustum.planes[5].SetNormalAndPosition(-normal, posFarPlane);


	}

}
