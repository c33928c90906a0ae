using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using TriangulationLibrary.Geometry.Topology;
using TriangulationLibrary;
using TriangulationLibrary.Mesh;
using SelraFen.TriangulationForUnity.Examples.Data;
using SelraFen.TriangulationForUnity;

public class LevelEditorRoom : MonoBehaviour
{
  /// <summary>
  /// Holds a link proposed while a wall is dragged near another room's wall, kept until the drag
  /// ends; Set(null, -1) clears it. otherRoomWallLength defaults to -1, and because
  /// CreateWallConnection only hands the splitting to the other room when that length is greater
  /// than this wall's length, a -1 length always leaves the splitting on this room.
  /// </summary>
  public class TemporaryWallConnection {
	public LevelEditorRoom otherRoom;
	public int otherRoomWallIndex;
	public float otherRoomWallLength;

	public TemporaryWallConnection() {}

	public void Set(LevelEditorRoom otherRoom, int otherRoomWallIndex, float otherRoomWallLength = -1) {
		this.otherRoom = otherRoom;
		this.otherRoomWallIndex = otherRoomWallIndex;
		this.otherRoomWallLength = otherRoomWallLength;
	}
  }

  /// <summary>
  /// A wall's center selector stays hidden when selectors are rebuilt unless its squared length is
  /// strictly greater than this squared value, so a wall exactly 1.0 long cannot be picked for
  /// splitting, dragging or door settings.
  /// </summary>
  const float MinWallLengthForSplit = 1.0f;
  const float MinWallLengthForSplitSqr = MinWallLengthForSplit * MinWallLengthForSplit;

  //distance in pixels from the mouse at which corner/wall selectors are considered clicked on
  static float PixelSelectDistance = 30;
  /// <summary>
  /// Squared thresholds let the pixel searches compare squared screen distances without square
  /// roots; 30 pixels becomes 900.
  /// </summary>
  static float PixelSelectDistanceSqr = PixelSelectDistance * PixelSelectDistance;
  /// <summary>
  /// Passed to LevelEditor.FindWallCenterInRange while a wall is dragged, to find another room's
  /// wall to snap onto.
  /// </summary>
  static float PixelSelectConnectionDistance = 30;
  static float PixelSelectConnectionDistanceSqr = PixelSelectConnectionDistance * PixelSelectConnectionDistance;

  /// <summary>
  /// While true, LateUpdate returns at once and FullRegenerate skips the selectors and the roomInfo
  /// snapshot; the ceiling collider is only assigned, and doBackfacesOnWalls only adds floor and
  /// ceiling backfaces, while this is set.
  /// </summary>
  [System.NonSerialized]
  public bool playing = false;

  /// <summary>
  /// Walls mesh, made in OnEnable with DontSave so it is not written into the scene; UpdateWallMesh
  /// clears and refills it and OnDestroy destroys it.
  /// </summary>
  Mesh mesh;
  /// <summary>
  /// One entry per corner, filled by UpdateWallMesh with the cross product of the direction to the
  /// next corner and up; GenerateRoom reallocates it whenever the corner count changes so those
  /// writes by index stay in range.
  /// </summary>
  public Vector3[] wallNormals;
  /// <summary>
  /// True while the dragged wall is snapped onto another room's wall. The snapped ends live only in
  /// cornerConnectionPositions until the drag ends: GenerateRoom and UpdateCornerSelectors draw
  /// with them while corners keeps the unsnapped positions.
  /// </summary>
  bool usingWallConnectionPositions = false;
  /// <summary>
  /// Two snapped positions in this room's local space: [0] stands in for draggingCorner and [1] for
  /// the next corner, the dragged wall's far end.
  /// </summary>
  UGCLevel.UGCVector2[] cornerConnectionPositions = { new UGCLevel.UGCVector2(), new UGCLevel.UGCVector2() };

  //prefabs
  public GameObject wallCornerSelectorPrefab;
  public GameObject wallCenterSelectorPrefab;

  //selectors per corner
  public List<WallCornerSelector> cornerSelectors = new List<WallCornerSelector>(10);
  /// <summary>
  /// Both selector lists are rebuilt together in UpdateCornerSelectors with one entry per corner,
  /// so entry i of either list belongs to corner i and to the wall running from corner i to the
  /// next corner.
  /// </summary>
  public List<WallCenterSelector> centerSelectors = new List<WallCenterSelector>(10);

  /// <summary>
  /// corners and wallConnections are parallel lists: wallConnections[i] describes the wall from
  /// corner i to the next corner, so each insertion or removal of a corner must insert or remove
  /// the matching connection, as AddCorner and the corner deletion in DoUpdate do.
  /// </summary>
  public UGCLevel.RoomState roomState;

  /// <summary>
  /// Not serialized; RecordState calls it and UGCLevel.RevertState receives it, so it has to be
  /// assigned before any edit is kept or reverted.
  /// </summary>
  [System.NonSerialized]
  public UGCLevel ugcLevel;

  //caching last state so that if a change to the room is invalid this regenerates its mesh based off its previous state of corners
  public UGCLevel.UGCVector2[] lastStateCorners;

  /// <summary>
  /// Filled only by BasicRecordState. RoomInfo is copied with CopyTo, but wallConnections gets a
  /// new list holding the same connection objects, so later Set or doorType changes on those
  /// objects also show in this snapshot.
  /// </summary>
  public UGCLevel.RoomState lastRoomState;

  /// <summary>
  /// Index of this room's wall that has a pending link in temporaryWallConnection, or -1.
  /// HasWallConnectionToRoom and HasWallConnection count the pending link as real, so
  /// IntersectsOtherRoom already treats the snapped pair as linked while the drag runs.
  /// </summary>
  public int temporaryWallConnectionCornerIndex = -1;
  public TemporaryWallConnection temporaryWallConnection = new TemporaryWallConnection();

  /// <summary>
  /// Axis-aligned box filled by SetupBounds from the corner values and roomInfo.yPosition;
  /// IntersectsOtherRoom and IntersectsBox use it as a quick overlap test before their per-wall
  /// checks.
  /// </summary>
  [System.NonSerialized]
  public Bounds bounds = new Bounds();

  //index of corner being dragged around
  int draggingCorner = -1;
  /// <summary>
  /// Wall chosen for door settings, -1 for none. CenterInPixelRange leaves this wall's selector
  /// highlighted, and starting either kind of drag clears it.
  /// </summary>
  public int wallCenterSelected = -1;

  //flagged as moving a wall at a time
  public bool draggingWall = false;

  //dragging an entire room
  bool draggingRoom = false;

  //invalid states for level editor
  bool invalidWallIntersect;
  /// <summary>
  /// Together with invalidWallIntersect these feed Invalid: invalidWallIntersect comes from
  /// GenerateRoom, invalidRoomIntersect from room overlap checks, invalidModification from a linked
  /// room rejecting a shared move, and endModificationsAndRevert from a rebuild that met an
  /// inverted room with links, which also makes DoUpdate end the drag on its next call. All are
  /// cleared when a drag starts and at the end of UpdateRebuildCheck.
  /// </summary>
  bool invalidRoomIntersect;
  bool invalidModification;
  bool invalidCornersClose;
  bool endModificationsAndRevert = false;

  /// <summary>
  /// Backing field for Selected; UpdateCornerSelectors reads it to show or hide each newly built
  /// selector.
  /// </summary>
  bool selected;

  //other rooms affected by the change being made to this room
  List<LevelEditorRoom> otherModifiedRooms = new List<LevelEditorRoom>(5);

  //mesh components
  public MeshFilter wallsMeshFilter;
  public MeshFilter floorMeshFilter;
  public MeshFilter ceilingMeshFilter;

  /// <summary>
  /// IsLevelInverted raycasts against this collider, so the floor mesh of the current corners must
  /// exist before that check.
  /// </summary>
  public MeshCollider floorCollider;
  public MeshCollider wallsCollider;
  /// <summary>
  /// Only given a mesh while playing; UpdateCeilingMesh sets it to null when the room has no
  /// ceiling.
  /// </summary>
  public MeshCollider ceilingCollider;

  /// <summary>
  /// floorRenderer and ceilingRenderer are only assigned when OnEnable creates the Floor and
  /// Ceiling children.
  /// </summary>
  MeshRenderer floorRenderer;
  public MeshRenderer wallsRenderer;
  MeshRenderer ceilingRenderer;

  /// <summary>
  /// Child whose mesh copies the walls mesh with all submeshes merged into one; its renderer stays
  /// off except while Highlight or InvalidHighlight lays a material over the walls.
  /// </summary>
  MeshFilter wallsHighlightMeshFilter;
  MeshRenderer wallsHighlightRenderer;

  /// <summary>
  /// World mouse point from the previous drag frame; each frame moves by the difference to the
  /// current point, and it is seeded when a drag starts so the first step is measured from the
  /// click.
  /// </summary>
  Vector3 mousePositionWorldSpacePrevious = new Vector3();

  //marked to update this frame
  bool changed = false;

  //room info last frame, used to check if material has been changed
  UGCLevel.RoomInfo previousRoomInfo = new UGCLevel.RoomInfo();


  /// <summary>
  /// Edits made through this property change the stored room state directly.
  /// </summary>
  public List<UGCLevel.UGCVector2> corners
  {
    get { return roomState.corners; }
  }

  //is this wall selected for modifying door settings
  public bool HasSelectedWall()
  {
    return wallCenterSelected >= 0;
  }

  /// <summary>
  /// Read every drag frame to drive the red overlay, and once on release to choose between keeping
  /// and reverting.
  /// </summary>
  public bool Invalid
  {
    get { return invalidWallIntersect || invalidRoomIntersect || invalidModification || endModificationsAndRevert || invalidCornersClose; }
  }

  //selected to show the corner/wall modifier objects
  public bool Selected
  {
    get { return selected; }
    set
    {
      // Skipped when unchanged because UpdateCornerSelectors destroys and re-instantiates every
      // selector.
      if ( value != selected ) {
        selected = value;
        UpdateCornerSelectors();
      }
    }
  }

  //align red line colour
  static Color AlignLineColour = new Color(1.0f, 0.3f, 1.0f);

  /// <summary>
  /// Colour of the lines DoUpdate draws along every linked wall each frame.
  /// </summary>
  static Color WallConnectionLineColour = new Color(1.0f, 5.0f, 0.0f);

  //updated next Late update
  public void Changed()
  {
    // Only sets a flag; LateUpdate does the rebuild, so several edits in one frame cost a single
    // rebuild.
    changed = true;
  }

  /// <summary>
  /// Takes the local corner snapshot that room dragging and WorldSpaceCorner(lastState: true) read,
  /// then calls ugcLevel.RecordState.
  /// </summary>
  public void RecordState()
  {
    lastStateCorners = roomState.corners.ToArray();
    ugcLevel.RecordState();
  }

  /// <summary>
  /// Local snapshot of corners, room info and connections that does not call ugcLevel.
  /// </summary>
  public void BasicRecordState() {
	lastStateCorners = roomState.corners.ToArray();
	lastRoomState = new UGCLevel.RoomState();
	lastRoomState.roomInfo = new UGCLevel.RoomInfo();
	roomState.roomInfo.CopyTo(lastRoomState.roomInfo);
	lastRoomState.corners.AddRange(roomState.corners.ToArray());
	lastRoomState.wallConnections.AddRange(roomState.wallConnections.ToArray());
  }

  /// <summary>
  /// Meshes are rebuilt only when UGCLevel.RevertState returns true; on false the room keeps its
  /// current geometry.
  /// </summary>
  public void RevertToPreviousState()
  {
    if ( UGCLevel.RevertState(ugcLevel) ) {
      FullRegenerate();
    }
  }

  /// <summary>
  /// Each enable calls Destroy on any MeshFilter, MeshCollider and MeshRenderer already on this
  /// object and adds new ones for the walls. The Floor, Ceiling and WallsHighlight children are
  /// only created while their filter field is empty, so enabling again reuses existing children.
  /// </summary>
  void OnEnable()
  {
    if ( GetComponent<MeshFilter>() ) {
      Destroy(GetComponent<MeshFilter>());
    }

    wallsMeshFilter = gameObject.AddComponent<MeshFilter>();

    if ( GetComponent<MeshCollider>() ) {
      Destroy(GetComponent<MeshCollider>());
    }

    wallsCollider = gameObject.AddComponent<MeshCollider>();

    if ( GetComponent<MeshRenderer>() ) {
      Destroy(GetComponent<MeshRenderer>());
    }

    wallsRenderer = gameObject.AddComponent<MeshRenderer>();

    //floors/ceilings meshes
    if ( !floorMeshFilter ) {
      var floorObject = new GameObject("Floor");
      floorObject.layer = LayerManager.StaticDefaultLayer;
      floorObject.transform.SetParent(transform);
      floorObject.transform.localPosition = new Vector3();
      floorObject.transform.localRotation = Quaternion.identity;

      floorMeshFilter = floorObject.AddComponent<MeshFilter>();
      floorCollider = floorObject.AddComponent<MeshCollider>();
      floorRenderer = floorObject.AddComponent<MeshRenderer>();
    }

    if ( !ceilingMeshFilter ) {
      var ceilingObject = new GameObject("Ceiling");
      ceilingObject.layer = LayerManager.StaticDefaultLayer;
      ceilingObject.transform.SetParent(transform);
      ceilingObject.transform.localPosition = new Vector3();
      ceilingObject.transform.localRotation = Quaternion.identity;

      ceilingMeshFilter = ceilingObject.AddComponent<MeshFilter>();
      ceilingCollider = ceilingObject.AddComponent<MeshCollider>();
      ceilingRenderer = ceilingObject.AddComponent<MeshRenderer>();
    }

    if ( !wallsHighlightMeshFilter ) {
      var wallHighlightObject = new GameObject("WallsHighlight");
      wallHighlightObject.layer = LayerManager.StaticDefaultLayer;
      wallHighlightObject.transform.SetParent(transform);
      wallHighlightObject.transform.localPosition = new Vector3();
      wallHighlightObject.transform.localRotation = Quaternion.identity;

      wallsHighlightMeshFilter = wallHighlightObject.AddComponent<MeshFilter>();
      wallsHighlightRenderer = wallHighlightObject.AddComponent<MeshRenderer>();
      wallsHighlightRenderer.enabled = false;
    }

    mesh = new Mesh();
    mesh.hideFlags = HideFlags.DontSave;

    // The new walls mesh feeds the walls filter and the walls collider; UpdateWallMesh later
    // points the collider at the merged highlight copy instead.
    wallsMeshFilter.sharedMesh = mesh;
    wallsCollider.sharedMesh = mesh;

    gameObject.layer = LayerManager.StaticDefaultLayer;
  }

  /// <summary>
  /// Selectors come from Instantiate without a parent, so they are separate scene objects and are
  /// destroyed here explicitly; the meshes this class generated are destroyed with
  /// DestroyImmediate.
  /// </summary>
  void OnDestroy()
  {
    //destroy the selectors
    for ( int i = 0; i < cornerSelectors.Count; i++ ) {
      if ( cornerSelectors[i] ) {
        Destroy(cornerSelectors[i].gameObject);
      }
    }
    cornerSelectors.Clear();

    for ( int i = 0; i < centerSelectors.Count; i++ ) {
      if ( centerSelectors[i] ) {
        Destroy(centerSelectors[i].gameObject);
      }
    }
    centerSelectors.Clear();

    if ( mesh ) {
      DestroyImmediate(mesh);
    }

    if ( ceilingMeshFilter.sharedMesh ) {
      DestroyImmediate(ceilingMeshFilter.sharedMesh);
    }

    if ( floorMeshFilter.sharedMesh ) {
      DestroyImmediate(floorMeshFilter.sharedMesh);
    }

    if ( wallsHighlightMeshFilter.sharedMesh ) {
      DestroyImmediate(wallsHighlightMeshFilter.sharedMesh);
    }

    mesh = null;
  }

  /// <summary>
  /// Read every drag frame: a wall drag ends as soon as neither Shift key is held.
  /// </summary>
  bool ShiftHeld()
  {
    return Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
  }

  /// <summary>
  /// A room drag ends as soon as neither Control key is held, and Control held when a corner drag
  /// starts turns it into a room drag.
  /// </summary>
  bool CtrlHeld()
  {
    return Input.GetKey(KeyCode.RightControl) || Input.GetKey(KeyCode.LeftControl);
  }

  /// <summary>
  /// Used by another room to undo this room when that room's shared change is rejected.
  /// </summary>
  public void RevertChanges()
  {
    RevertToPreviousState();
  }

  /// <summary>
  /// Overload for callers that do not need to know whether the room turned inside out.
  /// </summary>
  public bool UpdateRebuildCheck(bool revertChanges, bool saveChanges)
  {
    bool shouldFlip;
    return UpdateRebuildCheck(revertChanges, saveChanges, out shouldFlip);
  }

  //@param revertChanges - whether the changes made to the mesh this frame should be reverted if its flagged as Invalied
  //@param saveChanges - whether the changes made to the mesh this frame should be saved if its flagged as NOT Invalid
  public bool UpdateRebuildCheck(bool revertChanges, bool saveChanges, out bool inverted)
  {
    //check if the room is inverted (whole floor gets inverted at a time)
    inverted = !PostChangeRebuild(false);

    //check for changes invalidating this room
    invalidRoomIntersect = LevelEditor.Instance.DoesRoomIntersectAnotherRoom(this);
    invalidCornersClose = AreCornersTooClose();

    // PostChangeRebuild(false) above rebuilds the meshes and, for an inverted corner order, has
    // already reverted the level and returned false whatever revertChanges says; Invalid read here
    // also includes any endModificationsAndRevert it set.
    bool invalid = Invalid;

    // With revertChanges an invalid result is undone here; without it the caller decides, as
    // DoUpdate does for the rooms it gathered in otherModifiedRooms.
    if ( revertChanges && invalid ) {
      RevertToPreviousState();
    }
    else if ( !revertChanges && !inverted && !invalid ) {
      // saveChanges only adds a log line; no state is recorded here.
      if(saveChanges)
        Debug.Log(Time.time + ": Valid action triggered by another room. Saving State.");
    }

    // Flags and the changed mark are cleared so the next LateUpdate does not rebuild again and the
    // next check starts fresh. The result is true only for a room that is neither invalid nor
    // inverted.
    changed = false;
    invalidRoomIntersect = false;
    invalidWallIntersect = false;
    invalidModification = false;
    invalidCornersClose = false;
    endModificationsAndRevert = false;

    return (!invalid && !inverted);
  }

