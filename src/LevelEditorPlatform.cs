using UnityEngine;
using System.Collections.Generic;

public class LevelEditorPlatform : MonoBehaviour {

	private const float MinWallLengthForSplit = 1.0f;
	private const float MinWallLengthForSplitSqr = MinWallLengthForSplit * MinWallLengthForSplit;

	[System.NonSerialized]
	public bool playing = false;

	private static float PixelSelectDistance = 30.0f;
	private static float PixelSelectDistanceSqr = PixelSelectDistance * PixelSelectDistance;
	private static float PixelSelectConnectionDistance = 30.0f;
	private static float PixelSelectConnectionDistanceSqr = PixelSelectConnectionDistance * PixelSelectConnectionDistance;


	public List<UGCLevel.UGCVector2> corners
	{
		get
		{
			// Platform corners are used when platformState is set, otherwise the zone's corners.
			// Edits go straight into that state's list.
			return (platformState == null) ? zoneState.corners : platformState.corners;
		}
	}
	public bool Invalid
	{
		get
		{
			// Any one flag makes the platform invalid. DoUpdate and UpdateRebuildCheck reset them
			// all when an edit ends.
			return invalidWallIntersect || invalidRoomIntersect || invalidModification || endModificationsAndRevert || invalidConcave || invalidCornersClose;
		}
	}
	public bool Selected
	{
		get
		{
			return selected;
		}
		set
		{
			// Selectors are rebuilt only when the selection actually changes.
			if(value != selected)
			{
				selected = value;
				UpdateCornerSelectors();
			}
		}
	}
	public Vector3 Center
	{
		get
		{
			float x = 0.0f;
			float y = 0.0f;
			int cornerCount = corners.Count;
			for(int i = 0; i < cornerCount; ++i)
			{
				x += corners[i].x;
				y += corners[i].y;
			}
			// This is the mean of the local corners, at half wall height above yPosition. An empty
			// list divides by zero.
			return new Vector3(x / cornerCount, roomInfo.yPosition + roomInfo.wallHeight * 0.5f, y / cornerCount);
		}
	}

	private Mesh mesh;

	public GameObject wallCornerSelectorPrefab;
	public GameObject wallCenterSelectorPrefab;
	public UGCLevel.RoomInfo roomInfo;
	public UGCLevel.PlatformState platformState;
	public UGCLevel.ZoneState zoneState;
	[System.NonSerialized]
	public UGCLevel ugcLevel;
	public UGCLevel.UGCVector2[] lastStateCorners;
	private UGCLevel.RoomInfo previousRoomInfo = new UGCLevel.RoomInfo();
	[System.NonSerialized]
	public Bounds bounds = new Bounds();

	private bool draggingWall = false;
	private bool draggingRoom = false;
	private bool invalidWallIntersect = false;
	private bool invalidRoomIntersect = false;
	private bool invalidModification = false;
	private bool invalidCornersClose = false;
	private bool invalidConcave = false;
	private bool endModificationsAndRevert = false;

	private bool selected = false;
	private int draggingCorner = -1;
	public Material forceMaterial;
	public bool forceConvex = false;
	public bool useCenterSelectors = true;
	private static Color AlignLineColour = new Color(1.0f, 0.3f, 1.0f);

	public List<WallCornerSelector> cornerSelectors = new List<WallCornerSelector>(10);
	public List<WallCenterSelector> centerSelectors = new List<WallCenterSelector>(10);

	public MeshFilter wallsMeshFilter;
	public MeshFilter floorMeshFilter;
	public MeshFilter ceilingMeshFilter;
	public MeshCollider floorCollider;
	public MeshCollider wallsCollider;
	public MeshCollider ceilingCollider;
	public MeshRenderer floorRenderer;
	private MeshRenderer wallsRenderer;
	public MeshRenderer ceilingRenderer;
	private MeshFilter wallsHighlightMeshFilter;
	public MeshRenderer wallsHighlightRenderer;

	private Vector3 mousePositionWorldSpacePrevious;
	private bool changed = false;

	public void Changed()
	{
		changed = true;
	}

	public void RecordState()
	{
		// Snapshots the corners for WorldSpaceCorner(lastState: true). lastStateCorners stays null
		// until the first call.
		lastStateCorners = corners.ToArray();
		ugcLevel.RecordState();
	}

	public void RevertToPreviousState()
	{
		// Regenerates only when a state was actually restored.
		if(UGCLevel.RevertState(ugcLevel))
		{
			FullRegenerate();
		}
	}

	void OnEnable()
	{
		// Replaces any existing wall components with fresh ones. The child objects are created
		// only once, guarded by their filters.
		if(GetComponent<MeshFilter>())
		{
			Destroy(GetComponent<MeshFilter>());
		}
		wallsMeshFilter = gameObject.AddComponent<MeshFilter>();

		if(GetComponent<MeshCollider>())
		{
			Destroy(GetComponent<MeshCollider>());
		}
		wallsCollider = gameObject.AddComponent<MeshCollider>();

		if(GetComponent<MeshRenderer>())
		{
			Destroy(GetComponent<MeshRenderer>());
		}
		wallsRenderer = gameObject.AddComponent<MeshRenderer>();

		if(!floorMeshFilter)
		{
			GameObject floorGO = new GameObject("Floor");
			floorGO.layer = LayerManager.StaticDefaultLayer;
			floorGO.transform.SetParent(transform);
			floorGO.transform.localPosition = Vector3.zero;
			floorGO.transform.localRotation = Quaternion.identity;
			floorMeshFilter = floorGO.AddComponent<MeshFilter>();
			// No floor collider exists for a convex platform in play. Later code must check
			// floorCollider before using it in that case.
			if(!forceConvex || !playing)
			{
				floorCollider = floorGO.AddComponent<MeshCollider>();
			}
			floorRenderer = floorGO.AddComponent<MeshRenderer>();
		}

		if(!ceilingMeshFilter)
		{
			GameObject ceilingGO = new GameObject("Ceiling");
			ceilingGO.layer = LayerManager.StaticDefaultLayer;
			ceilingGO.transform.SetParent(transform);
			ceilingGO.transform.localPosition = Vector3.zero;
			ceilingGO.transform.localRotation = Quaternion.identity;
			ceilingMeshFilter = ceilingGO.AddComponent<MeshFilter>();
			if(!forceConvex || !playing)
			{
				ceilingCollider = ceilingGO.AddComponent<MeshCollider>();
			}
			ceilingRenderer = ceilingGO.AddComponent<MeshRenderer>();
		}

		if(!wallsHighlightMeshFilter)
		{
			GameObject highlightMeshGO = new GameObject("WallsHighlight");
			highlightMeshGO.layer = LayerManager.StaticDefaultLayer;
			highlightMeshGO.transform.SetParent(transform);
			highlightMeshGO.transform.localPosition = Vector3.zero;
			highlightMeshGO.transform.localRotation = Quaternion.identity;
			wallsHighlightMeshFilter = highlightMeshGO.AddComponent<MeshFilter>();
			wallsHighlightRenderer = highlightMeshGO.AddComponent<MeshRenderer>();
			wallsHighlightRenderer.enabled = false;
		}

		gameObject.layer = LayerManager.StaticDefaultLayer;

		// The same wall mesh feeds the renderer and the collider. UpdateWallMesh later switches
		// the collider to the highlight mesh.
		mesh = new Mesh();
		mesh.hideFlags = HideFlags.DontSave;
		wallsMeshFilter.sharedMesh = mesh;
		wallsCollider.sharedMesh = mesh;
		if(forceConvex)
		{
			wallsCollider.convex = true;
		}
	}

	void OnDestroy()
	{
		// Selectors are instantiated without a parent, so they would outlive this object unless
		// destroyed here.
		for(int i = 0; i < cornerSelectors.Count; ++i)
		{
			if(cornerSelectors[i])
			{
				Destroy(cornerSelectors[i].gameObject);
			}
		}
		cornerSelectors.Clear();
		for(int i = 0; i < centerSelectors.Count; ++i)
		{
			if(centerSelectors[i])
			{
				Destroy(centerSelectors[i].gameObject);
			}
		}
		centerSelectors.Clear();
		// These meshes are DontSave and created by this component, so it destroys them itself.
		if(mesh) DestroyImmediate(mesh);
		if(ceilingMeshFilter.sharedMesh) DestroyImmediate(ceilingMeshFilter.sharedMesh);
		if(floorMeshFilter.sharedMesh) DestroyImmediate(floorMeshFilter.sharedMesh);
		if(wallsHighlightMeshFilter.sharedMesh) DestroyImmediate(wallsHighlightMeshFilter.sharedMesh);

		mesh = null;
	}

	private bool ShiftHeld()
	{
		return Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
	}

	private bool CtrlHeld()
	{
		return Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
	}

	//used by the room editor
	public void RevertChanges()
	{
		RevertToPreviousState();
	}

	/// <summary>
	/// Updates the rebuild check.
	/// </summary>
	/// <returns><c>true</c>, if rebuild check was updated, <c>false</c> otherwise.</returns>
	/// <param name="revertChanges">If set to <c>true</c> revert changes.</param>
	/// <param name="saveChanges">If set to <c>true</c> saves changes.</param>
	//used by the world editor
	public bool UpdateRebuildCheck(bool revertChanges, bool saveChanges)
	{
		bool temp;
		return UpdateRebuildCheck(revertChanges, saveChanges, out temp);
	}