  /// <summary>
  /// Returns the snapshot array itself, not a copy.
  /// </summary>
  public UGCLevel.UGCVector2[] LastStateCorners()
  {
    return lastStateCorners;
  }

  //update corner/wall selectors
  public void DoUpdate()
  {
    //drag corner
    if ( draggingCorner >= 0 ) {
      //check for changes invalidating this room
      invalidRoomIntersect = LevelEditor.Instance.DoesRoomIntersectAnotherRoom(this);
      invalidCornersClose = AreCornersTooClose();

      // A drag ends on the first frame any of these holds: a forced revert, the left button
      // released or no longer down, Shift let go during a wall drag, or Control let go during a
      // room drag. Room overlap is rechecked every drag frame just above, so this decision sees
      // the current corners; the wall-crossing flag comes from the last GenerateRoom.
      if ( endModificationsAndRevert || Input.GetMouseButtonUp(0) || !Input.GetMouseButton(0) ||
          (draggingWall && !ShiftHeld()) || (draggingRoom && !CtrlHeld()) ) {
        //release mouse, so end and cache this mesh.

        bool valid = !Invalid;
        //updated connected rooms when making mesh changes
        if ( valid ) {
          //if the wall had a temporary connection show the wall path to the other room
          if ( draggingWall && temporaryWallConnectionCornerIndex >= 0 ) {
            // Index and count are saved first because applying the link may insert up to two
            // corners after the dragged wall's first corner.
            int cornerIndex = temporaryWallConnectionCornerIndex;
            int originalCornerCount = corners.Count;

            ApplyTemporaryWallConnection();

            //dragged wall now has new corners since its mated with another room
            //to ensure both rooms have matching corners
            if ( usingWallConnectionPositions ) {
              corners[cornerIndex] = cornerConnectionPositions[0];
              corners[NextCorner(cornerIndex + (corners.Count - originalCornerCount))] = cornerConnectionPositions[1];
            }
          }

          //check for invalid changes to other rooms from change starting with this room
          for ( int i = 0; i < otherModifiedRooms.Count; i++ ) {
            // Each room moved along through a shared wall is rebuilt and checked without
            // reverting; one failure makes the whole action invalid.
            if ( !otherModifiedRooms[i].UpdateRebuildCheck(false, false) ) {
              valid = false;
              break;
            }
          }
        }

        //update modified rooms
        for ( int i = 0; i < otherModifiedRooms.Count; i++ ) {
          // Every linked room then follows this room's outcome: rebuilt and kept when valid,
          // reverted otherwise.
          if ( valid ) {
            otherModifiedRooms[i].UpdateRebuildCheck(false, true);
          }
          else {
            otherModifiedRooms[i].RevertChanges();
          }
        }

        // Invalid is read again because it covers this room's own flags, while valid also carries
        // the linked rooms' results.
        if ( Invalid || !valid ) {
          //console warning
          Debug.Log(Time.time + ": Invalid action. Reverting.");
          //revert to cached state before the modifications that resulted in the invalid change
          RevertToPreviousState();
        }
        else {
          //console warning
          Debug.Log(Time.time + ": Valid action. Saving State.");
          //room modifications done, update connections if needed
          if ( !HasAWallConnection() ) {
            // Without links only this room and any snap target need new meshes. In the linked
            // branch RecordState runs before LevelEditor.RecreateRooms(true); here it runs after
            // the regeneration.
            FullRegenerate();

            if(temporaryWallConnection.otherRoom)
              temporaryWallConnection.otherRoom.FullRegenerate();

            RecordState();
          }
          else {
            RecordState();
            //recreate rooms to update the connections
            LevelEditor.Instance.RecreateRooms(true);
          }
        }

        // Drag state is reset whatever the outcome; Set(null, -1) also resets the pending wall
        // length to -1.
        otherModifiedRooms.Clear();
        draggingCorner = -1;
        draggingWall = false;
        draggingRoom = false;
        usingWallConnectionPositions = false;
        temporaryWallConnectionCornerIndex = -1;
        temporaryWallConnection.Set(null, -1);

        InvalidHighlight(false);

        endModificationsAndRevert = false;
      }
      else {
        // A corner sits on two walls: the one starting at it, called left here, and the one ending
        // at it from PreviousCorner, called right. Passing false checks only the given wall index.
        // For a wall drag, left is the dragged wall itself.
        bool hasMovingCornerLeftConnection = IsConnectedWallCorner(draggingCorner, false);
        bool hasMovingCornerRightConnection = IsConnectedWallCorner(PreviousCorner(draggingCorner), false);
        bool movingCornerHasAConnection = hasMovingCornerLeftConnection || hasMovingCornerRightConnection;

        //check if this wall is near another room's free wall so they can connect
        bool isTemporaryConnection = false;

        // Snapping is only tried when the dragged wall and both of its neighbours are unlinked,
        // and the target wall's two neighbours must be unlinked too.
        if ( draggingWall && !movingCornerHasAConnection && !HasAdjacentWallConnection(draggingCorner) ) {
          float otherRoomsWallLength;
          LevelEditorRoom room;
          int wallIndex;

          // Looks for another room's wall center within the connection pixel range and returns
          // that room, its wall index and a wall length kept as otherRoomWallLength.
          bool wallInRange = LevelEditor.Instance.FindWallCenterInRange(this, PixelSelectConnectionDistanceSqr, out otherRoomsWallLength, out room, out wallIndex);

          if ( wallInRange && !room.HasAdjacentWallConnection(wallIndex) ) { 
            float thisWallLength = WallLength(draggingCorner);

            var oldConnectionPosition1 = cornerConnectionPositions[0];
            var oldConnectionPosition2 = cornerConnectionPositions[1];

            // The dragged wall's ends go into the other room's local space so GetPointsAlongWall
            // can order its result against them. It builds a segment as long as this wall centered
            // on the other wall's midpoint and returns it in world space; the next two lines bring
            // it into this room's local space. Example: other wall (0,0)-(10,0) and this wall 4
            // long give (3,0) and (7,0), with (3,0) in [0] when it lies nearer the dragged corner
            // than the far end does.
            cornerConnectionPositions[0] = room.WorldToLocalSpaceCorner(WorldSpaceCorner(draggingCorner));
            cornerConnectionPositions[1] = room.WorldToLocalSpaceCorner(WorldSpaceCorner(NextCorner(draggingCorner)));

            room.GetPointsAlongWall(wallIndex, 0.5f, thisWallLength, ref cornerConnectionPositions[0], ref cornerConnectionPositions[1]);

            cornerConnectionPositions[0] = WorldToLocalSpaceCorner(cornerConnectionPositions[0]);
            cornerConnectionPositions[1] = WorldToLocalSpaceCorner(cornerConnectionPositions[1]);

            temporaryWallConnectionCornerIndex = draggingCorner;
            temporaryWallConnection.Set(room, wallIndex, otherRoomsWallLength);

            // Changed is raised only when a snap starts or its positions move, so holding still
            // over a target does not rebuild every frame.
            if ( !usingWallConnectionPositions ||
                oldConnectionPosition1 != cornerConnectionPositions[0] ||
                oldConnectionPosition2 != cornerConnectionPositions[1] ) {
              Changed();
            }

            usingWallConnectionPositions = true;

            // A snapped wall is not moved by the code below, and mousePositionWorldSpacePrevious
            // is not updated while snapped, so the first move after leaving the snap includes all
            // mouse motion made during it.
            isTemporaryConnection = true;
          }
          else {
            // The target was in range but sits next to a linked wall, so the user is told why no
            // snap happens.
            if ( wallInRange ) {
              //show warning text
              LevelEditorUI.WarningText("Can't connect a wall to a wall adjacent to a wall that has a connection");
            }

            temporaryWallConnection.Set(null, -1);
            temporaryWallConnectionCornerIndex = -1;

            // Leaving a snap needs one rebuild so the mesh goes back to the unsnapped corners.
            if ( usingWallConnectionPositions ) {
              Changed();
            }

            usingWallConnectionPositions = false;
          }
        }

        if ( !isTemporaryConnection ) {
          //mouse output. drag corner/wall
          var toMove = corners[draggingCorner];
          // For a wall drag this is the dragged wall's far end, which moves together with
          // draggingCorner.
          int toMoveAdjacentWallCorner = NextCorner(draggingCorner);

          if ( !draggingWall && !hasMovingCornerLeftConnection ) {
            toMoveAdjacentWallCorner = PreviousCorner(draggingCorner);
          }

          var toMoveAdjacent = corners[toMoveAdjacentWallCorner];

          // Fetches the link of the wall starting at the dragged corner or, failing that, of the
          // wall ending there; it is only used below when movingCornerHasAConnection, which tests
          // the same two walls.
          UGCLevel.WallConnection wallConnection;
          IsConnectedWallCorner(draggingCorner, out wallConnection);

          //mouse position in world
          Vector3 mousePositionWorldSpace;
          // The world mouse point is taken relative to the dragged selector, the wall center for
          // wall drags and the corner for corner drags, matching how the start point was seeded.
          if ( draggingWall ) {
            mousePositionWorldSpace = IsoCamera.Current.WorldMouse(centerSelectors[draggingCorner].transform.position);
          }
          else {
            mousePositionWorldSpace = IsoCamera.Current.WorldMouse(cornerSelectors[draggingCorner].transform.position);
          }

          // Corners keep world x in x and world z in y, so only the x and z of this delta are
          // applied.
          var moveVector = (mousePositionWorldSpace - mousePositionWorldSpacePrevious);
          mousePositionWorldSpacePrevious = mousePositionWorldSpace;

          //move all walls the same amount when the whole room is being dragged
          if ( draggingRoom ) {
            // A room with any linked wall is not moved as a whole; the info text below tells the
            // user.
            if ( !HasAWallConnection() ) {
              if ( moveVector.x != 0 || moveVector.y != 0 ) {
                float moveX = 0;
                float moveY = 0;
                // With the grid on, the dragged corner goes exactly onto the snapped mouse point
                // and every corner shifts by the same offset. Example: dragged corner (2.3, 1.0)
                // and snapped local mouse (3, 1) give an offset of (0.7, 0), added to all corners.
                if ( LevelEditorGrid.ShowGrid ) {
                  var relativeMousePos = transform.InverseTransformPoint(LevelEditorGrid.SnapToGrid(mousePositionWorldSpace));

                  if ( toMove.x != (float)relativeMousePos.x || toMove.y != (float)relativeMousePos.z ) {
                    moveX = (float)(relativeMousePos.x - toMove.x);
                    moveY = (float)(relativeMousePos.z - toMove.y);
                  }
                }
                else {
                  moveX = moveVector.x;
                  moveY = moveVector.z;
                }

                for ( int i = 0; i < corners.Count; i++ ) {
                  var currentCorner = corners[i];
                  currentCorner.x += moveX;
                  currentCorner.y += moveY;
                  corners[i] = currentCorner;
                }

                // An overlapping move is undone by copying back lastStateCorners, the corners at
                // the last RecordState rather than those of the previous frame, so the room
                // returns to its last recorded place; the snapshot must hold as many corners as
                // the room.
                if ( LevelEditor.Instance.DoesRoomIntersectAnotherRoom(this) ) {
                  for ( int i = 0; i < corners.Count; i++ ) {
                    corners[i] = lastStateCorners[i];
                  }
                }
                else {
                  Changed();
                }
              }
            }
          }
          else {
            //move moving corner relative to moving adjacent and mouse position
            if ( draggingWall ) {
              // A wall drag is refused when only the wall ending at the dragged wall's first
              // corner is linked, or when that wall and the dragged wall are free but the wall
              // after the dragged wall is linked; the goto still lets the position text run.
              if ( (hasMovingCornerRightConnection && !hasMovingCornerLeftConnection) ||
                  (!movingCornerHasAConnection && IsConnectedWallCorner(NextCorner(draggingCorner), false)) ) {
                Debug.Log("Can't wall move wall adjacent to connected wall");
                //wall moving in direction that will cause a conflict in connection, so disable it being moved
                goto endUpdate;
              }
            }
            // Without the grid each drag frame adds the raw mouse delta and always calls Changed,
            // even for a zero delta.
            if ( !LevelEditorGrid.ShowGrid ) {
              //mouse output. move directly with mouse
              if ( !draggingWall ) {
                // A linked corner also moves the partner room: the partner's end of the shared
                // wall nearest this corner's old position gets the new position.
                // corners[draggingCorner] still holds the old position when passed, since it is
                // written only afterwards. The partner joins otherModifiedRooms once and is
                // rebuilt and checked now; a rejection flags this move invalid, and an inverted
                // partner forces the drag to end and revert.
                if ( movingCornerHasAConnection ) {
                  //move the other connected wall corner as well
                  toMove.x += moveVector.x;
                  toMove.y += moveVector.z;

                  //this function keeps walls that overlap in place while moving walls attached to them
                  wallConnection.otherRoom.SetWallCornerMatchingPosition(wallConnection.otherRoomWallIndex,
                      corners[draggingCorner], toMove);

                  if ( !otherModifiedRooms.Contains(wallConnection.otherRoom) ) {
                    otherModifiedRooms.Add(wallConnection.otherRoom);
                  }

                  bool endWithoutRecreation;
                  invalidModification = !wallConnection.otherRoom.UpdateRebuildCheck(false, false, out endWithoutRecreation);

                  if ( endWithoutRecreation ) {
                    endModificationsAndRevert = true;
                  }
                }
                else {
                  //move just the single corner
                  toMove.x += moveVector.x;
                  toMove.y += moveVector.z;
                }

                corners[draggingCorner] = toMove;
              }
              else {
                // A wall drag moves both ends by the same delta. When linked, the partner's shared
                // wall gets both new ends, matched by which of its ends lies nearer this wall's
                // old first corner, and the partner is checked as for corner drags.
                toMove.x += moveVector.x;
                toMove.y += moveVector.z;
                toMoveAdjacent.x += moveVector.x;
                toMoveAdjacent.y += moveVector.z;

                if ( movingCornerHasAConnection ) {
                  wallConnection.otherRoom.SetWallCornerMatchingPosition(wallConnection.otherRoomWallIndex,
                      corners[draggingCorner], toMove, toMoveAdjacent);

                  if ( !otherModifiedRooms.Contains(wallConnection.otherRoom) ) {
                    otherModifiedRooms.Add(wallConnection.otherRoom);
                  }

                  bool endWithoutRecreation;
                  invalidModification = !wallConnection.otherRoom.UpdateRebuildCheck(false, false, out endWithoutRecreation);

                  if ( endWithoutRecreation ) {
                    endModificationsAndRevert = true;
                  }

                  //assigning modified points
                  corners[draggingCorner] = toMove;
                  corners[toMoveAdjacentWallCorner] = toMoveAdjacent;
                }
                else {
                  //assigning modified points
                  corners[draggingCorner] = toMove;
                  corners[toMoveAdjacentWallCorner] = toMoveAdjacent;
                }
              }

              Changed();
            }
            else {
              //mouse output. snap to grid size
              var relativeMousePos = transform.InverseTransformPoint(LevelEditorGrid.SnapToGrid(mousePositionWorldSpace));
              // In grid mode a corner is written, and Changed raised, only when its snapped
              // position differs, so moving inside one grid cell causes no rebuild.
              if ( !draggingWall ) {
                if ( toMove.x != (float)relativeMousePos.x || toMove.y != (float)relativeMousePos.z ) {
                  toMove.x = (float)relativeMousePos.x;
                  toMove.y = (float)relativeMousePos.z;

                  if ( movingCornerHasAConnection ) {
                    wallConnection.otherRoom.SetWallCornerMatchingPosition(wallConnection.otherRoomWallIndex,
                        corners[draggingCorner], toMove);

                    if ( !otherModifiedRooms.Contains(wallConnection.otherRoom) ) {
                      otherModifiedRooms.Add(wallConnection.otherRoom);
                    }

                    bool endWithoutRecreation;
                    invalidModification = !wallConnection.otherRoom.UpdateRebuildCheck(false, false, out endWithoutRecreation);

                    if ( endWithoutRecreation ) {
                      endModificationsAndRevert = true;
                    }

                    corners[draggingCorner] = toMove;
                  }
                  else {
                    corners[draggingCorner] = toMove;
                  }

                  Changed();
                }
              }
              else {
                // A snapped wall drag shifts the wall so its midpoint lands on the snapped mouse
                // point, then snaps each end to the grid again in world space. Example: ends (0,0)
                // and (3,0) have midpoint (1.5,0); a snapped mouse at (2,1) gives offset (0.5,1)
                // and ends (0.5,1) and (3.5,1), each then passed through
                // LevelEditorGrid.SnapToGrid.
                UGCLevel.UGCVector2 wallPosition = (toMove + toMoveAdjacent) * 0.5f;
                if ( wallPosition.x != (float)relativeMousePos.x || wallPosition.y != (float)relativeMousePos.z ) {
                  UGCLevel.UGCVector2 offset = new UGCLevel.UGCVector2(
                      (float)relativeMousePos.x - wallPosition.x,
                      (float)relativeMousePos.z - wallPosition.y);

                  UGCLevel.UGCVector2 newPos1 = toMove + offset;
                  UGCLevel.UGCVector2 newPos2 = toMoveAdjacent + offset;

                  bool changed = true;
                  if ( movingCornerHasAConnection ) {
                    //apply snapping to both points if its a connected wall
                    newPos1 = WorldToLocalSpaceCorner(LevelEditorGrid.SnapToGrid(LocalToWorldSpaceCorner(newPos1)));
                    newPos2 = WorldToLocalSpaceCorner(LevelEditorGrid.SnapToGrid(LocalToWorldSpaceCorner(newPos2)));

                    wallConnection.otherRoom.SetWallCornerMatchingPosition(wallConnection.otherRoomWallIndex,
                        corners[draggingCorner], newPos1, newPos2);

                    if ( !otherModifiedRooms.Contains(wallConnection.otherRoom) ) {
                      otherModifiedRooms.Add(wallConnection.otherRoom);
                    }

                    bool endWithoutRecreation;
                    invalidModification = !wallConnection.otherRoom.UpdateRebuildCheck(false, false, out endWithoutRecreation);

                    if ( endWithoutRecreation ) {
                      endModificationsAndRevert = true;
                    }

                    corners[draggingCorner] = newPos1;
                    corners[toMoveAdjacentWallCorner] = newPos2;
                  }
                  else {
                    newPos1 = WorldToLocalSpaceCorner(LevelEditorGrid.SnapToGrid(LocalToWorldSpaceCorner(newPos1)));
                    newPos2 = WorldToLocalSpaceCorner(LevelEditorGrid.SnapToGrid(LocalToWorldSpaceCorner(newPos2)));

                    corners[draggingCorner] = newPos1;
                    corners[toMoveAdjacentWallCorner] = newPos2;
                  }

                  if ( changed ) {
                    Changed();
                  }
                }
              }

              // In grid mode, guide lines in AlignLineColour join toMove to every other corner
              // that shares its exact x or its exact y value.
              for ( int i = 0; i < corners.Count; i++ ) {
                if ( i == draggingCorner ) {
                  continue;
                }

                if ( corners[i].x == toMove.x || corners[i].y == toMove.y ) {
                  GLRendering.DrawLine(transform.TransformPoint(new Vector3(corners[i].x, 0, corners[i].y)),
                      transform.TransformPoint(new Vector3(toMove.x, 0, toMove.y)),
                      AlignLineColour);
                }
              }
            }
          }

          // Reached both after a normal move and from a refused wall move, so the position text
          // always shows during a drag.
          endUpdate:

          if ( draggingCorner >= 0 ) {
            //output movement info to UI
            if ( draggingWall ) {
              // Positions are shown in world space, with the height taken from the transform.
              UGCLevel.UGCVector2 corner1WorldPosition = WorldSpaceCorner(draggingCorner);
              UGCLevel.UGCVector2 corner2WorldPosition = WorldSpaceCorner(toMoveAdjacentWallCorner);

              LevelEditorUI.InfoText("Moving Wall. (Corner 1 Pos: " + corner1WorldPosition.x.ToString("0.00") + ", " + transform.position.y.ToString("0.00")
                  + ", " + corner1WorldPosition.y.ToString("0.00")
                  + " | Corner 2 Pos: " + corner2WorldPosition.x.ToString("0.00") + ", " + transform.position.y.ToString("0.00")
                  + ", " + corner2WorldPosition.y.ToString("0.00") + ")");
            }
            else {
              if ( draggingRoom ){
                if ( HasAWallConnection() ) {
                  LevelEditorUI.InfoText("Can't move rooms with wall connections");
                }
                else {
                  LevelEditorUI.InfoText("Moving Room");
                }
              }
              else {
                UGCLevel.UGCVector2 worldPos = WorldSpaceCorner(draggingCorner);
                LevelEditorUI.InfoText("Moving Corner. (Pos: " + worldPos.x.ToString("0.00") + ", " + transform.position.y.ToString("0.00") + ", " + worldPos.y.ToString("0.00") + ")");
              }
            }
          }
        }

        // The red overlay follows the current validity on every drag frame.
        InvalidHighlight(Invalid);
      }
    }

    //check if mouse hovering over a corner or wall
    else {
      // Hover mode: finds the nearest corner selector and the nearest shown wall center selector
      // within the pixel range. Both searches first clear highlights, so only the chosen selector
      // ends up highlighted this frame, besides the wall selected for door settings.
      float cornerDistanceSquared = 0;
      float wallDistanceSquared = 0;

      int minCornerIndex = CornerInPixelRange(PixelSelectDistanceSqr, out cornerDistanceSquared);
      int minCenterIndex = CenterInPixelRange(PixelSelectDistanceSqr, out wallDistanceSquared);

      if ( minCornerIndex >= 0 || minCenterIndex >= 0 ) {
        // The corner wins when no wall is in range or the corner is strictly nearer; on a tie the
        // wall is used.
        if ( minCenterIndex < 0 || cornerDistanceSquared < wallDistanceSquared ) {
          cornerSelectors[minCornerIndex].Highlighted(true);

          //cursor icon changes based on mode
          if ( Input.GetKey(KeyCode.X) ) {
            LevelEditorUI.SetCursor(LevelEditorUI.CursorType.Subtract);
          }

          // A plain click starts a corner drag and a click with Control a room drag; the validity
          // flags are cleared so the new drag starts valid.
          if ( Input.GetMouseButtonDown(0) ) {
            if ( !Input.GetKey(KeyCode.X) ) {
              draggingCorner = minCornerIndex;
              draggingRoom = CtrlHeld();
              draggingWall = false;
              wallCenterSelected = -1;
              invalidWallIntersect = false;
              invalidRoomIntersect = false;
              invalidModification = false;
              invalidCornersClose = false;
              endModificationsAndRevert = false;
              mousePositionWorldSpacePrevious = IsoCamera.Current.WorldMouse(cornerSelectors[draggingCorner].transform.position);
            }
            else {
              // X with a click deletes the corner, merging the wall ending at it with the wall
              // starting at it. Rooms keep at least four corners, so deletion needs five or more.
              // prevCorner is worked out before RemoveAt, while it still names the wall ending at
              // the removed corner. Both merged walls lose their partner-side links, the removed
              // corner's wall entry is dropped, and linked rooms' indices to this room's later
              // walls go down by one.
              wallCenterSelected = -1;
              //subtract highlighted walls corner when shift is held down in mode
              if ( corners.Count > 4 ) {
                var prevCorner = PreviousCorner(minCornerIndex);

                corners.RemoveAt(minCornerIndex);

                //other room modifications
                if ( roomState.wallConnections[minCornerIndex].otherRoomWallIndex >= 0 ) {
                  var room = roomState.wallConnections[minCornerIndex].otherRoom;

                  room.roomState.wallConnections[roomState.wallConnections[minCornerIndex].otherRoomWallIndex].Set(null, -1);
                  room.FullRegenerate();
                }

                if ( roomState.wallConnections[prevCorner].otherRoomWallIndex >= 0 ) {
                  var room = roomState.wallConnections[prevCorner].otherRoom;

                  room.roomState.wallConnections[roomState.wallConnections[prevCorner].otherRoomWallIndex].Set(null, -1);
                  roomState.wallConnections[prevCorner].Set(null, -1);
                  room.FullRegenerate();
                }

                roomState.wallConnections.RemoveAt(minCornerIndex);

                DecrementOtherRoomsWallConnections(minCornerIndex);
                Changed();
              }
              else {
                //show warning text
                LevelEditorUI.WarningText("Rooms must have a minimum of 4 corners");
              }
            }
          }
        }
        else {
          // Shift with a click starts a wall drag, with draggingCorner set to the wall's first
          // corner.
          centerSelectors[minCenterIndex].Highlighted(true);

          if ( ShiftHeld() ) {
            //drag wall
            if ( Input.GetMouseButtonDown(0) ) {
              draggingCorner = minCenterIndex;
              wallCenterSelected = -1;
              draggingWall = true;
              invalidWallIntersect = false;
              invalidRoomIntersect = false;
              invalidModification = false;
              invalidCornersClose = false;
              endModificationsAndRevert = false;
              mousePositionWorldSpacePrevious = IsoCamera.Current.WorldMouse(centerSelectors[draggingCorner].transform.position);
            }
          }
          else {
            //add corner, works the same for walls connected to other rooms
            //cursor icon changes based on mode
            if ( Input.GetKey(KeyCode.C) ) {
              LevelEditorUI.SetCursor(LevelEditorUI.CursorType.Add);
            }

            // An unlinked wall is either selected for door settings or, with C held, split at its
            // center selector's position; the split is recorded at once and is not validated the
            // way a drag is.
            if ( roomState.wallConnections[minCenterIndex].otherRoomWallIndex < 0 ) {
              //selecting a wall
              if ( Input.GetMouseButtonDown(0) ) {
                if ( !Input.GetKey(KeyCode.C) ) {
                  wallCenterSelected = minCenterIndex;
                }
                else {
                  wallCenterSelected = -1;
                  AddCorner(minCenterIndex, centerSelectors[minCenterIndex].position2D);
                  Changed();
                  RecordState();
                }
              }
            }
            else {
              //subtract highlighted walls corner when shift is held down in mode
              if ( Input.GetKey(KeyCode.X) ) {
                LevelEditorUI.SetCursor(LevelEditorUI.CursorType.Subtract);
              }

              if ( Input.GetMouseButtonDown(0) ) {
                if ( !Input.GetKey(KeyCode.X) ) {
                  wallCenterSelected = minCenterIndex;
                }
                else {
                  var otherRoom = roomState.wallConnections[minCenterIndex].otherRoom;

                  otherRoom.roomState.wallConnections[roomState.wallConnections[minCenterIndex].otherRoomWallIndex].Set(null, -1);
                  roomState.wallConnections[minCenterIndex].Set(null, -1);
                  otherRoom.FullRegenerate();
                  Changed();
                }
              }
            }
          }
        }
      }
    }

    //draw lines between walls connections
    for ( int i = 0; i < roomState.wallConnections.Count; i++ ) {
      // Each frame every linked wall gets a line along it.
      if ( roomState.wallConnections[i].otherRoomWallIndex >= 0 ) {
        var nextCoordV = corners[NextCorner(i)].AsVector2;

        GLRendering.DrawLine(transform.TransformPoint(new Vector3(corners[i].x, 0, corners[i].y)),
            transform.TransformPoint(new Vector3(nextCoordV.x, 0, nextCoordV.y)), WallConnectionLineColour);
      }
    }
  }

  /// <summary>
  /// Splits the wall starting at afterIndex: the new corner goes in at afterIndex + 1 with an empty
  /// connection, the old wall keeps its link but now ends at the new corner, and linked rooms'
  /// indices to this room's walls after afterIndex go up by one. Example: corners c0 to c3 with
  /// AddCorner(1, p) become c0, c1, p, c2, c3; a partner holding wall 2 now holds wall 3, one
  /// holding wall 1 keeps it.
  /// </summary>
  public void AddCorner(int afterIndex, UGCLevel.UGCVector2 position)
  {
    corners.Insert(afterIndex + 1, position);
    roomState.wallConnections.Insert(afterIndex + 1, new UGCLevel.WallConnection());

    IncrementOtherRoomsWallConnections(afterIndex);
  }

  /// <summary>
  /// Sets whichever end of wall cornerIndex lies nearer comparePosition; on a tie the far end, the
  /// next corner, is set. Positions are compared and written as given, with no conversion between
  /// the rooms' local spaces.
  /// </summary>
  public void SetWallCornerMatchingPosition(int cornerIndex, UGCLevel.UGCVector2 comparePosition, UGCLevel.UGCVector2 setPosition)
  {
    //set the corner matching the compare position
    var dist1 = UGCLevel.UGCVector2.SqrMagnitude(comparePosition - corners[cornerIndex]);
    var dist2 = UGCLevel.UGCVector2.SqrMagnitude(comparePosition - corners[NextCorner(cornerIndex)]);

    if ( dist1 < dist2 ) {
      corners[cornerIndex] = setPosition;
    }
    else {
      corners[NextCorner(cornerIndex)] = setPosition;
    }
  }

  /// <summary>
  /// Same nearest-end match, but both ends are written: the nearer end gets setPosition and the
  /// other setPosition2, keeping each end paired with the caller's corner it was nearest to.
  /// </summary>
  public void SetWallCornerMatchingPosition(int cornerIndex, UGCLevel.UGCVector2 comparePosition, UGCLevel.UGCVector2 setPosition, UGCLevel.UGCVector2 setPosition2)
  {
    //set the corner matching the compare position
    var dist1 = UGCLevel.UGCVector2.SqrMagnitude(comparePosition - corners[cornerIndex]);
    var dist2 = UGCLevel.UGCVector2.SqrMagnitude(comparePosition - corners[NextCorner(cornerIndex)]);

    if ( dist1 < dist2 ) {
      corners[cornerIndex] = setPosition;
      corners[NextCorner(cornerIndex)] = setPosition2;
    }
    else {
      corners[cornerIndex] = setPosition2;
      corners[NextCorner(cornerIndex)] = setPosition;
    }
  }

  /// <summary>
  /// Sets whichever of the previous, given or next corner is strictly nearest comparePosition; when
  /// two distances tie for nearest, nothing is written.
  /// </summary>
  public void SetMatchingCornerNearIndex(int cornerIndex, UGCLevel.UGCVector2 comparePosition, UGCLevel.UGCVector2 setPosition)
  {
    var dist1 = UGCLevel.UGCVector2.SqrMagnitude(comparePosition - corners[PreviousCorner(cornerIndex)]);
    var dist2 = UGCLevel.UGCVector2.SqrMagnitude(comparePosition - corners[cornerIndex]);
    var dist3 = UGCLevel.UGCVector2.SqrMagnitude(comparePosition - corners[NextCorner(cornerIndex)]);

    if ( dist1 < dist2 && dist1 < dist3 ) {
      corners[PreviousCorner(cornerIndex)] = setPosition;
    }
    else if ( dist2 < dist1 && dist2 < dist3 ) {
      corners[cornerIndex] = setPosition;
    }
    else if ( dist3 < dist1 && dist3 < dist2 ) {
      corners[NextCorner(cornerIndex)] = setPosition;
    }
  }

  /// <summary>
  /// Rebuilds at most once per frame. A room may reverse an inverted corner order itself only when
  /// it has no linked walls and no wall is being dragged; otherwise PostChangeRebuild reverts
  /// instead.
  /// </summary>
  void LateUpdate()
  {
    if ( playing ) {
      return;
    }

    // Edits of roomInfo made elsewhere, such as height or materials, are caught by comparing it
    // with the copy FullRegenerate took.
    if ( !changed && !roomState.roomInfo.Equals(previousRoomInfo) ) {
      changed = true;
    }

    //update room mesh if any material changes were made
    if ( changed ) {
      //update room mesh if not flagged as being modified (e.g. because of a neighbouring walls modification)
      PostChangeRebuild(!HasAWallConnection() && !draggingWall);

      changed = false;
    }
  }

  //checks if room is inverted and fixes that if needed (changes the order of corners clockwise)
  //@allowInvert decides whether to invert room or revert any changes
  bool PostChangeRebuild(bool allowInvert=true)
  {
	// Returns false only when the rebuilt room is inverted and reversal is not allowed; in that
	// case the level has already been reverted.
	bool ok = true;

    //rebuild room mesh
    FullRegenerate();

    //check for an inverted room
    if ( IsLevelInverted() ) {
      // Reversal keeps corner 0 and reverses the rest: new[i] is old[n - i] for i from 1. Example:
      // a, b, c, d, e becomes a, e, d, c, b. A dragged corner k of at least 1 moves to n - k so
      // the drag keeps holding the same point.
      if ( allowInvert ) {
        Debug.Log(Time.time + ": Room inverted, fixing");
        //order walls clockwise again
        UGCLevel.UGCVector2[] orderedPoints = corners.ToArray();

        int k = orderedPoints.Length - 1;

        bool setDraggingCorner = false;
        for ( int i = 1; i < orderedPoints.Length; i++ ) {
          corners[i] = orderedPoints[k];

          if ( !setDraggingCorner && draggingCorner == k ) {
            draggingCorner = i;
            setDraggingCorner = true;
          }

          k--;
        }

        //rebuild room mesh
        FullRegenerate();
      }
      else {
        // When reverting, a room with links, or a wall drag touching a linked wall, also sets
        // endModificationsAndRevert so the drag behind this change ends and is undone on the next
        // DoUpdate.
        if ( HasAWallConnection() || (draggingWall && IsConnectedWallCorner(draggingCorner, true)) ) {
          //force fail
          Debug.Log(Time.time + ": FORCE FAIL!");
          endModificationsAndRevert = true;
        }

        RevertToPreviousState();

        ok = false;
      }
    }

    return ok;
  }

  //output t between 0 and 1 depending on where point lies along line a, b 
  //0 means along line a and 1 means along line b
  public float GetTAlongLine(Vector2 a, Vector2 b, Vector2 point)
  {
    // Divides the straight distance from a to point by the length of a-b and signs it by whether
    // point lies ahead of or behind a along the line; it is not a perpendicular projection.
    // Example: a (0,0) and b (4,0): point (2,0) gives 0.5, (-2,0) gives -0.5, and (0,2) gives 0.5
    // because Mathf.Sign returns 1 for a zero dot product.
    Vector2 lineDir = b - a;
    float dist1 = lineDir.magnitude;
    lineDir /= dist1;

    Vector2 aToPoint = point - a;
    float dist2 = aToPoint.magnitude;
    aToPoint /= dist2;

    //line b is at the end point of line a, with dist normalised between 0 to 1
    float result = (dist2 * Mathf.Sign(Vector3.Dot(lineDir, aToPoint))) / dist1;

    return result;
  }

  /// <summary>
  /// Adds only the transform's x and z position: corner x maps to world x and corner y to world z,
  /// ignoring rotation and scale. lastState reads the RecordState snapshot instead of the live
  /// corners.
  /// </summary>
  public UGCLevel.UGCVector2 WorldSpaceCorner(int cornerIndex, bool lastState = false)
  {
    UGCLevel.UGCVector2 corner = lastState ? LastStateCorners()[cornerIndex] : corners[cornerIndex];

    corner.x += transform.position.x;
    corner.y += transform.position.z;

    return corner;
  }

  /// <summary>
  /// Same offset as WorldSpaceCorner for any local point; WorldToLocalSpaceCorner subtracts it, so
  /// the two convert back and forth exactly.
  /// </summary>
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

  /// <summary>
  /// t is 0 at this wall's first corner and 1 at the next, clamped to that range by
  /// ClosestPointOnLineSegment.
  /// </summary>
  public UGCLevel.UGCVector2 ClosestPointOnWallWorldSpace(int wallCornerIndex, UGCLevel.UGCVector2 pointInWorldSpace, out float t)
  {
    return ClosestPointOnLineSegment(WorldSpaceCorner(wallCornerIndex), WorldSpaceCorner(NextCorner(wallCornerIndex)), pointInWorldSpace, out t);
  }

  /// <summary>
  /// Tests the wall starting at the corner and, by default, also the wall ending at it.
  /// </summary>
  public bool IsConnectedWallCorner(int cornerIndex, bool checkForSecondPoint = true)
  {
    return (roomState.wallConnections[cornerIndex].otherRoomWallIndex >= 0 ||
        (checkForSecondPoint && roomState.wallConnections[PreviousCorner(cornerIndex)].otherRoomWallIndex >= 0));
  }

  /// <summary>
  /// When both walls are linked, the wall starting at the corner is reported; wallConnection is
  /// null when neither is.
  /// </summary>
  public bool IsConnectedWallCorner(int cornerIndex, out UGCLevel.WallConnection wallConnection, bool checkForSecondPoint = true)
  {
    bool connected = false;

    if ( roomState.wallConnections[cornerIndex].otherRoomWallIndex >= 0 ) {
      wallConnection = roomState.wallConnections[cornerIndex];
      connected = true;
    }
    else if ( checkForSecondPoint && roomState.wallConnections[PreviousCorner(cornerIndex)].otherRoomWallIndex >= 0 ) {
      wallConnection = roomState.wallConnections[PreviousCorner(cornerIndex)];
      connected = true;
    }else{
		wallConnection = null;
	}

    return connected;
  }