	public bool UpdateRebuildCheck(bool revertChanges, bool saveChanges, out bool inverted)
	{
		// Rebuilds without auto-fixing an inverted order. In that case PostChangeRebuild has
		// already reverted, and inverted reports it.
		inverted = !PostChangeRebuild(false);

		// skip checking if the room intersects others - we only want to revert if the room intersects itself
		invalidRoomIntersect = false;
		invalidCornersClose = AreCornersTooClose();

		bool wasInvalid = Invalid;
		if(revertChanges && wasInvalid)
		{
			RevertToPreviousState();
		}
		else
		{
			if(!revertChanges && !inverted && !wasInvalid)
			{
				if(saveChanges)
				{
					Debug.Log(Time.time + ": Valid action triggered by another room. Saving State.");
				}
			}
		}

		// All flags are cleared so the next check or drag starts from a valid state. The result is
		// true only when the rebuild was neither invalid nor inverted.
		changed = false;
		invalidRoomIntersect = false;
		invalidWallIntersect = false;
		invalidModification = false;
		invalidConcave = false;
		invalidCornersClose = false;
		endModificationsAndRevert = false;

		return !wasInvalid && !inverted;
	}

	public UGCLevel.UGCVector2[] LastStateCorners()
	{
		return lastStateCorners;
	}

	public void DoUpdate()
	{
		// A drag ends on mouse release, on endModificationsAndRevert, or when the modifier that
		// started it (Shift for a wall, Ctrl for a room move) is let go. An invalid result is
		// reverted; a valid one is rebuilt and recorded.
		if(draggingCorner >= 0)
		{
			// skip checking if the room intersects others - we only want to revert if the room intersects itself
			invalidRoomIntersect = false;
			// This is recomputed every frame during a drag so the invalid highlight tracks the
			// current shape.
			invalidCornersClose = AreCornersTooClose();

			if(endModificationsAndRevert || Input.GetMouseButtonUp(0) || !Input.GetMouseButton(0)
				|| (draggingWall && !ShiftHeld()) || (draggingRoom && !CtrlHeld()))
			{
				// Stop Dragging
				if(Invalid)
				{
					//revert to last state
					Debug.Log(Time.time + ": Invalid action. Reverting.");
					RevertToPreviousState();
				}
				else
				{
					FullRegenerate();
					//valid state, save it
					Debug.Log(Time.time + ": Valid action. Saving State.");
					RecordState();
				}
				draggingCorner = -1;
				draggingWall = false;
				draggingRoom = false;
				InvalidHighlight(false);
				endModificationsAndRevert = false;
			}
			else
			{
				UGCLevel.UGCVector2 worldCorner = corners[draggingCorner];
				int otherIndex = NextCorner(draggingCorner);
				if(!draggingWall)
				{
					//if we are dragging the corner then the other corner will actually be the previous corner
					otherIndex = PreviousCorner(draggingCorner);
				}
				UGCLevel.UGCVector2 worldOther = corners[otherIndex];

				Vector3 mousePositionWorldSpace = draggingWall ? IsoCamera.Current.WorldMouse(centerSelectors[draggingCorner].transform.position)
																: IsoCamera.Current.WorldMouse(cornerSelectors[draggingCorner].transform.position);
				Vector3 delta = mousePositionWorldSpace - mousePositionWorldSpacePrevious;
				mousePositionWorldSpacePrevious = mousePositionWorldSpace;

				if(draggingRoom)
				{
					if(delta.x != 0.0f || delta.z != 0.0f)
					{
						float newX = 0.0f;
						float newY = 0.0f;
						if(LevelEditorGrid.ShowGrid)
						{
							Vector3 posOnGrid = transform.InverseTransformPoint(LevelEditorGrid.SnapToGrid(mousePositionWorldSpace));
							//snap to grid, shifting the world corner snapped to the grid over to the mouse
							if(worldCorner.x != posOnGrid.x || worldCorner.y != posOnGrid.z)
							{
								// Moves every corner by the offset that puts the dragged corner on
								// the snapped mouse point. With the corner at (1.3, 2) and the
								// snapped point at (2, 2), all corners shift by (0.7, 0).
								newX = posOnGrid.x - worldCorner.x;
								newY = posOnGrid.z - worldCorner.y;
							}
						}
						else
						{
							newX = delta.x;
							newY = delta.z; //z in worldSpace is y in roomSpace
						}
						
						for(int i = 0; i < corners.Count; ++i)
						{
							UGCLevel.UGCVector2 corner = corners[i];
							corner.x += newX;
							corner.y += newY;
							corners[i] = corner;
						}
						Changed();
					}
				}
				else
				{
					if(!LevelEditorGrid.ShowGrid)
					{
						if(!draggingWall)
						{
							worldCorner.x += delta.x;
							worldCorner.y += delta.z;
							corners[draggingCorner] = worldCorner;
						}
						else
						{
							worldCorner.x += delta.x;
							worldCorner.y += delta.z;
							worldOther.x += delta.x;
							worldOther.y += delta.z;
							corners[draggingCorner] = worldCorner;
							corners[otherIndex] = worldOther;
						}
						Changed();
					}
					else
					{
						Vector3 posOnGrid = transform.InverseTransformPoint(LevelEditorGrid.SnapToGrid(mousePositionWorldSpace));
						if(!draggingWall)
						{
							if(worldCorner.x != posOnGrid.x || worldCorner.y != posOnGrid.z)
							{
								worldCorner.x = posOnGrid.x;
								worldCorner.y = posOnGrid.z;
								corners[draggingCorner] = worldCorner;
								Changed();
							}
						}
						else
						{
							//snap to grid, shifting the world corners snapped to the grid over to the mouse
							UGCLevel.UGCVector2 middle = (worldCorner + worldOther) * 0.5f;
							if(middle.x != posOnGrid.x || middle.y != posOnGrid.z)
							{
								// First moves both ends so the wall's midpoint lands on the
								// snapped mouse point, then snaps each end on its own. For ends
								// (0,0) and (3,0) and a snapped point (2,1), the offset is
								// (0.5,1), giving (0.5,1) and (3.5,1) before the ends are snapped.
								UGCLevel.UGCVector2 within = new UGCLevel.UGCVector2(posOnGrid.x - middle.x, posOnGrid.z - middle.y);
								UGCLevel.UGCVector2 oldWorldCorner = worldCorner + within;
								UGCLevel.UGCVector2 oldWorldOther = worldOther + within;
								bool valid = true;

								// The grid is in world space, so each end is shifted into world,
								// snapped and shifted back. These helpers only add or remove
								// position x/z; they ignore rotation and scale, unlike
								// InverseTransformPoint above.
								oldWorldCorner = WorldToLocalSpaceCorner(LevelEditorGrid.SnapToGrid(LocalToWorldSpaceCorner(oldWorldCorner)));
								oldWorldOther = WorldToLocalSpaceCorner(LevelEditorGrid.SnapToGrid(LocalToWorldSpaceCorner(oldWorldOther)));

								if(valid)
								{
									if(worldCorner.x != oldWorldCorner.x || worldCorner.y != oldWorldCorner.y 
										|| worldOther.x != oldWorldOther.x || worldOther.y != oldWorldOther.y)
									{
										corners[draggingCorner] = oldWorldCorner;
										corners[otherIndex] = oldWorldOther;
										Changed();
									}
								}
							}
						}

						//show line to all aligned corners to help the user
						for(int i = 0; i < corners.Count; ++i)
						{
							// && binds tighter than ||, so this skips the dragged corner itself
							// and any corner that matches neither x nor y. The exact float
							// equality is meant for grid-snapped values.
							if(i == draggingCorner || corners[i].x != worldCorner.x && corners[i].y != worldCorner.y)
							{
								continue;
							}
							//corner x or y matches
							GLRendering.DrawLine(transform.TransformPoint(new Vector3(corners[i].x, 0.0f, corners[i].y)), 
							                     transform.TransformPoint(new Vector3(worldCorner.x, 0.0f, worldCorner.y)),
							                     AlignLineColour);
						}
					}
				}

				if(draggingCorner >= 0)
				{
					if(draggingWall)
					{
						UGCLevel.UGCVector2 posA = WorldSpaceCorner(draggingCorner);
						UGCLevel.UGCVector2 posB = WorldSpaceCorner(otherIndex);
						LevelEditorUI.InfoText(string.Format("Moving Platform. (Corner 1 Pos: {0}, {1}, {2} | Corner 2 Pos: {3}, {4}, {5})",
								 posA.x.ToString("0.00"), transform.position.y.ToString("0.00"), posA.y.ToString("0.00"),
								 posB.x.ToString("0.00"), transform.position.y.ToString("0.00"), posB.y.ToString("0.00"))
						);
					}
					else if(draggingRoom)
					{
						LevelEditorUI.InfoText("Moving Platform");
					}
					else
					{
						UGCLevel.UGCVector2 pos = WorldSpaceCorner(draggingCorner);
						LevelEditorUI.InfoText(string.Format("Moving Platform Corner. (Pos: {0}, {1}, {2})",
						                                     pos.x.ToString("0.00"), transform.position.y.ToString("0.00"), pos.y.ToString("0.00")));
					}
				}

				// Still dragging, check invalid
				InvalidHighlight(Invalid);
			}
		}
		else
		{
			//not currently dragging
			// Check Mouse over
			float cornerDistSqr = 0.0f;
			float wallDistSqr = 0.0f;
			// Each search first unhighlights all of its selectors, so only the winner found this
			// frame stays highlighted.
			int cornersPixelIndex = CornerInPixelRange(PixelSelectDistanceSqr, out cornerDistSqr);
			int wallPixelIndex = CenterInPixelRange(PixelSelectDistanceSqr, out wallDistSqr);

			// cornerDistSqr is float.MaxValue when no corner is in range, so a wall alone in range
			// always takes the wall branch. The else branch runs only when a corner is strictly
			// nearer than the wall or no wall is in range, so cornersPixelIndex is valid there.
			if(cornersPixelIndex >= 0 || wallPixelIndex >= 0)
			{
				//whichever of corner and wall is closer to the cursor wins, corners win when both are nearer than the wall
				if(wallPixelIndex >= 0 && cornerDistSqr >= wallDistSqr)
				{
					centerSelectors[wallPixelIndex].Highlighted(true);
					if(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
					{
						if(Input.GetMouseButtonDown(0))
						{
							draggingCorner = wallPixelIndex;
							draggingWall = true;
							invalidWallIntersect = false;
							invalidRoomIntersect = false;
							invalidModification = false;
							invalidConcave = false;
							invalidCornersClose = false;
							endModificationsAndRevert = false;

							// Seeds the previous mouse position so the first drag frame sees no
							// jump.
							mousePositionWorldSpacePrevious = IsoCamera.Current.WorldMouse(centerSelectors[draggingCorner].transform.position);
						}
					}
					else
					{
						if(Input.GetKey(KeyCode.C))
						{
							LevelEditorUI.SetCursor(LevelEditorUI.CursorType.Add);
						}

						//clicking a wall with C held adds a corner instead
						if(Input.GetMouseButtonDown(0) && Input.GetKey(KeyCode.C))
						{
							// Wall i runs from corner i to corner i+1, and selector lists are
							// indexed the same way. Inserting at i+1 therefore puts the new corner
							// at that wall's midpoint.
							corners.Insert(wallPixelIndex + 1, centerSelectors[wallPixelIndex].position2D);
							Changed();
						}
					}
				}
				else
				{
					cornerSelectors[cornersPixelIndex].Highlighted(true);
					if(Input.GetKey(KeyCode.X))
					{
						LevelEditorUI.SetCursor(LevelEditorUI.CursorType.Subtract);
					}

					if(Input.GetMouseButtonDown(0))
					{
						if(!Input.GetKey(KeyCode.X))
						{
							draggingCorner = cornersPixelIndex;
							draggingRoom = CtrlHeld();
							draggingWall = false;
								
							invalidWallIntersect = false;
							invalidRoomIntersect = false;
							invalidModification = false;
							invalidConcave = false;
							invalidCornersClose = false;
							endModificationsAndRevert = false;

							mousePositionWorldSpacePrevious = IsoCamera.Current.WorldMouse(cornerSelectors[draggingCorner].transform.position);
						}
						else
						{
							// At least 4 corners are kept: a removal only happens above 4.
							if(corners.Count > 4)
							{
								corners.RemoveAt(cornersPixelIndex);
								Changed();
							}
							else
							{
								if(platformState != null)
								{
									LevelEditorUI.WarningText("Platforms must have a minimum of 4 corners");
								}
								else
								{
									LevelEditorUI.WarningText("Zones must have a minimum of 4 corners");
								}
							}
						}
					}
				}
			}
		}
	}

	void LateUpdate()
	{
		//update as long as we're not playing
		if(!playing)
		{
			//we defer updating corner selectors with a flag as we want user changes to corners to update selectors if we have changed
			//a corner while updating a corner selector it can mess things up
			if(!changed && !roomInfo.Equals(previousRoomInfo))
			{
				changed = true;
			}
			if(changed)
			{
				// Inversion is fixed automatically except while a wall is dragged. In that case
				// PostChangeRebuild reverts instead.
				PostChangeRebuild(!draggingWall);
				changed = false;
			}
		}
	}

	//regenerate geometry, check for inversion and fix it if required, return true if input successfully processed / false if 
	//invalid and should be discarded
	//if allowInvert = false, the corners of the platform will not be modified to invert it - it will instead be reported as an 
	//invalid platform and need altering manually
	private bool PostChangeRebuild(bool allowInvert = true)
	{
		// Returns false only when the order was inverted and allowInvert was false.
		// Self-intersection and concavity are reported through the flags instead.
		bool valid = true;
		FullRegenerate();

		if(IsLevelInverted())
		{
			if(allowInvert)
			{
				Debug.Log(Time.time + ": Room inverted, fixing");
				// Got inverted firstpoint is point, reorder points so they are no longer inverted
				UGCLevel.UGCVector2[] newCorners = corners.ToArray();
				int swapIndex = newCorners.Length - 1;
				bool findDrag = false;
				for(int i = 1; i < newCorners.Length; ++i)
				{
					// newCorners is a snapshot, so reading it while overwriting the live list is
					// safe. Corner 0 stays put and corners 1..n-1 are reversed, e.g. [c0, c1, c2,
					// c3] becomes [c0, c3, c2, c1]. This flips the winding without moving any
					// point.
					corners[i] = newCorners[swapIndex];
					// Keeps a drag in progress attached to the same physical corner after the
					// reorder. With 4 corners, a drag on index 3 continues as index 1.
					if(!findDrag && draggingCorner == swapIndex)
					{
						draggingCorner = i;
						findDrag = true;
					}
					swapIndex--;
				}

				FullRegenerate();
			}
			else
			{
				RevertToPreviousState();
				valid = false;
			}
		}
		return valid;
	}

	/**
	Given a line, return the position parameter t. The points a and b form the line.
	If t < 0, the closest point is a
	If t 0-1, the closest point is in the line segment
	If t > 1, the closest point is b
	*/
	public float GetTAlongLine(Vector2 a, Vector2 b, Vector2 point)
	{
		Vector2 line = b - a;
		float magnitude = line.magnitude;
		line /= magnitude;
		Vector2 pointDelta = point - a;
		float distanceToPointFromAlongLine = pointDelta.magnitude;
		pointDelta /= distanceToPointFromAlongLine;
		
		// t is the full distance from a to point, signed by direction and divided by the line
		// length. It is not the projected length: for a=(0,0), b=(2,0), point=(1,1), t is about
		// 0.707 rather than 0.5. If a equals b, or point equals a, the divide yields NaN.
		float t = (distanceToPointFromAlongLine * Mathf.Sign(Vector3.Dot(line, pointDelta))) / magnitude;
		return t;
	}

	// corners in "corner local space" where the corner at that index has position 0, 0
	public UGCLevel.UGCVector2 WorldSpaceCorner(int cornerIndex, bool lastState = false)
	{
		UGCLevel.UGCVector2 localPoint = lastState ? LastStateCorners()[cornerIndex] : corners[cornerIndex];
		localPoint.x += transform.position.x;
		localPoint.y += transform.position.z;
		return localPoint;
	}

	public UGCLevel.UGCVector2 LocalToWorldSpaceCorner(UGCLevel.UGCVector2 localPos)
	{
		localPos.x += transform.position.x;
		localPos.y += transform.position.z;
		return localPos;
	}

	public UGCLevel.UGCVector2 WorldToLocalSpaceCorner(UGCLevel.UGCVector2 worldPos)
	{
		worldPos.x -= transform.position.x;
		worldPos.y -= transform.position.z;
		return worldPos;
	}

	public UGCLevel.UGCVector2 ClosestPointOnWallWorldSpace(int wallCornerIndex, UGCLevel.UGCVector2 pointInWorldSpace, out float t)
	{
		return ClosestPointOnLineSegment(WorldSpaceCorner(wallCornerIndex), WorldSpaceCorner(NextCorner(wallCornerIndex)), pointInWorldSpace, out t);
	}
	
	public bool IsLevelInverted()
	{			
		// Relies on the wall mesh layout of 4 vertices per wall. Vertex 0 is corner 0 at floor
		// height, and vertex corners.Count * 4 - 2 is the bottom right of the last wall, which is
		// also corner 0. The mesh must therefore come from a FullRegenerate with the current
		// corner count.
		Vector3 topOfCenterCornerWorldSpace = transform.TransformPoint(mesh.vertices[0]);
		topOfCenterCornerWorldSpace.y = topOfCenterCornerWorldSpace.y - 1.0f;

		// Averages the normals of the two walls that meet at corner 0. The ray start is then
		// nudged 0.05 against that direction, so the probe sits just beside the corner rather than
		// exactly on the floor edge.
		Vector3 worldSpaceDown = (transform.TransformVector(mesh.normals[0]) + transform.TransformVector(mesh.normals[corners.Count * 4 - 2])) * 0.5f;

		RaycastHit hit;
		// The probe starts 1 unit below the floor and casts up for 10 units. If it does not hit
		// this platform's floor collider, the corner order is taken as inverted. This needs
		// floorCollider to exist, which OnEnable does not ensure when forceConvex and playing are
		// both set.
		return !floorCollider.Raycast(new Ray(topOfCenterCornerWorldSpace - (worldSpaceDown * 0.05f), Vector3.up), out hit, 10.0f);
	}

	public bool IntersectsBox(Vector3 min, Vector3 max)
	{
		bool intersects = false;

		// A quick bounds rejection comes before the per-edge tests.
		Bounds queryBounds = new Bounds((max + min) * 0.5f, max - min);
		if(bounds.Intersects(queryBounds))
		{
			//check corner over
			UGCLevel.UGCVector2[] boundsCorners = new UGCLevel.UGCVector2[]{
				new UGCLevel.UGCVector2(min.x, min.z),
				new UGCLevel.UGCVector2(max.x, min.z),
				new UGCLevel.UGCVector2(max.x, max.z),
				new UGCLevel.UGCVector2(min.x, max.z),
			};

			int cornerCount = corners.Count;
			int boundsCornerCount = 4;
			bool boundsCrossed = false;
			// Only crossings between the platform's edges and the box outline count. A platform
			// wholly inside the box, or a box wholly inside the platform, returns false.
			for(int i = 0; i < cornerCount && !boundsCrossed; ++i)
			{
				UGCLevel.UGCVector2 a = WorldSpaceCorner(i);
				UGCLevel.UGCVector2 b = WorldSpaceCorner((i + 1) % cornerCount);

				for(int j = 0; j < boundsCornerCount && !boundsCrossed; ++j)
				{
					UGCLevel.UGCVector2 c = boundsCorners[j];
					UGCLevel.UGCVector2 d = boundsCorners[(j + 1) % boundsCornerCount];

					boundsCrossed = LineSegment2DIntersection(a, b, c, d);
					if(boundsCrossed)
					{
						Debug.DrawLine(new Vector3(a.x, 0.0f, a.y), new Vector3(b.x, 0.0f, b.y), Color.red, 10.0f);
						Debug.DrawLine(new Vector3(c.x, 0.0f, c.y), new Vector3(d.x, 0.0f, d.y), Color.magenta, 10.0f);
						break;
					}
				}
			}

			intersects = boundsCrossed;
		}
		return intersects;
	}

	// Searches corner list, returns the closest corner within pixelDistance
	private int CornerInPixelRange(float pixelDistanceSqr, out float resultDistSqr)
	{
		float dist = float.MaxValue;
		int index = -1;
		for (int i = 0; i < cornerSelectors.Count; ++i)
		{
			WallCornerSelector corner = cornerSelectors[i];
			corner.Highlighted(false);

			Vector3 mousePos = InputSystem.GetMousePosition();
			mousePos.z = 0.0f;

			// Distance is measured in screen pixels to the vertical edge from the selector's base
			// to wall height, with depth dropped. Hovering anywhere along that edge counts. The
			// value is squared, so 30 px becomes 900.
			Vector3 cornerScreen = IsoCamera.CurrentCamera.WorldToScreenPoint(corner.transform.position);
			cornerScreen.z = 0.0f;
			Vector3 heigherCornerScreen = IsoCamera.CurrentCamera.WorldToScreenPoint(corner.transform.position + JALVIRIOMath.Vector3Up * roomInfo.wallHeight);
			heigherCornerScreen.z = 0.0f;
			
			float distCornerLine;
			float distIfCorner = Vector3.SqrMagnitude(mousePos - heigherCornerScreen);
			float distIfBase = Vector3.SqrMagnitude(mousePos - cornerScreen);
			// The distance to the line is used only when the call reports success. Otherwise the
			// nearer of the base and the top is used.
			if(JALVIRIOMath.DistancePointLineSqr(mousePos.x, mousePos.y, 0.0f, cornerScreen, heigherCornerScreen, 
			                                Vector3.SqrMagnitude(heigherCornerScreen - cornerScreen), out distCornerLine))
			{
				distCornerLine = Mathf.Min(distIfCorner, distIfBase, distCornerLine);
			}
			else
			{
				distCornerLine = Mathf.Min(distIfCorner, distIfBase);
			}
			
			if(distCornerLine < dist)
			{
				dist = distCornerLine;
				index = i;
			}
		}

		if(dist < PixelSelectDistanceSqr)
		{
			resultDistSqr = dist;
			return index;
		}

		resultDistSqr = float.MaxValue;
		return -1;
	}
	
	// Searches wall center list, returns the closest shown center within pixelDistance
	private int CenterInPixelRange(float pixelDistanceSqr, out float resultDistSqr)
	{
		float dist = float.MaxValue;
		int index = -1;
		for (int i = 0; i < centerSelectors.Count; ++i)
		{
			WallCenterSelector corner = centerSelectors[i];
			corner.Highlighted(false);
			// Hidden centers are skipped: unselected platforms and walls of 1 unit or less.
			if(!corner.shown)
			{
				continue;
			}

			Vector3 mousePos = InputSystem.GetMousePosition();
			mousePos.z = 0.0f;

			Vector3 cornerScreen = IsoCamera.CurrentCamera.WorldToScreenPoint(corner.transform.position);
			cornerScreen.z = 0.0f;
			Vector3 heigherCornerScreen = IsoCamera.CurrentCamera.WorldToScreenPoint(corner.transform.position + JALVIRIOMath.Vector3Up * roomInfo.wallHeight);
			heigherCornerScreen.z = 0.0f;
			
			float distCornerLine;
			float distIfCorner = Vector3.SqrMagnitude(mousePos - heigherCornerScreen);
			float distIfBase = Vector3.SqrMagnitude(mousePos - cornerScreen);
			if(JALVIRIOMath.DistancePointLineSqr(mousePos.x, mousePos.y, 0.0f, cornerScreen, heigherCornerScreen, 
			                                Vector3.SqrMagnitude(heigherCornerScreen - cornerScreen), out distCornerLine))
			{
				distCornerLine = Mathf.Min(distIfCorner, distIfBase, distCornerLine);
			}
			else
			{
				distCornerLine = Mathf.Min(distIfCorner, distIfBase);
			}
			
			if(distCornerLine < dist)
			{
				dist = distCornerLine;
				index = i;
			}
		}

		if(dist < PixelSelectDistanceSqr)
		{
			resultDistSqr = dist;
			return index;
		}

		resultDistSqr = float.MaxValue;
		return -1;
	}

	// Searches wall center list, returns the closest center within pixelDistance
	public int GetCenterInPixelRangeOfCursor(float pixelDistanceSqr)
	{
		float dist = float.MaxValue;
		int index = -1;
		for (int i = 0; i < centerSelectors.Count; ++i)
		{
			WallCenterSelector corner = centerSelectors[i];

			Vector3 mousePos = InputSystem.GetMousePosition();
			mousePos.z = 0.0f;

			Vector3 cornerScreen = IsoCamera.CurrentCamera.WorldToScreenPoint(corner.transform.position);
			cornerScreen.z = 0.0f;
			Vector3 heigherCornerScreen = IsoCamera.CurrentCamera.WorldToScreenPoint(corner.transform.position + JALVIRIOMath.Vector3Up * roomInfo.wallHeight);
			heigherCornerScreen.z = 0.0f;
			
			float distCornerLine;
			float distIfCorner = Vector3.SqrMagnitude(mousePos - heigherCornerScreen);
			float distIfBase = Vector3.SqrMagnitude(mousePos - cornerScreen);
			if(JALVIRIOMath.DistancePointLineSqr(mousePos.x, mousePos.y, 0.0f, cornerScreen, heigherCornerScreen, 
			                                Vector3.SqrMagnitude(heigherCornerScreen - cornerScreen), out distCornerLine))
			{
				distCornerLine = Mathf.Min(distIfCorner, distIfBase, distCornerLine);
			}
			else
			{
				distCornerLine = Mathf.Min(distIfCorner, distIfBase);
			}
			
			if(distCornerLine < dist)
			{
				dist = distCornerLine;
				index = i;
			}
		}

		if(dist < PixelSelectDistanceSqr)
		{
			return index;
		}

		return -1;
	}

	public void FullRegenerate()
	{
		GenerateRoom();
		if(!playing)
		{
			UpdateCornerSelectors();
			roomInfo.CopyTo(previousRoomInfo);
		}
		ApplyRoomMaterials();
		VisualiseRecastGraph.RequireUpdate = true;
	}

	public void GenerateZoneForRuntime()
	{
		GenerateRoom();
		// At runtime a zone keeps its walls collider on the default layer but draws nothing.
		wallsCollider.gameObject.layer = LayerManager.DefaultLayer;
		wallsRenderer.enabled = false;
		floorRenderer.enabled = false;
		ceilingRenderer.enabled = false;
	}

	private void UpdateWallMesh(UGCLevel.UGCVector2[] points)
	{
		Vector3 up = new Vector3(0.0f, 1.0f, 0.0f);
		int numPoints = points.Length;
		if(numPoints > 3)
		{
			Bounds drawBounds = new Bounds(new Vector3(points[0].x, 0.0f, points[1].y), new Vector3(1.0f, 1.0f, 1.0f));
			int numVertices = numPoints * 4;
			int vertexCount = numVertices;
			Vector3[] updatedVertices = new Vector3[vertexCount];
			Vector3[] updatedNormals = new Vector3[vertexCount];
			Vector4[] updatedTangents = new Vector4[vertexCount];
			Vector2[] updatedUvs = new Vector2[vertexCount];
			// One submesh per wall, so ApplyRoomMaterials must assign exactly corners.Count
			// materials in wall order.
			int[][] submeshTriangles = new int[numPoints][];
			float curWallLength = 0.0f;

			//first one set manually
			updatedUvs[0] = new Vector2(0.0f, 0.0f);
			updatedUvs[1] = new Vector2(0.0f, roomInfo.wallHeight * roomInfo.uvScaleWalls);

			for(int i = 0; i < numPoints; ++i)
			{
				int nextVertex = NextCorner(i);
				int botLeftIndex = i * 4;
				int topLeftIndex = i * 4 + 1;
				int botRightIndex = i * 4 + 2;
				int topRightIndex = i * 4 + 3;

				if(i > 0)
				{
					// Each wall has its own four vertices. Its left UVs copy the previous wall's
					// right UVs (botLeftIndex-2 and -1), so the texture runs on around the
					// perimeter without a seam. For walls of length 4 then 3 with uvScaleWalls
					// 0.5, u goes 0 to 2, then 2 to 3.5.
					updatedUvs[botLeftIndex] = updatedUvs[botLeftIndex - 2];
					updatedUvs[topLeftIndex] = updatedUvs[botLeftIndex - 1];
				}
				//vertices are defined clockwise facing in, but we want them counter clockwise because unity is LEFT handed
				updatedVertices[botLeftIndex] = new Vector3(points[i].x, 0.0f, points[i].y);
				updatedVertices[topLeftIndex] = new Vector3(points[i].x, roomInfo.wallHeight, points[i].y);
				updatedVertices[botRightIndex] = new Vector3(points[nextVertex].x, 0.0f, points[nextVertex].y);
				updatedVertices[topRightIndex] = new Vector3(points[nextVertex].x, roomInfo.wallHeight, points[nextVertex].y);

				// Only the left vertices are added to the bounds. Every corner is the left end of
				// some wall, so all corners are still covered.
				drawBounds.Encapsulate(updatedVertices[botLeftIndex]);
				drawBounds.Encapsulate(updatedVertices[topLeftIndex]);

				//normals for the quad - calculated as follows in case the positions change
				Vector3 horizontalOfQuad = (updatedVertices[botRightIndex] - updatedVertices[botLeftIndex]).normalized;
				Vector3 normalizeForQuad = -Vector3.Cross(horizontalOfQuad, up);
				updatedNormals[botLeftIndex] = normalizeForQuad;
				updatedNormals[topLeftIndex] = normalizeForQuad;
				updatedNormals[botRightIndex] = normalizeForQuad;
				updatedNormals[topRightIndex] = normalizeForQuad;

				//tangets for a quad pointing to the right - calculated as follows in case the normals change
				Vector3 normalizeCross = -Vector3.Cross(up, normalizeForQuad);
				updatedTangents[botLeftIndex] = new Vector4(normalizeCross.x, normalizeCross.y, normalizeCross.z, -1.0f);
				updatedTangents[topLeftIndex] = updatedTangents[botLeftIndex];
				updatedTangents[botRightIndex] = updatedTangents[botLeftIndex];
				updatedTangents[topRightIndex] = updatedTangents[botLeftIndex];

				//uvs
				UGCLevel.UGCVector2 lengthOfLine = points[nextVertex] - points[i];
				float lenOfLine = lengthOfLine.magnitude;
				curWallLength += lenOfLine;
				Vector2 botRightUV = new Vector2(curWallLength * roomInfo.uvScaleWalls, 0.0f);
				Vector2 topRightUV = new Vector2(botRightUV.x, roomInfo.wallHeight * roomInfo.uvScaleWalls);

				updatedUvs[botRightIndex] = botRightUV;
				updatedUvs[topRightIndex] = topRightUV;

				//make the triangles for this wall, each wall is its own submesh
				submeshTriangles[i] = new int[] {botLeftIndex, topLeftIndex, botRightIndex,
												 botRightIndex, topLeftIndex, topRightIndex};
			}

			//regenerate our mesh fresh
			if(mesh == null)
			{
				mesh = new Mesh();
				mesh.hideFlags = HideFlags.DontSave;
				wallsMeshFilter.sharedMesh = mesh;
			}
			else
			{
				mesh.Clear();
			}
			mesh.vertices = updatedVertices;
			mesh.normals = updatedNormals;
			mesh.tangents = updatedTangents;
			mesh.uv = updatedUvs;
			mesh.subMeshCount = numPoints;
			for(int i = 0; i < numPoints; ++i)
			{
				mesh.SetTriangles(submeshTriangles[i], i);
			}
			mesh.bounds = drawBounds;
			
			Mesh highlightMesh = wallsHighlightMeshFilter.sharedMesh;
			if(highlightMesh == null)
			{
				highlightMesh = new Mesh();
				highlightMesh.hideFlags = HideFlags.DontSave;
				wallsHighlightMeshFilter.sharedMesh = highlightMesh;
			}
			highlightMesh.Clear();
			highlightMesh.vertices = mesh.vertices;
			highlightMesh.normals = mesh.normals;
			highlightMesh.tangents = mesh.tangents;
			// Mesh.triangles merges all the submeshes into one list. The highlight mesh therefore
			// draws every wall with a single material and also serves as the collider mesh.
			highlightMesh.triangles = mesh.triangles;
			highlightMesh.bounds = drawBounds;

			wallsCollider.sharedMesh = highlightMesh; //instead of this we could use the same mesh and when regenerating for collider use use temp list and read directly to collider so we don't waste memory keeping both, but wasting cpu not ideal for in game
			if(forceConvex)
			{
				if(playing)
				{
					wallsCollider.isTrigger = false; // convex mesh colliders cant do triggers
				}
				wallsCollider.convex = false; // reset and
				wallsCollider.convex = true; // force an update so the collider shape doesn't just end up empty
				if(playing)
				{
					wallsCollider.isTrigger = true; // so we don't just get in the way of the player
				}
				else
				{
					// walls collider does not collide with anything outside of level editor, so make it not get in the way of the player
					// e.g. links and corpses (Unity ignores them with wallsCollider not enabled and being IgnoreRaycast layer, triggers
					// still hit corpses which are a different collider, this fixes that and links)
					gameObject.layer = LayerManager.IgnoreRaycastLayer;
				}
			}
		}
	}

	private void UpdateFloorMesh(Vector3[] points, int[] indices)
	{
		if(floorMeshFilter && points.Length > 3)
		{
			Mesh floorMesh = floorMeshFilter.sharedMesh;
			if(floorMesh == null)
			{
				floorMesh = new Mesh();
				floorMesh.hideFlags = HideFlags.DontSave;
				floorMeshFilter.sharedMesh = floorMesh;
			}

			Bounds drawBounds = new Bounds(new Vector3(points[0].x, 0.0f, points[1].z), new Vector3(1.0f, 1.0f, 1.0f));
			int numVertices = points.Length;
			Vector3[] updatedVertices = new Vector3[numVertices];
			Vector3[] updatedNormals = new Vector3[numVertices];
			Vector4[] updatedTangents = new Vector4[numVertices];
			Vector2[] updatedUvs = new Vector2[numVertices];

			for(int i = 0; i < numVertices; ++i)
			{
				updatedVertices[i] = new Vector3(points[i].x, 0.0f, points[i].z);
				drawBounds.Encapsulate(updatedVertices[i]);

				//normal vector of a quad - should be updated if positions are changed
				updatedNormals[i] = new Vector3(0.0f, -1.0f, 0.0f);

				//make the quad tangents - should be updated if normals are changed
				updatedTangents[i] = new Vector4(1.0f, 0.0f, 0.0f, 1.0f);

				//we want the tangents to apply to the z axis so the pattern is tangents right, bottom (or forward, right for room scale)
				updatedUvs[i] = new Vector2(points[i].x, points[i].z) * roomInfo.uvScaleFloor;
			}

			floorMesh.Clear();
			floorMesh.vertices = updatedVertices;
			floorMesh.normals = updatedNormals;
			floorMesh.tangents = updatedTangents;
			floorMesh.uv = updatedUvs;
			//we want the triangles to face upwards instead of downwards so just reverse their order to make them face up
			int indicesLength = indices.Length;
			// This swaps the indices array in place, and GenerateRoom passes the same array to the
			// floor first and then to the ceiling. The floor therefore ends up with the reverse of
			// Triangulate's winding, and the ceiling's second swap restores the original.
			// Reordering those two calls would flip both surfaces.
			for(int i = 0; i < indicesLength; i += 3)
			{
				int botLeftIndex = indices[i + 1];
				indices[i + 1] = indices[i + 2];
				indices[i + 2] = botLeftIndex;
			}
			floorMesh.triangles = indices;
			floorMesh.bounds = drawBounds;

			if(!forceConvex || !playing)
			{
				// Only assigned when OnEnable created this collider (the same condition).
				// Otherwise it is null-checked before being disabled.
				floorCollider.sharedMesh = floorMesh; //instead of this we could use the same mesh and when regenerating for collider use use temp list and read directly to collider so we don't waste memory keeping both, but wasting cpu not ideal for in game
			}
			else if(floorCollider)
			{
				floorCollider.enabled = false;
			}
		}

		if(forceConvex && !playing)
		{
			floorCollider.gameObject.layer = LayerManager.IgnoreRaycastLayer;
		}
	}

	private void UpdateCeilingMesh(Vector3[] points, int[] indices)
	{
		if(ceilingMeshFilter && points.Length > 3)
		{
			Mesh ceilingMesh = ceilingMeshFilter.sharedMesh;
			if(ceilingMesh == null)
			{
				ceilingMesh = new Mesh();
				ceilingMesh.hideFlags = HideFlags.DontSave;
				ceilingMeshFilter.sharedMesh = ceilingMesh;
			}

			Bounds drawBounds = new Bounds(new Vector3(points[0].x, roomInfo.wallHeight, points[1].z), new Vector3(1.0f, 1.0f, 1.0f));
			int numVertices = points.Length;
			Vector3[] updatedVertices = new Vector3[numVertices];
			Vector3[] updatedNormals = new Vector3[numVertices];
			Vector4[] updatedTangents = new Vector4[numVertices];
			Vector2[] updatedUvs = new Vector2[numVertices];

			for(int i = 0; i < numVertices; ++i)
			{
				updatedVertices[i] = new Vector3(points[i].x, roomInfo.wallHeight, points[i].z);
				drawBounds.Encapsulate(updatedVertices[i]);

				//normal vector of a quad - should be updated if positions are changed
				updatedNormals[i] = new Vector3(0.0f, 1.0f, 0.0f);

				//make the quad tangents - should be updated if normals are changed
				updatedTangents[i] = new Vector4(-1.0f, 0.0f, 0.0f, -1.0f);

				//we want the tangents to apply to the z axis so the pattern is tangents right, bottom (or forward, right for room scale)
				//but we want it flipped - even though tangents are facing correct way were in left space so need to flip it...
				updatedUvs[i] = new Vector2(points[i].x, points[i].z) * -roomInfo.uvScaleCeiling;
			}

			ceilingMesh.Clear();
			ceilingMesh.vertices = updatedVertices;
			ceilingMesh.normals = updatedNormals;
			ceilingMesh.tangents = updatedTangents;
			ceilingMesh.uv = updatedUvs;
			//same as in floor mesh above, comments there
			int indicesLength = indices.Length;
			// This undoes the floor's in-place swap on the shared indices array, so the ceiling
			// faces the opposite way to the floor.
			for(int i = 0; i < indicesLength; i += 3)
			{
				int botLeftIndex = indices[i + 1];
				indices[i + 1] = indices[i + 2];
				indices[i + 2] = botLeftIndex;
			}
			ceilingMesh.triangles = indices;
			ceilingMesh.bounds = drawBounds;

			if(!forceConvex)
			{
				ceilingCollider.sharedMesh = ceilingMesh; //instead of this we could use the same mesh and when regenerating for collider use use temp list and read directly to collider so we don't waste memory keeping both, but wasting cpu not ideal for in game
			}
			else if(ceilingCollider)
			{
				ceilingCollider.enabled = false;
			}
		}
		else if(ceilingMeshFilter)
		{
			// With fewer than 4 points the ceiling is emptied and its collider cleared or
			// disabled.
			Mesh mesh = ceilingMeshFilter.sharedMesh;
			if(mesh)
			{
				mesh.Clear();
				ceilingMeshFilter.sharedMesh = mesh;
			}
			if(!forceConvex)
			{
				ceilingCollider.sharedMesh = null; 
			}
			else if(ceilingCollider)
			{
				ceilingCollider.enabled = false;
			}
		}

		if(forceConvex && !playing)
		{
			ceilingMeshFilter.gameObject.layer = LayerManager.IgnoreRaycastLayer;
		}
	}

	void OnDrawGizmosSelected()
	{
		if(Application.isPlaying)
		{
			// Draws normals in red and tangents in blue, only while playing.
			Vector3[] vertices = mesh.vertices;
			Vector3[] normals = mesh.normals;
			Vector4[] tangents = mesh.tangents;

			for(int i = 0; i < vertices.Length; ++i)
			{
				Gizmos.color = Color.red;
				Gizmos.DrawLine(transform.TransformPoint(vertices[i]), transform.TransformPoint(vertices[i] + normals[i]));
				Gizmos.color = Color.blue;
				Vector3 vertexTangent = new Vector3(tangents[i].x, tangents[i].y, tangents[i].z);
				Gizmos.DrawLine(transform.TransformPoint(vertices[i]), transform.TransformPoint(vertices[i] + vertexTangent));
			}
		}
	}

	public int NextCorner(int cornerIndex)
	{
		if(cornerIndex + 1 >= corners.Count)
		{
			return 0;
		}
		return cornerIndex + 1;
	}

	public int PreviousCorner(int cornerIndex)
	{
		// Wraps 0 to the last corner; NextCorner wraps the last back to 0.
		if(cornerIndex == 0)
		{
			return corners.Count - 1;
		}
		return cornerIndex - 1;
	}

	public float WallLength(int cornerIndex)
	{
		return UGCLevel.UGCVector2.Distance(corners[cornerIndex], corners[NextCorner(cornerIndex)]);
	}
	
	public float WallLengthSqr(int cornerIndex)
	{
		return UGCLevel.UGCVector2.SqrMagnitude(corners[cornerIndex] - corners[NextCorner(cornerIndex)]);
	}

	//returns in local-to-this-platform space - not in world space
	public float PositionInWall(UGCLevel.UGCVector2 position, int cornerIndex)
	{
		UGCLevel.UGCVector2 wallLine = corners[NextCorner(cornerIndex)] - corners[cornerIndex];
		float lengthOfLine = wallLine.magnitude;
		UGCLevel.UGCVector2 wallLineNormalized = wallLine / lengthOfLine;
		UGCLevel.UGCVector2 pointLine = position - corners[cornerIndex];
		float distanceFromCorner = pointLine.magnitude;
		UGCLevel.UGCVector2 pointLineNormalized = pointLine / distanceFromCorner;

		//check position was on the wall
		if(UGCLevel.UGCVector2.Dot(wallLineNormalized, pointLineNormalized) < 0.99f)
		{
			Debug.LogError("Position given does not lie on wall");
		}
		// If position equals the corner, the normalized vector is NaN. The dot comparison above is
		// then false, so no error is logged and this returns 0.
		return distanceFromCorner / lengthOfLine;
	}

	public void GetPointsAlongWall(int cornerIndex, float centerPercent, float pointsLength, ref UGCLevel.UGCVector2 pointA, ref UGCLevel.UGCVector2 pointB, Space space = Space.World)
	{
		UGCLevel.UGCVector2 wallLine = corners[NextCorner(cornerIndex)] - corners[cornerIndex];
		float lengthOfLine = wallLine.magnitude;
		UGCLevel.UGCVector2 wallLineNormalized = wallLine / lengthOfLine;
		// Builds a segment of length pointsLength centred at centerPercent along the wall, in
		// local space. For a wall from (0,0) to (10,0), with 0.5 and length 2, the ends are (4,0)
		// and (6,0).
		UGCLevel.UGCVector2 ptMid = corners[cornerIndex] + wallLine * centerPercent;
		UGCLevel.UGCVector2 ptA = ptMid - wallLineNormalized * pointsLength * 0.5f;
		UGCLevel.UGCVector2 ptB = ptA + wallLineNormalized * pointsLength;
		// The incoming pointA and pointB are only used to order the output. The new end nearer the
		// old pointA becomes pointA, so the ends do not swap between calls.
		if(UGCLevel.UGCVector2.SqrMagnitude(ptA - pointA) < UGCLevel.UGCVector2.SqrMagnitude(ptA - pointB))
		{
			pointA = ptA;
			pointB = ptB;
		}
		else
		{
			pointA = ptB;
			pointB = ptA;
		}
		if(space == Space.World)
		{
			pointA = LocalToWorldSpaceCorner(pointA);
			pointB = LocalToWorldSpaceCorner(pointB);
		}
	}
	
	private void GenerateRoom()
	{
		if(corners.Count < 3)
		{
			AddDefaultCorners();
		}

		UGCLevel.UGCVector2[] points = corners.ToArray();
		int numPoints = points.Length;
		if(numPoints > 2)
		{
			//first check all line segments to see if any cross (note: only works for 3+ points)
			int pointsCount = numPoints - 1;
			bool burning = false;
			// Each edge i is tested against the edges that start at i+2 onwards, wrapping round.
			// With 4 corners and i = 0, it tests 2-3, then 3-0, then 0-1 itself. The adjacent edge
			// and the edge itself never report a hit, because a shared endpoint gives a zero area
			// and the test needs a strict negative product.
			for(int i = 0; i < numPoints && !burning; ++i)
			{
				UGCLevel.UGCVector2 a = points[i];
				UGCLevel.UGCVector2 b = points[(i + 1) % numPoints];
				for(int j = 0; j < pointsCount && !burning; ++j)
				{
					UGCLevel.UGCVector2 c = points[(i + j + 2) % numPoints];
					UGCLevel.UGCVector2 d = points[(i + j + 3) % numPoints];

					burning = LineSegment2DIntersection(a, b, c, d);
				}
			}

			Vector3[] triangulationPoints = new Vector3[numPoints];
			for(int i = 0; i < numPoints; ++i)
			{
				// The triangulator works in the xy plane, so room y goes into vector y here. The
				// loop after triangulation moves it back into z.
				triangulationPoints[i] = new Vector3(points[i].x, points[i].y, 0.0f);
			}

			int[] floorIndices;
			Vector3[] floorVertices;
			Triangulate(triangulationPoints, null, triangulationPoints, out floorIndices, out floorVertices);
			// Only zones are checked for convexity; platforms always pass. IsConvex reads x and y,
			// so it must run before the loop below moves y into z.
			bool isConvex = zoneState == null || IsConvex(floorVertices);

			int numFloorVertices = floorVertices.Length;
			for(int i = 0; i < numFloorVertices; ++i)
			{
				floorVertices[i].z = floorVertices[i].y;
				floorVertices[i].y = 0.0f;
			}

			// When edges cross, the meshes, bounds and colliders keep their previous geometry.
			// Only invalidWallIntersect records the problem.
			if(!burning)
			{
				UpdateWallMesh(points);
				UpdateFloorMesh(floorVertices, floorIndices);
				UpdateCeilingMesh(floorVertices, floorIndices);
				SetupBounds();
			}
			invalidWallIntersect = burning;
			invalidConcave = !isConvex;
		}
	}

	private void SetupBounds()
	{
		float minX = corners[0].x;
		float minZ = corners[0].y;
		float maxX = corners[0].x;
		float maxZ = corners[0].y;
		for(int i = 1; i < corners.Count; ++i)
		{
			if(corners[i].x < minX)
			{
				minX = corners[i].x;
			}
			else if(corners[i].x > maxX)
			{
				maxX = corners[i].x;
			}
			if(corners[i].y < minZ)
			{
				minZ = corners[i].y;
			}
			else if(corners[i].y > maxZ)
			{
				maxZ = corners[i].y;
			}
		}
		// Built from local corners. For the default 4x4 square with yPosition 0 and wallHeight 3,
		// the centre is (0, 1.5, 0) and the size is (4, 3, 4).
		Vector3 size = new Vector3(maxX - minX, roomInfo.wallHeight, maxZ - minZ);
		bounds = new Bounds(new Vector3(minX + size.x * 0.5f, roomInfo.yPosition + size.y * 0.5f, minZ + size.z * 0.5f), size);
	}
	
	private void UpdateCornerSelectors()
	{
		// All selectors are destroyed and rebuilt on every call. Their index i must match corner i
		// and wall i, from i to i+1, because DoUpdate indexes them by corner.
		for(int i = 0; i < cornerSelectors.Count; ++i)
		{
			if(cornerSelectors[i])
			{
				Destroy(cornerSelectors[i].gameObject);
			}
		}
		cornerSelectors.Clear();
		for(int i = 0; i < centerSelectors.Count; ++i)
		{
			if(centerSelectors[i])
			{
				Destroy(centerSelectors[i].gameObject);
			}
		}
		centerSelectors.Clear();

		for(int i = 0; i < corners.Count; ++i)
		{
			UGCLevel.UGCVector2 a = corners[i];
			int nextIndex = (i + 1) % corners.Count;
			UGCLevel.UGCVector2 b = corners[nextIndex];
			GameObject cornerSelectorGO = Instantiate(wallCornerSelectorPrefab) as GameObject;
			WallCornerSelector cornerSelector = cornerSelectorGO.GetComponent<WallCornerSelector>();
			cornerSelector.SetBoxes(transform.TransformPoint(a.x, 0.0f, a.y), roomInfo.wallHeight);
			if(selected)
			{
				cornerSelector.Show();
			}
			else
			{
				cornerSelector.Hide();
			}
			cornerSelectors.Add(cornerSelector);

			if(useCenterSelectors)
			{
				cornerSelectorGO = Instantiate(wallCenterSelectorPrefab) as GameObject;
				WallCenterSelector centerSelector = cornerSelectorGO.GetComponent<WallCenterSelector>();
				Vector3 centerPosition = new Vector3((a.x + b.x) * 0.5f, 0.0f, (a.y + b.y) * 0.5f);

				// Compared squared, so a wall must be longer than 1 unit to offer a split point.
				float sqrMagnitude = UGCLevel.UGCVector2.SqrMagnitude(a - b);
				if(selected && sqrMagnitude > MinWallLengthForSplitSqr)
				{
					centerSelector.Show();
				}
				else
				{
					centerSelector.Hide();
				}
				centerSelector.SetBoxes(new UGCLevel.UGCVector2(centerPosition.x, centerPosition.z), transform.TransformPoint(centerPosition), roomInfo.wallHeight, Vector3.forward);
				centerSelectors.Add(centerSelector);
			}
		}
	}

	public void Highlight(Material highlightMaterial)
	{
		wallsHighlightRenderer.sharedMaterial = highlightMaterial;
		wallsHighlightRenderer.enabled = true;
		// The highlight is added as a second material. With a single submesh, Unity draws that
		// submesh again with it. The arrays are only reassigned when not already in that state.
		if(forceMaterial)
		{
			//special materials are currently not highlighted so adjacent floors and ceilings look different - maybe allow floors and ceilings to be highlighted?
			if(floorRenderer.sharedMaterials.Length != 2 || floorRenderer.sharedMaterials[1] != highlightMaterial)
			{
				floorRenderer.sharedMaterials = new Material[]{forceMaterial, highlightMaterial};
			}
			if(ceilingRenderer.sharedMaterials.Length != 2 || ceilingRenderer.sharedMaterials[1] != highlightMaterial)
			{
				ceilingRenderer.sharedMaterials = new Material[]{forceMaterial, highlightMaterial};
			}
		}
		else
		{
			if(floorRenderer.sharedMaterials.Length != 2 || floorRenderer.sharedMaterials[1] != highlightMaterial)
			{
				// Without forceMaterial this path needs platformState, so it is not for zones.
				floorRenderer.sharedMaterials = new Material[]{LevelEditor.GetMaterial(platformState.floorMaterial), highlightMaterial};
			}
			if(ceilingRenderer.sharedMaterials.Length != 2 || ceilingRenderer.sharedMaterials[1] != highlightMaterial)
			{
				ceilingRenderer.sharedMaterials = new Material[]{LevelEditor.GetMaterial(platformState.ceilingMaterial), highlightMaterial};
			}
		}
	}
	
	public void RemoveHighlight()
	{
		wallsHighlightRenderer.enabled = false;

		if(forceMaterial)
		{
			if(floorRenderer.sharedMaterials.Length > 1)
			{
				floorRenderer.sharedMaterials = new Material[]{forceMaterial};
			}
			if(ceilingRenderer.sharedMaterials.Length > 1)
			{
				ceilingRenderer.sharedMaterials = new Material[]{forceMaterial};
			}
		}
		else
		{
			// Restores the single base material only when a highlight was applied.
			if(floorRenderer.sharedMaterials.Length > 1)
			{
				floorRenderer.sharedMaterials = new Material[]{LevelEditor.GetMaterial(platformState.floorMaterial)};
			}
			if(ceilingRenderer.sharedMaterials.Length > 1)
			{
				ceilingRenderer.sharedMaterials = new Material[]{LevelEditor.GetMaterial(platformState.ceilingMaterial)};
			}
		}
	}
	
	public void InvalidHighlight(bool invalid)
	{
		Material highlightMaterial = LevelEditor.Instance.invalidRoomMaterial;
		if(invalid)
		{
			// Uses the same two-material layering as Highlight, with the level's invalid material.
			wallsHighlightRenderer.sharedMaterial = highlightMaterial;
			wallsHighlightRenderer.enabled = true;

			if(forceMaterial)
			{
				//special materials are currently not highlighted so adjacent floors and ceilings look different - maybe allow floors and ceilings to be highlighted?
				if(floorRenderer.sharedMaterials.Length != 2 || floorRenderer.sharedMaterials[1] != highlightMaterial)
				{
					floorRenderer.sharedMaterials = new Material[]{forceMaterial, highlightMaterial};
				}
				if(ceilingRenderer.sharedMaterials.Length != 2 || ceilingRenderer.sharedMaterials[1] != highlightMaterial)
				{
					ceilingRenderer.sharedMaterials = new Material[]{forceMaterial, highlightMaterial};
				}
			}
			else
			{
				if(floorRenderer.sharedMaterials.Length != 2 || floorRenderer.sharedMaterials[1] != highlightMaterial)
				{
					floorRenderer.sharedMaterials = new Material[]{LevelEditor.GetMaterial(platformState.floorMaterial), highlightMaterial};
				}
				if(ceilingRenderer.sharedMaterials.Length != 2 || ceilingRenderer.sharedMaterials[1] != highlightMaterial)
				{
					ceilingRenderer.sharedMaterials = new Material[]{LevelEditor.GetMaterial(platformState.ceilingMaterial), highlightMaterial};
				}
			}
		}
		else
		{
			wallsHighlightRenderer.enabled = false;
			
			if(forceMaterial)
			{
				if(floorRenderer.sharedMaterials.Length > 1)
				{
					floorRenderer.sharedMaterials = new Material[]{forceMaterial};
				}
				if(ceilingRenderer.sharedMaterials.Length > 1)
				{
					ceilingRenderer.sharedMaterials = new Material[]{forceMaterial};
				}
			}
			else
			{
				if(floorRenderer.sharedMaterials.Length > 1)
				{
					floorRenderer.sharedMaterials = new Material[]{LevelEditor.GetMaterial(platformState.floorMaterial)};
				}
				if(ceilingRenderer.sharedMaterials.Length > 1)
				{
					ceilingRenderer.sharedMaterials = new Material[]{LevelEditor.GetMaterial(platformState.ceilingMaterial)};
				}
			}
		}
	}

	private void ApplyRoomMaterials()
	{
		if(forceMaterial)
		{
			floorRenderer.sharedMaterial = forceMaterial;
			ceilingRenderer.sharedMaterial = forceMaterial;
			// One material per wall submesh. Every wall uses wallMaterials[0].
			int numCorners = corners.Count;
			Material[] wallMaterials = new Material[numCorners];
			for(int i = 0; i < numCorners; ++i)
			{
				wallMaterials[i] = forceMaterial;
			}
			wallsRenderer.sharedMaterials = wallMaterials;
		}
		else if(platformState != null)
		{
			floorRenderer.sharedMaterial = LevelEditor.GetMaterial(platformState.floorMaterial);
			ceilingRenderer.sharedMaterial = LevelEditor.GetMaterial(platformState.ceilingMaterial);
			int numCorners = corners.Count;
			Material[] wallMaterials = new Material[numCorners];
			for(int i = 0; i < numCorners; ++i)
			{
				wallMaterials[i] = LevelEditor.GetMaterial(platformState.wallMaterials[0]);
			}
			wallsRenderer.sharedMaterials = wallMaterials;
		}
	}

	//Creates mesh data from the given vector3 array, where first contour is the boundary we want to split + 0 or more contours of holes,
	//boundaryPoints and holesPoints are the original points without the height (this is used to restore height if all z co-ordinates are
	//equal so there is no height info to restore it to by asking the height of an adjacent vertex)
	private void Triangulate(Vector3[] points, Vector3[][] holes, Vector3[] boundaryPoints, out int[] indices, out Vector3[] vertices)
	{
        SelraFen.TriangulationForUnity.TriangulationGenerator triGen = new SelraFen.TriangulationForUnity.TriangulationGenerator();

        TriangulationLibrary.Mesh.ITriangulatedMesh triangulationMesh = triGen.Triangulate2DBase(points, boundaryPoints, holes);
        // Renumber must come first so that vertex Ids run 0..count-1 and can index the array
        // below.
        triangulationMesh.Renumber();

        ICollection<TriangulationLibrary.IVertex> triangulationMeshVertices = triangulationMesh.Vertices;
        vertices = new Vector3[triangulationMeshVertices.Count];
        foreach (TriangulationLibrary.IVertex v in triangulationMeshVertices)
        {
            vertices[v.Id] = v.Position;
        }

        ICollection<TriangulationLibrary.Geometry.Topology.Triangle> triangulationMeshTriangles = triangulationMesh.Triangles;
        indices = new int[triangulationMeshTriangles.Count * 3];
        int currentIndex = 0;
        foreach(TriangulationLibrary.Geometry.Topology.Triangle t in triangulationMeshTriangles)
        {
            // Vertex order is reversed here. The floor and ceiling swaps are written against this
            // order.
            indices[currentIndex] = t.GetVertexID(2);
            indices[currentIndex + 1] = t.GetVertexID(1);
            indices[currentIndex + 2] = t.GetVertexID(0);
            currentIndex += 3;
        }
	}

	private void AddDefaultCorners()
	{
		if(corners.Count < 3)
		{
			corners.Clear();
			// Any list with fewer than 3 corners is replaced by a 4 by 4 square centred on the
			// origin.
			corners.Add(new UGCLevel.UGCVector2(-2.0f, -2.0f));
			corners.Add(new UGCLevel.UGCVector2(2.0f, -2.0f));
			corners.Add(new UGCLevel.UGCVector2(2.0f, 2.0f));
			corners.Add(new UGCLevel.UGCVector2(-2.0f, 2.0f));
		}
	}
	
	//Checks whether any two corners are closer together than the minimum allowed distance
	public bool AreCornersTooClose()
	{
		int cornerCount = corners.Count;
		for(int i = 0; i < cornerCount; ++i)
		{
			for (int j = 0; j < cornerCount; ++j)
			{
				if(i == j)
				{
					//don't compare to self
					continue;
				}
				// Any pair of corners closer than 0.25 units is invalid, including duplicates.
				// Each pair is checked twice.
				float dist = UGCLevel.UGCVector2.Distance(corners[i], corners[j]);
				if(dist < 0.25f)
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// The point must be inside bounds and strictly between the floor and wall height. A ray then
	/// starts 1 unit below the floor and must hit the floor collider within 2 units. floorCollider
	/// must exist.
	/// </summary>
	public bool ContainsWorldSpacePoint(Vector3 point)
	{
		//checks y fairly quickly, then if it might be on same level, checks the floor collider to see if it hits the floor - we do this because we have else cases for
		//point containment (such as zones that lie on another platform and destinations around obstacles) that should not be replaced with straight box bounds tests
		if(bounds.Contains(point)
			&& point.y > roomInfo.yPosition && point.y < roomInfo.yPosition + roomInfo.wallHeight)
		{
			point.y = roomInfo.yPosition - 1.0f;
			RaycastHit rch;
			//we use a couple of units so it hits below chars tops etc. we could use the height of the room designer if we need to
			if(floorCollider.Raycast(new Ray(point, Vector3.up), out rch, 2.0f))
			{
				return true;
			}
		}
		return false;
	}

	public static bool LineSegment2DIntersectionReturningPoint(Vector2 a, Vector2 b, Vector2 c, Vector2 d, ref float t, ref Vector2 intersectionPoint)
	{
		bool val = false;
		float areaABD = (a.x - d.x) * (b.y - d.y) - (a.y - d.y) * (b.x - d.x);
		float areaABC = (a.x - c.x) * (b.y - c.y) - (a.y - c.y) * (b.x - c.x);
		// The signs of the areas of triangles ABD and ABC tell which side of AB each of C and D
		// lies on. They must be strictly opposite, so touching, endpoint-sharing or collinear
		// segments do not count as crossing.
		if(areaABD * areaABC < 0.0f)
		{
			float areaCDA = (c.x - a.x) * (d.y - a.y) - (c.y - a.y) * (d.x - a.x);
			// Gets the fourth signed area from the other three instead of computing another cross
			// product.
			float areaCDB = areaCDA + areaABC - areaABD;
			if(areaCDA * areaCDB < 0.0f)
			{
				// t is the fraction along AB where the crossing lies, in the range 0 to 1. t and
				// intersectionPoint are written only when a crossing is found.
				t = areaCDA / (areaCDA - areaCDB);
				intersectionPoint = a + t * (b - a);
				val = true;
			}
		}
		return val;
	}
	
	public static bool LineSegment2DIntersection(Vector2 a, Vector2 b, Vector2 c, Vector2 d)
	{
		bool val = false;
		float areaABD = (a.x - d.x) * (b.y - d.y) - (a.y - d.y) * (b.x - d.x);
		float areaABC = (a.x - c.x) * (b.y - c.y) - (a.y - c.y) * (b.x - c.x);
		if(areaABD * areaABC < 0.0f)
		{
			float areaCDA = (c.x - a.x) * (d.y - a.y) - (c.y - a.y) * (d.x - a.x);
			float areaCDB = areaCDA + areaABC - areaABD;
			val = areaCDA * areaCDB < 0.0f;
		}
		return val;
	}
	
	public static bool LineSegment2DIntersection(UGCLevel.UGCVector2 a, UGCLevel.UGCVector2 b, UGCLevel.UGCVector2 c, UGCLevel.UGCVector2 d)
	{
		bool val = false;
		float areaABD = (a.x - d.x) * (b.y - d.y) - (a.y - d.y) * (b.x - d.x);
		float areaABC = (a.x - c.x) * (b.y - c.y) - (a.y - c.y) * (b.x - c.x);
		if(areaABD * areaABC < 0.0f)
		{
			float areaCDA = (c.x - a.x) * (d.y - a.y) - (c.y - a.y) * (d.x - a.x);
			float areaCDB = areaCDA + areaABC - areaABD;
			val = areaCDA * areaCDB < 0.0f;
		}
		return val;
	}

	public static Vector2 ClosestPointOnLineSegment(Vector2 a, Vector2 b, Vector2 point, out float t)
	{
		Vector2 result = new Vector2();
		Vector2 direction = b - a;
		// A zero-length segment gives a dot of 0 and returns a with t = 0, so sqrDist is never
		// divided by zero.
		t = Vector2.Dot(point - a, direction);
		if(t <= 0.0f)
		{
			t = 0.0f;
			result = a;
		}
		else
		{
			float sqrDist = Vector2.Dot(direction, direction);
			if(t >= sqrDist)
			{
				t = 1.0f;
				result = b;
			}
			else
			{
				t = t / sqrDist;
				result = a + t * direction;
			}
		}
		return result;
	}
	
	/// <summary>
	/// Same as the Vector2 overload. t is clamped to 0..1 and is 0 at a, 1 at b.
	/// </summary>
	public static UGCLevel.UGCVector2 ClosestPointOnLineSegment(UGCLevel.UGCVector2 a, UGCLevel.UGCVector2 b, UGCLevel.UGCVector2 point, out float t)
	{
		UGCLevel.UGCVector2 result = new UGCLevel.UGCVector2();
		UGCLevel.UGCVector2 direction = b - a;
		t = UGCLevel.UGCVector2.Dot(point - a, direction);
		if(t <= 0.0f)
		{
			t = 0.0f;
			result = a;
		}
		else
		{
			float sqrDist = UGCLevel.UGCVector2.Dot(direction, direction);
			if(t >= sqrDist)
			{
				t = 1.0f;
				result = b;
			}
			else
			{
				t = t / sqrDist;
				result = a + t * direction;
			}
		}
		return result;
	}

	// doesn't cope with z < 0 
	public static bool IsConvex(Vector3[] vertices)
	{
		// Shapes with fewer than 4 vertices are always reported convex.
		if(vertices.Length < 4)
		{
			//3 or less point shapes are triangles and should always be convex (we also have the actual corners for this polygon so we know for certain)
			return true;
		}
		bool initialSign = false;
		int verticesLength = vertices.Length;
		for(int i = 0; i < verticesLength; ++i)
		{
			double dx1 = vertices[(i + 2) % verticesLength].x - vertices[(i + 1) % verticesLength].x;
			double dy1 = vertices[(i + 2) % verticesLength].y - vertices[(i + 1) % verticesLength].y;
			double dx2 = vertices[i].x - vertices[(i + 1) % verticesLength].x;
			double dy2 = vertices[i].y - vertices[(i + 1) % verticesLength].y;
			// The z of the 2D cross product at vertex i+1. A zero value counts as "not positive",
			// so a collinear vertex in a shape whose other turns are positive makes this return
			// false.
			double zcrossproduct = dx1 * dy2 - dy1 * dx2;

			if (i == 0)
				initialSign = (zcrossproduct > 0);
			else if (initialSign != (zcrossproduct > 0))
				return false;
		}
		return true;
	}
}