  /// <summary>
  /// Clears, on this side only, every link whose otherRoomID equals roomID; the other room's
  /// entries are left as they are.
  /// </summary>
  public void DisconnectFromRoom(byte roomID)
  {
    var numWallConnections = roomState.wallConnections.Count;
    for ( int i = 0; i < numWallConnections; i++ ) {
      if ( roomState.wallConnections[i].otherRoomID == roomID ) {
        roomState.wallConnections[i].Set(null, -1);
      }
    }
  }

  /// <summary>
  /// Visits each distinct room linked from this room once and lowers by one every wall index it
  /// holds into this room at or above decrementFromIndex, following a removed wall. Example:
  /// removing wall 2 turns a partner's reference to wall 3 into 2. Rooms are found only through
  /// this room's current wallConnections.
  /// </summary>
  public void DecrementOtherRoomsWallConnections(int decrementFromIndex)
  {
    List<LevelEditorRoom> alreadyModified = new List<LevelEditorRoom>(5);

    var numWallConnections = roomState.wallConnections.Count;
    for ( int i = 0; i < numWallConnections; i++ ) {
      LevelEditorRoom otherRoom = roomState.wallConnections[i].otherRoom;

      if ( otherRoom != null && !alreadyModified.Contains(otherRoom) ) {
        alreadyModified.Add(otherRoom);

        //other rooms that have wall connections with this room
        var otherConnections = otherRoom.roomState.wallConnections.Count;
        for ( int j = 0; j < otherConnections; j++ ) {
          if ( otherRoom.roomState.wallConnections[j].otherRoom == this &&
              otherRoom.roomState.wallConnections[j].otherRoomWallIndex >= decrementFromIndex ) {
            otherRoom.roomState.wallConnections[j].otherRoomWallIndex--;
          }
        }
      }
    }
  }

  /// <summary>
  /// Counterpart for an inserted wall: references to walls after incrementAfterIndex go up by one,
  /// while the split wall keeps its index.
  /// </summary>
  public void IncrementOtherRoomsWallConnections(int incrementAfterIndex)
  {
    List<LevelEditorRoom> alreadyModified = new List<LevelEditorRoom>(5);

    var numWallConnections = roomState.wallConnections.Count;
    for ( int i = 0; i < numWallConnections; i++ ) {
      LevelEditorRoom otherRoom = roomState.wallConnections[i].otherRoom;

      if ( otherRoom != null && !alreadyModified.Contains(otherRoom) ) {
        alreadyModified.Add(otherRoom);

        //other rooms that have wall connections with this room
        var otherConnections = otherRoom.roomState.wallConnections.Count;
        for ( int j = 0; j < otherConnections; j++ ) {
          if ( otherRoom.roomState.wallConnections[j].otherRoom == this &&
              otherRoom.roomState.wallConnections[j].otherRoomWallIndex > incrementAfterIndex ) {
            otherRoom.roomState.wallConnections[j].otherRoomWallIndex++;
          }
        }
      }
    }
  }

  /// <summary>
  /// Turns the pending link into a real one. clearTempData is true when the other room applies a
  /// link handed over to it, so its pending fields are reset straight away.
  /// </summary>
  public void ApplyTemporaryWallConnection(bool clearTempData = false)
  {
    CreateWallConnection(temporaryWallConnection, temporaryWallConnectionCornerIndex);

    if(clearTempData){
      temporaryWallConnectionCornerIndex = -1;

      temporaryWallConnection.Set(null, -1);
    }
  }

  //sets wall connection assuming all calculations have been made for wall connection distance and wall splitting
  public void ConnectWall(int cornerIndex, LevelEditorRoom toRoom, int toRoomCornerIndex)
  {
    // Sets this side only; the other room's matching entry has to be set separately.
    roomState.wallConnections[cornerIndex] = new UGCLevel.WallConnection(toRoom, toRoomCornerIndex);
  }

  public void CreateWallConnection(TemporaryWallConnection wallConnection, int cornerIndex)
  {
    //does connected wall need to be split
    float wallLength = WallLength(cornerIndex);
    // The longer wall is the one that gets split. If the given other-wall length is greater, this
    // room first takes its snapped ends, then hands the other room a pending link back to this
    // wall with this wall's length; in that call the passed length is not greater than its own
    // wall's, so the split happens there. With equal lengths this room splits.
    if ( wallConnection.otherRoomWallLength > wallLength ) {
      if ( usingWallConnectionPositions ) {
        corners[cornerIndex] = cornerConnectionPositions[0];
        corners[NextCorner(cornerIndex)] = cornerConnectionPositions[1];
        usingWallConnectionPositions = false;
      }

      wallConnection.otherRoom.temporaryWallConnection.Set(this, cornerIndex, wallLength);
      wallConnection.otherRoom.temporaryWallConnectionCornerIndex = wallConnection.otherRoomWallIndex;
      wallConnection.otherRoom.ApplyTemporaryWallConnection(clearTempData: true);

      return;
    }

    // The other wall's end nearest this wall's first corner is inserted after it unless within
    // 0.1, then its end nearest this wall's last corner is inserted, so the wall at cornerIndex
    // runs between the other wall's ends. Example: this wall (0,0)-(10,0) with other ends P (7,0)
    // and Q (3,0): Q goes in first, then P, giving (0,0), (3,0), (7,0), (10,0) with the link on
    // (3,0)-(7,0). Both rooms' corners are compared as stored.
    var nextCornerIndex = NextCorner(cornerIndex);
    var otherRoomNextCornerIndex = wallConnection.otherRoom.NextCorner(wallConnection.otherRoomWallIndex);

    var corner = corners[cornerIndex];
    var nextCorner = corners[nextCornerIndex];

    var otherRoomCorner = wallConnection.otherRoom.corners[wallConnection.otherRoomWallIndex];
    var otherRoomNextCorner = wallConnection.otherRoom.corners[otherRoomNextCornerIndex];

    //split walls
    var dist1 = UGCLevel.UGCVector2.Distance(corner, otherRoomCorner);
    var dist2 = UGCLevel.UGCVector2.Distance(corner, otherRoomNextCorner);

    if ( dist1 < dist2 ) {
      if ( dist1 > 0.1f ) {
        AddCorner(cornerIndex, otherRoomCorner);
        // cornerIndex now names the inserted corner, which starts the part to be linked.
        cornerIndex++;
        nextCornerIndex++;
        nextCorner = corners[nextCornerIndex];
      }
    }
    else {
      if ( dist2 > 0.1f ) {
        AddCorner(cornerIndex, otherRoomNextCorner);
        cornerIndex++;
        nextCornerIndex++;
        nextCorner = corners[nextCornerIndex];
      }
    }

    var dist3 = UGCLevel.UGCVector2.Distance(nextCorner, otherRoomCorner);
    var dist4 = UGCLevel.UGCVector2.Distance(nextCorner, otherRoomNextCorner);

    if ( dist3 < dist4 ) {
      if ( dist3 > 0.1f ) {
        AddCorner(cornerIndex, otherRoomCorner);
      }
    }
    else {
      if ( dist4 > 0.1f ) {
        AddCorner(cornerIndex, otherRoomNextCorner);
      }
    }

	Debug.Log("CreateWallConnection");
    //new corners added, so cornerIndex changes
    roomState.wallConnections[cornerIndex].Set(wallConnection.otherRoom, wallConnection.otherRoomWallIndex);

    //check that it's not a wall with nothing attached to it
    if(roomState.wallConnections[cornerIndex].IsConnectedToNothing()){
      // Door types on walls without a room link are kept 200 higher; a link on a wall that
      // IsConnectedToNothing reports loses that offset, and any other new link starts at door type
      // 0.
      roomState.wallConnections[cornerIndex].doorType -= 200;
    }else
    {
      roomState.wallConnections[cornerIndex].doorType = 0;
    }

    // The partner gets the mirror link to this room's updated cornerIndex, with the same door type
    // rule.
    wallConnection.otherRoom.roomState.wallConnections[wallConnection.otherRoomWallIndex].Set(this, cornerIndex);

    if(wallConnection.otherRoom.roomState.wallConnections[wallConnection.otherRoomWallIndex].IsConnectedToNothing()){
      wallConnection.otherRoom.roomState.wallConnections[wallConnection.otherRoomWallIndex].doorType -= 200;
    }else
    {
      wallConnection.otherRoom.roomState.wallConnections[wallConnection.otherRoomWallIndex].doorType = 0;
    }
  }

  //if this level's walls are the wrong way around
  public bool IsLevelInverted()
  {
    //send a raycast down from the first corner (raised in the y axis by 1 unit and nudged along the wall normals)
    //to see if this corner is above the room's floor
    Vector3 rayOrigin = transform.TransformPoint(mesh.vertices[0]);
    // Vertex 0 of the walls mesh is corner 0 at floor level, and vertex corners * 4 - 2 is the
    // last wall's end at that same corner, so their averaged normal points to the side both walls
    // face. The ray starts 1 unit up, is nudged 0.05 along that normal and cast 10 units down at
    // the floor collider; hitting the floor means the normals face the room, a miss means the
    // order is inverted.
    rayOrigin.y++;

    Vector3 cornerNormal = (transform.TransformVector(mesh.normals[0]) + transform.TransformVector(mesh.normals[corners.Count * 4 - 2])) * 0.5f;

    Ray wallNormalRay = new Ray(rayOrigin + cornerNormal * 0.05f, Vector3.down);

    RaycastHit info;
    if ( !floorCollider.Raycast(wallNormalRay, out info, 10) ) {
      return true;
    }

    return false;
  }

  /// <summary>
  /// includeHiddenWalls also counts walls for which IsConnectedToNothing returns true.
  /// </summary>
  public bool HasAWallConnection(bool includeHiddenWalls = false)
  {
    int corners = this.corners.Count;
    for ( int i = 0; i < corners; i++ ) {
      if ( roomState.wallConnections[i].otherRoomWallIndex >= 0 || (includeHiddenWalls && roomState.wallConnections[i].IsConnectedToNothing()) ) {
        return true;
      }
    }

    return false;
  }

  /// <summary>
  /// Only the two neighbouring walls are looked at, not the wall itself.
  /// </summary>
  public bool HasAdjacentWallConnection(int wallCornerIndex)
  {
    return roomState.wallConnections[PreviousCorner(wallCornerIndex)].otherRoomWallIndex >= 0 ||
        roomState.wallConnections[NextCorner(wallCornerIndex)].otherRoomWallIndex >= 0;
  }

  public bool HasWallConnectionToRoom(LevelEditorRoom otherRoom)
  {
    // A pending snap counts as a link to its room.
    if ( temporaryWallConnectionCornerIndex >= 0 && temporaryWallConnection.otherRoom == otherRoom ) {
      return true;
    }

    int corners = this.corners.Count;
    for ( int i = 0; i < corners; i++ ) {
      if ( roomState.wallConnections[i].otherRoom == otherRoom ) {
        return true;
      }
    }

    return false;
  }

  /// <summary>
  /// True when the wall at cornerIndex is linked, or has the pending link, to exactly that wall of
  /// that room.
  /// </summary>
  public bool HasWallConnection(int cornerIndex, LevelEditorRoom otherRoom, int otherRoomCornerIndex, bool includeAdjacentWalls = true, bool includeTemporaryConnection = true)
  {
    bool result = false;

    if ( includeTemporaryConnection && temporaryWallConnectionCornerIndex == cornerIndex &&
        temporaryWallConnection.otherRoom == otherRoom && temporaryWallConnection.otherRoomWallIndex == otherRoomCornerIndex ) {
      result = true;
    }

    if ( !result ) {
      result = roomState.wallConnections[cornerIndex].otherRoom == otherRoom &&
          roomState.wallConnections[cornerIndex].otherRoomWallIndex == otherRoomCornerIndex;
    }

    return result;
  }

  /// <summary>
  /// Runs only when the bounding boxes overlap or the rooms are linked. Every wall of this room is
  /// tested against every wall of the other in world space, skipping a pair when one wall is linked
  /// to the other or to one of its neighbours. If no walls cross and the rooms are not linked, each
  /// corner of the other room is tested against this room's floor triangles, which catches the
  /// other room lying inside this one.
  /// </summary>
  public bool IntersectsOtherRoom(LevelEditorRoom other)
  {
    bool result = false;

    //intersects bounding boxes
    bool boundingBoxIntersect = bounds.Intersects(other.bounds);

    //check floor intersections
    bool hasConectedWall = HasWallConnectionToRoom(other);
    if ( hasConectedWall || boundingBoxIntersect ) {
      //number of corners
      int c1 = corners.Count;
      int c2 = other.corners.Count;

      bool intersects = false;

      //check intersection for all corners of other room within bounds of this room
      for ( int i = 0; i < c1 && !intersects; i++ ) {
        //corner index for previous corner
        int prevCorner1Index = i == 0 ? c1 - 1 : i - 1;
        //next corner of this wall
        int nextCorner1Index = (i + 1) % c1;

        // A and B are this room's wall i in world space; C and D below are the other room's wall
        // j.
        UGCLevel.UGCVector2 A = WorldSpaceCorner(i);
        UGCLevel.UGCVector2 B = WorldSpaceCorner((i + 1) % c1);

        for ( int j = 0; j < c2 && !intersects; j++ ) {
          //corner index for previous corner of other room
          int prevCorner2Index = j == 0 ? c2 - 1 : j - 1;

          //next corner of other room
          int nextCorner2Index = (j + 1) % c2;

          //don't check intersection if the connecting wall between the two rooms are adjacent to either end of wall i
          if ( !HasWallConnection(i, other, j, includeAdjacentWalls: false) &&
              !HasWallConnection(i, other, prevCorner2Index, includeAdjacentWalls: false) &&
              !HasWallConnection(i, other, nextCorner2Index, includeAdjacentWalls: false) &&
              !HasWallConnection(prevCorner1Index, other, j, includeAdjacentWalls: false) &&
              !HasWallConnection(nextCorner1Index, other, j, includeAdjacentWalls: false) ) {
            //wall points in other room
            UGCLevel.UGCVector2 C = other.WorldSpaceCorner(j);
            UGCLevel.UGCVector2 D = other.WorldSpaceCorner((j + 1) % c2);

            // The strict sign tests mean walls that only touch at an end or lie along each other
            // do not count as crossing.
            intersects = LineSegment2DIntersection(A, B, C, D);

            if ( intersects ) {
              //DEBUG intersection
              Debug.DrawLine(new Vector3(A.x, 0, A.y), new Vector3(B.x, 0, B.y), Color.red, 10);
              Debug.DrawLine(new Vector3(C.x, 0, C.y), new Vector3(D.x, 0, D.y), Color.magenta, 10);
            }
          }
        }
      }

      //check if the other room's corners lie on this room's floor
      if ( !intersects && !hasConectedWall && boundingBoxIntersect ) {
        // Floor triangles and the other room's corners are compared in their stored local
        // coordinates.
        var floorIndices = floorMeshFilter.sharedMesh.triangles;
        int floorIndicesLength = floorIndices.Length;
        var floorVerts = floorMeshFilter.sharedMesh.vertices;

        for ( int i = 0; i < c2; i++ ) {
          var point = other.corners[i];

          for ( int j = 0; j < floorIndicesLength; j += 3 ) {
            // Triangle corners go in the order j, j+2, j+1, which is a rotation of the
            // triangulator's own order that Triangulate reversed, so every triangle reaches the
            // sign test with the same winding.
            intersects = PointInTriangle2D(point.x, point.y, floorVerts[floorIndices[j]].x, floorVerts[floorIndices[j]].z,
                floorVerts[floorIndices[j + 2]].x, floorVerts[floorIndices[j + 2]].z,
                floorVerts[floorIndices[j + 1]].x, floorVerts[floorIndices[j + 1]].z);

            if ( intersects ) {
              break;
            }
          }

          if ( intersects ) {
            break;
          }
        }
      }

      result = intersects;
    }

    return result;
  }

  /// <summary>
  /// Tests this room against an axis-aligned world box given by min and max, using only x and z:
  /// the bounding boxes first, then every wall against the four box edges in world space, then
  /// whether any corner of this room lies inside the box.
  /// </summary>
  public bool IntersectsBox(Vector3 min, Vector3 max)
  {
    bool result = false;

    //intersects bounding boxes
    bool boundingBoxIntersect = bounds.Intersects(new Bounds(((max + min) * 0.5f), max - min));

    //check floor intersections
    if ( boundingBoxIntersect ) {
      // Box corners run min, (max.x, min.z), max, (min.x, max.z); PointInBox2D below relies on
      // this edge order.
      UGCLevel.UGCVector2[] bounds = { new UGCLevel.UGCVector2(min.x, min.z),
        new UGCLevel.UGCVector2(max.x, min.z),
        new UGCLevel.UGCVector2(max.x, max.z),
        new UGCLevel.UGCVector2(min.x, max.z) };

      //number of corners
      int c1 = corners.Count;
      int c2 = 4;

      bool intersects = false;

      //check intersection for all corners of other room within bounds of this room
      for ( int i = 0; i < c1 && !intersects; i++ ) {
        UGCLevel.UGCVector2 A = WorldSpaceCorner(i);
        UGCLevel.UGCVector2 B = WorldSpaceCorner((i + 1) % c1);

        for ( int j = 0; j < c2 && !intersects; j++ ) {
          //wall points in other room
          UGCLevel.UGCVector2 C = bounds[j];
          UGCLevel.UGCVector2 D = bounds[(j + 1) % c2];

          intersects = LineSegment2DIntersection(A, B, C, D);

          if ( intersects ) {
            //DEBUG intersection
            Debug.DrawLine(new Vector3(A.x, 0, A.y), new Vector3(B.x, 0, B.y), Color.red, 10);
            Debug.DrawLine(new Vector3(C.x, 0, C.y), new Vector3(D.x, 0, D.y), Color.magenta, 10);
          }
        }
      }

      //no line segment intersection found, check if the whole box is contained in this level
      if ( !intersects ) {
        // Tests whether any of this room's corners, as stored, lies inside the box.
        for ( int i = 0; i < c1; i++ ) {
          intersects = PointInBox2D(corners[i].x, corners[i].y, min.x, min.z, max.x, min.z, max.x, max.z, min.x, max.z);

          if ( intersects ) {
            break;
          }
        }
      }

      result = intersects;
    }

    return result;
  }

  //returns index of corner if there is a corner seletor within pixel range
  int CornerInPixelRange(float pixelDistanceSqr, out float resultDistSqr)
  {
    // Each corner selector is treated as a vertical screen segment from its base to wallHeight
    // above it. The squared pixel distance from the mouse is the least of the two end distances
    // and, when DistancePointLineSqr returns true, the value it reports. The nearest selector
    // under PixelSelectDistanceSqr wins; otherwise -1 and float.MaxValue come back. Each corner
    // selector is unhighlighted as it is visited.
    float minDistance = float.MaxValue;
    int minIndex = -1;

    int corners = cornerSelectors.Count;
    for ( int i = 0; i < corners; i++ ) {
      var wall = cornerSelectors[i];
      wall.Highlighted(false);

      // Mouse and projected points have z set to 0 so only screen x and y count.
      Vector3 selector3DPos = (Vector3)(InputSystem.GetMousePosition());
      selector3DPos.z = 0;

      Vector3 colliderPos1 = IsoCamera.CurrentCamera.WorldToScreenPoint(wall.transform.position);
      colliderPos1.z = 0;

      Vector3 colliderPos2 = IsoCamera.CurrentCamera.WorldToScreenPoint(wall.transform.position + JALVIRIOMath.Vector3Up * roomState.roomInfo.wallHeight);
      colliderPos2.z = 0;

      float alongPos;
      //dist between input mouse position and point along line segment where mouse is closest
      float dist1 = Vector3.SqrMagnitude(selector3DPos - colliderPos1);
      float dist2 = Vector3.SqrMagnitude(selector3DPos - colliderPos2);

      float currentDist;

      if ( JALVIRIOMath.DistancePointLineSqr(selector3DPos.x, selector3DPos.y, 0, colliderPos1, colliderPos2,
          Vector3.SqrMagnitude(colliderPos2 - colliderPos1), out alongPos) ) {
        currentDist = Mathf.Min(new float[] { dist1, dist2, alongPos });
      }
      else {
        currentDist = Mathf.Min(dist1, dist2);
      }

      if ( currentDist < minDistance ) {
        minDistance = currentDist;
        minIndex = i;
      }
    }

    if ( minDistance < PixelSelectDistanceSqr ) {
      resultDistSqr = minDistance;
      return minIndex;
    }

    resultDistSqr = float.MaxValue;
    return -1;
  }

  /// <summary>
  /// Same search over wall center selectors, but hidden selectors are skipped and the wall selected
  /// for door settings keeps its highlight.
  /// </summary>
  int CenterInPixelRange(float pixelDistanceSqr, out float resultDistSqr)
  {
    float minDistance = float.MaxValue;
    int minIndex = -1;

    int walls = centerSelectors.Count;
    for ( int i = 0; i < walls; i++ ) {
      var wall = centerSelectors[i];

      if ( wallCenterSelected != i ) {
        wall.Highlighted(false);
      }

      if ( !wall.shown ) {
        continue;
      }

      Vector3 selector3DPos = (Vector3)(InputSystem.GetMousePosition());
      selector3DPos.z = 0;

      Vector3 colliderPos1 = IsoCamera.CurrentCamera.WorldToScreenPoint(wall.transform.position);
      colliderPos1.z = 0;

      Vector3 colliderPos2 = IsoCamera.CurrentCamera.WorldToScreenPoint(wall.transform.position + JALVIRIOMath.Vector3Up * roomState.roomInfo.wallHeight);
      colliderPos2.z = 0;

      float alongPos;
      //dist between input mouse position and point along line segment where mouse is closest
      float dist1 = Vector3.SqrMagnitude(selector3DPos - colliderPos1);
      float dist2 = Vector3.SqrMagnitude(selector3DPos - colliderPos2);

      float currentDist;

      if ( JALVIRIOMath.DistancePointLineSqr(selector3DPos.x, selector3DPos.y, 0, colliderPos1, colliderPos2,
          Vector3.SqrMagnitude(colliderPos2 - colliderPos1), out alongPos) ) {
        currentDist = Mathf.Min(new float[] { dist1, dist2, alongPos });
      }
      else {
        currentDist = Mathf.Min(dist1, dist2);
      }

      if ( currentDist < minDistance ) {
        minDistance = currentDist;
        minIndex = i;
      }
    }

    if ( minDistance < PixelSelectDistanceSqr ) {
      resultDistSqr = minDistance;
      return minIndex;
    }

    resultDistSqr = float.MaxValue;
    return -1;
  }

  /// <summary>
  /// Same search without changing highlights or checking whether selectors are shown;
  /// ignoreConnected skips linked walls, and only the index is returned.
  /// </summary>
  public int GetCenterInPixelRangeOfCursor(float pixelDistanceSqr, bool ignoreConnected = false)
  {
    float minDistance = float.MaxValue;
    int minIndex = -1;

    int walls = centerSelectors.Count;
    for ( int i = 0; i < walls; i++ ) {
      if ( ignoreConnected && roomState.wallConnections[i].otherRoomWallIndex >= 0 ) {
        continue;
      }

      var wall = centerSelectors[i];

      Vector3 selector3DPos = (Vector3) (InputSystem.GetMousePosition());
      selector3DPos.z = 0;

      Vector3 colliderPos1 = IsoCamera.CurrentCamera.WorldToScreenPoint(wall.transform.position);
      colliderPos1.z = 0;

      Vector3 colliderPos2 = IsoCamera.CurrentCamera.WorldToScreenPoint(wall.transform.position + JALVIRIOMath.Vector3Up * roomState.roomInfo.wallHeight);
      colliderPos2.z = 0;

      float alongPos;
      //dist between input mouse position and point along line segment where mouse is closest
      float dist1 = Vector3.SqrMagnitude(selector3DPos - colliderPos1);
      float dist2 = Vector3.SqrMagnitude(selector3DPos - colliderPos2);

      float currentDist;

      if ( JALVIRIOMath.DistancePointLineSqr(selector3DPos.x, selector3DPos.y, 0, colliderPos1, colliderPos2,
          Vector3.SqrMagnitude(colliderPos2-colliderPos1), out alongPos) ) {
        currentDist = Mathf.Min(new float[] { dist1, dist2, alongPos });
      }
      else {
        currentDist = Mathf.Min(dist1, dist2);
      }

      if ( currentDist < minDistance ) {
        minDistance = currentDist;
        minIndex = i;
      }
    }

    if ( minDistance < PixelSelectDistanceSqr ) {
      return minIndex;
    }

    return -1;
  }

  /// <summary>
  /// Meshes come first so the selectors rebuilt next and the later raycast check see the new
  /// geometry. Outside play mode roomInfo is copied so LateUpdate stops seeing a change, and
  /// materials are reapplied because the wall submesh count follows the corner count.
  /// </summary>
  public void FullRegenerate()
  {
    GenerateRoom();

    //update selectors if they are shown
    if(!playing){
      UpdateCornerSelectors();

      roomState.roomInfo.CopyTo(previousRoomInfo);
    }

    ApplyRoomMaterials();

    //room changed, set flag to update the recast graph
    VisualiseRecastGraph.RequireUpdate = true;
  }

  /// <summary>
  /// Returns the wall direction with its two components swapped into x and z. The dot product of
  /// two such vectors equals that of the two wall directions, so the tests in UpdateWallMesh see a
  /// positive value when two linked walls run the same way.
  /// </summary>
  public Vector3 GetWallNormal(int cornerIndex)
  {
    var nextCorner = NextCorner(cornerIndex);

    var wallDir = new UGCLevel.UGCVector2(corners[nextCorner].x - corners[cornerIndex].x, corners[nextCorner].y - corners[cornerIndex].y);

    wallDir.Normalize();

    return new Vector3(wallDir.y, 0, wallDir.x);
  }

  /// <summary>
  /// Builds every wall into one mesh with two submeshes per wall: submesh i is wall i's face on its
  /// normal side and submesh corners + i the opposite face. Vertices hold 4 full-wall points per
  /// wall, then 4 opening points per wall, and the whole set again after numVertices with flipped
  /// normals and tangent sign. A face that is not shown gets three zero indices, a degenerate
  /// triangle, so every submesh exists.
  /// </summary>
  void UpdateWallMesh(UGCLevel.UGCVector2[] points)
  {
    //y axis normalised
    Vector3 upAxis = new Vector3(0, 1, 0);

    int cornerCount = points.Length;
    // Rooms with three or fewer corners get no walls.
    if ( cornerCount <= 3 ) {
      return;
    }

    Bounds combinedBounds = new Bounds(new Vector3(points[0].x, 0, points[1].y), new Vector3(0, 0, 0));

    //room height
    int verticeCount = cornerCount * 4;

    int wallCount = verticeCount;

    //allocate arrays
    int numVertices = wallCount + verticeCount;

    // numVertices is 8 per corner and each array holds twice that for the opposite faces. Example:
    // 4 corners give numVertices 32 and arrays of 64.
    Vector3[] vertices = new Vector3[numVertices * 2];
    Vector3[] normals = new Vector3[numVertices * 2];
    Vector4[] binormals = new Vector4[numVertices * 2];
    Vector2[] uv = new Vector2[numVertices * 2];
    int[][] indices = new int[cornerCount * 2][];

    float wallLength = 0;

    // u runs along the wall length accumulated around the room and v up the wall, both scaled by
    // uvScaleWalls, so the texture carries on across corners. Example: walls 4 and 6 long with
    // scale 0.5 give u 0 to 2 on the first wall and 2 to 5 on the second.
    uv[0] = new Vector2(0, 0);
    uv[1] = new Vector2(0, roomState.roomInfo.wallHeight * roomState.roomInfo.uvScaleWalls);
    uv[numVertices] = uv[0];
    uv[numVertices + 1] = uv[1];

    for ( int i = 0; i < cornerCount; i++ ) {
      //index 1
      int nextCornerIndex = NextCorner(i);
      //index -1
      int prevCornerIndex = PreviousCorner(i);

      // Per wall: iBase bottom and iBase1 top at corner i, iBase2 bottom and iBase3 top at the
      // next corner.
      int iBase = i * 4;
      int iBase1 = iBase + 1;
      int iBase2 = iBase + 2;
      int iBase3 = iBase + 3;

      //set previous uv so there are no overlaps
      if ( i > 0 ) {
        // Each wall starts from the previous wall's end uvs.
        uv[iBase] = uv[iBase - 2];
        uv[iBase1] = uv[iBase - 1];

        uv[numVertices + iBase] = uv[iBase];
        uv[numVertices + iBase1] = uv[iBase1];
      }

      vertices[iBase] = new Vector3(points[i].x, 0, points[i].y);
      vertices[iBase1] = new Vector3(points[i].x, roomState.roomInfo.wallHeight, points[i].y);
      vertices[iBase2] = new Vector3(points[nextCornerIndex].x, 0, points[nextCornerIndex].y);
      vertices[iBase3] = new Vector3(points[nextCornerIndex].x, roomState.roomInfo.wallHeight, points[nextCornerIndex].y);

      vertices[numVertices + iBase] = vertices[iBase];
      vertices[numVertices + iBase1] = vertices[iBase1];
      vertices[numVertices + iBase2] = vertices[iBase2];
      vertices[numVertices + iBase3] = vertices[iBase3];

      combinedBounds.Encapsulate(vertices[iBase]);
      combinedBounds.Encapsulate(vertices[iBase1]);

      //normal is the cross product of the direction of the wall and the up axis
      Vector3 dirToNextCorner = (vertices[iBase2] - vertices[iBase]).normalized;
      // The cross product of the wall direction and up puts the normal on the same side of every
      // wall of a consistently ordered polygon.
      Vector3 normal = Vector3.Cross(dirToNextCorner, upAxis);

      wallNormals[i] = normal;

      normals[iBase] = normal;
      normals[iBase1] = normal;
      normals[iBase2] = normal;
      normals[iBase3] = normal;

      //opposite normal for other mesh
      normals[numVertices + iBase] = -normal;
      normals[numVertices + iBase1] = normals[numVertices + iBase];
      normals[numVertices + iBase2] = normals[numVertices + iBase];
      normals[numVertices + iBase3] = normals[numVertices + iBase];

      //cross product of normal and up axis can be used to get tangents for the normal map to applied on the walls correctly
      normal = Vector3.Cross(upAxis, normal);

      // The tangent runs along the wall; its w of 1 here and -1 on the copy mirrors the bitangent
      // for the opposite faces.
      binormals[iBase] = new Vector4(normal.x, normal.y, normal.z, 1);
      binormals[iBase1] = binormals[iBase];
      binormals[iBase2] = binormals[iBase];
      binormals[iBase3] = binormals[iBase];

      binormals[numVertices + iBase] = new Vector4(normal.x, normal.y, normal.z, -1);
      binormals[numVertices + iBase1] = binormals[numVertices + iBase];
      binormals[numVertices + iBase2] = binormals[numVertices + iBase];
      binormals[numVertices + iBase3] = binormals[numVertices + iBase];

      //uv coordinates by distance
      var cornerDiff = points[nextCornerIndex] - points[i];
      var dist = cornerDiff.magnitude;

      cornerDiff /= dist;

      wallLength += dist;

      // uv3 and uv4 are the uvs at the wall's far end, bottom and top.
      var uv3 = new Vector2(wallLength * roomState.roomInfo.uvScaleWalls, 0);
      var uv4 = new Vector2(uv3.x, roomState.roomInfo.wallHeight * roomState.roomInfo.uvScaleWalls);

      uv[iBase2] = uv3;
      uv[iBase3] = uv4;

      uv[numVertices + iBase2] = uv[iBase2];
      uv[numVertices + iBase3] = uv[iBase3];

      bool connectedToNothing = roomState.wallConnections[i].IsConnectedToNothing();

      //solid wall without a cut out (no connection, or a connection closed off as a full wall)
      if ( roomState.wallConnections[i].otherRoomWallIndex < 0 || roomState.wallConnections[i].doorType == 3 ) {
        // A wall that IsConnectedToNothing reports skips this block and gets the opening code
        // below. For a closed link, when both walls run the same way this room builds the front
        // face if its corners lie on average nearer the wall center than the linked room's, else
        // the back face; otherwise only the front.
        if ( !connectedToNothing ) {
          bool showFront = true;
          bool showBack = true;

          if ( roomState.wallConnections[i].otherRoomWallIndex >= 0 ) {
            LevelEditorRoom connectedRoom = roomState.wallConnections[i].otherRoom;
            var center = (points[i] + points[NextCorner(i)]) * 0.5f;

            float wallDot = Vector3.Dot(GetWallNormal(i), connectedRoom.GetWallNormal(roomState.wallConnections[i].otherRoomWallIndex));

            if ( wallDot > 0 ) {
              List<UGCLevel.UGCVector2> roomCorners = corners;
              List<UGCLevel.UGCVector2> connectedCorners = connectedRoom.corners;

              int roomCornerCount = roomCorners.Count;
              int connectedCornerCount = connectedCorners.Count;

              float avgDistRoom = 0;
              float avgDistConnected = 0;

              for ( int j = 0; j < roomCornerCount; j++ ) {
                avgDistRoom += (roomCorners[j] - center).magnitude;
              }

              avgDistRoom /= roomCornerCount;

              for ( int j = 0; j < connectedCornerCount; j++ ) {
                avgDistConnected += (connectedCorners[j] - center).magnitude;
              }

              avgDistConnected /= connectedCornerCount;

              //only one of the two rooms builds this side of the shared wall
              showFront = avgDistRoom < avgDistConnected;
              showBack = !showFront;
            }
            else {
              showFront = true;
              showBack = false;
            }
          }

          if ( showFront ) {
            indices[i] = new int[] { iBase, iBase2, iBase1, iBase2, iBase3, iBase1 };
          }
          else {
            indices[i] = new int[3];
          }

          if ( showBack ) {
            indices[cornerCount + i] = new int[] { numVertices + iBase, numVertices + iBase1, numVertices + iBase2,
                numVertices + iBase2, numVertices + iBase1, numVertices + iBase3 };
          }
          else {
            indices[cornerCount + i] = new int[3];
          }

          continue;
        }
      }

      //room height should correspond to this room
      float wallYEnd = roomState.roomInfo.wallHeight;

      //doorway
      byte doorType = roomState.wallConnections[i].doorType;

      //used to calculate the new ycoord for the top of the wall (based on the hiehgt of the connected room)
      LevelEditorRoom other = roomState.wallConnections[i].otherRoom;

      var wallCorner1 = points[i];
      var wallCorner2 = points[NextCorner(i)];

      var wallCenter = (wallCorner1 + wallCorner2) * 0.5f;

      //height at which the wall cut out starts
      float wallYStart;

      //walls may be butting up against each other, or row alongside each other
      bool createForLeftCornered;
      bool createForRightCornered;

      //is this a fake wall
      if ( connectedToNothing ) {
        // Walls that IsConnectedToNothing reports get an opening from the floor up, have the 200
        // offset taken off their door type before the checks below, and build both faces.
        wallYStart = 0;
        doorType -= 200;
        createForLeftCornered = true;
        createForRightCornered = true;
      }
      else {
        // For linked walls the opening starts at the linked room's floor height above this room,
        // never below 0; the choice of faces follows the same same-direction and average-distance
        // rule as closed walls.
        wallYStart = Mathf.Max(0, other.transform.position.y - transform.position.y);

        //debug lines showing the connected wall's normal
        Debug.DrawLine(new Vector3(wallCenter.x, 1, wallCenter.y), new Vector3(wallCenter.x, 1, wallCenter.y) + other.GetWallNormal(roomState.wallConnections[i].otherRoomWallIndex), Color.red, 2);
        Debug.DrawLine(new Vector3(wallCenter.x, 1.5f, wallCenter.y), new Vector3(wallCenter.x, 1.5f, wallCenter.y) + other.GetWallNormal(roomState.wallConnections[i].otherRoomWallIndex), Color.green, 2);

        //fixes walls being facing the wrong way
        float dot = Vector3.Dot(GetWallNormal(i), other.GetWallNormal(roomState.wallConnections[i].otherRoomWallIndex));

        //walls are facing each other
        if(dot > 0 ){
          //find position of wall corners furthest way from this midpoint
          List<UGCLevel.UGCVector2> myWall = corners;
          List<UGCLevel.UGCVector2> otherWall = other.corners;

          int myWallCount = myWall.Count;
          int otherWallCount = otherWall.Count;

          float avgDist1 = 0;
          float avgDist2 = 0;

          for(int j = 0; j < myWallCount; j++){
            avgDist1 += (myWall[j] - wallCenter).magnitude;
          }

          avgDist1 /= myWallCount;

          for(int j = 0; j < otherWallCount; j++){
            avgDist2 += (otherWall[j] - wallCenter).magnitude;
          }

          avgDist2 /= otherWallCount;

          //if this walls average distance from the wall center is less than the secondary walls avg dist, then this is the culprit that has to be destroyed for a doorway
          createForLeftCornered = avgDist1 < avgDist2;

          createForRightCornered = !createForLeftCornered;
        }
        else{
          createForLeftCornered = true;
          createForRightCornered = false;
        }
      }

      //where the cut out starts and ends along the wall, between 0 and 1
      float uvStartPercent;
      float uvEndPercent;

      // Door type 1 cuts an opening 1.28 wide and 2.485 high centered on the wall; type 2 is 2.56
      // wide. The percents are the opening's ends as fractions of the wall. Example: a wall 4 long
      // with type 1 opens from 1.36 to 2.64, fractions 0.34 and 0.66.
      if ( doorType == 1 ) {
        wallYEnd = wallYStart + 2.485f;

        //doorway centered on the wall
        wallCorner1 = wallCenter;
        wallCorner1 -= cornerDiff * 1.28f * 0.5f;
        wallCorner2 = wallCorner1 + cornerDiff * 1.28f;

        var wallCenterDiff1 = wallCorner1 - points[i];
        uvStartPercent = wallCenterDiff1.magnitude / dist;

        var wallCenterDiff2 = wallCorner2 - points[i];
        uvEndPercent = wallCenterDiff2.magnitude / dist;
      }
      else if ( doorType == 2 ) {
        wallYEnd = wallYStart + 2.485f;

        //wider doorway centered on the wall
        wallCorner1 = wallCenter;
        wallCorner1 -= cornerDiff * 2.56f * 0.5f;
        wallCorner2 = wallCorner1 + cornerDiff * 2.56f;

        var wallCenterDiff1 = wallCorner1 - points[i];
        uvStartPercent = wallCenterDiff1.magnitude / dist;

        var wallCenterDiff2 = wallCorner2 - points[i];
        uvEndPercent = wallCenterDiff2.magnitude / dist;
      }
      else {
        //whole wall is cut out, up to the top of the connected room
        if ( !connectedToNothing ) {
          // Other types open the whole wall up to the lower of this room's top and the linked
          // room's top, both measured from this room.
          wallYEnd = Mathf.Min(roomState.roomInfo.wallHeight, other.transform.position.y - transform.position.y + other.roomState.roomInfo.wallHeight);
        }

        uvStartPercent = 0;
        uvEndPercent = 1;
      }

      // Opening vertices sit in the second block of 4 per wall: bottom and top at each end of the
      // opening.
      int wallSectionIndex1 = verticeCount + iBase;
      int wallSectionIndex2 = verticeCount + iBase1;
      int wallSectionIndex3 = verticeCount + iBase2;
      int wallSectionIndex4 = verticeCount + iBase3;

      vertices[wallSectionIndex1] = new Vector3(wallCorner1.x, wallYStart, wallCorner1.y);
      vertices[wallSectionIndex2] = new Vector3(wallCorner1.x, wallYEnd, wallCorner1.y);
      vertices[wallSectionIndex3] = new Vector3(wallCorner2.x, wallYStart, wallCorner2.y);
      vertices[wallSectionIndex4] = new Vector3(wallCorner2.x, wallYEnd, wallCorner2.y);

      vertices[numVertices + wallSectionIndex1] = vertices[wallSectionIndex1];
      vertices[numVertices + wallSectionIndex2] = vertices[wallSectionIndex2];
      vertices[numVertices + wallSectionIndex3] = vertices[wallSectionIndex3];
      vertices[numVertices + wallSectionIndex4] = vertices[wallSectionIndex4];

      var normDir = vertices[wallSectionIndex3] - vertices[wallSectionIndex1];
      normal = Vector3.Cross(normDir.normalized, upAxis);

      normals[wallSectionIndex1] = normal;
      normals[wallSectionIndex2] = normal;
      normals[wallSectionIndex3] = normal;
      normals[wallSectionIndex4] = normal;

      normals[numVertices + wallSectionIndex1] = -normal;
      normals[numVertices + wallSectionIndex2] = -normal;
      normals[numVertices + wallSectionIndex3] = -normal;
      normals[numVertices + wallSectionIndex4] = -normal;

      normal = Vector3.Cross(upAxis, normal);

      binormals[wallSectionIndex1] = new Vector4(normal.x, normal.y, normal.z, 1);
      binormals[wallSectionIndex2] = binormals[wallSectionIndex1];
      binormals[wallSectionIndex3] = binormals[wallSectionIndex1];
      binormals[wallSectionIndex4] = binormals[wallSectionIndex1];

      binormals[numVertices + wallSectionIndex1] = new Vector4(normal.x, normal.y, normal.z, -1);
      binormals[numVertices + wallSectionIndex2] = binormals[numVertices + wallSectionIndex1];
      binormals[numVertices + wallSectionIndex3] = binormals[numVertices + wallSectionIndex1];
      binormals[numVertices + wallSectionIndex4] = binormals[numVertices + wallSectionIndex1];

      // Opening uvs are interpolated inside the wall's own uv range, so the frame around the
      // opening keeps the wall's texture placement.
      float uvStart = Mathf.Lerp(uv[iBase].x, uv3.x, uvStartPercent);
      float uvEnd = Mathf.Lerp(uv[iBase].x, uv3.x, uvEndPercent);

      float yLerpScale = wallYStart / roomState.roomInfo.wallHeight;
      float yLerpScale2 = wallYEnd / roomState.roomInfo.wallHeight;

      float yUv = Mathf.Lerp(uv3.y, uv4.y, yLerpScale);
      float yUv2 = Mathf.Lerp(uv3.y, uv4.y, yLerpScale2);

      uv[wallSectionIndex1] = new Vector2(uvStart, yUv);
      uv[wallSectionIndex2] = new Vector2(uvStart, yUv2);
      uv[wallSectionIndex3] = new Vector2(uvEnd, yUv);
      uv[wallSectionIndex4] = new Vector2(uvEnd, yUv2);

      uv[numVertices + wallSectionIndex1] = uv[wallSectionIndex1];
      uv[numVertices + wallSectionIndex2] = uv[wallSectionIndex2];
      uv[numVertices + wallSectionIndex3] = uv[wallSectionIndex3];
      uv[numVertices + wallSectionIndex4] = uv[wallSectionIndex4];

      // Eight triangles join the wall's outer corners to the opening's corners and leave the
      // opening itself empty; the opposite face uses the copied vertices with reversed winding.
      int wallTriangleEnd = 0;

      //front side of the wall around the cut out
      if ( createForLeftCornered ) {
        indices[i] = new int[24];
        wallTriangleEnd += 3;
        indices[i][wallTriangleEnd - 3] = wallSectionIndex1;
        indices[i][wallTriangleEnd - 2] = iBase1;
        indices[i][wallTriangleEnd - 1] = iBase;

        wallTriangleEnd += 3;
        indices[i][wallTriangleEnd - 3] = wallSectionIndex1;
        indices[i][wallTriangleEnd - 2] = wallSectionIndex2;
        indices[i][wallTriangleEnd - 1] = iBase1;

        wallTriangleEnd += 3;
        indices[i][wallTriangleEnd - 3] = wallSectionIndex2;
        indices[i][wallTriangleEnd - 2] = iBase3;
        indices[i][wallTriangleEnd - 1] = iBase1;

        wallTriangleEnd += 3;
        indices[i][wallTriangleEnd - 3] = wallSectionIndex2;
        indices[i][wallTriangleEnd - 2] = wallSectionIndex4;
        indices[i][wallTriangleEnd - 1] = iBase3;

        wallTriangleEnd += 3;
        indices[i][wallTriangleEnd - 3] = wallSectionIndex4;
        indices[i][wallTriangleEnd - 2] = iBase2;
        indices[i][wallTriangleEnd - 1] = iBase3;

        wallTriangleEnd += 3;
        indices[i][wallTriangleEnd - 3] = wallSectionIndex4;
        indices[i][wallTriangleEnd - 2] = wallSectionIndex3;
        indices[i][wallTriangleEnd - 1] = iBase2;

        wallTriangleEnd += 3;
        indices[i][wallTriangleEnd - 3] = wallSectionIndex3;
        indices[i][wallTriangleEnd - 2] = iBase;
        indices[i][wallTriangleEnd - 1] = iBase2;

        wallTriangleEnd += 3;
        indices[i][wallTriangleEnd - 3] = wallSectionIndex3;
        indices[i][wallTriangleEnd - 2] = wallSectionIndex1;
        indices[i][wallTriangleEnd - 1] = iBase;
      }else
      {
        indices[i] = new int[3];
      }

      //ordering backwards for the other side of the wall facing the opposite way
      if(createForRightCornered){
        indices[cornerCount + i] = new int[24];
        wallTriangleEnd = 0;
        wallTriangleEnd += 3;
        indices[cornerCount + i][wallTriangleEnd - 3] = numVertices + wallSectionIndex1;
        indices[cornerCount + i][wallTriangleEnd - 2] = numVertices + iBase;
        indices[cornerCount + i][wallTriangleEnd - 1] = numVertices + iBase1;

        wallTriangleEnd += 3;
        indices[cornerCount + i][wallTriangleEnd - 3] = numVertices + wallSectionIndex1;
        indices[cornerCount + i][wallTriangleEnd - 2] = numVertices + iBase1;
        indices[cornerCount + i][wallTriangleEnd - 1] = numVertices + wallSectionIndex2;

        wallTriangleEnd += 3;
        indices[cornerCount + i][wallTriangleEnd - 3] = numVertices + wallSectionIndex2;
        indices[cornerCount + i][wallTriangleEnd - 2] = numVertices + iBase1;
        indices[cornerCount + i][wallTriangleEnd - 1] = numVertices + iBase3;

        wallTriangleEnd += 3;
        indices[cornerCount + i][wallTriangleEnd - 3] = numVertices + wallSectionIndex2;
        indices[cornerCount + i][wallTriangleEnd - 2] = numVertices + iBase3;
        indices[cornerCount + i][wallTriangleEnd - 1] = numVertices + wallSectionIndex4;

        wallTriangleEnd += 3;
        indices[cornerCount + i][wallTriangleEnd - 3] = numVertices + wallSectionIndex4;
        indices[cornerCount + i][wallTriangleEnd - 2] = numVertices + iBase3;
        indices[cornerCount + i][wallTriangleEnd - 1] = numVertices + iBase2;

        wallTriangleEnd += 3;
        indices[cornerCount + i][wallTriangleEnd - 3] = numVertices + wallSectionIndex4;
        indices[cornerCount + i][wallTriangleEnd - 2] = numVertices + iBase2;
        indices[cornerCount + i][wallTriangleEnd - 1] = numVertices + wallSectionIndex3;

        wallTriangleEnd += 3;
        indices[cornerCount + i][wallTriangleEnd - 3] = numVertices + wallSectionIndex3;
        indices[cornerCount + i][wallTriangleEnd - 2] = numVertices + iBase2;
        indices[cornerCount + i][wallTriangleEnd - 1] = numVertices + iBase;

        wallTriangleEnd += 3;
        indices[cornerCount + i][wallTriangleEnd - 3] = numVertices + wallSectionIndex3;
        indices[cornerCount + i][wallTriangleEnd - 2] = numVertices + iBase;
        indices[cornerCount + i][wallTriangleEnd - 1] = numVertices + wallSectionIndex1;
      }else
      {
        indices[cornerCount + i] = new int[3];
      }
    }

    // Recreated if it was destroyed, otherwise cleared so no old submeshes or vertex data remain
    // before refilling.
    if ( mesh == null ) {
      mesh = new Mesh();
      mesh.hideFlags = HideFlags.DontSave;
      wallsMeshFilter.sharedMesh = mesh;
    }
    else {
      mesh.Clear();
    }

    mesh.vertices = vertices;
    mesh.normals = normals;
    mesh.tangents = binormals;
    mesh.uv = uv;

    // submeshCount is set before SetTriangles so every face index exists.
    mesh.subMeshCount = cornerCount * 2;

    for ( int i = 0; i < cornerCount * 2; i++ ) {
      mesh.SetTriangles(indices[i], i);
    }

    mesh.bounds = combinedBounds;

    //also create a highlight mesh
    Mesh highlightMesh = wallsHighlightMeshFilter.sharedMesh;
    if ( highlightMesh == null ) {
      highlightMesh = new Mesh();
      highlightMesh.hideFlags = HideFlags.DontSave;
      wallsHighlightMeshFilter.sharedMesh = highlightMesh;
    }

    highlightMesh.Clear();

    // The copy takes mesh.triangles, which merges all submeshes into one, so a single material
    // covers every wall; the walls collider also switches to this copy.
    highlightMesh.vertices = mesh.vertices;
    highlightMesh.normals = mesh.normals;
    highlightMesh.tangents = mesh.tangents;
    highlightMesh.triangles = mesh.triangles;
    highlightMesh.bounds = combinedBounds;

    wallsCollider.sharedMesh = highlightMesh;
  }

  //move xform to be placed in the given doorways transform
  public void AlignGameObjectToDoorway(Transform xform, int corner)
  {
    // Places xform at the middle of the wall starting at corner, at this room's yPosition when
    // IsConnectedToNothing reports true and otherwise at the higher of the two rooms', turned to
    // face across the wall. Example: a wall along +x gives LookRotation(+x), a 90 degree yaw, plus
    // 90 more, so forward ends up along -z. The midpoint comes from the stored corner values.
    var wallConnection = roomState.wallConnections[corner];

    var wallDir = corners[NextCorner(corner)] - corners[corner];
    var radius = wallDir.magnitude;

    wallDir /= radius;

    float ycoord;
    //if no wall connection, place in center of wall at the floor coord
    if(wallConnection.IsConnectedToNothing()){
      ycoord = roomState.roomInfo.yPosition;
    }else
    {
      //yCoord is based off the position of the higher floor
      ycoord = Mathf.Max(roomState.roomInfo.yPosition, wallConnection.otherRoom.roomState.roomInfo.yPosition);
    }

    Vector3 position = new Vector3(corners[corner].x, 0, corners[corner].y);
    position.x += wallDir.x * radius * 0.5f;
    position.z += wallDir.y * radius * 0.5f;
    position.y = ycoord;

    xform.position = position;

    xform.rotation = Quaternion.LookRotation(new Vector3(wallDir.x, 0, wallDir.y), JALVIRIOMath.Vector3Up) * Quaternion.Euler(0, 90, 0);
  }

  /// <summary>
  /// Same computation as AlignGameObjectToDoorway, returned instead of applied.
  /// </summary>
  public void GetPositionAndRotationForDoor(int corner, out Vector3 position, out Quaternion rotation)
  {
    var wallConnection = roomState.wallConnections[corner];

    var wallDir = corners[NextCorner(corner)] - corners[corner];
    var radius = wallDir.magnitude;

    wallDir /= radius;

    float ycoord;
    //if no wall connection, place in center of wall at the floor coord
    if(wallConnection.IsConnectedToNothing()){
      ycoord = roomState.roomInfo.yPosition;
    }else
    {
      //yCoord is based off the position of the higher floor
      ycoord = Mathf.Max(roomState.roomInfo.yPosition, wallConnection.otherRoom.roomState.roomInfo.yPosition);
    }

    Vector3 position1 = new Vector3(corners[corner].x, 0, corners[corner].y);
    position1.x += wallDir.x * radius * 0.5f;
    position1.z += wallDir.y * radius * 0.5f;
    position1.y = ycoord;

    position = position1;

    rotation = Quaternion.LookRotation(new Vector3(wallDir.x, 0, wallDir.y), JALVIRIOMath.Vector3Up) * Quaternion.Euler(0, 90, 0);
  }

  /// <summary>
  /// Builds the floor at local height 0 from the triangulated points, whose y GenerateRoom has
  /// moved into z. Vertices are doubled: the first copy faces up, the second down. Indices are used
  /// as given, and with backfaces a second set is appended with each triangle's last two indices
  /// swapped and offset by numVertices. The floor collider always gets the mesh, which
  /// IsLevelInverted raycasts against.
  /// </summary>
  void UpdateFloorMesh(Vector3[] points, int[] indices)
  {
    if ( !roomState.roomInfo.haveFloor ) {
      return;
    }

    // Without a floor or with fewer than four points the existing floor mesh is left as it was.
    if ( !floorMeshFilter || points.Length <= 3 ) {
      return;
    }

    Mesh mesh = floorMeshFilter.sharedMesh;
    if ( mesh == null ) {
      mesh = new Mesh();
      mesh.hideFlags = HideFlags.DontSave;
      floorMeshFilter.sharedMesh = mesh;
    }

    Bounds combinedBounds = new Bounds(new Vector3(points[0].x, 0, points[1].z), new Vector3(1, 1, 1));

    int numVertices = points.Length;
    Vector3[] vertices = new Vector3[numVertices * 2];
    Vector3[] normals = new Vector3[numVertices * 2];
    Vector4[] binormals = new Vector4[numVertices * 2];
    Vector2[] uv = new Vector2[numVertices * 2];

    for ( int i = 0; i < points.Length; i++ ) {
      vertices[i] = new Vector3(points[i].x, 0, points[i].z);
      vertices[numVertices + i] = vertices[i];

      combinedBounds.Encapsulate(vertices[i]);

      normals[i] = JALVIRIOMath.Vector3Up;
      normals[numVertices + i] = JALVIRIOMath.Vector3Down;

      binormals[i] = new Vector4(1, 0, 0, -1);
      binormals[numVertices + i] = new Vector4(1, 0, 0, 1);

      // Floor uvs are the local x/z position times uvScaleFloor, so texture scale does not depend
      // on room size.
      uv[i] = new Vector2(points[i].x, points[i].z) * roomState.roomInfo.uvScaleFloor;
      uv[numVertices + i] = uv[i];
    }

    mesh.Clear();
    mesh.vertices = vertices;
    mesh.normals = normals;
    mesh.tangents = binormals;
    mesh.uv = uv;

    //generate next points in indices for the other side of the floor
    if ( roomState.roomInfo.doBackfacesOnFloor || (playing && roomState.roomInfo.doBackfacesOnWalls) ) {
      int indicesLength = indices.Length;

      // Array.Resize gives this method a new array, so the caller's indices, which
      // UpdateCeilingMesh uses next, stay untouched.
      System.Array.Resize(ref indices, indicesLength * 2);

      var newIndicesLength = indices.Length;
      // Example: a first triangle 0, 1, 2 with 4 points gets the mirrored triangle 4, 6, 5.
      for ( int i = indicesLength; i < newIndicesLength; i += 3 ) {
        indices[i] = indices[i - indicesLength] + numVertices;
        indices[i + 1] = indices[i + 2 - indicesLength] + numVertices;
        indices[i + 2] = indices[i + 1 - indicesLength] + numVertices;
      }
    }

    mesh.triangles = indices;
    mesh.bounds = combinedBounds;

    floorCollider.sharedMesh = mesh;
  }

  /// <summary>
  /// Builds the ceiling at wallHeight from the same points; when the ceiling is off or too small,
  /// any old ceiling mesh is emptied and its collider removed. The front copy faces down and has
  /// each triangle's last two indices swapped relative to the floor; with backfaces the second copy
  /// keeps the floor's order, offset by numVertices.
  /// </summary>
  void UpdateCeilingMesh(Vector3[] points, int[] indices)
  {
    if ( !roomState.roomInfo.haveCeiling || !ceilingMeshFilter || points.Length <= 3 ) {
      //clear out any previously built ceiling
      if ( ceilingMeshFilter ) {
        Mesh ceilingMesh = ceilingMeshFilter.sharedMesh;
        if ( ceilingMesh ) {
          ceilingMesh.Clear();
          ceilingMeshFilter.sharedMesh = ceilingMesh;
        }

        ceilingCollider.sharedMesh = null;
      }

      return;
    }

    Mesh mesh = ceilingMeshFilter.sharedMesh;
    if ( mesh == null ) {
      mesh = new Mesh();
      mesh.hideFlags = HideFlags.DontSave;
      ceilingMeshFilter.sharedMesh = mesh;
    }

    Bounds combinedBounds = new Bounds(new Vector3(points[0].x, roomState.roomInfo.wallHeight, points[1].z), new Vector3(1, 1, 1));

    int numVertices = points.Length;
    Vector3[] vertices = new Vector3[numVertices * 2];
    Vector3[] normals = new Vector3[numVertices * 2];
    Vector4[] binormals = new Vector4[numVertices * 2];
    Vector2[] uv = new Vector2[numVertices * 2];

    for ( int i = 0; i < points.Length; i++ ) {
      vertices[i] = new Vector3(points[i].x, roomState.roomInfo.wallHeight, points[i].z);
      vertices[numVertices + i] = vertices[i];
      combinedBounds.Encapsulate(vertices[i]);

      normals[i] = new Vector3(0, -1, 0);
      binormals[i] = new Vector4(-1, 0, 0, 1);
      normals[numVertices + i] = new Vector3(0, 1, 0);
      binormals[numVertices + i] = new Vector4(-1, 0, 0, -1);

      uv[i] = new Vector2(points[i].x, points[i].z) * -roomState.roomInfo.uvScaleCeiling;
      uv[numVertices + i] = uv[i];
    }

    mesh.Clear();
    mesh.vertices = vertices;
    mesh.normals = normals;
    mesh.tangents = binormals;
    mesh.uv = uv;

    // Without backfaces the swap below edits in place the array GenerateRoom passed; the floor
    // mesh already holds its own copy because GenerateRoom builds the floor first.
    var numIndices = indices.Length;
    if ( roomState.roomInfo.doBackfacesOnCeiling || (playing && roomState.roomInfo.doBackfacesOnWalls) ) {
      //generate new array the same as the current one shifted up by the number of vertices
      //can use the same triangle indicees in reverse order
      System.Array.Resize(ref indices, numIndices * 2);
      // The copy keeps the original order for the second half before the first half is swapped.
      // Example: a first triangle 0, 1, 2 with 4 points becomes 0, 2, 1 in front and 4, 5, 6
      // behind.
      System.Array.Copy(indices, 0, indices, numIndices, numIndices);

      for ( int i = 0; i < numIndices; i += 3 ) {
        //swap triangle order
        int temp = indices[i + 1];
        indices[i + 1] = indices[i + 2];
        indices[i + 2] = temp;

        //shift up by number of vertices
        indices[numIndices + i] += numVertices;
        indices[numIndices + i + 1] += numVertices;
        indices[numIndices + i + 2] += numVertices;
      }
    }
    else {
      //swap triangle order so triangles are facing upwards
      for ( int i = 0; i < numIndices; i += 3 ) {
        //swap triangle order
        int temp = indices[i + 1];
        indices[i + 1] = indices[i + 2];
        indices[i + 2] = temp;
      }
    }

    mesh.triangles = indices;
    mesh.bounds = combinedBounds;

    if ( playing ) {
      ceilingCollider.sharedMesh = mesh;
    }
  }

  /// <summary>
  /// In play mode, while the object is selected, draws each wall vertex's normal in red, lowered by
  /// 0.1, and its tangent in blue, raised by 0.1.
  /// </summary>
  void OnDrawGizmosSelected()
  {
    if ( Application.isPlaying ) {
      //draw normals
      Vector3[] vertices = mesh.vertices;
      Vector3[] normals = mesh.normals;

      Vector4[] binormals = mesh.tangents;

      for ( int i = 0; i < vertices.Length; i++ ) {
        Gizmos.color = Color.red;
        Gizmos.DrawLine(transform.TransformPoint(vertices[i]), transform.TransformPoint(vertices[i] + normals[i] - new Vector3(0, 0.1f, 0)));

        //binormals if being used draw them
        Gizmos.color = Color.blue;
        Vector3 binormal = new Vector3(binormals[i].x, binormals[i].y + 0.1f, binormals[i].z);
        Gizmos.DrawLine(transform.TransformPoint(vertices[i]), transform.TransformPoint(vertices[i] + binormal));
      }
    }
  }

  /// <summary>
  /// Wraps past the last corner to 0; any lower index, -1 included, just goes up by one.
  /// </summary>
  public int NextCorner(int cornerIndex)
  {
    if ( cornerIndex + 1 >= corners.Count ) {
      return 0;
    }

    return cornerIndex + 1;
  }

  /// <summary>
  /// Wraps 0 round to the last corner; other indices go down by one.
  /// </summary>
  public int PreviousCorner(int cornerIndex)
  {
    if ( cornerIndex == 0 ) {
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
    var diff = corners[cornerIndex] - corners[NextCorner(cornerIndex)];

    return UGCLevel.UGCVector2.SqrMagnitude(diff);
  }

  //get where along wall wallCornerIndex-(wallCornerIndex + 1) given position lies at a percent
  //Assumes given position lies on this wall, if its not the returned value may be weird
  public float PositionInWall(UGCLevel.UGCVector2 position, int cornerIndex)
  {
    // Returns the distance from the wall's first corner to position divided by the wall length,
    // logging an error when the direction to position differs from the wall's by more than about 8
    // degrees, a dot below 0.99. Example: wall (0,0)-(10,0) and position (5,0) give 0.5.
    UGCLevel.UGCVector2 wallDiff = corners[NextCorner(cornerIndex)] - corners[cornerIndex];
    float wallSize = wallDiff.magnitude;
    UGCLevel.UGCVector2 wallDir = wallDiff / wallSize;

    UGCLevel.UGCVector2 positionDiff = position - corners[cornerIndex];
    float positionDist = positionDiff.magnitude;
    UGCLevel.UGCVector2 positionDir = positionDiff / positionDist;

    float dot = UGCLevel.UGCVector2.Dot(wallDir, positionDir);

    //point not actually on wall, we don't want this
    if ( dot < 0.99f ) {
      Debug.LogError("Position given does not lie on wall");
    }

    return positionDist / wallSize;
  }


  //gets points in world space (using this rooms local x0y space coords) offset by localpos 
  //with dist + 1 as the distance between the two points, centered around centerPercent as
  //a percent in range 0-1 along the wallCornerIndex-(wallCornerIndex+1) points. PointA will
  //be closest to the last set of assigned values to pointA or pointB respectively for when room
  //is moving. 
  public void GetPointsAlongWall(int cornerIndex, float centerPercent, float pointsLength, ref UGCLevel.UGCVector2 pointA, ref UGCLevel.UGCVector2 pointB, Space space = Space.World)
  {
    // Example: wall (0,0)-(10,0), centerPercent 0.5 and pointsLength 4 give center (5,0), point1
    // (3,0) and point2 (7,0). Which one lands in pointA depends on whether point1 lies nearer the
    // incoming pointA or pointB, so the incoming values must be in this room's local space.
    UGCLevel.UGCVector2 wallDiff = corners[NextCorner(cornerIndex)] - corners[cornerIndex];
    float wallSize = wallDiff.magnitude;
    UGCLevel.UGCVector2 wallDir = wallDiff / wallSize;

    UGCLevel.UGCVector2 center = corners[cornerIndex] + wallDiff * centerPercent;
    UGCLevel.UGCVector2 point1 = center - wallDir * pointsLength * 0.5f;
    UGCLevel.UGCVector2 point2 = point1 + wallDir * pointsLength;

    if ( UGCLevel.UGCVector2.SqrMagnitude(point1 - pointA) < UGCLevel.UGCVector2.SqrMagnitude(point1 - pointB) ) {
      pointA = point1;
      pointB = point2;
    }
    else {
      pointA = point2;
      pointB = point1;
    }

    // World output only adds this room's x/z position.
    if ( space == Space.World ) {
      pointA = LocalToWorldSpaceCorner(pointA);
      pointB = LocalToWorldSpaceCorner(pointB);
    }
  }

  /// <summary>
  /// Rebuilds geometry from the corners, using the snapped ends of a dragged wall while one is
  /// snapped. A crossing between walls marks the room invalid and leaves the previous meshes and
  /// bounds in place; otherwise walls, floor, ceiling and bounds are rebuilt. Fewer than three
  /// corners are first replaced by the default square.
  /// </summary>
  void GenerateRoom()
  {
    //add default corners
    if ( corners.Count < 3 ) {
      AddDefaultCorners();
    }

	if ( wallNormals == null || wallNormals.Length != corners.Count ) {
      wallNormals = new Vector3[corners.Count];
    }

    UGCLevel.UGCVector2[] tempCorners = corners.ToArray();

    //take into account if a temporary snap is of the currently selected wall
    if ( draggingWall && usingWallConnectionPositions ) {
      tempCorners[draggingCorner] = cornerConnectionPositions[0];
      tempCorners[NextCorner(draggingCorner)] = cornerConnectionPositions[1];
    }

    int numCorners = tempCorners.Length;

    //triangulate level, given each point as a number in ascending order as an input.array room mesh and rotate mesh to acount for its y being treated as the z
    if ( numCorners > 2 ) {
      int lastCorner = numCorners - 1;

      //test if any lines intersect with any other lines - the room is invalid if so
      bool wallIntersect = false;
      // Each wall is tested against the walls from two corners on, wrapping round; walls that
      // share a corner with it do not count, because the strict sign test ignores touching end
      // points.
      for ( int i = 0; i < numCorners && !wallIntersect; i++ ) {
        UGCLevel.UGCVector2 A = tempCorners[i];
        UGCLevel.UGCVector2 B = tempCorners[(i + 1) % numCorners];

        for ( int j = 0; j < lastCorner && !wallIntersect; j++ ) {
          UGCLevel.UGCVector2 C = tempCorners[(i + j + 2) % numCorners];
          UGCLevel.UGCVector2 D = tempCorners[(i + j + 3) % numCorners];

          wallIntersect = LineSegment2DIntersection(A, B, C, D);
        }
      }

      // The triangulator works in x/y, so corners go in as (x, y, 0) and the results are moved
      // back into x/z below.
      Vector3[] vertices = new Vector3[numCorners];
      for ( int i = 0; i < numCorners; i++ ) {
        vertices[i] = new Vector3(tempCorners[i].x, tempCorners[i].y, 0);
      }

      // Compute a boundary.
      List<Vector3> boundaryPoints = new List<Vector3>();

      var gen = new ShapeGenerator();
      boundaryPoints.AddRange(gen.CreateCircle(2f, 36));

      int[] indices;
      Vector3[] points;
      // The corner polygon is passed as both points and boundary, with no holes.
      Triangulate(vertices, null, vertices, out indices, out points);

      //fix points being set on the wrong axis, cancel out y in favour of z
      for ( int i = 0, l = points.Length; i < l; i++ ) {
        points[i].z = points[i].y;
        points[i].y = 0;
      }

      if ( !wallIntersect ) {
        UpdateWallMesh(tempCorners);
        UpdateFloorMesh(points, indices);
        UpdateCeilingMesh(points, indices);

        SetupBounds();
      }

      invalidWallIntersect = wallIntersect;
    }
  }

  /// <summary>
  /// Bounds span the corner values in x and z and run from roomInfo.yPosition up by wallHeight.
  /// </summary>
  public void SetupBounds()
  {
    float minX = corners[0].x, minY = corners[0].y;
    float maxX = corners[0].x, maxY = corners[0].y;

    for ( int i = 1; i < corners.Count; i++ ) {
      //bounding box for intersection checks against other rooms
      if ( corners[i].x < minX ){ 
        minX = corners[i].x;
      }
      else if ( corners[i].x > maxX ) {
        maxX = corners[i].x;
      }

      if ( corners[i].y < minY ) {
        minY = corners[i].y;
      }
      else if ( corners[i].y > maxY ) {
        maxY = corners[i].y;
      }
    }

    Vector3 size = new Vector3(maxX - minX, roomState.roomInfo.wallHeight, maxY - minY);

    bounds = new Bounds(new Vector3(minX + size.x * 0.5f, roomState.roomInfo.yPosition + size.y * 0.5f, minY + size.z * 0.5f), size);
  }

  //update selector prefabs
  void UpdateCornerSelectors()
  {
    //remove selectors
    for ( int i = 0; i < cornerSelectors.Count; i++ ) {
      if ( cornerSelectors[i] ) {
        Destroy(cornerSelectors[i].gameObject);
      }
    }
    cornerSelectors.Clear();

    for ( int i = 0; i < centerSelectors.Count; i++ ) {
      if ( centerSelectors[i] ) {
        Destroy(centerSelectors[i].gameObject);
      }
    }
    centerSelectors.Clear();

    //selectors are always added with the same x, z offset for the bounding box, with the size corresponding to the walls height
    int prevPrevIndex = NextCorner(draggingCorner);

    // Every selector is rebuilt from scratch. prevPrevIndex is the dragged wall's far end, so
    // while a wall is snapped the selectors at both its ends, and the walls touching them, use the
    // snapped positions and match the preview mesh.
    for ( int i = 0; i < corners.Count; i++ ) {
      UGCLevel.UGCVector2 coordCorner = corners[i];
      int nextCornerIndex = (i + 1) % corners.Count;
      UGCLevel.UGCVector2 nextCoordCorner = corners[nextCornerIndex];

      if ( draggingWall && usingWallConnectionPositions ) {
        if ( i == draggingCorner ) {
          coordCorner = cornerConnectionPositions[0];
        }
        else if ( i == prevPrevIndex ) {
          coordCorner = cornerConnectionPositions[1];
        }

        if ( nextCornerIndex == draggingCorner ) {
          nextCoordCorner = cornerConnectionPositions[0];
        }
        else if ( nextCornerIndex == prevPrevIndex ) {
          nextCoordCorner = cornerConnectionPositions[1];
        }
      }

      GameObject selectorObj = Instantiate<GameObject>(wallCornerSelectorPrefab);
      WallCornerSelector selector = selectorObj.GetComponent<WallCornerSelector>();

      // Corner selectors get boxes as tall as the wall, at the corner's position transformed by
      // this object.
      selector.SetBoxes(transform.TransformPoint(coordCorner.x, 0, coordCorner.y), roomState.roomInfo.wallHeight);

      if ( selected ) {
        selector.Show();
      }
      else {
        selector.Hide();
      }

      cornerSelectors.Add(selector);

      //wall center selector pos
      //hide/show this one depending on if a wall connection exists, lines it up if it does
      selectorObj = Instantiate<GameObject>(wallCenterSelectorPrefab);
      WallCenterSelector selector1 = selectorObj.GetComponent<WallCenterSelector>();
      selector1.isConnection = roomState.wallConnections[i].otherRoomWallIndex >= 0;

      Vector3 center;

      // Unlinked walls put their center selector at their own midpoint; linked walls use the
      // midpoint of the partner's wall, converted through world space into this room's local
      // space.
      if ( !selector1.isConnection ) {
        center = new Vector3((coordCorner.x + nextCoordCorner.x) * 0.5f, 0, (coordCorner.y + nextCoordCorner.y) * 0.5f);
      }
      else {
        LevelEditorRoom roomConnection = roomState.wallConnections[i].otherRoom;
        //wall center position based on other rooms wall connection
        UGCLevel.UGCVector2 otherRoomCoord1 = WorldToLocalSpaceCorner(
            roomConnection.WorldSpaceCorner(roomConnection.NextCorner(roomState.wallConnections[i].otherRoomWallIndex)));
        UGCLevel.UGCVector2 otherRoomCoord2 = WorldToLocalSpaceCorner(
            roomConnection.WorldSpaceCorner(roomState.wallConnections[i].otherRoomWallIndex));

        center = new Vector3((otherRoomCoord1.x + otherRoomCoord2.x) * 0.5f, 0, (otherRoomCoord1.y + otherRoomCoord2.y) * 0.5f);
      }

      float distSqr1 = UGCLevel.UGCVector2.SqrMagnitude(coordCorner - nextCoordCorner);

      // Shown only for a selected room and a wall longer than MinWallLengthForSplit.
      if ( selected && distSqr1 > MinWallLengthForSplitSqr ) {
        selector1.Show();
      }
      else {
        selector1.Hide();
      }

      var selectorDir = nextCoordCorner - coordCorner;

      // The selector receives its local 2D center, world center, wall height and the wall
      // direction in world space.
      selector1.SetBoxes(new UGCLevel.UGCVector2(center.x, center.z), transform.TransformPoint(center),
          roomState.roomInfo.wallHeight, transform.TransformDirection(new Vector3(selectorDir.x, 0, selectorDir.y)));

      centerSelectors.Add(selector1);
    }
  }

  /// <summary>
  /// Shows center selectors only for walls that are unlinked and whose two neighbours are unlinked
  /// too, the same walls a snap accepts; others are left as they are.
  /// </summary>
  public void ShowAllWallCenters(bool onlyValidForConnections)
  {
    //don't show center selectors for wall connections
    for ( int i = 0; i < centerSelectors.Count; i++ ) {
      if ( centerSelectors[i] && roomState.wallConnections[i].otherRoomWallIndex < 0 &&
          roomState.wallConnections[NextCorner(i)].otherRoomWallIndex < 0 &&
          roomState.wallConnections[PreviousCorner(i)].otherRoomWallIndex < 0 ) {
        centerSelectors[i].Show();
      }
    }
  }
  public void HideAllWallCenters()
  {
    for ( int i = 0; i < centerSelectors.Count; i++ ) {
      if ( centerSelectors[i] ) {
        centerSelectors[i].Hide();
      }
    }
  }

  /// <summary>
  /// Adds the material as a second material on floor and ceiling; with one submesh, Unity draws the
  /// extra material over that submesh again as an overlay. Materials are only reassigned when they
  /// differ, so no new array is made every frame.
  /// </summary>
  public void Highlight(Material highlightMaterial)
  {
    wallsHighlightRenderer.sharedMaterial = highlightMaterial;
    wallsHighlightRenderer.enabled = true;

    if ( floorRenderer.sharedMaterials.Length != 2 || floorRenderer.sharedMaterials[1] != highlightMaterial ) {
      floorRenderer.sharedMaterials = new Material[] { LevelEditor.GetMaterial(roomState.floorMaterial), highlightMaterial };
    }

    if ( ceilingRenderer.sharedMaterials.Length != 2 || ceilingRenderer.sharedMaterials[1] != highlightMaterial ) {
      ceilingRenderer.sharedMaterials = new Material[] { LevelEditor.GetMaterial(roomState.ceilingMaterial), highlightMaterial };
    }
  }

  public void RemoveHighlight()
  {
    wallsHighlightRenderer.enabled = false;

    if ( floorRenderer.sharedMaterials.Length > 1 ) {
      floorRenderer.sharedMaterials = new Material[] { LevelEditor.GetMaterial(roomState.floorMaterial) };
    }

    if ( ceilingRenderer.sharedMaterials.Length > 1 ) {
      ceilingRenderer.sharedMaterials = new Material[] { LevelEditor.GetMaterial(roomState.ceilingMaterial) };
    }
  }

  /// <summary>
  /// Same overlay as Highlight using the editor's invalid-room material, or the same removal as
  /// RemoveHighlight.
  /// </summary>
  public void InvalidHighlight(bool invalid)
  {
    Material invalidMaterial = LevelEditor.Instance.invalidRoomMaterial;

    if ( invalid ) {
      wallsHighlightRenderer.sharedMaterial = invalidMaterial;
      wallsHighlightRenderer.enabled = true;

      if ( floorRenderer.sharedMaterials.Length != 2 || floorRenderer.sharedMaterials[1] != invalidMaterial ) {
        floorRenderer.sharedMaterials = new Material[] { LevelEditor.GetMaterial(roomState.floorMaterial), invalidMaterial };
      }

      if ( ceilingRenderer.sharedMaterials.Length != 2 || ceilingRenderer.sharedMaterials[1] != invalidMaterial ) {
        ceilingRenderer.sharedMaterials = new Material[] { LevelEditor.GetMaterial(roomState.ceilingMaterial), invalidMaterial };
      }
    }
    else {
      wallsHighlightRenderer.enabled = false;

      if ( floorRenderer.sharedMaterials.Length > 1 ) {
        floorRenderer.sharedMaterials = new Material[] { LevelEditor.GetMaterial(roomState.floorMaterial) };
      }

      if ( ceilingRenderer.sharedMaterials.Length > 1 ) {
        ceilingRenderer.sharedMaterials = new Material[] { LevelEditor.GetMaterial(roomState.ceilingMaterial) };
      }
    }
  }

  /// <summary>
  /// Every wall face submesh, two per corner, gets the first wall material; the count has to match
  /// the submeshes UpdateWallMesh made.
  /// </summary>
  void ApplyRoomMaterials()
  {
    floorRenderer.sharedMaterial = LevelEditor.GetMaterial(roomState.floorMaterial);
    ceilingRenderer.sharedMaterial = LevelEditor.GetMaterial(roomState.ceilingMaterial);

    var numSubmeshes = corners.Count * 2;
    var mats = new Material[numSubmeshes];
    for ( int i = 0; i < numSubmeshes; i++ ) {
      mats[i] = LevelEditor.GetMaterial(roomState.wallMaterials[0]);
    }

    wallsRenderer.sharedMaterials = mats;
  }

  /// <summary>
  /// Runs the triangulator, renumbers its vertices and writes each triangle's vertex ids in reverse
  /// order. The output array is indexed by vertex Id, so Renumber must leave ids from 0 to count -
  /// 1.
  /// </summary>
  void Triangulate(Vector3[] points, Vector3[][] holes, Vector3[] boundaryPoints, out int[] indices, out Vector3[] vertices)
  {
    var r = new TriangulationGenerator();

    ITriangulatedMesh mesh;

    // Execute the Triangulation.
    mesh = r.Triangulate2DBase(points, boundaryPoints, holes);

    // Renumber the vertices (using the default ascending order method).
    mesh.Renumber();

    // By iterating the verticies from 0 -> n, we initialize the Unity vertex list and the Unity normal list).
    ICollection<IVertex> meshVertices = mesh.Vertices;
    vertices = new Vector3[meshVertices.Count];
    foreach ( var vertex in meshVertices ) {
      vertices[vertex.Id] = vertex.Position;
    }

    // Get the triangles and create the Unity index list.
    // REMEMBER: Here we are reversing the triangles so that the wall normal will point to the inside of the room.
    ICollection<Triangle> triangles = mesh.Triangles;
    indices = new int[triangles.Count * 3];
    int meshIndex = 0;
    foreach ( var triangle in triangles ) {
      indices[meshIndex] = triangle.GetVertexID(2);
      indices[meshIndex + 1] = triangle.GetVertexID(1);
      indices[meshIndex + 2] = triangle.GetVertexID(0);
      meshIndex += 3;
    }
  }

  /// <summary>
  /// Highlights and selects the wall without the checks DoUpdate makes; index must be a valid
  /// selector index.
  /// </summary>
  public void SelectWall(int index)
  {
    centerSelectors[index].Highlighted(true);
    wallCenterSelected = index;
  }

  public void DeselectWall()
  {
    if ( wallCenterSelected >= 0 ) {
      centerSelectors[wallCenterSelected].Highlighted(false);
      wallCenterSelected = -1;
    }
  }

  /// <summary>
  /// Door type of the selected wall, or 3 when nothing is selected or the wall is unlinked and
  /// IsConnectedToNothing returns false. For walls it reports true, the stored value carries the
  /// 200 offset, and adjustForConnected returns it with the offset removed, cast back to byte.
  /// </summary>
  public byte GetDoorTypeOfSelectedWall(bool adjustForConnected = true)
  {
    if ( wallCenterSelected >= 0 ) {
      var wall = roomState.wallConnections[wallCenterSelected];

      if ( wall.otherRoomWallIndex < 0 ) {
        if(!wall.IsConnectedToNothing()){
          return 3;
        }else if(!adjustForConnected){
          return wall.doorType;
        }else{
          return (byte)(wall.doorType - 200);
        }
      }

      return wall.doorType;
    }

    return 3;
  }

  /// <summary>
  /// Returns the stored connection object itself, so changes to it change the room state; null when
  /// nothing is selected.
  /// </summary>
  public UGCLevel.WallConnection GetSelectedWall()
  {
    if ( wallCenterSelected >= 0 ) {
      var wall = roomState.wallConnections[wallCenterSelected];
      return wall;
    }

    return null;
  }

  //assigns given door type to the selected wall in this room, where 1 is half step step, 2 is full step
  //@returns true if doortype changed
  public bool SetDoorTypeOnSelectedWall(byte doorType)
  {
    // For unlinked walls the type is stored with 200 added, so 1 to 3 become 201 to 203; for
    // linked walls the same value goes to the partner's matching entry so both sides agree.
    // Returns false when nothing is selected or the value is unchanged.
    if ( wallCenterSelected >= 0 ) {
      var wall = roomState.wallConnections[wallCenterSelected];

      if(wall.otherRoomWallIndex < 0){
        doorType += 200;
      }

      if ( wall.doorType != doorType ) {
        wall.doorType = doorType;

        if ( wall.otherRoomWallIndex >= 0 ) {
          wall.otherRoom.roomState.wallConnections[wall.otherRoomWallIndex].doorType = doorType;
        }

        return true;
      }
    }

    return false;
  }

  //@returns true if door prop type has changed
  public bool SetDoorPropOnSelectedWall(byte doorProp)
  {
    // Door props carry no offset and are mirrored to the linked wall the same way.
    if ( wallCenterSelected >= 0 ) {
      var wall = roomState.wallConnections[wallCenterSelected];

      if ( wall.doorProp != doorProp ) {
        wall.doorProp = doorProp;

        if ( wall.otherRoomWallIndex >= 0 ) {
          wall.otherRoom.roomState.wallConnections[wall.otherRoomWallIndex].doorProp = doorProp;
        }

        return true;
      }
    }

    return false;
  }

  /// <summary>
  /// Same as SetDoorPropOnSelectedWall for a given wall index, without a return value.
  /// </summary>
  public void SetDoorPropOnWall(int wallIndex, byte doorProp)
  {
    var wall = roomState.wallConnections[wallIndex];

    if ( wall.doorProp != doorProp ) {
      wall.doorProp = doorProp;

      if ( wall.otherRoomWallIndex >= 0 ) {
        wall.otherRoom.roomState.wallConnections[wall.otherRoomWallIndex].doorProp = doorProp;
      }
    }
  }

  /// <summary>
  /// The default room is a 10 by 10 square centered on the room origin, with one empty connection
  /// added per new corner.
  /// </summary>
  void AddDefaultCorners()
  {
    if ( corners.Count < 3 ) {
      corners.Clear();

      corners.Add(new UGCLevel.UGCVector2(-5, -5));
      corners.Add(new UGCLevel.UGCVector2(5, -5));
      corners.Add(new UGCLevel.UGCVector2(5, 5)); 
      corners.Add(new UGCLevel.UGCVector2(-5, 5));    

      roomState.wallConnections.Add(new UGCLevel.WallConnection());
      roomState.wallConnections.Add(new UGCLevel.WallConnection());
      roomState.wallConnections.Add(new UGCLevel.WallConnection());
      roomState.wallConnections.Add(new UGCLevel.WallConnection());
    }
  }

  public bool AreCornersTooClose()
  {
    return false;
  }

  //line intersection methods
  public static bool LineSegment2DIntersectionReturningPoint(Vector2 a, Vector2 b, Vector2 c, Vector2 d, ref float t, ref Vector2 intersectionPoint)
  {
    // c1 and c2 are signed areas of triangles a-b-d and a-b-c; opposite signs put c and d on
    // opposite sides of line a-b. c3 is the area of c-d-a and c3 + c2 - c1 that of c-d-b, so
    // opposite signs there put a and b on opposite sides of c-d, and t = c3 / (c3 - c4) locates
    // the crossing. Zero areas fail the strict tests, leaving t and intersectionPoint untouched.
    // Example: a (0,0), b (2,0), c (1,-1), d (1,1) give c1 2, c2 -2, c3 2, c4 -2, t 0.5 and point
    // (1,0).
    bool result = false;

    // The code is divided into the line segments, namely "a" to "b"
    // and "c" to "d", for the sake of simplicity.
    float c1 = (a.x - d.x) * (b.y - d.y) - (a.y - d.y) * (b.x - d.x);//checking TRIANGLE adb: clockwise or counterclockwise?
    float c2 = (a.x - c.x) * (b.y - c.y) - (a.y - c.y) * (b.x - c.x);

    if ( c1 * c2 < 0 ) {//checking TRIANGLE adc: clockwise or counterclockwise?
      float c3 = (c.x - a.x) * (d.y - a.y) - (c.y - a.y) * (d.x - a.x);
      float c4 = c3 + c2 - c1;

      if ( c3 * c4 < 0 ) {
        //calculating the intersection point along a to b
        t = c3 / (c3 - c4);
        intersectionPoint = a + t * (b - a);

        result = true;
      }
    }

    return result;
  }

  /// <summary>
  /// Same test as LineSegment2DIntersectionReturningPoint without working out the crossing point.
  /// </summary>
  public static bool LineSegment2DIntersection(Vector2 a, Vector2 b, Vector2 c, Vector2 d)
  {
    bool result = false;

    // The code is divided into the line segments, namely "a" to "b"
    // and "c" to "d", for the sake of simplicity.
    float c1 = (a.x - d.x) * (b.y - d.y) - (a.y - d.y) * (b.x - d.x);//checking TRIANGLE adb: clockwise or counterclockwise?
    float c2 = (a.x - c.x) * (b.y - c.y) - (a.y - c.y) * (b.x - c.x);

    if ( c1 * c2 < 0 ) {//checking TRIANGLE adc: clockwise or counterclockwise?
      float c3 = (c.x - a.x) * (d.y - a.y) - (c.y - a.y) * (d.x - a.x);
      float c4 = c3 + c2 - c1;

      result = c3 * c4 < 0;
    }

    return result;
  }


  /// <summary>
  /// UGCVector2 version of the same test, used by the room and wall checks.
  /// </summary>
  public static bool LineSegment2DIntersection(UGCLevel.UGCVector2 a, UGCLevel.UGCVector2 b, UGCLevel.UGCVector2 c, UGCLevel.UGCVector2 d)
  {
    bool result = false;

    // The code is divided into the line segments, namely "a" to "b"
    // and "c" to "d", for the sake of simplicity.
    float c1 = (a.x - d.x) * (b.y - d.y) - (a.y - d.y) * (b.x - d.x);//checking TRIANGLE adb: clockwise or counterclockwise?
    float c2 = (a.x - c.x) * (b.y - c.y) - (a.y - c.y) * (b.x - c.x);

    if ( c1 * c2 < 0 ) {//checking TRIANGLE adc: clockwise or counterclockwise?
      float c3 = (c.x - a.x) * (d.y - a.y) - (c.y - a.y) * (d.x - a.x);
      float c4 = c3 + c2 - c1;

      result = c3 * c4 < 0;
    }

    return result;
  }


  /// <summary>
  /// Clamps the projection to the segment, t being 0 at a and 1 at b. Example: a (0,0), b (4,0),
  /// point (1,3): the dot is 4 and the squared length 16, so t is 0.25 and the result (1,0). When a
  /// equals b the dot is 0, so a comes back with t 0.
  /// </summary>
  public static Vector2 ClosestPointOnLineSegment(Vector2 a, Vector2 b, Vector2 point, out float t)
  {
    Vector2 result = new Vector2();

    Vector2 aToB = b - a;

    // Project target onto the wall segment line, so we get how far along the wall the
    // perpendicular projection from the target would fall.
    t = Vector2.Dot(point - a, aToB);

    if ( t <= 0 ) { // "imaginary" target falls outside on the A side
      // If t <= 0.f, we know that our answer falls on point A, so we'll
      // use that.
      t = 0;
      result = a;
    }
    else {
      float segmentLengthSqr = Vector2.Dot(aToB, aToB);
      if ( t >= segmentLengthSqr ) { // "imaginary" point falls outside on the B side
        t = 1;
        result = b;
      }
      else { // Hooray! The point lies somewhere between A and B
        t = t / segmentLengthSqr;
        result = a + t * aToB;
      }
    }

    return result;
  }

  /// <summary>
  /// UGCVector2 version, used by ClosestPointOnWallWorldSpace.
  /// </summary>
  public static UGCLevel.UGCVector2 ClosestPointOnLineSegment(UGCLevel.UGCVector2 a, UGCLevel.UGCVector2 b, UGCLevel.UGCVector2 point, out float t)
  {
    UGCLevel.UGCVector2 result = new UGCLevel.UGCVector2();

    UGCLevel.UGCVector2 aToB = b - a;

    // Project target onto the wall segment line, so we get how far along the wall the
    // perpendicular projection from the target would fall.
    t = UGCLevel.UGCVector2.Dot(point - a, aToB);

    if ( t <= 0 ) { // "imaginary" target falls outside on the A side
      // If t <= 0.f, we know that our answer falls on point A, so we'll
      // use that.
      t = 0;
      result = a;
    }
    else {
      float segmentLengthSqr = UGCLevel.UGCVector2.Dot(aToB, aToB);
      if ( t >= segmentLengthSqr ) { // "imaginary" point falls outside on the B side
        t = 1;
        result = b;
      }
      else { // Hooray! The point lies somewhere between A and B
        t = t / segmentLengthSqr;
        result = a + t * aToB;
      }
    }

    return result;
  }

  //2d point inside a triangle check t0,t1,t2 line points for the triangle
  public static bool PointInTriangle2D(float x, float y, float t0X, float t0Y, float t1X, float t1Y, float t2X, float t2Y)
  {
    // The point is inside when it lies on the non-negative Cross2D side of all three edges taken
    // in order, so points on an edge count as inside and only one winding of the triangle passes.
    bool isInside = true;

    if ( Cross2D(x - t0X, y - t0Y, t1X - t0X, t1Y - t0Y) < 0 ||
        Cross2D(x - t1X, y - t1Y, t2X - t1X, t2Y - t1Y) < 0 ||
        Cross2D(x - t2X, y - t2Y, t0X - t2X, t0Y - t2Y) < 0 ) {
      isInside = false;
    }

    return isInside;
  }

  /// <summary>
  /// Same test over four edges in order, for a convex quad such as the box built in IntersectsBox.
  /// </summary>
  public static bool PointInBox2D(float x, float y, float t0X, float t0Y, float t1X, float t1Y, float t2X, float t2Y, float t3X, float t3Y)
  {
    bool isInside = true;

    if ( Cross2D(x - t0X, y - t0Y, t1X - t0X, t1Y - t0Y) < 0 ||
        Cross2D(x - t1X, y - t1Y, t2X - t1X, t2Y - t1Y) < 0 ||
        Cross2D(x - t2X, y - t2Y, t3X - t2X, t3Y - t2Y) < 0 ||
        Cross2D(x - t3X, y - t3Y, t0X - t3X, t0Y - t3Y) < 0 ) {
      isInside = false;
    }

    return isInside;
  }

  /// <summary>
  /// Returns uY*vX - uX*vY, the negative of the usual 2D cross product. Example: u (1,0) and v
  /// (0,1) give -1.
  /// </summary>
  public static float Cross2D(float uX, float uY, float vX, float vY)
  {
    return uY * vX - uX * vY;
  }
}
