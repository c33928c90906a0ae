/*
 * Runs the level editor scene. It keeps one serializable level model, ugcLevel, and builds scene
 * objects from it for rooms, platforms, logic zones, stairs, props, weapons and characters. Each
 * frame it turns mouse and key input into edits of that model. Most edits follow one pattern:
 * change the model's state lists, take an undo snapshot with RecordState, then call the matching
 * Recreate method, which destroys the scene objects, rebuilds them in model-list order and
 * reselects the old selection by id. Static fields carry the current file, the mode and the
 * auto-load values across scene loads. Levels are stored as LZ4-compressed files holding a version
 * byte, the level name, an extra data block and the level data, with an MD5 hash taken over the
 * two data blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using RTEditor;
using UnityEngine;

/// <summary>
/// One editor component per scene. OnEnable stores it in the static Instance, and static helpers
/// such as SetMode reach the scene data through that field.
/// </summary>
public class LevelEditor : MonoBehaviour {
	/// <summary>
	/// Iso is the orthographic isometric view. Free enables the gizmo editor camera and switches
	/// the iso camera to perspective; ChangeCamMode applies the switch.
	/// </summary>
	public enum CamMode {
		Iso,
		Free
	}

	/// <summary>
	/// Picks which branch of Update handles input. Rooms, Platforms, Logic and Stairs also read
	/// CurrentSubMode. For the other modes SetMode keeps whatever sub mode was already set.
	/// </summary>
	public enum EditMode {
		Rooms,
		Props,
		Characters,
		Logic,
		Platforms,
		Stairs
	}

	/// <summary>
	/// Set to Uploading before an asynchronous upload or update call, then set to success or
	/// failure by UploadLevelResult. It is set to UploadFailed at once when Steam is not
	/// initialized.
	/// </summary>
	public enum UploadStatus {
		NotUploading,
		Uploading,
		UploadFailed,
		UploadSuccess
	}

	/// <summary>
	/// ChangeLevelName sets this to Checking, and LevelCheckResult sets it to Unique or NotUnique
	/// when the Steam query returns.
	/// </summary>
	public enum NameCheckResult {
		Checking,
		Unique,
		NotUnique
	}

	/// <summary>
	/// Written as the first byte of every saved file. LoadUGCLevelFromFile accepts versions 1, 2
	/// and 3 and refuses any other value.
	/// </summary>
	public const byte CurrentVersion = 3;

	public IsoCamera isoCamera;

	public RTEditor.EditorObjectSelection editorObjectSelection;
	public EditorCamera gizmosEditorCamera;
	public RotationGizmo rotationGizmo;
	public TranslationGizmo translationGizmo;
	public CamMode camMode;
	/// <summary>
	/// Static, so it keeps its value when the scene is loaded again. OnEnable calls SetMode( Rooms,
	/// EditRooms ), but SetMode only acts when that differs from the stored mode.
	/// </summary>
	public static EditMode CurrentMainMode = EditMode.Rooms;

	/// <summary>
	/// Path of the temporary level file that PlayTemp hands to the play scene.
	/// </summary>
	public static string LevelFileToPlay = string.Empty;
	/// <summary>
	/// Simple name to restore after a play test. OnEnable reads it and then sets it to null.
	/// </summary>
	public static string AutoSetLevelSimpleName = string.Empty;
	/// <summary>
	/// File to load on the next OnEnable. When it is empty, a new level is created instead.
	/// OnEnable sets it to null after use.
	/// </summary>
	public static string AutoLoadFile = string.Empty;

	public static string LoadingLevelName = string.Empty;
	/// <summary>
	/// Set to true by PlayTemp before the play scene is loaded.
	/// </summary>
	public static bool TestingLevel = false;
	public static bool TestingWithCheats = false;

	public static SubMode CurrentSubMode = SubMode.EditRooms;
	/// <summary>
	/// Cleared only after a successful save or load. Renaming the level sets it again.
	/// </summary>
	public static bool UnsavedChanges = false;

	/// <summary>
	/// Null outside the editor scene. GetRoomByID and GetMaterial use that to fall back to
	/// LevelEditorPlay.
	/// </summary>
	public static LevelEditor Instance;

	/// <summary>
	/// The model every Recreate method rebuilds from. The file format, the hash and the undo
	/// snapshots all come from this object.
	/// </summary>
	public UGCLevel ugcLevel;

	public GameObject[] factionIDPlatforms;
	public GameObject factionIDPlatformPlayer;

	/// <summary>
	/// At most one selected object per kind. After a rebuild, the Recreate methods point these
	/// fields at the new object that has the same id.
	/// </summary>
	public LevelEditorRoom selectedRoom;

	public LevelEditorPlatform selectedPlatform;
	public LevelEditorStairs selectedStairs;
	public LevelEditorPlatform selectedZone;
	public LevelEditorCharacter selectedCharacter;
	public LevelEditorProp selectedProp;
	public LevelEditorWeapon selectedWeapon;

	/// <summary>
	/// True while a line is being dragged from the selected zone to pick an enemy. Escape, any left
	/// click and SetMode clear it.
	/// </summary>
	public bool connectingLogic = false;

	public Material highlightRoomMaterial;
	public Material invalidRoomMaterial;
	public Material highlightPlatformMaterial;
	public Material highlightStairsMaterial;
	public Material highlightZoneMaterial;
	public Material zoneMaterial;
	public Material zoneEndZoneMaterial;

	/// <summary>
	/// Indexed by faction minus one for factions 1 to 6. Faction 7 uses factionPlayer instead, in
	/// RecreateCharacters.
	/// </summary>
	public GameObject[] factionObjects;
	public GameObject factionPlayer;

	/// <summary>
	/// Instantiated once per character while linking a zone. The instance needs a SphereCollider
	/// and a Renderer.
	/// </summary>
	public GameObject enemySelector;
	public Material enemySelectorSelectedMaterial;
	public Material enemySelectorUnselectedMaterial;
	/// <summary>
	/// One collider per proxy character, in the same order as proxyCharacters. It is null when no
	/// link is being made.
	/// </summary>
	private SphereCollider[] enemySelectors;

	public LevelEditorPaintMaterials paintMaterials;
	public LevelEditorWeapons weapons;
	public LevelEditorProps props;
	public LevelEditorCharacters characters;
	public LevelEditorDoors doors;
	public LevelEditorMusic music;

	/// <summary>
	/// Instantiated in place of a placed object whose prefab cannot be found; that path isn't shown
	/// in this file.
	/// </summary>
	public GameObject missingObjectPrefab;
	/// <summary>
	/// Handed to every room, platform and zone object during rebuilds so they can spawn their
	/// corner and wall-center handles.
	/// </summary>
	public GameObject wallCornerSelectorPrefab;
	public GameObject wallCenterSelectorPrefab;

	/// <summary>
	/// Preview box for drag placement. Its Set result decides whether releasing the mouse adds the
	/// shape or shows a warning.
	/// </summary>
	public LevelEditorRoomPlacer roomPlacer;
	/// <summary>
	/// Anchor corner of the current drag. Rooms, platforms and zones each keep their own anchor.
	/// </summary>
	private Vector3 startAddRoomPosition;
	private Vector3 startAddPlatformPosition;
	private Vector3 startAddZonePosition;

	public AudioSource musicSource;

	/// <summary>
	/// The LevelEditorUI cursor-change counter as seen in the last LateUpdate. It is used to tell
	/// whether anyone changed the cursor during the frame.
	/// </summary>
	private int cursorChangedCount;

	/// <summary>
	/// Kept index-parallel to ugcLevel.roomStates. DeleteRoom removes the same index from both
	/// lists.
	/// </summary>
	public List<LevelEditorRoom> rooms = new List<LevelEditorRoom>();
	public List<LevelEditorPlatform> platforms = new List<LevelEditorPlatform>();
	public List<LevelEditorStairs> stairs = new List<LevelEditorStairs>();
	/// <summary>
	/// Proxy objects built by RecreateObjects and RecreateCharacters in model-list order.
	/// RecordState copies their transforms back into the model by index.
	/// </summary>
	public List<GameObject> proxyProps = new List<GameObject>();
	public List<GameObject> proxyWeapons = new List<GameObject>();
	public List<GameObject> proxyCharacters = new List<GameObject>();
	/// <summary>
	/// Player spawn proxies are never rebuilt here. RecreateCharacters only moves them to the
	/// matching ugcLevel.playerSpawns entry by index.
	/// </summary>
	public List<GameObject> proxyPlayers = new List<GameObject>();
	public List<GameObject> proxyDoors = new List<GameObject>();
	/// <summary>
	/// Logic zones reuse the platform component, with zoneState set in place of platformState.
	/// </summary>
	public List<LevelEditorPlatform> zones = new List<LevelEditorPlatform>();

	/// <summary>
	/// Index into music.clips of the clip last started by PlayMusic. It is -1 after StopMusic and
	/// at start.
	/// </summary>
	private int currentMusicIndex = -1;
	/// <summary>
	/// 65535 means no pending snap. A newly placed prop or weapon stores its id here, so that
	/// RecreateObjects snaps it with the translation gizmo once and then resets the value.
	/// </summary>
	private ushort snapPropId = 65535;
	private ushort snapWeaponId = 65535;

	/// <summary>
	/// Size used for preview textures. Downloaded previews are scaled to this before being saved as
	/// JPG.
	/// </summary>
	public const int PreviewImageWidth = 640;
	public const int PreviewImageHeight = 360;

	/// <summary>
	/// Written in the temp files directory by SaveTemp and loaded back by PlayTemp and by the next
	/// OnEnable.
	/// </summary>
	public const string TempLevelFile = "_TempLevel.tmp.lev";

	public EntityManager entityManager;

	/// <summary>
	/// Entry point whenever the editor scene becomes active. It sets up the singletons, loads or
	/// creates a level, rebuilds the scene objects and resets the camera and the mode.
	/// </summary>
	private void OnEnable() {
		Instance = this;
		LevelEditorUI.Instance = GetComponent<LevelEditorUI>();

		// The file list must be current before LoadLevel, because LoadLevel matches the file
		// against CreatedLevelFiles to set the current file and simple name.
		FindAllLevelFiles();
		// Assumed unsaved until LoadLevel succeeds or the hash check below shows the file matches.
		UnsavedChanges = true;

		if( !string.IsNullOrEmpty( AutoLoadFile ) ) {
			LoadLevel( AutoLoadFile );
		} else { // Create new level
			CreateNewLevel();
		}
		// Restores the real level identity after loading the temp copy of a play test. For
		// example, PlayTemp sets AutoLoadFile to the temp path and AutoSetLevelSimpleName to
		// "Bar", so the current file becomes Bar.lev under the created-level folder for "Bar". The
		// step is skipped when the name is empty, ends in .lev or equals the loaded file.
		if( AutoLoadFile != AutoSetLevelSimpleName && !string.IsNullOrEmpty( AutoSetLevelSimpleName ) && !AutoSetLevelSimpleName.EndsWith(".lev") ) {
			CurrentLevelSimpleName = AutoSetLevelSimpleName;
			CurrentLevelFile = Path.Combine( SaveManager.LocalCreatedLevelSubDirectory( AutoSetLevelSimpleName ), AutoSetLevelSimpleName + ".lev" );
			if( File.Exists( CurrentLevelFile ) ) {
				// The temp copy was just loaded, so comparing its hash and name against the saved
				// file shows whether the play test began with unsaved edits.
				UnsavedChanges = !IsLevelSavedAsCurrent();
			}
		}
		// Cleared so that a later enable without a new request starts a fresh level.
		AutoLoadFile = null;
		AutoSetLevelSimpleName = null;

		gizmosEditorCamera.Background.IsVisible = false;
		// Zones are not rebuilt here; loading and creating a level both set ugcLevel.changed, and
		// Update then rebuilds everything, zones included.
		RecreateRooms( true );
		RecreatePlatforms();
		RecreateStairs();
		RecreateObjects();
		RecreateCharacters();
		LevelEditorUI.Instance.UpdateLevelInfo();
		RecordState();
		// ChangeCamMode does nothing when the mode is unchanged, so camMode is set to Free first
		// to force the iso setup to run.
		camMode = CamMode.Free;
		ChangeCamMode( CamMode.Iso );
		SetMode( EditMode.Rooms, SubMode.EditRooms );
	}

	/// <summary>
	/// Runs after OnEnable. Object selection is enabled only for Props, Characters and Stairs,
	/// since the other modes pick objects with their own raycasts in Update.
	/// </summary>
	private void Start() {
		editorObjectSelection.enabled = CurrentMainMode != EditMode.Rooms && CurrentMainMode != EditMode.Platforms && CurrentMainMode != EditMode.Logic;
		LevelEditorUI.Instance.ModeChanged();
		LevelEditorUI.Instance.UpdateLevelSettingsOptions();

		if( SteamManager.Initialized ) {
			// Starts an asynchronous query for this user's created levels.
			JALVIRIOSteamUGC.GetCreatedLevels();
		}
	}

	/// <summary>
	/// Replaces the model with a blank level. It holds one 10 by 15 room and one end zone at its
	/// far side, and gets a random simple name.
	/// </summary>
	public void CreateNewLevel() {
		// The old preview texture is destroyed explicitly so it does not outlive the model it
		// belonged to.
		if( ugcLevel != null && ugcLevel.previewImage ) {
			DestroyImmediate( ugcLevel.previewImage );
		}
		// Random.Range with int arguments excludes the upper bound, so the suffix runs from 0 to
		// 999.
		CurrentLevelSimpleName = "NewLevel" + UnityEngine.Random.Range( 0, 1000 );
		ugcLevel = new UGCLevel();
		// Rebuilding with the empty model destroys the previous level's room objects before the
		// default room is added.
		RecreateRooms( true );
		ugcLevel.levelName = "Unnamed Level";
		LevelEditorUI.Instance.levelName.text = ugcLevel.levelName;

		// The default room spans x -5 to 5 and z -5 to 10 on the floor, with walls 4 high.
		AddRoom( new Vector3( -5f, 0f, -5f ), new Vector3( 5f, 0f, 10f ), 4f, true );

		// The zone spans x -2 to 2 and z 8 to 10, inside the far end of the default room.
		AddZone( new Vector3( -2f, 0f, 8f ), new Vector3(2f, 4f, 10f), 4f, true );
		// Zone 0 is the zone just added. It is made the end zone and does not start combat.
		ugcLevel.zoneStates[ 0 ].StartCombat = false;
		ugcLevel.zoneStates[ 0 ].EndZone = true;

		// Makes the next Update rebuild every kind of scene object from the new model.
		ugcLevel.changed = true;

		// Up to ten new random names are tried against local files. After ten tries the last name
		// is kept even if it is taken.
		int tries = 10;

		while( !IsUniqueLevelSaveName( CurrentLevelSimpleName ) ) {
			--tries;
			CurrentLevelSimpleName = "NewLevel" + UnityEngine.Random.Range( 0, 1000 );
			if( tries == 0 ) {
				break;
			}
		}
		if( SteamManager.Initialized ) {
			JALVIRIOSteamUGC.IsLevelNameAvailable( ugcLevel.levelName, LevelCheckResult );
		}
	}

	/// <summary>
	/// True only when the file on disk has the same data hash and the same level name as the model.
	/// The name is checked separately because the hash covers only the data blocks. Any empty path,
	/// hash or name gives false.
	/// </summary>
	public bool IsLevelSavedAsCurrent() {
		bool result = false;
		if( !string.IsNullOrEmpty( CurrentLevelFile ) && !string.IsNullOrEmpty( ugcLevel.md5Hash ) && !string.IsNullOrEmpty( ugcLevel.levelName ) ) {
			string savedLevelName;
			string hash = GetHashFromFile( CurrentLevelFile, out savedLevelName );
			if( ugcLevel.md5Hash == hash && ugcLevel.levelName == savedLevelName ) {
				result = true;
			}
		}
		return result;
	}

	/// <summary>
	/// Quick save to the file set by SaveLevel or LoadLevel; F5 calls this. Without a file it only
	/// warns.
	/// </summary>
	public void SaveCurrentLevel() {
		if( !string.IsNullOrEmpty( CurrentLevelFile ) ) {
			if( SaveUGCLevelToFile(ugcLevel, CurrentLevelFile ) ) {
				UnsavedChanges = false;
			}
		} else {
			Debug.Log("Attempted quick save without a saved level");
			LevelEditorUI.WarningText("You must save the level manually before quick saving");
		}
	}

	/// <summary>
	/// Saves under a simple name. The file goes to SaveManager's created-level subfolder for that
	/// name, with .lev appended when missing. The preview image is carried over to the new name.
	/// </summary>
	public void SaveLevel( string levelSaveName ) {
		// The preview path is derived from CurrentLevelSimpleName, so the old path must be
		// captured before the name changes.
		string oldPreviewImagePath = GetCurrentPreviewImagePath();
		CurrentLevelSimpleName = levelSaveName;

		if( !levelSaveName.EndsWith(".lev") ) {
			levelSaveName += ".lev";
		}

		// For "Bar" this gives Bar.lev inside LocalCreatedLevelSubDirectory("Bar").
		levelSaveName = Path.Combine( SaveManager.LocalCreatedLevelSubDirectory( CurrentLevelSimpleName ), levelSaveName );

		// The current file is switched even if the write below fails. Only UnsavedChanges depends
		// on the result.
		CurrentLevelFile = levelSaveName;
		bool saved = SaveUGCLevelToFile( ugcLevel, levelSaveName );

		// When the name changed and an old preview exists, it is copied to the new preview path
		// and reloaded as the model's texture.
		if( File.Exists(oldPreviewImagePath) && oldPreviewImagePath != GetCurrentPreviewImagePath() ) {
			if( ugcLevel.previewImage ) {
				DestroyImmediate( ugcLevel.previewImage );
			}
			File.Copy( oldPreviewImagePath, GetCurrentPreviewImagePath() );
			ugcLevel.previewImage = new Texture2D( PreviewImageWidth, PreviewImageHeight );
			ugcLevel.previewImage.LoadImage(File.ReadAllBytes( GetCurrentPreviewImagePath() ) );
		}

		// Refreshed so the new file appears in CreatedLevelFiles and in the name-uniqueness
		// checks.
		FindAllLevelFiles();

		if( saved ) {
			UnsavedChanges = false;
		}
	}

	/// <summary>
	/// Index into CreatedLevelFiles, as listed by FindAllLevelFiles.
	/// </summary>
	public void LoadLevel( int index ) {
		LoadLevel( CreatedLevelFiles[ index ] );
	}

	/// <summary>
	/// Loads a level file into the existing model object, then sets up its preview texture, an undo
	/// snapshot and the saved flag.
	/// </summary>
	public void LoadLevel( string file ) {
		if( ugcLevel.previewImage ) {
			DestroyImmediate( ugcLevel.previewImage );
		}
		// When the file is not in the created list, for example the temp play-test file, the
		// current file and simple name keep their previous values.
		for( int i = 0; i < CreatedLevelFiles.Length; ++i ) {
			if( CreatedLevelFiles[ i ] == file ) {
				CurrentLevelFile = file;
				CurrentLevelSimpleName = CreatedLevelSimpleNames[ i ];
				break;
			}
		}
		// The loader fills the same UGCLevel instance and sets its changed flag, so the next
		// Update rebuilds the scene.
		if( LoadUGCLevelFromFile( file, ref ugcLevel ) ) {
			LevelEditorUI.Instance.UpdateLevelInfo();
			if(SteamManager.Initialized){
				JALVIRIOSteamUGC.IsLevelNameAvailable( ugcLevel.levelName, LevelCheckResult );
			}

			// for temp files that come from steam level downloads:
			string tempPreview = Path.Combine( SaveManager.LocalCreatedLevelPreviewsDirectory(), CurrentLevelSimpleName + ".png.tmp" );

			// A pending .png.tmp preview wins over the local JPG. It is loaded at screen size,
			// scaled to 640 by 360, written as a quality-78 JPG to the local preview path, and the
			// temp file is then deleted.
			string localPreview = GetCurrentPreviewImagePath();
			if(File.Exists( tempPreview )) {
				ugcLevel.previewImage = new Texture2D( Screen.width, Screen.height );
				// HideAndDontSave keeps the texture out of the scene hierarchy and out of scene
				// unloading; it is destroyed explicitly on the next load or new level.
				ugcLevel.previewImage.hideFlags = HideFlags.HideAndDontSave;
				ugcLevel.previewImage.LoadImage( File.ReadAllBytes( tempPreview ) );
				TextureScale.Bilinear( ugcLevel.previewImage, PreviewImageWidth, PreviewImageHeight );
				File.WriteAllBytes( localPreview, ugcLevel.previewImage.EncodeToJPG( 78 ) );

				File.Delete( tempPreview );
			}
			else if( File.Exists( localPreview ) ) {
				ugcLevel.previewImage = new Texture2D( PreviewImageWidth, PreviewImageHeight );
				ugcLevel.previewImage.hideFlags = HideFlags.HideAndDontSave;
				ugcLevel.previewImage.LoadImage( File.ReadAllBytes( localPreview ) );
			}
			// First undo snapshot of the loaded level.
			ugcLevel.RecordState();

			UnsavedChanges = false;
		} else {
			Debug.LogError("Could not load level: " + file );
			LevelEditorUI.ErrorText("Failed to load level. Check for game updates" );
		}

	}

	/// <summary>
	/// Uploads the current file and preview through JALVIRIOSteamUGC. The result arrives later in
	/// UploadLevelResult. The level should already be saved, since CurrentLevelFile is passed as
	/// is.
	/// </summary>
	public void UploadLevel() {
		if( SteamManager.Initialized ) {
			CurrentUploadStatus = UploadStatus.Uploading;

			JALVIRIOSteamUGC.UploadLevel( ugcLevel, CurrentLevelFile, GetCurrentPreviewImagePath(),
				UploadLevelResult );
		} else {
			CurrentUploadStatus = UploadStatus.UploadFailed;
		}
	}

	/// <summary>
	/// Same as UploadLevel, but for an existing published item given by fileId. When setPreview is
	/// false, null is passed in place of the preview path.
	/// </summary>
	public void UpdateLevel( ulong fileId, bool setPreview, string changeInfo ) {
		if( SteamManager.Initialized ) {
			CurrentUploadStatus = UploadStatus.Uploading;

			JALVIRIOSteamUGC.UpdateLevel( ugcLevel, fileId, changeInfo, CurrentLevelFile, setPreview ? GetCurrentPreviewImagePath() : null,
				UploadLevelResult );
		}
		else {
			CurrentUploadStatus = UploadStatus.UploadFailed;
		}
	}

	/// <summary>
	/// Callback for both uploads and updates. On success it builds the workshop link from the
	/// published file id, opens it, shows the uploaded panel and records the level hash in
	/// UploadedLevels.
	/// </summary>
	public void UploadLevelResult( JALVIRIOSteamUGC.UGCUploadLevelData data, bool success ) {
		if( success ) {
			CurrentUploadStatus = UploadStatus.UploadSuccess;
			LevelEditorUI.InfoText("Level Uploaded Sucessfully");
			LastWorkshopLink = "steam://url/CommunityFilePage/" + data.publishedFileId.ToString();

			// Open page for level in steam workshop
			GameManager.OpenURL( LastWorkshopLink );

			LevelEditorUI.Instance.ShowUploadedPanel();
			UploadedLevels.Add( ugcLevel.md5Hash );
		}
		else {
			CurrentUploadStatus = UploadStatus.UploadFailed;
			LevelEditorUI.ErrorText("Failed to upload level: " + data.result );
			LevelEditorUI.Instance.ShowUploadedFailedPanel();
		}

	}

	/// <summary>
	/// For the simple name "Bar" this gives Bar.jpg in the created-level previews folder.
	/// </summary>
	public string GetCurrentPreviewImagePath() {
		return Path.Combine(SaveManager.LocalCreatedLevelPreviewsDirectory(), CurrentLevelSimpleName + ".jpg" );
	}

	public bool DoesCurrentPreviewImageExist() {
		bool result = false;

		string filePath = GetCurrentPreviewImagePath();
		if( File.Exists( filePath ) ) {
			result = true;
		}

		return result;
	}

	/// <summary>
	/// A level counts as completed when its hash appears in SuccessfulLevelPlays. Any content edit
	/// changes the hash, so an edited level no longer matches. The list is searched from its newest
	/// end.
	/// </summary>
	public static bool HasLevelBeenCompleted( UGCLevel level ) {
		bool completed = false;

		for( int i = SuccessfulLevelPlays.Count - 1; i >= 0; --i ) {
			if( SuccessfulLevelPlays[ i ] == level.md5Hash ) {
				completed = true;
				break;
			}
		}

		return completed;
	}

	/// <summary>
	/// Per-frame driver. It updates the camera, handles global shortcuts, rebuilds everything when
	/// the model is flagged as changed, works out a snapped cursor point, and then handles input
	/// for the current edit mode.
	/// </summary>
	private void Update() {
		isoCamera.DoUpdate( camMode );

		// Nothing runs until a model exists.
		if( ugcLevel != null ) {
			// F5 to save (if can)
			if( !LevelEditorUI.Instance.IsUIFocused() && Input.GetKeyDown(KeyCode.F5) ) {
				SaveCurrentLevel();
			}

			// A full rebuild on the changed flag. Loading, creating a level and the context-menu
			// test helper set this flag.
			if( ugcLevel.changed ) {
				RecreateRooms( true );
				RecreatePlatforms();
				RecreateZones();
				RecreateStairs();
				RecreateObjects();
				RecreateCharacters();
				LevelEditorUI.Instance.UpdateLevelSettingsOptions();
				
				ugcLevel.changed = false;
			}

			// Shortcuts are ignored while a UI field has focus.
			if( !LevelEditorUI.Instance.IsUIFocused() ) {
				// Undo and redo with ctrl/cmd + z/y (also shift when in the editor)
				if( !Application.isEditor ) {
					if( Input.GetKeyDown(KeyCode.Z) && IsAnyCtrlOrCommandKeyPressed() ) {
						UGCLevel.BackOneState( ugcLevel );
					}
					else if( Input.GetKeyDown(KeyCode.Y) && IsAnyCtrlOrCommandKeyPressed() ) {
						UGCLevel.ForwardOneState( ugcLevel );
					}
				}
				else if( Input.GetKeyDown(KeyCode.Z) && IsAnyCtrlOrCommandKeyPressed() && IsAnyShiftKeyPressed() ) {
					UGCLevel.BackOneState( ugcLevel );
				}
				else if( Input.GetKeyDown(KeyCode.Y) && IsAnyCtrlOrCommandKeyPressed() && IsAnyShiftKeyPressed() ) {
					UGCLevel.ForwardOneState( ugcLevel );
				}

				// Switching cameras
				if( Input.GetKeyDown(KeyCode.V) ) {
					// V toggles between the two camera modes.
					ChangeCamMode( camMode == CamMode.Free ? CamMode.Iso : CamMode.Free );
				}
				
				// Play your level
				if( IsAnyCtrlOrCommandKeyPressed() && Input.GetKeyDown( KeyCode.P)) {
					LevelEditorUI.Instance.ButtonPlay();
				}
			}
			
			// snapCursorMouse is the world point under the mouse. It is snapped to the grid
			// whenever the grid is shown, and it is used as the drag corner when adding shapes.
			RaycastHit cursorHit;

			Vector3 snapCursorMouse;
			// Hits only static geometry layers, so props and characters do not catch the cursor.
			if( Physics.Raycast(isoCamera.isoCamera.ScreenPointToRay(Input.mousePosition), out cursorHit, float.PositiveInfinity, LayerManager.StaticDefaultMask | LayerManager.StaticDefaultNoParticlesMask ) ) {
				snapCursorMouse = LevelEditorGrid.ShowGrid ? LevelEditorGrid.SnapToGrid(cursorHit.point) : cursorHit.point;
			}
			else {
				// With no geometry under the cursor, the point comes from the iso camera's floor
				// position at the mouse's viewport coordinates.
				snapCursorMouse = IsoCamera.Current.WorldMouse( IsoCamera.Current.GetFloorPositionAtViewport( Input.mousePosition.x / Screen.width, Input.mousePosition.y / Screen.height ) );
				snapCursorMouse = LevelEditorGrid.ShowGrid ? LevelEditorGrid.SnapToGrid(snapCursorMouse) : snapCursorMouse;
			}
			
			// Rooms mode: hovering and selecting rooms, editing the selected room, drag-adding
			// rooms, door choice and painting.
			if( CurrentMainMode == EditMode.Rooms ) {
				if( CurrentSubMode == SubMode.EditRooms || CurrentSubMode == SubMode.PaintRooms ) {
					// With nothing selected, the room under the cursor is highlighted, and a click
					// selects it.
					if( !selectedRoom ) {
						int roomCount = rooms.Count;

						// Keeps the nearest room hit by the cursor ray. Every other room has its
						// highlight removed.
						float lowestDistanceToCamera = float.PositiveInfinity;
						int lowestIndex = -1;
						for( int i = 0; i < roomCount; ++i ) {
							float distance;
							if( !LevelEditorUI.MouseObscured && isoCamera.RaycastCursorToRoom( rooms[ i ], out distance ) ) {
								// If very close to another room and this room is smaller, then set it as the lowest distance
								bool overrideToSmaller = false;
								// Near-ties go to the smaller room. For hits at 10.00 and 10.05,
								// the difference of 0.05 is under 0.1, so the room with the
								// smaller bounds extents wins even though it is farther away.
								float deltaDistance = Mathf.Abs( distance - lowestDistanceToCamera );
								if( lowestIndex >= 0 && deltaDistance < 0.1f ) {
									if( rooms[ i ].bounds.extents.sqrMagnitude < rooms[ lowestIndex ].bounds.extents.sqrMagnitude ) {
										overrideToSmaller = true;
									}
								}
							
								if( overrideToSmaller || distance < lowestDistanceToCamera ) {
									if( lowestIndex >= 0 ) {
										rooms[ lowestIndex ].RemoveHighlight();
									}

									lowestDistanceToCamera = distance;
									lowestIndex = i;
								}
								else {
									rooms[ i ].RemoveHighlight();
								}
							}
							else {
								rooms[ i ].RemoveHighlight();
							}
						}

						// lowestIndex stays -1 when no room was hit or the mouse is over UI.
						if( lowestIndex >= 0 ) {

							if( Input.GetMouseButtonDown(0) ) {
								selectedRoom = rooms[ lowestIndex ];
								selectedRoom.Selected = true;
								selectedRoom.RemoveHighlight();
								// Entering selection in paint sub mode switches the selector
								// window to the paint materials.
								if( CurrentSubMode == SubMode.PaintRooms ) {
									Instance.ShowPaintOptions();
								}
								LevelEditorUI.Instance.ChangedPaintOption();
								LevelEditorUI.Instance.UpdateRoomProperties();
							}
							else {
								rooms[ lowestIndex ].Highlight( highlightRoomMaterial );
							}
						}
					}
					else {
						// Escape works in two steps. The first press drops a selected wall, and a
						// second press deselects the room.
						if( !LevelEditorUI.Instance.IsUIFocused() && !LevelEditorUI.MouseObscured ) {
							if( Input.GetKeyDown( KeyCode.Escape ) ) {
								if( selectedRoom.HasSelectedWall() ) {
									selectedRoom.DeselectWall();
								}
								else {
									selectedRoom.Selected = false;
									selectedRoom = null;
								}
							}
							else if( Input.GetKeyDown( KeyCode.Delete ) || Input.GetKeyDown( KeyCode.Backspace ) ) {
								// Deletes the room, its model state and its connections, then
								// rebuilds.
								DeleteRoom( selectedRoom );
							}
						}
						if( !LevelEditorUI.MouseObscured && selectedRoom ) {

							// The selected room handles its own corner and wall dragging.
							selectedRoom.DoUpdate();

							// While a wall is dragged, the wall centers of all other rooms are
							// shown so a connection target can be seen; they are hidden again
							// otherwise.
							if( selectedRoom.draggingWall ) {
								int count = rooms.Count;
								for( int i = 0; i < count; ++i ) {
									if( selectedRoom != rooms[ i ] ) {
										rooms[ i ].ShowAllWallCenters( true );
									}
								}
							}
							else {
								int count = rooms.Count;
								for( int i = 0; i < count; ++i ) {
									if( selectedRoom != rooms[ i ] ) {
										rooms[ i ].HideAllWallCenters();
									}
								}
							}
						}

					}
				}

				// Sub-mode actions for rooms, run after the selection handling above.
				switch( CurrentSubMode ) {
					case SubMode.AddRooms: {
						if( !LevelEditorUI.MouseObscured ) {
							// The mouse is not held. On the release frame the dragged box is
							// checked and added as a room 4 high. On other frames the anchor
							// follows the cursor, so the preview has zero size.
							if( !Input.GetMouseButton(0) ) {
								if( Input.GetMouseButtonUp(0) ) {
									// Set returns false for a box that overlaps another room. The
									// room is then refused and a warning shown.
									if( Instance.roomPlacer.Set( startAddRoomPosition, snapCursorMouse, true ) ) {
										AddRoom( Instance.roomPlacer.min, Instance.roomPlacer.max, 4f );
									}
									else {
										LevelEditorUI.WarningText("Can't place room intersecting another" );
									}
								}
								else {
									startAddRoomPosition = snapCursorMouse;
									Instance.roomPlacer.Set( startAddRoomPosition, snapCursorMouse, false );
								}
							}
							else {
								// The press frame fixes the anchor. While the button stays held,
								// the preview stretches from the anchor to the cursor.
								if( Input.GetMouseButtonDown( 0 ) ) {
									startAddRoomPosition = snapCursorMouse;
								}
								Instance.roomPlacer.Set( startAddRoomPosition, snapCursorMouse, true );
							}
						}
						break;
					}
					case SubMode.EditRooms: {
						// Door choice applies only while a wall of the selected room is selected
						// and the selector shows single or double doors.
						if( selectedRoom && selectedRoom.HasSelectedWall() ) {
							// Doors
							if( LevelEditorUI.CurrentSelectorSetting == LevelEditorUI.SelectorWindowSetting.SingleDoors || LevelEditorUI.CurrentSelectorSetting == LevelEditorUI.SelectorWindowSetting.DoubleDoors ) {
								UGCLevel.WallConnection wallConnection = selectedRoom.GetSelectedWall();
								// Compared first, so the model is changed and snapshotted only
								// when the selector index actually differs, not on every frame.
								if( wallConnection.doorProp != LevelEditorUI.Instance.selectorWindow.currentIndex ) {
									// RecreateRooms rebuilds the room objects and the wall
									// selection is lost, so the wall index is saved and selected
									// again on the rebuilt room.
									int curWallSelected = selectedRoom.wallCenterSelected;
									selectedRoom.SetDoorPropOnSelectedWall( (byte)LevelEditorUI.Instance.selectorWindow.currentIndex );
									ugcLevel.RecordState();
									RecreateRooms( true );
									selectedRoom.SelectWall( curWallSelected );
								}
							}
						}
						break;
					}
					// Painting writes the selector index into the first checked channel whose
					// material differs. Only one channel changes per frame, and walls use only
					// slot 0 of wallMaterials.
					case SubMode.PaintRooms: {
						if( selectedRoom ) {
							if( LevelEditorUI.Instance.roomProperties.paintFloor.isOn && selectedRoom.roomState.floorMaterial != LevelEditorUI.Instance.selectorWindow.currentIndex ) {
								selectedRoom.roomState.floorMaterial = (ushort)LevelEditorUI.Instance.selectorWindow.currentIndex;
								ugcLevel.RecordState();
								RecreateRooms( true );
							}
							else if( LevelEditorUI.Instance.roomProperties.paintWalls.isOn && selectedRoom.roomState.wallMaterials[ 0 ] != LevelEditorUI.Instance.selectorWindow.currentIndex ) {
								selectedRoom.roomState.wallMaterials[ 0 ] = (ushort)LevelEditorUI.Instance.selectorWindow.currentIndex;
								ugcLevel.RecordState();
								RecreateRooms( true );
							}
							else if( LevelEditorUI.Instance.roomProperties.paintCeiling.isOn && selectedRoom.roomState.ceilingMaterial != LevelEditorUI.Instance.selectorWindow.currentIndex ) {
								selectedRoom.roomState.ceilingMaterial = (ushort)LevelEditorUI.Instance.selectorWindow.currentIndex;
								ugcLevel.RecordState();
								RecreateRooms( true );
							}
						}
						break;
					}
				}

			}
			else if( CurrentMainMode == EditMode.Platforms ) {
				// Platforms mode repeats the room selection logic, but without wall selection. It
				// adds duplication with D.
				if( CurrentSubMode == SubMode.EditRooms || CurrentSubMode == SubMode.PaintRooms ) {
					if( !selectedPlatform ) {
						int platformCount = platforms.Count;

						float lowestDistanceToCamera = float.PositiveInfinity;
						int lowestIndex = -1;
						for( int i = 0; i < platformCount; ++i ) {
							float distance;
							if( !LevelEditorUI.MouseObscured && isoCamera.RaycastCursorToPlatform( platforms[ i ], out distance ) ) {

								bool overrideToSmaller = false;
								float deltaDistance = Mathf.Abs( distance - lowestDistanceToCamera );
								if( lowestIndex >= 0 && deltaDistance < 0.1f ) {
									if( platforms[ i ].bounds.extents.sqrMagnitude < platforms[ lowestIndex ].bounds.extents.sqrMagnitude ) {
										overrideToSmaller = true;
									}
								}

								if( overrideToSmaller || distance < lowestDistanceToCamera ) {
									if( lowestIndex >= 0 ) {
										platforms[ lowestIndex ].RemoveHighlight();
									}

									lowestDistanceToCamera = distance;
									lowestIndex = i;
								}
								else {
									platforms[ i ].RemoveHighlight();
								}
							}
							else {
								platforms[ i ].RemoveHighlight();
							}

						}

						if( lowestIndex >= 0 ) {
							if( Input.GetMouseButtonDown( 0 ) ) {
								selectedPlatform = platforms[ lowestIndex ];
								selectedPlatform.Selected = true;
								selectedPlatform.RemoveHighlight();
								if( CurrentSubMode == SubMode.PaintRooms ) {
									Instance.ShowPaintOptions();
									LevelEditorUI.Instance.ChangedPaintOption();
								}
								LevelEditorUI.Instance.UpdatePlatformProperties();
							}
							else {
								platforms[ lowestIndex ].Highlight( highlightPlatformMaterial );
							}
						}
					}
					else {

						if( !LevelEditorUI.Instance.IsUIFocused() && !LevelEditorUI.MouseObscured ) {
							if( Input.GetKeyDown( KeyCode.Escape ) ) {
								selectedPlatform.Selected = false;
								selectedPlatform = null;
							}
							else if( Input.GetKeyDown( KeyCode.Delete ) || Input.GetKeyDown( KeyCode.Backspace ) ) {
								DeletePlatform( selectedPlatform );
							}
							else if( Input.GetKeyDown( KeyCode.D ) && !Input.GetMouseButton( 1 ) ) {
								if( (Application.isEditor && Input.GetKey( KeyCode.LeftShift) )|| 
									( !Application.isEditor && Input.GetKey (KeyCode.LeftControl) ) ) {
									// Copy platform state
									UGCLevel.PlatformState platState = new UGCLevel.PlatformState();
									// The copy gets a fresh platform id and is then filled from
									// the selected platform's state.
									platState.platformID = ugcLevel.GetNewPlatformID();
									selectedPlatform.platformState.CopyTo( platState );
									
									// Update offset
									int cornerCount = platState.corners.Count;
									float minX = float.MaxValue;
									float maxX = float.MinValue;
									for( int i = 0; i < cornerCount; ++i ) {
										if( platState.corners[ i ].x < minX ) {
											minX = platState.corners[ i ].x;
										}
										if( platState.corners[ i ].x > maxX ) {
											maxX = platState.corners[ i ].x;
										}
									}
									for( int i = 0; i < cornerCount; ++i ) {
										platState.corners[ i ] = new UGCLevel.UGCVector2( platState.corners[ i ].x + 1.0f + (maxX - minX), platState.corners[ i ].y );
									}
									
									// Create new platfrom:
									ugcLevel.platformStates.Add( platState );
									
									// Deselect old platform
									selectedPlatform.Selected = false;
									// The old platform is deselected before the rebuild so that
									// RecreatePlatforms does not reselect it by id.
									selectedPlatform.RemoveHighlight();
									selectedPlatform = null;
									ugcLevel.RecordState();
									
									// Recreate platforms
									RecreatePlatforms();
									
									// Select new platform
									selectedPlatform = platforms[ platforms.Count - 1 ];
									selectedPlatform.Selected = true;
								}
							}
						}
						
						// The selected platform handles its own corner dragging.
						if( !LevelEditorUI.MouseObscured && selectedPlatform ) {
							selectedPlatform.DoUpdate();
						}
					}
				}

				switch( CurrentSubMode ) {
					// Same drag placement as rooms, with a fourth Set argument of true. Platforms
					// are added 1 high.
					case SubMode.AddRooms: {
						if( !LevelEditorUI.MouseObscured ) {
							if( !Input.GetMouseButton(0) ) {
								if( Input.GetMouseButtonUp(0) ) {
									if( Instance.roomPlacer.Set( startAddPlatformPosition, snapCursorMouse, true, true ) ) {
										AddPlatform( Instance.roomPlacer.min, Instance.roomPlacer.max, 1f );
									}
									else {
										LevelEditorUI.WarningText("Can't place platform intersecting another" );
									}
								}
								else {
									startAddPlatformPosition = snapCursorMouse;
									Instance.roomPlacer.Set( startAddPlatformPosition, snapCursorMouse, false, true );
								}
							}
							else {
								if( Input.GetMouseButtonDown(0) ) {
									startAddPlatformPosition = snapCursorMouse;
								}
								Instance.roomPlacer.Set( startAddPlatformPosition, snapCursorMouse, true, true );
							}
						}
						break;
					}
					case SubMode.PaintRooms: {
						if( selectedPlatform ) {
							// Same painting rule as rooms. This path calls the editor's
							// RecordState, which also copies proxy transforms into the model
							// before the snapshot.
							if( LevelEditorUI.Instance.platformProperties.paintFloor.isOn && selectedPlatform.platformState.floorMaterial != LevelEditorUI.Instance.selectorWindow.currentIndex ) {
								selectedPlatform.platformState.floorMaterial = (ushort)LevelEditorUI.Instance.selectorWindow.currentIndex;
								RecordState();
								RecreatePlatforms();
							}
							else if( LevelEditorUI.Instance.platformProperties.paintWalls.isOn && selectedPlatform.platformState.wallMaterials[ 0 ] != LevelEditorUI.Instance.selectorWindow.currentIndex ) {
								selectedPlatform.platformState.wallMaterials[ 0 ] = (ushort)LevelEditorUI.Instance.selectorWindow.currentIndex;
								RecordState();
								RecreatePlatforms();
							}
							else if( LevelEditorUI.Instance.platformProperties.paintCeiling.isOn && selectedPlatform.platformState.ceilingMaterial != LevelEditorUI.Instance.selectorWindow.currentIndex ) {
								selectedPlatform.platformState.ceilingMaterial = (ushort)LevelEditorUI.Instance.selectorWindow.currentIndex;
								RecordState();
								RecreatePlatforms();
							}
						}
						break;
					}
				}

			}
			else if( CurrentMainMode == EditMode.Logic ) {
				// Logic mode: selecting zones, linking zones to enemies with T, and drag-adding
				// zones. Paint sub mode has no handling here.
				if( CurrentSubMode == SubMode.EditRooms ) {
					if( !selectedZone ) {
						int zoneCount = zones.Count;

						float lowestDistanceToCamera = float.PositiveInfinity;
						int lowestIndex = -1;
						for( int i = 0; i < zoneCount; ++i ) {
							float distance;
							if( !LevelEditorUI.MouseObscured && isoCamera.RaycastCursorToPlatform( zones[ i ], out distance ) ) {

								bool overrideToSmaller = false;
								float deltaDistance = Mathf.Abs( distance - lowestDistanceToCamera );
								if( lowestIndex >= 0 && deltaDistance < 0.1f ) {
									if( zones[ i ].bounds.extents.sqrMagnitude < zones[ lowestIndex ].bounds.extents.sqrMagnitude ) {
										overrideToSmaller = true;
									}
								}

								if( overrideToSmaller || distance < lowestDistanceToCamera ) {
									if( lowestIndex >= 0 ) {
										zones[ lowestIndex ].RemoveHighlight();
									}

									lowestDistanceToCamera = distance;
									lowestIndex = i;
								}
								else {
									zones[ i ].RemoveHighlight();
								}
							}
							else {
								zones[ i ].RemoveHighlight();
							}

						}

						if( lowestIndex >= 0 ) {
							if( Input.GetMouseButtonDown( 0 ) ) {
								selectedZone = zones[ lowestIndex ];
								selectedZone.Selected = true;
								selectedZone.RemoveHighlight();
								if( CurrentSubMode == SubMode.PaintRooms ) {
									Instance.ShowPaintOptions();
									LevelEditorUI.Instance.ChangedPaintOption();
								}
								LevelEditorUI.Instance.UpdateZoneProperties();
							}
							else {
								zones[ lowestIndex ].Highlight( highlightZoneMaterial );
							}
						}
					}
					else {

						if( !LevelEditorUI.Instance.IsUIFocused() && !LevelEditorUI.MouseObscured ) {
							// While a link is being made, Escape only cancels the link. Otherwise
							// it drops the enemy selectors and deselects the zone.
							if( Input.GetKeyDown( KeyCode.Escape ) ) {
								if( connectingLogic ) {
									connectingLogic = false;
								}
								else {
									ClearEnemySelectors();
									selectedZone.Selected = false;
									selectedZone = null;
								}
							}
							else if( Input.GetKeyDown( KeyCode.Delete ) || Input.GetKeyDown( KeyCode.Backspace ) ) {
								ClearEnemySelectors();
								DeleteZone( selectedZone );
							}
							else if( Input.GetKeyDown( KeyCode.T ) ) {
								if( !connectingLogic ) {
									CreateEnemySelectors();
								}
								connectingLogic = true;

							}

							// Each frame, a line is drawn from the zone center to every character
							// already linked to it, 0.75 above the character's position.
							if( selectedZone ) {
								for( int i = 0; i < ugcLevel.characters.Count; ++i ) {
									if( selectedZone.zoneState.characters != null ) {
										for( int j = 0; j < selectedZone.zoneState.characters.Count; ++j ) {
											if( selectedZone.zoneState.characters[ j ] == ugcLevel.characters[ i ].id ) {
												GLRendering.DrawLine( selectedZone.Center, ugcLevel.characters[ i ].position + new Vector3( 0f, 0.75f, 0f ) );
											}
										}
									}
								}
								// A line follows the mouse from the zone center. The enemy
								// selectors are hovered, highlighted and clicked to toggle links.
								if( connectingLogic ) {
									Vector3 end = IsoCamera.Current.mousePositionWorldSpace;
									GLRendering.DrawLine( selectedZone.Center, end );

									int hoveredIndex = -1;
									int existingCharacterIndex = -1;
									// Selector i stands for ugcLevel.characters[ i ], because the
									// selectors are made from proxyCharacters, which
									// RecreateCharacters builds in model order.
									for( int i = 0; i < enemySelectors.Length; ++i ) {
										int curCharIndex = -1;
										bool alreadyPresent = false;
										if( selectedZone.zoneState.characters != null ) {
											for( int j = 0; j < selectedZone.zoneState.characters.Count; ++j ) {
												if( selectedZone.zoneState.characters[ j ] == ugcLevel.characters[ i ].id ) {
													alreadyPresent = true;
													curCharIndex = j;
												}
											}
										}
										RaycastHit hit;
										if( enemySelectors[ i ].Raycast( isoCamera.isoCamera.ScreenPointToRay( Input.mousePosition ), out hit, float.PositiveInfinity )) {
											hoveredIndex = i;
											if( alreadyPresent) {
												existingCharacterIndex = curCharIndex;
											}
											// The hovered selector is enlarged and drawn with the
											// selected material. The others show the selected
											// material only when they are already linked.
											enemySelectors[ i ].transform.localScale = new Vector3( 1.1f, 1.1f, 1.1f );
											enemySelectors[ i ].GetComponent<Renderer>().sharedMaterial = enemySelectorSelectedMaterial;
										}
										else {
											enemySelectors[ i ].transform.localScale = Vector3.one;
											enemySelectors[ i ].GetComponent<Renderer>().sharedMaterial = alreadyPresent ? enemySelectorSelectedMaterial : enemySelectorUnselectedMaterial;
										}


										// The scan stops at the first hovered selector, so the
										// selectors after it keep the look they had last frame.
										if( hoveredIndex >= 0 ) {
											break;
										}
									}
									
									// Any left click ends linking. A click on a selector removes
									// an existing link or adds a new one.
									if( Input.GetMouseButtonDown(0) ) {
										if( hoveredIndex >= 0 ) {
											if( existingCharacterIndex >= 0 ) {
												selectedZone.zoneState.characters.RemoveAt( existingCharacterIndex );
											}
											else {
												selectedZone.zoneState.characters.Add(ugcLevel.characters[ hoveredIndex ].id);
												// Linking an enemy turns on StartCombat for the
												// zone.
												selectedZone.zoneState.StartCombat = true;
											}
											ugcLevel.RecordState();
										}
										connectingLogic = false;
									}
								}
							}
						}

						// Only the selected zone runs its corner editing, and not while a link is
						// being dragged.
						if( !connectingLogic && !LevelEditorUI.MouseObscured ) {
							int count = zones.Count;
							for( int i = 0; i < count; ++i ) {
								if( selectedZone == zones[ i ] ) {
									zones[ i ].DoUpdate();
								}
							}
						}
					}
				}

				switch( CurrentSubMode ) {
					// Same drag placement as platforms. Zones are added 1 high, and the warning
					// text is shared with platforms.
					case SubMode.AddRooms: {
						if( !LevelEditorUI.MouseObscured ) {
							if( !Input.GetMouseButton(0) ) {
								if( Input.GetMouseButtonUp(0) ) {
									if( Instance.roomPlacer.Set( startAddZonePosition, snapCursorMouse, true, true ) ) {
										AddZone( Instance.roomPlacer.min, Instance.roomPlacer.max, 1f );
									}
									else {
										LevelEditorUI.WarningText("Can't place platform intersecting another" );
									}
								}
								else {
									startAddZonePosition = snapCursorMouse;
									Instance.roomPlacer.Set( startAddZonePosition, snapCursorMouse, false, true );
								}
							}
							else {
								if( Input.GetMouseButtonDown(0) ) {
									startAddZonePosition = snapCursorMouse;
								}
								Instance.roomPlacer.Set( startAddZonePosition, snapCursorMouse, true, true );
							}
						}
						break;
					}
				}
			}
			else if( CurrentMainMode == EditMode.Stairs ) {
				// Stairs mode: picking stairs by raycast and painting them. Add sub mode places
				// fixed-size stairs on click. Object selection stays on so the gizmos can move the
				// picked stairs.
				if( CurrentSubMode == SubMode.EditRooms || CurrentSubMode == SubMode.PaintRooms ) {
					editorObjectSelection.enabled = true;
					if( !selectedStairs ) {
						int stairsCount = stairs.Count;
						bool foundStairs = false;
						for( int i = 0; i < stairsCount; ++i ) {
							// The first stairs hit in list order wins. Unlike rooms, there is no
							// distance comparison.
							if( !foundStairs && !LevelEditorUI.MouseObscured && isoCamera.RaycastCursorToStairs( stairs[ i ] ) ) {
								if( Input.GetMouseButtonDown( 0 ) ) {
									selectedStairs = stairs[ i ];
									selectedStairs.selected = true;
									selectedStairs.RemoveHighlight();
									Instance.ShowPaintOptions();
									LevelEditorUI.Instance.ChangedPaintOption();
									LevelEditorUI.Instance.UpdateStairsProperties();
								}
								else {
									stairs[ i ].Highlight( highlightStairsMaterial );
								}
								foundStairs = true;
							}
							else {
								stairs[ i ].RemoveHighlight();
							}
						}
					}
					else if( !LevelEditorUI.Instance.IsUIFocused() && !LevelEditorUI.MouseObscured ) {
						if( Input.GetKeyDown( KeyCode.Escape ) ) {
							selectedStairs.selected = false;
							selectedStairs = null;
							editorObjectSelection.DeselectAllObjects();
						}
						else if( Input.GetKeyDown( KeyCode.Delete ) || Input.GetKeyDown( KeyCode.Backspace ) ) {
							DeleteStairs( selectedStairs );
						}
					}
				}

				switch( CurrentSubMode ) {
					case SubMode.AddRooms: {
						// Object selection is off in Add sub mode, so a click places stairs
						// instead of picking objects.
						editorObjectSelection.enabled = false;
						if( !LevelEditorUI.MouseObscured && Input.GetMouseButtonDown( 0 ) ) {
							// New stairs are 3 wide, 3 high and 5 deep at the snapped cursor
							// point.
							AddStairs( snapCursorMouse, true, 3f, 3f, 5f );
						}
						break;
					}
					case SubMode.PaintRooms: {
						if( selectedStairs ) {
							// Stairs paint two channels, the steps and the sides. The first
							// checked channel that differs is written.
							if( LevelEditorUI.Instance.stairsProperties.paintStairs.isOn && selectedStairs.stairsInfo.stairsMaterial != LevelEditorUI.Instance.selectorWindow.currentIndex ) {
								selectedStairs.stairsInfo.stairsMaterial = (ushort)LevelEditorUI.Instance.selectorWindow.currentIndex;
								ugcLevel.RecordState();
								RecreateStairs();
							}
							else if( LevelEditorUI.Instance.stairsProperties.paintSides.isOn && selectedStairs.stairsInfo.sideMaterial != LevelEditorUI.Instance.selectorWindow.currentIndex ) {
								selectedStairs.stairsInfo.sideMaterial = (ushort)LevelEditorUI.Instance.selectorWindow.currentIndex;
								ugcLevel.RecordState();
								RecreateStairs();
							}
						}
						break;
					}
				}
			}
			else if( CurrentMainMode == EditMode.Props ) {
				// Props mode places with C, deletes the gizmo selection, and Escape deselects.
				// Category 0 of the selector holds weapons, and the other categories hold props.
				int currentCategoryIndex = LevelEditorUI.Instance.selectorWindow.currentCategory;
				int currentSubCategoryIndex = LevelEditorUI.Instance.selectorWindow.currentSubCategory;
				ushort curIndex = (ushort)LevelEditorUI.Instance.selectorWindow.currentIndex;

				if( !LevelEditorUI.Instance.IsUIFocused() && !LevelEditorUI.MouseObscured ) {
					if( Input.GetKeyDown( KeyCode.C ) ) {
						RaycastHit hit;
						// Placement uses a raycast against every layer, so new objects can be
						// stacked on props or characters.
						if( Physics.Raycast( isoCamera.isoCamera.ScreenPointToRay( Input.mousePosition ), out hit ) ) {
							// Add your level editor object
							if( currentCategoryIndex == 0 ) { // Weapons
								LevelEditorWeapon w = new LevelEditorWeapon();
								w.objectIndex = curIndex;
								w.position = hit.point;
								w.id = ugcLevel.GetNewPropID();
								// Marks the new object to be snapped by the translation gizmo
								// during the rebuild below.
								snapWeaponId = w.id;
								ugcLevel.weapons.Add( w );
								RecordState();
								RecreateObjects();
							}
							else {
								LevelEditorProp prop = new LevelEditorProp();
								prop.objectIndex = curIndex;
								prop.position = hit.point;
								// Each prop type has its own default Euler rotation, looked up by
								// prop index.
								prop.rotation = Quaternion.Euler( props.autoRotation[ (int)curIndex ] );
								prop.id = ugcLevel.GetNewPropID();
								snapPropId = prop.id;
								ugcLevel.props.Add( prop );
								RecordState();
								RecreateObjects();
								// Props can affect navigation, so the navigation graph view is
								// flagged for an update.
								VisualiseRecastGraph.RequireUpdate = true;
							}
						}
					}
					else if( Input.GetKeyDown( KeyCode.Delete ) || Input.GetKeyDown( KeyCode.Backspace ) ) {
						// Deletes every selected object through its root LevelEditorProxy. Each
						// delete passes doSave false, so a single snapshot and rebuild follow the
						// loop.
						List<GameObject> parents = RTEditor.GameObjectExtensions.GetParentsFromObjectCollection( RTEditor.MonoSingletonBase<RTEditor.EditorObjectSelection>.Instance.SelectedGameObjects );
						editorObjectSelection.DeselectAllObjects();
						for( int i = 0; i < parents.Count; ++i ) {
							DeleteLevelObjectAndProxy( parents[ i ].GetComponent<LevelEditorProxy>(), false );
						}
						RecordState();
						RecreateObjects();
					}
					// Deselect all
					else if( Input.GetKeyDown( KeyCode.Escape ) ) {
						editorObjectSelection.DeselectAllObjects();
					}
				}
			}
			else if( CurrentMainMode == EditMode.Characters ) {
				if( !LevelEditorUI.Instance.IsUIFocused() && !LevelEditorUI.MouseObscured ) {
					// Characters mode: C places an enemy with random looks and the settings of its
					// enemy type, Delete removes the selection, and Escape deselects.
					if( Input.GetKeyDown( KeyCode.C ) ) {
						RaycastHit hit;
						if( Physics.Raycast( isoCamera.isoCamera.ScreenPointToRay( Input.mousePosition ), out hit ) ) {
							// Add your level editor object
							UGCLevel.Character c = new UGCLevel.Character();
							c.position = hit.point;
							c.id = ugcLevel.GetNewCharacterID();
							// The weapon runs from 0 to weapons.all.Length - 1 and the body type
							// from 0 to 2. Because int Random.Range excludes its upper bound,
							// enemyType runs from 0 to enemyTypes.Length - 2.
							c.weapon = (ushort)UnityEngine.Random.Range( 0, weapons.all.Length );
							c.enemyType = (ushort)UnityEngine.Random.Range( 0, characters.enemyTypes.Length - 1);
							c.bodyType = (byte)UnityEngine.Random.Range( 0, 3 );
							// The behavior flags, health and multipliers start as copies of the
							// chosen enemy type's instance settings.
							c.AttackPlayerFirst = characters.enemyTypes[ c.enemyType ].settings.enemyInstanceSettings.attackPlayerFirst;
							c.CanBeKnockedDown = characters.enemyTypes[ c.enemyType ].settings.enemyInstanceSettings.canBeKnockedDown;
							c.SurvivesBrainDamage = characters.enemyTypes[ c.enemyType ].settings.enemyInstanceSettings.survivesBrainDamage;
							c.DropsWeaponOnKnockdown = characters.enemyTypes[ c.enemyType ].settings.enemyInstanceSettings.dropsWeaponOnKnockDown;
							c.CanPickUpWeapons = characters.enemyTypes[ c.enemyType ].settings.enemyInstanceSettings.canPickUpWeapons;
							c.health = characters.enemyTypes[ c.enemyType ].settings.enemyInstanceSettings.health;
							c.damageMultiplier = characters.enemyTypes[ c.enemyType ].settings.enemyInstanceSettings.attackDamageMultiplier;
							c.speedMultiplier = characters.enemyTypes[ c.enemyType ].settings.enemyInstanceSettings.attackSpeedMultiplier;
							ugcLevel.characters.Add( c );
							RecordState();
							RecreateCharacters();
						}
					}
					else if( Input.GetKeyDown( KeyCode.Delete ) || Input.GetKeyDown( KeyCode.Backspace ) ) {
						List<GameObject> parents = RTEditor.GameObjectExtensions.GetParentsFromObjectCollection( RTEditor.MonoSingletonBase<RTEditor.EditorObjectSelection>.Instance.SelectedGameObjects );
						editorObjectSelection.DeselectAllObjects();
						for( int i = 0; i < parents.Count; ++i ) {
							DeleteCharacterAndProxy( parents[ i ].GetComponent<LevelEditorProxy>(), false );
						}
						ugcLevel.RecordState();
						RecreateCharacters();
					}
					// Deselect all
					else if( Input.GetKeyDown( KeyCode.Escape ) ) {
						editorObjectSelection.DeselectAllObjects();
					}
				}

				// While the weapon selector is shown for the selected character, the character's
				// weapon follows the selector. The stored weapon is the selector index plus one,
				// so index 4 gives weapon 5.
				if( selectedCharacter && LevelEditorUI.Instance.selectorWindow.showing ) {
					// Do weapon selection for character
					if( selectedCharacter.character.weapon != LevelEditorUI.Instance.selectorWindow.currentIndex + 1 ) {
						selectedCharacter.character.weapon = (ushort)( LevelEditorUI.Instance.selectorWindow.currentIndex + 1);
						ugcLevel.RecordState();
						RecreateCharacters();
					}
				}
			}
		}
	}

	/// <summary>
	/// Resets the cursor to normal when nothing changed it during this frame. For example, if the
	/// counter is 12 both now and in the last LateUpdate, no call happened, so the cursor is reset.
	/// </summary>
	private void LateUpdate() {
		if( cursorChangedCount == LevelEditorUI.CursorModeChangedCallCount ) {
			LevelEditorUI.SetCursor( LevelEditorUI.CursorType.Normal );
		}
		cursorChangedCount = LevelEditorUI.CursorModeChangedCallCount;
	}

	/// <summary>
	/// Accepts the name only when every character is in ValidLevelNameChars; an empty name passes
	/// because the loop never runs. An accepted name starts a Steam uniqueness query and marks the
	/// level unsaved.
	/// </summary>
	public bool ChangeLevelName( string newName ) {
		bool validChars = true;
		for( int i = 0; i < newName.Length; ++i ) {
			if( ValidLevelNameChars.IndexOf( newName[ i ] ) < 0 ) {
				validChars = false;
				break;
			}
		}
		if( validChars ) {
			ugcLevel.levelName = newName;
			UnsavedChanges = true;
			CurrentNameUniqueness = NameCheckResult.Checking;
			if( SteamManager.Initialized ) {
				JALVIRIOSteamUGC.IsLevelNameAvailable( newName, LevelCheckResult );
			}
		}
		return validChars;
	}

	/// <summary>
	/// The name counts as unique only when the query found no matching published level.
	/// </summary>
	public void LevelCheckResult( JALVIRIOSteamUGC.UGCQueryResult result, bool success ) {
		CurrentNameUniqueness = result.totalMatchingResults == 0 ? NameCheckResult.Unique : NameCheckResult.NotUnique;

	}

	/// <summary>
	/// All the allowed characters are ASCII, so the UTF-8 byte count of a valid name equals its
	/// length. That count is what the file header stores in one byte.
	/// </summary>
	public const string ValidLevelNameChars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789_ ()[]{}&!%$#@^<>.,'/\\-+*:";

	public static NameCheckResult CurrentNameUniqueness = NameCheckResult.Checking;

	/// <summary>
	/// Replaces any existing selectors with one sphere for each proxy character, raised 0.75 above
	/// it.
	/// </summary>
	void CreateEnemySelectors() {
		ClearEnemySelectors();
		enemySelectors = new SphereCollider[ proxyCharacters.Count ];
		for( int i = 0; i < enemySelectors.Length; ++i ) {
			enemySelectors[ i ] = GameObject.Instantiate( enemySelector ).GetComponent<SphereCollider>();
			enemySelectors[ i ].transform.position = proxyCharacters[ i ].transform.position + new Vector3( 0f, 0.75f, 0f );
		}

	}

	/// <summary>
	/// Safe to call when no selectors exist. SetMode calls it on every mode change.
	/// </summary>
	public void ClearEnemySelectors() {
		if( enemySelectors != null ) {
			for( int i = 0; i < enemySelectors.Length; ++i ) {
				Destroy( enemySelectors[ i ].gameObject );
			}
		}
		enemySelectors = null;
	}

	/// <summary>
	/// Adds an axis-aligned room from the x/z extent of min and max. The floor is at min.y,
	/// clamped, and the walls are height high. Nothing happens when the box overlaps a room that is
	/// not allowed to overlap. At 250 rooms it reports an error instead.
	/// </summary>
	public void AddRoom(Vector3 min, Vector3 max, float height, bool recordState = true) {
		if( ugcLevel.roomStates.Count < 250 ) {
			// Clamp position between bounds of -50 and 50
			if( min.y < -50f ) {
				min.y = -50f;
			}
			else if( min.y > 50f ) {
				min.y = 50f;
			}
			else if( Mathf.Abs( min.y) < 0.001f ) {
				min.y = 0f;
			}
			max.y = min.y + height;
			
			// Rooms with doBackfacesOnWalls may be overlapped. A blocked room is dropped without
			// any message.
			if(  !DoesBoxIntersectARoom( min, max, true ) ){
				UGCLevel.RoomState roomState = new UGCLevel.RoomState();
				roomState.roomID = ugcLevel.GetNewRoomID();
				roomState.roomInfo.doBackfacesOnCeiling = false;
				roomState.roomInfo.yPosition = min.y;
				roomState.roomInfo.wallHeight = height;
				// New rooms start with paint material 7 on the ceiling, 3 on the floor and 0 on
				// the walls, all indices into paintMaterials.all.
				roomState.ceilingMaterial = 7;
				
				roomState.floorMaterial = 3;
				roomState.wallMaterials[ 0 ] = 0;
				
				// The corners run (min.x,min.z), (max.x,min.z), (max.x,max.z), (min.x,max.z). Wall
				// i runs from corner i to the next corner.
				roomState.corners.Add( new UGCLevel.UGCVector2( min.x, min.z ) );
				roomState.corners.Add( new UGCLevel.UGCVector2( max.x, min.z ) );
				roomState.corners.Add( new UGCLevel.UGCVector2( max.x, max.z ) );
				roomState.corners.Add( new UGCLevel.UGCVector2( min.x, max.z ) );
				
				// One empty wall connection per wall, index-matched to the four corners.
				roomState.wallConnections.Add( new UGCLevel.WallConnection() );
				roomState.wallConnections.Add( new UGCLevel.WallConnection() );
				roomState.wallConnections.Add( new UGCLevel.WallConnection() );
				roomState.wallConnections.Add( new UGCLevel.WallConnection() );
				
				ugcLevel.roomStates.Add( roomState );
				// Callers that record the snapshot themselves pass false.
				if( recordState ) {
					ugcLevel.RecordState();
				}
				
				RecreateRooms( true );
			}
		}
		else {
			Debug.LogError("Reached room limit for level");
			LevelEditorUI.ErrorText("Reached room limit for level" );
		}
	}

	/// <summary>
	/// Same clamping and corner order as AddRoom, but platforms have no intersection test and use
	/// material 4 everywhere. The cap is 250 platforms.
	/// </summary>
	public void AddPlatform(Vector3 min, Vector3 max, float height, bool recordState = true) {
		if( ugcLevel.platformStates.Count < 250 ) {
			// Clamp position between bounds of -50 and 50
			if( min.y < -50f ) {
				min.y = -50f;
			}
			else if( min.y > 50f ) {
				min.y = 50f;
			}
			else if( Mathf.Abs( min.y) < 0.001f ) {
				min.y = 0f;
			}
			max.y = min.y + height;

			UGCLevel.PlatformState platfromState = new UGCLevel.PlatformState();
			platfromState.platformID = ugcLevel.GetNewPlatformID();
			platfromState.roomInfo.yPosition = min.y;
			platfromState.roomInfo.wallHeight = height;
			platfromState.ceilingMaterial = 4;
			
			platfromState.floorMaterial = 4;
			platfromState.wallMaterials[ 0 ] = 4;
			
			platfromState.corners.Add( new UGCLevel.UGCVector2( min.x, min.z ) );
			platfromState.corners.Add( new UGCLevel.UGCVector2( max.x, min.z ) );
			platfromState.corners.Add( new UGCLevel.UGCVector2( max.x, max.z ) );
			platfromState.corners.Add( new UGCLevel.UGCVector2( min.x, max.z ) );
			
			ugcLevel.platformStates.Add( platfromState );
			if( recordState ) {
				ugcLevel.RecordState();
			}
			
			RecreatePlatforms();
		}
		else {
			Debug.LogError("Reached platform limit for level");
			LevelEditorUI.ErrorText("Reached platform limit for level" );
		}
	}

	/// <summary>
	/// Same clamping and corners as AddPlatform, with no materials or connections. The cap is 250
	/// zones.
	/// </summary>
	public void AddZone(Vector3 min, Vector3 max, float height, bool recordState = true) {
		if( ugcLevel.zoneStates.Count < 250 ) {
			// Clamp position between bounds of -50 and 50
			if( min.y < -50f ) {
				min.y = -50f;
			}
			else if( min.y > 50f ) {
				min.y = 50f;
			}
			else if( Mathf.Abs( min.y) < 0.001f ) {
				min.y = 0f;
			}
			max.y = min.y + height;

			UGCLevel.ZoneState zoneState = new UGCLevel.ZoneState();
			zoneState.zoneID = ugcLevel.GetNewZoneID();
			zoneState.roomInfo.yPosition = min.y;
			zoneState.roomInfo.wallHeight = height;
			
			zoneState.corners.Add( new UGCLevel.UGCVector2( min.x, min.z ) );
			zoneState.corners.Add( new UGCLevel.UGCVector2( max.x, min.z ) );
			zoneState.corners.Add( new UGCLevel.UGCVector2( max.x, max.z ) );
			zoneState.corners.Add( new UGCLevel.UGCVector2( min.x, max.z ) );
			
			ugcLevel.zoneStates.Add( zoneState );
			if( recordState ) {
				ugcLevel.RecordState();
			}
			
			RecreateZones();
		}
		else {
			Debug.LogError("Reached logic zone limit for level");
			LevelEditorUI.ErrorText("Reached logic zone limit for level" );
		}
	}

	/// <summary>
	/// Adds a stairs entry at position and rebuilds all stairs. It returns false and reports an
	/// error when 250 stairs already exist.
	/// </summary>
	public bool AddStairs( Vector3 position, bool recordState = true, float width = 3f, float height = 3f, float depth = 5f ) {
		if( ugcLevel.stairs.Count < 250 ) {
			UGCLevel.StairsInfo stairsInfo = new UGCLevel.StairsInfo();
			stairsInfo.stairsID = ugcLevel.GetNewStairsID();
			stairsInfo.depth = depth;
			stairsInfo.height = height;
			stairsInfo.width = width;
			stairsInfo.position = position;

			ugcLevel.stairs.Add( stairsInfo );
			if( recordState ) {
				ugcLevel.RecordState();
			}

			RecreateStairs();
			return true;
		}

		Debug.LogError("Reached stairs limit for level");
		LevelEditorUI.ErrorText("Reached stairs limit for level" );
		return false;
	}

	/// <summary>
	/// Copies the transforms of the weapon, prop, stairs, character and player proxies back into
	/// the model by index, then takes an undo snapshot. Moves made with the gizmos reach the model
	/// only through this method.
	/// </summary>
	public void RecordState() {
		for( int i = 0; i < proxyWeapons.Count; ++i ) {
			ugcLevel.weapons[ i ].position = proxyWeapons[ i ].transform.position;
			ugcLevel.weapons[ i ].rotation = proxyWeapons[ i ].transform.rotation;
		}
		for( int i = 0; i < proxyProps.Count; ++i ) {
			ugcLevel.props[ i ].position = proxyProps[ i ].transform.position;
			ugcLevel.props[ i ].rotation = proxyProps[ i ].transform.rotation;
		}
		for( int i = 0; i < stairs.Count; ++i ) {
			ugcLevel.stairs[ i ].position = stairs[ i ].transform.position;
			ugcLevel.stairs[ i ].rotation = stairs[ i ].transform.rotation;
		}
		for( int i = 0; i < proxyCharacters.Count; ++i ) {
			ugcLevel.characters[ i ].position = proxyCharacters[ i ].transform.position;
			ugcLevel.characters[ i ].rotation = proxyCharacters[ i ].transform.rotation;
		}
		for( int i = 0; i < proxyPlayers.Count; ++i ) {
			ugcLevel.playerSpawns[ i ].position = proxyPlayers[ i ].transform.position;
			ugcLevel.playerSpawns[ i ].rotation = proxyPlayers[ i ].transform.rotation;
		}

		ugcLevel.RecordState();
	}

	/// <summary>
	/// Free enables the gizmo camera and makes the iso camera perspective. Iso makes it
	/// orthographic and resets its local position and rotation. The UI toggle is synced either way.
	/// </summary>
	public void ChangeCamMode( CamMode newMode ) {
		if( newMode != camMode ) {
			camMode = newMode;
			gizmosEditorCamera.enabled = camMode == CamMode.Free;
			isoCamera.isoCamera.orthographic = camMode == CamMode.Iso;

			if( camMode == CamMode.Iso ) {
				isoCamera.isoCamera.transform.localPosition = Vector3.zero;
				isoCamera.isoCamera.transform.localRotation = Quaternion.identity;
			}
			LevelEditorUI.Instance.changeCameraMode.isOn = newMode == CamMode.Iso;
		}
	}

	/// <summary>
	/// Called when the gizmo selection changes in Characters or Props mode. Each selected root
	/// proxy is sorted into weapon, prop or character, and a single selection of a kind keeps that
	/// object selected for its property panel.
	/// </summary>
	public void ObjectSelectionChanged() {
		if( CurrentMainMode == EditMode.Characters || CurrentMainMode == EditMode.Props ) {
			List<GameObject> objs = RTEditor.GameObjectExtensions.GetParentsFromObjectCollection( editorObjectSelection.SelectedGameObjects );
			int weaponCount = 0, propCount = 0, characterCount = 0;
			for( int i = 0; i < objs.Count; ++i ) {
				var levelEditorProxy = objs[ i ].GetComponent<LevelEditorProxy>();
				if( levelEditorProxy.isWeapon ) {
					selectedWeapon = levelEditorProxy.levelEditorObject as LevelEditorWeapon;
					++weaponCount;
				}
				else if( levelEditorProxy.isProp ) {
					selectedProp = levelEditorProxy.levelEditorObject as LevelEditorProp;
					++propCount;
				}
				else if( levelEditorProxy.isCharacter ) {
					selectedCharacter = GetCharacterObjectFromID( (byte)levelEditorProxy.id );
					++characterCount;
				}
			}
			
			// A weapon stays selected only when exactly one weapon and no props are selected, and
			// a prop only when exactly one prop and no weapons are. With one weapon and one prop,
			// neither stays.
			if( weaponCount > 1 || weaponCount == 0 || propCount > 0 ) {
				selectedWeapon = null;
			}
			if( propCount > 1 || propCount == 0 || weaponCount > 0 ) {
				selectedProp = null;
			}
			if( characterCount > 1 || characterCount == 0 ) {
				selectedCharacter = null;
			}
			
			if( selectedWeapon != null ) {
				LevelEditorUI.Instance.UpdateWeaponProperties();
			}
			if( selectedProp != null ) {
				LevelEditorUI.Instance.UpdatePropProperties();
			}
			// A single selected character shows the weapon selector. In Characters mode, any other
			// selection hides the selector.
			if( selectedCharacter ) {
				ShowWeaponsForCharacterOptions();
				LevelEditorUI.Instance.UpdateCharacterProperties();
			}
			else if(CurrentMainMode == EditMode.Characters) {
				LevelEditorUI.Instance.selectorWindow.Hide();
			}
		}
	}

	/// <summary>
	/// Refreshes the property panel of the first selected object kind, in the order prop, weapon,
	/// platform, stairs, zone, character.
	/// </summary>
	public void SelectedObjectsMoved() {
		if( selectedProp != null ) {
			LevelEditorUI.Instance.UpdatePropProperties();
		}
		else if( selectedWeapon != null ) {
			LevelEditorUI.Instance.UpdateWeaponProperties();
		}
		else if( selectedPlatform != null ) {
			LevelEditorUI.Instance.UpdatePlatformProperties();
		}
		else if( selectedStairs != null ) {
			LevelEditorUI.Instance.UpdateStairsProperties();
		}
		else if( selectedZone != null ) {
			LevelEditorUI.Instance.UpdateZoneProperties();
		}
		else if( selectedCharacter != null ) {
			LevelEditorUI.Instance.UpdateCharacterProperties();
		}
	}

	/// <summary>
	/// Linear search of the proxy characters. It returns null when no proxy has the id.
	/// </summary>
	public LevelEditorCharacter GetCharacterObjectFromID( byte id ) {
		int count = proxyCharacters.Count;
		for( int i = 0; i < count; ++i ) {
			LevelEditorCharacter lvlChar = proxyCharacters[ i ].GetComponent<LevelEditorCharacter>();
			if( lvlChar.characterId == id ) {
				return lvlChar;
			}
		}
		return null;
	}


	/// <summary>
	/// Works in both the editor and the play scene. An id of 255 never matches and gives null.
	/// </summary>
	public static LevelEditorRoom GetRoomByID( byte id ) {
		if( Instance == null ) {
			return LevelEditorPlay.GetRoomByID( id );
		}
		else {
			if( id < 255 ) {
				for( int i = 0; i < Instance.rooms.Count; ++i ) {
					if( Instance.rooms[ i ].roomState.roomID == id ) {
						return Instance.rooms[ i ];
					}
				}

			}
			return null;
		}
	}

	/// <summary>
	/// Returns the index in rooms, which is also the index in ugcLevel.roomStates. It returns -1
	/// for 255 or an unknown id.
	/// </summary>
	public int GetRoomIndexFromID( byte id ) {
		if( id < 255 ) {
			for( int i = 0; i < rooms.Count; ++i ) {
				if( rooms[ i ].roomState.roomID == id ) {
					return i;
				}
			}

		}
		return -1;
	}

	public LevelEditorPlatform GetPlatformByID( byte id ) {
		if( id < 255 ) {
			for( int i = 0; i < platforms.Count; ++i ) {
				if( platforms[ i ].platformState.platformID == id ) {
					return platforms[ i ];
				}
			}

		}
		return null;
	}

	/// <summary>
	/// A door prop index out of range, or one with no proxy, creates nothing. Created door proxies
	/// are destroyed on the next RecreateRooms.
	/// </summary>
	public void CreateDoorProxy( byte doorProp, LevelEditorRoom room, int wallCorner ) {
		if( doorProp < doors.proxies.Length && doors.proxies[ doorProp ] != null ) {
			GameObject newObj = GameObject.Instantiate( doors.proxies[ doorProp ] );
			proxyDoors.Add( newObj );
			room.AlignGameObjectToDoorway( newObj.transform, wallCorner );
		}
	}

	/// <summary>
	/// Removes a room from the scene and the model. Connected rooms are disconnected first so they
	/// keep no link to the removed id.
	/// </summary>
	public void DeleteRoom(LevelEditorRoom room, bool doSave = true) {
		int count = room.roomState.wallConnections.Count;
		for( int i = 0; i < count; ++i ) {
			if( room.roomState.wallConnections[ i ].otherRoomWallIndex >= 0 ) {
				room.roomState.wallConnections[ i ].otherRoom.DisconnectFromRoom( room.roomState.roomID );
			}
		}
		for( int i = 0; i < rooms.Count; ++i ) {
			// rooms and ugcLevel.roomStates are index-parallel, so the same index is removed from
			// both.
			if( rooms[ i ] == room ) {
				rooms.RemoveAt( i );
				ugcLevel.roomStates.RemoveAt( i );
				break;
			}
		}

		Destroy(room.gameObject);

		// Callers removing several objects pass false and record the snapshot once.
		if( doSave ) {
			ugcLevel.RecordState();
			RecreateRooms( true );
		}
	}

	/// <summary>
	/// The gizmo selection is cleared first, so it holds no destroyed stairs. The scene list and
	/// the model list are removed at the same index.
	/// </summary>
	public void DeleteStairs(LevelEditorStairs stair, bool doSave = true) {
		RTEditor.EditorObjectSelection.Instance.DeselectAllObjects();// Force deselection
		for( int i = 0; i < stairs.Count; ++i ) {
			if( stairs[ i ] == stair ) {
				stairs.RemoveAt( i );
				ugcLevel.stairs.RemoveAt( i );
				break;
			}
		}

		Destroy(stair.gameObject);

		if( doSave ) {
			ugcLevel.RecordState();
			RecreateStairs();
		}
	}

	/// <summary>
	/// Removes the platform from both index-parallel lists, destroys its object and, when doSave is
	/// set, snapshots and rebuilds.
	/// </summary>
	public void DeletePlatform(LevelEditorPlatform platform, bool doSave = true) {
		for( int i = 0; i < platforms.Count; ++i ) {
			if( platforms[ i ] == platform ) {
				platforms.RemoveAt( i );
				ugcLevel.platformStates.RemoveAt( i );
				break;
			}
		}
		
		Destroy(platform.gameObject);
		
		if( doSave ) {
			ugcLevel.RecordState();
			RecreatePlatforms();
		}
	}

	/// <summary>
	/// Same as DeletePlatform for zones. Character links stored inside the zone state go with it.
	/// </summary>
	public void DeleteZone(LevelEditorPlatform zone, bool doSave = true) {
		for( int i = 0; i < zones.Count; ++i ) {
			if( zones[ i ] == zone ) {
				zones.RemoveAt( i );
				ugcLevel.zoneStates.RemoveAt( i );
				break;
			}
		}
		
		Destroy(zone.gameObject);
		
		if( doSave ) {
			ugcLevel.RecordState();
			RecreateZones();
		}
	}

	/// <summary>
	/// Routes a prop or weapon proxy to its model delete, then drops and destroys the proxy.
	/// Removing a prop that affects navigation flags the navigation graph view for an update.
	/// </summary>
	public void DeleteLevelObjectAndProxy(LevelEditorProxy proxy, bool doSave = true) {
		if( proxy.isProp) {
			if( proxy.isStaticNav ) {
				VisualiseRecastGraph.RequireUpdate = true;
			}
			DeleteProp( proxy.levelEditorObject as LevelEditorProp, doSave );
			proxyProps.Remove( proxy.gameObject );
		}
		else if( proxy.isWeapon) {
			DeleteWeapon ( proxy.levelEditorObject as LevelEditorWeapon, doSave );
			proxyWeapons.Remove( proxy.gameObject );
		}
	
		Destroy( proxy.gameObject );
	}

	/// <summary>
	/// Only character proxies are handled. Any other proxy is left alone.
	/// </summary>
	public void DeleteCharacterAndProxy(LevelEditorProxy proxy, bool doSave = true) {
		if( proxy.isCharacter) {
			DeleteCharacter( proxy.id, doSave );
			proxyCharacters.Remove( proxy.gameObject );
			Destroy( proxy.gameObject );
		}
	}

	/// <summary>
	/// Finds the weapon in the model by reference and removes the first match.
	/// </summary>
	public void DeleteWeapon(LevelEditorWeapon weapon, bool doSave = true) {
		RTEditor.EditorObjectSelection.Instance.DeselectAllObjects();// Force deselection
		int count = ugcLevel.weapons.Count;
		for( int i = 0; i < count; ++i ) {
			if( ugcLevel.weapons[ i ] == weapon ) {
				ugcLevel.weapons.RemoveAt( i );
				break;
			}
		}
		if( doSave ) {
			RecordState();
			RecreateObjects();
		}
	}

	public void DeleteProp(LevelEditorProp prop, bool doSave = true) {
		RTEditor.EditorObjectSelection.Instance.DeselectAllObjects();// Force deselection
		int count = ugcLevel.props.Count;
		for( int i = 0; i < count; ++i ) {
			if( ugcLevel.props[ i ] == prop ) {
				ugcLevel.props.RemoveAt( i );
				break;
			}
		}
		if( doSave ) {
			RecordState();
			RecreateObjects();
		}
	}

	/// <summary>
	/// Removes the first model character with the given id.
	/// </summary>
	public void DeleteCharacter(ushort characterID, bool doSave = true) {
		RTEditor.EditorObjectSelection.Instance.DeselectAllObjects();// Force deselection
		int count = ugcLevel.characters.Count;
		for( int i = 0; i < count; ++i ) {
			if( ugcLevel.characters[ i ].id == characterID ) {
				ugcLevel.characters.RemoveAt( i );
				break;
			}
		}
		if( doSave ) {
			RecordState();
			RecreateCharacters();
		}
	}

	/// <summary>
	/// Destroys all room and door proxy objects, rebuilds rooms from ugcLevel.roomStates in order,
	/// reselects the previously selected room by id, regenerates each mesh and recreates door
	/// proxies.
	/// </summary>
	public void RecreateRooms( bool canRedo = true ) {
		// The selected id is read before the old objects are destroyed. It is -1 when nothing is
		// selected.
		int selectedRoomID = -1;
		if( selectedRoom ) {
			selectedRoomID = selectedRoom.roomState.roomID;
		}

		int count = rooms.Count;
		for( int i = 0; i < count; ++i ) {
			GameObject.Destroy(rooms[ i ]); 
		}

		rooms.Clear();

		count = proxyDoors.Count;
		for( int i = 0; i < count; ++i ) {
			GameObject.Destroy( proxyDoors[ i ] );
		}

		proxyDoors.Clear();
		// In Rooms edit sub mode the selector is hidden, since no wall is selected after a
		// rebuild.
		if( CurrentMainMode == EditMode.Rooms && LevelEditorUI.Instance && CurrentSubMode == SubMode.EditRooms ) {
			LevelEditorUI.Instance.selectorWindow.Hide();
		}

		// Recreate rooms
		count = ugcLevel.roomStates.Count;
		for( int i = 0; i < count; ++i ) {
			GameObject newGO = new GameObject();
			LevelEditorRoom room = newGO.AddComponent<LevelEditorRoom>();
			room.wallCornerSelectorPrefab = wallCornerSelectorPrefab;
			room.wallCenterSelectorPrefab = wallCenterSelectorPrefab;
			room.roomState = ugcLevel.roomStates[ i ];
			// The room object sits at its floor height, and its corners give the x/z outline.
			newGO.transform.position = new Vector3(0f, room.roomState.roomInfo.yPosition, 0f);
			room.ugcLevel = ugcLevel;
			room.BasicRecordState();
			rooms.Add( room );
		}

		// First pass setup rooms
		count = rooms.Count;
		// The hide-walls toggle is applied to the new rooms, since each rebuild creates visible
		// walls.
		bool hideWalls = LevelEditorUI.Instance.hideWalls.isOn;
		for( int i = 0; i < count; ++i ) {
			LevelEditorRoom r = rooms[ i ];

			// Reselects by id. For a previously selected room with id 4, the new room with roomID
			// 4 becomes selectedRoom and its property panel is refreshed.
			if(selectedRoomID >= 0 && r.roomState.roomID == (byte)selectedRoomID ) {
				selectedRoom = r;
				selectedRoom.Selected = true;
				selectedRoom.RemoveHighlight();
				if( CurrentSubMode == SubMode.PaintRooms ) {
					Instance.ShowPaintOptions();
				}
				LevelEditorUI.Instance.UpdateRoomProperties();
			}

			r.FullRegenerate();

			if( hideWalls ) {
				r.wallsRenderer.enabled = false;
			}
			// Door proxies are placed only for walls that need a door and whose connection names
			// this room as master, so each shared doorway gets one proxy.
			if( r.HasAWallConnection(true) ) { // Only do linkage for master rooms so to not repeat
				int wallCount = r.roomState.wallConnections.Count;

				for( int j = 0; j < wallCount; ++j ) {
					if( r.roomState.wallConnections[ j ].NeedsDoor() && r.roomState.wallConnections[ j ].ThisRoomIsMaster( r, j ) ) {
						CreateDoorProxy( r.roomState.wallConnections[ j ].doorProp, r, j );
					}
				}
			}
		}

		// Rebuilt geometry changes the walkable area, so the navigation graph view is flagged.
		VisualiseRecastGraph.RequireUpdate = true;
	}

	/// <summary>
	/// Like RecreateRooms, for platforms. Reselection happens inside the build loop, before the
	/// meshes are regenerated.
	/// </summary>
	public void RecreatePlatforms() {
		int selectedPlatformID = -1;
		if( selectedPlatform ) {
			selectedPlatformID = selectedPlatform.platformState.platformID;
		}

		int count = platforms.Count;
		for( int i = 0; i < count; ++i ) {
			GameObject.Destroy( platforms[ i ] );
		}

		platforms.Clear();

		// Recreate
		count = ugcLevel.platformStates.Count;
		for( int i = 0; i < count; ++i ) {
			GameObject newGO = new GameObject();
			LevelEditorPlatform platform = newGO.AddComponent<LevelEditorPlatform>();
			platform.wallCornerSelectorPrefab = wallCornerSelectorPrefab;
			platform.wallCenterSelectorPrefab = wallCenterSelectorPrefab;
			platform.platformState = ugcLevel.platformStates[ i ];
			platform.roomInfo = platform.platformState.roomInfo;

			newGO.transform.position = new Vector3(0f, platform.roomInfo.yPosition, 0f);
			platform.ugcLevel = ugcLevel;

			// The current corners are stored as the last state of each new platform.
			platform.lastStateCorners = platform.corners.ToArray();
			platforms.Add( platform );
			if( selectedPlatformID >= 0 && platform.platformState.platformID == (byte)selectedPlatformID ) {
				selectedPlatform = platform;
				selectedPlatform.Selected = true;
				selectedPlatform.RemoveHighlight();
				Instance.ShowPaintOptions();
				LevelEditorUI.Instance.UpdatePlatformProperties();
			}
		}

		// First pass setup platforms
		count = platforms.Count;
		for( int i = 0; i < count; ++i ) {
			LevelEditorPlatform r = platforms[ i ];
			r.FullRegenerate();
		}

		VisualiseRecastGraph.RequireUpdate = true;
	}

	/// <summary>
	/// Like RecreatePlatforms, for logic zones. End zones get their own material, and zones are
	/// forced convex.
	/// </summary>
	public void RecreateZones() {
		int selectedZoneID = -1;
		if( selectedZone ) {
			selectedZoneID = selectedZone.zoneState.zoneID;
		}

		int count = zones.Count;
		for( int i = 0; i < count; ++i ) {
			GameObject.Destroy( zones[ i ] );
		}

		zones.Clear();

		// Recreate
		count = ugcLevel.zoneStates.Count;
		for( int i = 0; i < count; ++i ) {
			GameObject newGO = new GameObject();
			LevelEditorPlatform logicZone = newGO.AddComponent<LevelEditorPlatform>();
			logicZone.wallCornerSelectorPrefab = wallCornerSelectorPrefab;
			logicZone.wallCenterSelectorPrefab = wallCenterSelectorPrefab;
			logicZone.zoneState = ugcLevel.zoneStates[ i ];
			logicZone.roomInfo = logicZone.zoneState.roomInfo;

			newGO.transform.position = new Vector3(0f, logicZone.roomInfo.yPosition, 0f);
			logicZone.forceMaterial = logicZone.zoneState.EndZone ? zoneEndZoneMaterial : zoneMaterial;
			logicZone.forceConvex = true;
			logicZone.ugcLevel = ugcLevel;

			logicZone.lastStateCorners = logicZone.corners.ToArray();
			zones.Add( logicZone );
			if( selectedZoneID >= 0 && logicZone.zoneState.zoneID == (byte)selectedZoneID ) {
				selectedZone = logicZone;
				selectedZone.Selected = true;
				selectedZone.RemoveHighlight();
				LevelEditorUI.Instance.UpdateZoneProperties();
			}
		}

		// First pass setup zones
		count = zones.Count;
		for( int i = 0; i < count; ++i ) {
			LevelEditorPlatform r = zones[ i ];
			r.FullRegenerate();
		}

		VisualiseRecastGraph.RequireUpdate = true;

	}

	/// <summary>
	/// Rebuilds stairs from the model. Reselection also goes through the RTEditor selection, so the
	/// gizmos attach to the rebuilt stairs.
	/// </summary>
	public void RecreateStairs() {
		int selectedStairsID = -1;
		if( selectedStairs ) {
			selectedStairsID = selectedStairs.stairsInfo.stairsID;
		}

		// Cleared before the old objects are destroyed, so the gizmo selection holds no dead
		// objects.
		EditorObjectSelection.Instance.DeselectAllObjects();

		int count = stairs.Count;
		for( int i = 0; i < count; ++i ) {
			GameObject.Destroy( stairs[ i ] );
		}

		stairs.Clear();

		// Recreate
		count = ugcLevel.stairs.Count;
		for( int i = 0; i < count; ++i ) {
			GameObject newGO = new GameObject();
			LevelEditorStairs stair = newGO.AddComponent<LevelEditorStairs>();
			stair.stairsInfo = ugcLevel.stairs[ i ];
			newGO.transform.position = stair.stairsInfo.position;
			newGO.transform.rotation = stair.stairsInfo.rotation;

			// In Stairs mode the new proxies go on the selectable layer at once. Otherwise SetMode
			// switches the layer when Stairs mode is entered.
			if( CurrentMainMode == EditMode.Stairs ) {
				stair.proxy.SelectLayer();
			}

			stairs.Add( stair );
			if( selectedStairsID >= 0 && stair.stairsInfo.stairsID == (byte)selectedStairsID ) {
				selectedStairs = stair;
				selectedStairs.selected = true;
				// Selects the stairs object and all its children in RTEditor, then notifies
				// listeners, as a click would.
				List<GameObject> objs = RTEditor.GameObjectExtensions.GetAllChildrenIncludingSelf( stair.gameObject );
				EditorObjectSelection.Instance.SelectGameObjectCollection( objs );
				ObjectSelectionChangedMessage.SendToInterestedListeners();
				selectedStairs.RemoveHighlight();
				Instance.ShowPaintOptions();
				LevelEditorUI.Instance.UpdateStairsProperties();
			}
		}

		count = stairs.Count;
		for( int i = 0; i < count; ++i ) {
			stairs[ i ].FullRegenerate();
		}

		VisualiseRecastGraph.RequireUpdate = true;
	}

	/// <summary>
	/// Rebuilds all prop and weapon proxies from the model and reselects the previous prop or
	/// weapon by id. Proxy order matches the model lists, which RecordState relies on.
	/// </summary>
	public void RecreateObjects() {
		int selectedPropID = -1;
		if(selectedProp != null) {
			selectedPropID = selectedProp.id;
		}
		int selectedWeaponID = -1;
		if(selectedWeapon != null) {
			selectedWeaponID = selectedWeapon.id;
		}

		// Cleared so that only a rebuilt object with a matching id is selected again.
		selectedProp = null;
		selectedWeapon = null;
		EditorObjectSelection.Instance.DeselectAllObjects();

		for( int i = 0; i < proxyProps.Count; ++i ) {
			Destroy( proxyProps[ i ] );
		}
		for( int i = 0; i < proxyWeapons.Count; ++i ) {
			Destroy( proxyWeapons[ i ] );
		}
		proxyProps.Clear();
		proxyWeapons.Clear();

		for( int i = 0; i < ugcLevel.props.Count; ++i ) {
			GameObject obj = (GameObject)Instantiate( props.proxies[(int)ugcLevel.props[ i ].objectIndex],
	                					               ugcLevel.props[ i ].position,
	               				        		       ugcLevel.props[ i ].rotation);
			LevelEditorProxy proxy = obj.GetComponent<LevelEditorProxy>();
			proxy.isProp = true;
			proxy.levelEditorObject = ugcLevel.props[ i ];
			proxy.id = proxy.levelEditorObject.id;
			// Only the object just placed with C has the pending snap id. It is snapped onto
			// surfaces by the translation gizmo.
			if( proxy.id == snapPropId ) {
				translationGizmo.SnapObject( obj );
			}
			// The model object keeps a reference to its new proxy, which the reselection below
			// uses.
			proxy.levelEditorObject.gameObject = obj;

			if( CurrentMainMode == EditMode.Props ) {
				proxy.SelectLayer();
			}

			proxyProps.Add( obj );
			if( selectedPropID >= 0 && proxy.levelEditorObject.id == (ushort)selectedPropID ) {
				selectedProp = ugcLevel.props[ i ];
			}
		}
		for( int i = 0; i < ugcLevel.weapons.Count; ++i ) {
			GameObject obj = (GameObject)Instantiate( weapons.proxies[(int)ugcLevel.weapons[ i ].objectIndex],
	                					               ugcLevel.weapons[ i ].position,
	               				        		       ugcLevel.weapons[ i ].rotation);
			LevelEditorProxy proxy = obj.GetComponent<LevelEditorProxy>();
			proxy.isWeapon = true;
			proxy.levelEditorObject = ugcLevel.weapons[ i ];
			proxy.id = proxy.levelEditorObject.id;
			if( proxy.id == snapWeaponId ) {
				translationGizmo.SnapObject( obj );
			}
			proxy.levelEditorObject.gameObject = obj;

			if( CurrentMainMode == EditMode.Props ) {
				proxy.SelectLayer();
			}
			proxyWeapons.Add( obj );
			if( selectedWeaponID >= 0 && proxy.levelEditorObject.id == (ushort)selectedWeaponID ) {
				selectedWeapon = ugcLevel.weapons[ i ];
			}
		}

		// Reset so that later rebuilds do not snap the same object again.
		snapPropId = 65535;
		snapWeaponId = 65535;

		if(selectedProp != null) {
			List<GameObject> objs = RTEditor.GameObjectExtensions.GetAllChildrenIncludingSelf(selectedProp.gameObject);
			EditorObjectSelection.Instance.SelectGameObjectCollection( objs );
			ObjectSelectionChangedMessage.SendToInterestedListeners();
			LevelEditorUI.Instance.UpdatePropProperties();
		}

		if(selectedWeapon != null) {
			List<GameObject> objs = RTEditor.GameObjectExtensions.GetAllChildrenIncludingSelf(selectedWeapon.gameObject);
			EditorObjectSelection.Instance.SelectGameObjectCollection( objs );
			ObjectSelectionChangedMessage.SendToInterestedListeners();
			LevelEditorUI.Instance.UpdateWeaponProperties();
		}
	}

	/// <summary>
	/// Rebuilds character proxies in model order, adds faction markers, places the player spawn
	/// proxies from the model and reselects the previous character by id.
	/// </summary>
	public void RecreateCharacters() {
		int selectedCharacterID = -1;
		if(selectedCharacter != null) {
			selectedCharacterID = selectedCharacter.characterId;
		}

		selectedCharacter = null;
		EditorObjectSelection.Instance.DeselectAllObjects();

		for( int i = 0; i < proxyCharacters.Count; ++i ) {
			GameObject.Destroy(proxyCharacters[ i ]);
		}
		proxyCharacters.Clear();

		for( int i = 0; i < ugcLevel.characters.Count; ++i ) {
			GameObject obj = (GameObject)Instantiate( characters.humanProxy,
	                					               ugcLevel.characters[ i ].position,
	               				        		       ugcLevel.characters[ i ].rotation);
			LevelEditorProxy proxy = obj.GetComponent<LevelEditorProxy>();
			proxy.isCharacter = true;
			proxy.id = ugcLevel.characters[ i ].id;
			LevelEditorCharacter levelChar = obj.GetComponent<LevelEditorCharacter>();
			levelChar.characterId = ugcLevel.characters[i].id;
			levelChar.character = ugcLevel.characters[i];
			levelChar.Setup();

			if( CurrentMainMode == EditMode.Characters ) {
				proxy.SelectLayer();
			}

			proxyCharacters.Add( obj );

			GameObject factionObj = null;
			// Faction 7 gets the player marker, and factions 1 to 6 use factionObjects[ faction -
			// 1 ], so faction 3 uses element 2. Faction 0 and values above 7 get no marker.
			if( levelChar.character.faction == 7 ) {
				factionObj = GameObject.Instantiate<GameObject>( factionPlayer );
			}
			else if( levelChar.character.faction > 0 && levelChar.character.faction < 7 ) {
				factionObj = GameObject.Instantiate<GameObject>( factionObjects[ levelChar.character.faction - 1 ]);
			}
			// The marker is parented to the character proxy with zero local offset and rotation,
			// so it moves with it.
			if( factionObj ) {
				factionObj.transform.SetParent( obj.transform );
				factionObj.transform.localPosition = Vector3.zero;
				factionObj.transform.localRotation = Quaternion.identity;
			}
			if( selectedCharacterID >= 0 && levelChar.characterId == (ushort)selectedCharacterID ) {
				selectedCharacter = levelChar;
			}
		}

		// proxyPlayers is indexed into ugcLevel.playerSpawns, so the spawn list needs at least as
		// many entries as there are player proxies.
		for( int i = 0; i < proxyPlayers.Count; ++i ) {
			proxyPlayers[ i ].transform.position = ugcLevel.playerSpawns[ i ].position;
			proxyPlayers[ i ].transform.rotation = ugcLevel.playerSpawns[ i ].rotation;
			LevelEditorProxy proxy = proxyPlayers[ i ].GetComponent<LevelEditorProxy>();
			proxy.isPlayer = true;
			if( CurrentMainMode == EditMode.Characters ) {
				proxy.SelectLayer();
			}
		}

		if(selectedCharacter != null) {
			List<GameObject> objs = RTEditor.GameObjectExtensions.GetAllChildrenIncludingSelf(selectedCharacter.gameObject);
			EditorObjectSelection.Instance.SelectGameObjectCollection( objs );
			ObjectSelectionChangedMessage.SendToInterestedListeners();
			ShowWeaponsForCharacterOptions();
			LevelEditorUI.Instance.UpdateCharacterProperties();
		}
	}



	/// <summary>
	/// True only while the source is playing and the last clip started by PlayMusic had this index.
	/// </summary>
	public bool IsPlayingMusicIndex( int index ) {
		return musicSource.isPlaying && currentMusicIndex == index;
	}

	/// <summary>
	/// With the default arguments, the clip is set if needed and Play is called. restartIfSame
	/// stops a playing source first. When both flags are false and the clip is already set, nothing
	/// is done.
	/// </summary>
	public void PlayMusic( int musicIndex, bool resumeIfSame = true, bool restartIfSame = false ) {
		AudioClip clip = music.clips[ musicIndex ];
		if( resumeIfSame || restartIfSame || clip != musicSource.clip ) {
			currentMusicIndex = musicIndex;
			if( restartIfSame && musicSource.isPlaying ) {
				musicSource.Stop();
			}
			if( clip != musicSource.clip ) {
				musicSource.clip = clip;
			}
			musicSource.Play();
		}
	}

	public void PauseMusic() {
		musicSource.Pause();
	}

	public void StopMusic() {
		currentMusicIndex = -1;
		musicSource.Stop();
	}

	/// <summary>
	/// Checks only the selection that belongs to the current main mode.
	/// </summary>
	public bool HasSelectedObject() {
		return ( CurrentMainMode == EditMode.Characters && selectedCharacter != null ) ||
			( CurrentMainMode == EditMode.Rooms && selectedRoom != null ) ||
			( CurrentMainMode == EditMode.Props && ( selectedProp != null || selectedWeapon != null ) ) ||
			( CurrentMainMode == EditMode.Platforms && selectedPlatform != null ) ||
			( CurrentMainMode == EditMode.Stairs && selectedStairs != null ) ||
			( CurrentMainMode == EditMode.Logic && selectedZone != null );
	}

	/// <summary>
	/// Toggles wall renderers of the current room objects. RecreateRooms applies the hide-walls
	/// toggle again on each rebuild.
	/// </summary>
	public void SetWallsVisibility( bool visible ) {
		int count = rooms.Count;
		for( int i = 0; i < count; ++i ) {
			rooms[ i ].wallsRenderer.enabled = visible;
		}
	}

	/// <summary>
	/// Looks up the room's index. A room not in the list gives -1, which the index overload then
	/// uses directly.
	/// </summary>
	public bool DoesRoomIntersectAnotherRoom( LevelEditorRoom room ) {
		int index = rooms.IndexOf( room );
		return DoesRoomIntersectAnotherRoom( index );
	}

	/// <summary>
	/// A pair is tested only unless both rooms have doBackfacesOnWalls. Two such rooms may overlap,
	/// while a room with that flag next to one without it is still tested.
	/// </summary>
	public bool DoesRoomIntersectAnotherRoom( int roomIndex ) {
		int count = rooms.Count;
		for( int i = 0; i < count; ++i ) {
			if( roomIndex != i ) {
				if(!rooms[roomIndex].roomState.roomInfo.doBackfacesOnWalls ||
					!rooms[i].roomState.roomInfo.doBackfacesOnWalls) {

					if( rooms[ roomIndex ].IntersectsOtherRoom( rooms[ i ] ) ) {
						return true;
					}
				}
			}
		}
		return false;
	}

	/// <summary>
	/// With doesAllowIntersects true, rooms with doBackfacesOnWalls are skipped, so the box may
	/// overlap them. With false, every room is tested.
	/// </summary>
	public bool DoesBoxIntersectARoom(Vector3 min, Vector3 max, bool doesAllowIntersects) {
		int count = rooms.Count;
		for( int i = 0; i < count; ++i ) {
			if(!doesAllowIntersects || !rooms[i].roomState.roomInfo.doBackfacesOnWalls) {
				if( rooms[ i ].IntersectsBox( min, max ) ) {
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Finds the first room, in list order and other than ignoreRoom, with a wall center within the
	/// squared pixel distance of the cursor. It returns that room, the wall's start corner and the
	/// wall length. With no match it returns false, null, -1 and -1.
	/// </summary>
	public bool FindWallCenterInRange( LevelEditorRoom ignoreRoom, float pixelDistanceSqr, out float otherRoomsWallLength,
		out LevelEditorRoom foundRoom, out int foundRoomCornerIndex ) {
		bool result = false;
		foundRoom = null;
		foundRoomCornerIndex = -1;
		otherRoomsWallLength = -1f;

		int count = rooms.Count;
		for( int i = 0; i < count; ++i ) {
			LevelEditorRoom room = rooms[ i ];
			if( room == ignoreRoom ) {
				continue;
			}

			int centerCornerIndex = room.GetCenterInPixelRangeOfCursor( pixelDistanceSqr, true );
			if( centerCornerIndex >= 0 ) {
				UGCLevel.UGCVector2 roomCornerA = room.corners[ centerCornerIndex ];
				UGCLevel.UGCVector2 roomCornerB = room.corners[ room.NextCorner( centerCornerIndex ) ];
				foundRoom = room;
				foundRoomCornerIndex = centerCornerIndex;
				// The wall length is the distance from the wall's start corner to the next corner.
				otherRoomsWallLength = Vector2.Distance( roomCornerA.AsVector2, roomCornerB.AsVector2 );

				result = true;
				break;
			}
		}

		return result;
	}

	/// <summary>
	/// Clears the hover highlight of every room. SetMode calls it when leaving a selection sub
	/// mode.
	/// </summary>
	public void RemoveHighlightFromAllRooms() {
		int count = rooms.Count;
		for( int i = 0; i < count; ++i ) {
			rooms[ i ].RemoveHighlight();
		}
	}

	public void RemoveHighlightFromAllPlatforms() {
		int count = platforms.Count;
		for( int i = 0; i < count; ++i ) {
			platforms[ i ].RemoveHighlight();
		}
	}

	public void RemoveHighlightFromAllStairs() {
		int count = stairs.Count;
		for( int i = 0; i < count; ++i ) {
			stairs[ i ].RemoveHighlight();
		}
	}

	/// <summary>
	/// Switches main and sub mode. It drops the selections that do not belong to the new mode,
	/// moves proxies between the selectable and non-selectable layers, shows or hides the room
	/// placer, sets up the selector window and notifies the UI. When nothing changes, only the
	/// enemy selectors and the link state are reset.
	/// </summary>
	public static void SetMode( EditMode mainMode, SubMode subMode = SubMode.EditRooms) {
		Instance.ClearEnemySelectors();
		Instance.connectingLogic = false;

		// Only modes with sub modes may change the sub mode
		if( mainMode != EditMode.Rooms && mainMode != EditMode.Platforms && mainMode != EditMode.Stairs && mainMode != EditMode.Logic ) {
			subMode = CurrentSubMode;
		}

		if( mainMode != CurrentMainMode || subMode != CurrentSubMode ) {
			// A kind's selection is kept only while staying in that kind's mode outside Add sub
			// mode. For example, going from Rooms edit to Rooms paint keeps selectedRoom.
			if( mainMode != EditMode.Rooms || subMode == SubMode.AddRooms ) {
				if( Instance.selectedRoom ) {
					Instance.selectedRoom.RemoveHighlight();
					Instance.selectedRoom.Selected = false;
				}
				Instance.selectedRoom = null;
			}
			if( mainMode != EditMode.Platforms || subMode == SubMode.AddRooms ) {
				if( Instance.selectedPlatform ) {
					Instance.selectedPlatform.RemoveHighlight();
					Instance.selectedPlatform.Selected = false;
				}
				Instance.selectedPlatform = null;
			}
			if( mainMode != EditMode.Stairs || subMode == SubMode.AddRooms ) {
				if( Instance.selectedStairs ) {
					Instance.selectedStairs.RemoveHighlight();
					Instance.selectedStairs.selected = false;
				}
				EditorObjectSelection.Instance.DeselectAllObjects();
				Instance.selectedStairs = null;
			}
			if( mainMode != EditMode.Logic || subMode == SubMode.AddRooms ) {
				if( Instance.selectedZone ) {
					Instance.selectedZone.RemoveHighlight();
					Instance.selectedZone.Selected = false;
				}
				Instance.selectedZone = null;
			}

			// Stairs and logic zones allow only a single selected object.
			Instance.editorObjectSelection.ObjectSelectionSettings.CanMultiSelect = mainMode != EditMode.Stairs && mainMode != EditMode.Logic;

			// In Stairs and Characters mode the rotation gizmo shows only axis 1. Axes 0 and 2 are
			// hidden.
			if( mainMode == EditMode.Stairs || mainMode == EditMode.Characters ) {
				Instance.rotationGizmo.showAxes[ 0 ] = false;
				Instance.rotationGizmo.showAxes[ 2 ] = false;
			}
			else {
				Instance.rotationGizmo.showAxes[ 0 ] = true;
				Instance.rotationGizmo.showAxes[ 2 ] = true;
			}

			// Uses the old mode, before the assignment below, so the highlights left from hovering
			// in the old mode are cleared.
			if( ( CurrentMainMode == EditMode.Rooms || CurrentMainMode == EditMode.Platforms || CurrentMainMode == EditMode.Stairs ) &&
				( CurrentSubMode == SubMode.EditRooms || CurrentSubMode == SubMode.PaintRooms ) ) {
				Instance.RemoveHighlightFromAllRooms();
				Instance.RemoveHighlightFromAllPlatforms();
				Instance.RemoveHighlightFromAllStairs();
			}

			// Leaving the old mode
			if( mainMode != CurrentMainMode ) {
				EditorObjectSelection.Instance.DeselectAllObjects();
				if( CurrentMainMode == EditMode.Stairs ) {
					for( int i = 0; i < Instance.stairs.Count; ++i ) {
						Instance.stairs[ i ].proxy.NonSelectLayer();
					}
				}
				else if( CurrentMainMode == EditMode.Props ) {
					for( int i = 0; i < Instance.proxyProps.Count; ++i ) {
						Instance.proxyProps[i].GetComponent<LevelEditorProxy>().NonSelectLayer();
					}
					for( int i = 0; i < Instance.proxyWeapons.Count; ++i ) {
						Instance.proxyWeapons[i].GetComponent<LevelEditorProxy>().NonSelectLayer();
					}
				}
				else if( CurrentMainMode == EditMode.Characters ) {
					for( int i = 0; i < Instance.proxyCharacters.Count; ++i ) {
						Instance.proxyCharacters[i].GetComponent<LevelEditorProxy>().NonSelectLayer();
					}
					for( int i = 0; i < Instance.proxyPlayers.Count; ++i ) {
						Instance.proxyPlayers[i].GetComponent<LevelEditorProxy>().NonSelectLayer();
					}
				}
			}

			CurrentMainMode = mainMode;
			CurrentSubMode = subMode;

			LevelEditorUI.Instance.SetButtonsForMode();

			// The drag placement preview is shown only in Add sub mode of the four shape modes.
			if( ( CurrentMainMode == EditMode.Rooms || CurrentMainMode == EditMode.Platforms || CurrentMainMode == EditMode.Logic || CurrentMainMode == EditMode.Stairs ) && CurrentSubMode == SubMode.AddRooms ) {
				Instance.roomPlacer.Show();
			}
			else {
				Instance.roomPlacer.Hide();
			}

			// Entering the new mode
			if( CurrentMainMode == EditMode.Stairs ) {
				for( int i = 0; i < Instance.stairs.Count; ++i ) {
					Instance.stairs[ i ].proxy.SelectLayer();
				}
			}
			else if( CurrentMainMode == EditMode.Props ) {
				for( int i = 0; i < Instance.proxyProps.Count; ++i ) {
					Instance.proxyProps[i].GetComponent<LevelEditorProxy>().SelectLayer();
				}
				for( int i = 0; i < Instance.proxyWeapons.Count; ++i ) {
					Instance.proxyWeapons[i].GetComponent<LevelEditorProxy>().SelectLayer();
				}
			}
			else if( CurrentMainMode == EditMode.Characters) {
				for( int i = 0; i < Instance.proxyCharacters.Count; ++i ) {
					Instance.proxyCharacters[i].GetComponent<LevelEditorProxy>().SelectLayer();
				}
				for( int i = 0; i < Instance.proxyPlayers.Count; ++i ) {
					Instance.proxyPlayers[i].GetComponent<LevelEditorProxy>().SelectLayer();
				}
			}

			// The same rule as in Start, with the new mode.
			Instance.editorObjectSelection.enabled = mainMode != EditMode.Rooms && mainMode != EditMode.Platforms && mainMode != EditMode.Logic;

			// Entering paint sub mode with a shape already selected switches the selector window
			// to paint materials straight away.
			if( mainMode == EditMode.Rooms && subMode == SubMode.PaintRooms ) {
				if( Instance.selectedRoom ) {
					Instance.ShowPaintOptions();
				}
			}
			else if( mainMode == EditMode.Platforms && subMode == SubMode.PaintRooms ) {
				if( Instance.selectedPlatform ) {
					Instance.ShowPaintOptions();
					LevelEditorUI.Instance.ChangedPaintOption();
				}
			}
			else if( mainMode == EditMode.Stairs && subMode == SubMode.PaintRooms ) {
				if( Instance.selectedStairs ) {
					Instance.ShowPaintOptions();
					LevelEditorUI.Instance.ChangedPaintOption();
				}
			}
			else if( mainMode == EditMode.Props ) {
				Instance.ShowPropsOptions();
			}

			LevelEditorUI.Instance.ModeChanged();
		}
	}

	/// <summary>
	/// Logic is not in this list, though SetMode lets Logic change its sub mode.
	/// </summary>
	public static bool DoesModeHaveSubModes( EditMode mode ) {
		return mode == EditMode.Rooms || mode == EditMode.Platforms || mode == EditMode.Stairs;
	}

	/// <summary>
	/// Gets the material. Works in both the editor and the level editor play scene
	/// </summary>
	/// <returns>The material.</returns>
	/// <param name="index">Index.</param>
	public static Material GetMaterial( ushort index ) {
		if( Instance == null ) {
			if( index >= LevelEditorPlay.Instance.paintMaterials.all.Length ) {
				index = 0;
			}
			return LevelEditorPlay.Instance.paintMaterials.all[ index ];
		}
		else {
			if( index >= Instance.paintMaterials.all.Length ) {
				index = 0;
			}
			return Instance.paintMaterials.all[ index ];
		}
	}

	/// <summary>
	/// Sets the selector window to paint materials. The window is rebuilt only when it does not
	/// already show one "PAINT" category whose first icon is the first paint icon; otherwise the
	/// current index is left as it is.
	/// </summary>
	public void ShowPaintOptions() {
		LevelEditorUI.CurrentSelectorSetting = LevelEditorUI.SelectorWindowSetting.Paint;
		bool matches = false;
		if( LevelEditorUI.Instance.selectorWindow.panelCategories != null && LevelEditorUI.Instance.selectorWindow.panelCategories.Length == 1 && LevelEditorUI.Instance.selectorWindow.panelCategories[  0 ].name == "PAINT") {
			matches = true;
		}
		if( !matches ) {
			LevelEditorUI.Instance.selectorWindow.Select( 0 );
			if( LevelEditorUI.Instance.selectorWindow.icons == null || LevelEditorUI.Instance.selectorWindow.icons.Length == 0 ||
				LevelEditorUI.Instance.selectorWindow.icons[ 0 ] == null || LevelEditorUI.Instance.selectorWindow.icons[ 0 ].Length == 0 ||
					LevelEditorUI.Instance.selectorWindow.icons[ 0 ][ 0 ] != paintMaterials.icons[ 0 ] ) {
				
				LevelEditorUI.Instance.SetupSelectorWindow( paintMaterials.icons,
			                                           new LevelEditorSelector.PanelCategory("PAINT", new LevelEditorSelector.PanelSubCategory("ALL", paintMaterials.indicesAll),
			                                                                                new LevelEditorSelector.PanelSubCategory("MATTE", paintMaterials.indicesMatte),
			                                                                                new LevelEditorSelector.PanelSubCategory("GLOSSY", paintMaterials.indicesGlossy),
			                                                                                new LevelEditorSelector.PanelSubCategory("TEXTURED", paintMaterials.indicesTextured),
			                                                                                new LevelEditorSelector.PanelSubCategory("BUMPED", paintMaterials.indicesBumped) ) );
			}
		}
	}

	/// <summary>
	/// Sets the selector window to weapons, for choosing a character's weapon. The window is
	/// rebuilt and reset to index 0 only when it does not already show a single "WEAPONS" category.
	/// </summary>
	public void ShowWeaponsForCharacterOptions() {
		LevelEditorUI.CurrentSelectorSetting = LevelEditorUI.SelectorWindowSetting.Weapons;
		bool matches = false;
		if( LevelEditorUI.Instance.selectorWindow.panelCategories != null && LevelEditorUI.Instance.selectorWindow.panelCategories.Length == 1 && LevelEditorUI.Instance.selectorWindow.panelCategories[  0 ].name == "WEAPONS") {
			matches = true;
		}
		if( !matches ) {
			LevelEditorUI.Instance.selectorWindow.Select( 0 );
			LevelEditorUI.Instance.SetupSelectorWindow( weapons.icons,
		                                           new LevelEditorSelector.PanelCategory("WEAPONS", new LevelEditorSelector.PanelSubCategory("ALL", weapons.indicesAll),
		                                                                                new LevelEditorSelector.PanelSubCategory("BIKER BAR", weapons.indicesBikerBar),
		                                                                                new LevelEditorSelector.PanelSubCategory("DISCO", weapons.indicesDisco),
		                                                                                new LevelEditorSelector.PanelSubCategory("PRISON", weapons.indicesPrison),
		                                                                                new LevelEditorSelector.PanelSubCategory("PIRATE COVE", weapons.indicesPirateCove),
		                                                                                new LevelEditorSelector.PanelSubCategory("ARENA", weapons.indicesArena),
		                                                                                new LevelEditorSelector.PanelSubCategory("OTHER", weapons.indicesOther) ) );
		}
	}

	/// <summary>
	/// Sets up the two-category selector used in Props mode, with weapons as category 0 and props
	/// as category 1. Update's placement depends on this order. Prop icons are set for category 1
	/// separately.
	/// </summary>
	public void ShowPropsOptions() {
		LevelEditorUI.CurrentSelectorSetting = LevelEditorUI.SelectorWindowSetting.Props;
		bool matches = false;
		if( LevelEditorUI.Instance.selectorWindow.panelCategories != null &&
			LevelEditorUI.Instance.selectorWindow.panelCategories.Length == 2 && 
			LevelEditorUI.Instance.selectorWindow.panelCategories[  0 ].name == "WEAPONS" && 
			LevelEditorUI.Instance.selectorWindow.panelCategories[  1 ].name == "PROPS") {
			matches = true;
		}
		if( !matches ) {
			LevelEditorUI.Instance.selectorWindow.Select( 0 );
			LevelEditorUI.Instance.SetupSelectorWindow( weapons.icons,
		                                          new LevelEditorSelector.PanelCategory("WEAPONS", new LevelEditorSelector.PanelSubCategory("ALL", weapons.indicesAll),
		                                                                                new LevelEditorSelector.PanelSubCategory("BIKER BAR", weapons.indicesBikerBar),
		                                                                                new LevelEditorSelector.PanelSubCategory("DISCO", weapons.indicesDisco),
		                                                                                new LevelEditorSelector.PanelSubCategory("PRISON", weapons.indicesPrison),
		                                                                                new LevelEditorSelector.PanelSubCategory("PIRATE COVE", weapons.indicesPirateCove),
		                                                                                new LevelEditorSelector.PanelSubCategory("ARENA", weapons.indicesArena),
		                                                                                new LevelEditorSelector.PanelSubCategory("OTHER", weapons.indicesOther) ),
		                                           new LevelEditorSelector.PanelCategory("PROPS", new LevelEditorSelector.PanelSubCategory("ALL", props.indicesAll),
		                                                                                new LevelEditorSelector.PanelSubCategory("BIKER BAR", props.indicesBikerBar),
		                                                                                new LevelEditorSelector.PanelSubCategory("DISCO", props.indicesDisco),
		                                                                                  new LevelEditorSelector.PanelSubCategory("PRISON", props.indicesPrison),
		                                                                                new LevelEditorSelector.PanelSubCategory("PIRATE COVE", props.indicesPirateCove),
		                                                                                new LevelEditorSelector.PanelSubCategory("ARENA", props.indicesArena),
		                                                                                new LevelEditorSelector.PanelSubCategory("LIGHTS", props.indicesLights),
		                                                                                new LevelEditorSelector.PanelSubCategory("OTHER", props.indicesOther) ) );
			LevelEditorUI.Instance.selectorWindow.SetIconsForCagegory( 1, props.icons );
		}
	}

	/// <summary>
	/// Shows the single-door list. The window is rebuilt only when it is not already one "DOORS"
	/// category with one "SINGLE" subcategory.
	/// </summary>
	public void ShowSingleDoorOptions() {
		LevelEditorUI.CurrentSelectorSetting = LevelEditorUI.SelectorWindowSetting.SingleDoors;
		bool matches = false;
		if( LevelEditorUI.Instance.selectorWindow.panelCategories != null && LevelEditorUI.Instance.selectorWindow.panelCategories.Length == 1 && LevelEditorUI.Instance.selectorWindow.panelCategories[  0 ].name == "DOORS" && 
			LevelEditorUI.Instance.selectorWindow.panelCategories[0].panelSubCategories != null &&
			LevelEditorUI.Instance.selectorWindow.panelCategories[0].panelSubCategories.Length == 1 && LevelEditorUI.Instance.selectorWindow.panelCategories[0].panelSubCategories[0].name == "SINGLE") {
			matches = true;
		}
		if( !matches ) {
			LevelEditorUI.Instance.selectorWindow.Select( 0 );
			LevelEditorUI.Instance.SetupSelectorWindow( doors.icons,
		                                           new LevelEditorSelector.PanelCategory("DOORS", new LevelEditorSelector.PanelSubCategory("SINGLE", doors.indicesSingleDoors) ) );
		}
	}

	/// <summary>
	/// Same as ShowSingleDoorOptions, but with the "DOUBLE" subcategory and the double-door
	/// indices.
	/// </summary>
	public void ShowDoubleDoorOptions() {
		LevelEditorUI.CurrentSelectorSetting = LevelEditorUI.SelectorWindowSetting.DoubleDoors;
		bool matches = false;
		if( LevelEditorUI.Instance.selectorWindow.panelCategories != null && LevelEditorUI.Instance.selectorWindow.panelCategories.Length == 1 && LevelEditorUI.Instance.selectorWindow.panelCategories[  0 ].name == "DOORS" && 
			LevelEditorUI.Instance.selectorWindow.panelCategories[0].panelSubCategories != null &&
			LevelEditorUI.Instance.selectorWindow.panelCategories[0].panelSubCategories.Length == 1 && LevelEditorUI.Instance.selectorWindow.panelCategories[0].panelSubCategories[0].name == "DOUBLE") {
			matches = true;
		}
		if( !matches ) {
			LevelEditorUI.Instance.selectorWindow.Select( 0 );
			LevelEditorUI.Instance.SetupSelectorWindow( doors.icons,
			                                           new LevelEditorSelector.PanelCategory("DOORS", new LevelEditorSelector.PanelSubCategory("DOUBLE", doors.indicesDoubleDoors) ) );
		}
	}
	
	/// <summary>
	/// True while Control or Command is held on either side. Used for the undo, redo and play
	/// shortcuts.
	/// </summary>
	public static bool IsAnyCtrlOrCommandKeyPressed() {
		return Input.GetKey( KeyCode.LeftControl ) || Input.GetKey( KeyCode.RightControl ) || Input.GetKey( KeyCode.LeftCommand ) || Input.GetKey( KeyCode.RightCommand );
	}
	
	public static bool IsAnyShiftKeyPressed() {
		return Input.GetKey( KeyCode.LeftShift ) || Input.GetKey( KeyCode.RightShift );
	}

	/// <summary>
	/// Returns true for every proxy.
	/// </summary>
	public static bool IsProxyForCurrentMode( LevelEditorProxy proxy ) {
		return true;
	}


	/// <summary>
	/// Shared by all shape modes: Add drags out new shapes, Edit selects and reshapes them, Paint
	/// assigns materials to the selected one.
	/// </summary>
	public enum SubMode {
		AddRooms,
		EditRooms,
		PaintRooms
	}

	/// <summary>
	/// All the level editor paths, like levels, steam uploads etc
	/// </summary>
	public static string[] CreatedLevelFiles = new string[ 0 ];
	/// <summary>
	/// Simple names without folder or extension, index-parallel to CreatedLevelFiles.
	/// </summary>
	public static string[] CreatedLevelSimpleNames = new string[ 0 ];
	/// <summary>
	/// Hashes of levels played to completion, read by HasLevelBeenCompleted.
	/// </summary>
	public static List<string> SuccessfulLevelPlays = new List<string>(5);
	/// <summary>
	/// Hashes of levels uploaded successfully, added by UploadLevelResult.
	/// </summary>
	public static List<string> UploadedLevels = new List<string>(5);
	/// <summary>
	/// Empty until the level is saved or loaded from the created list. Quick save needs it.
	/// </summary>
	public static string CurrentLevelFile = string.Empty;
	/// <summary>
	/// Used as the name of the preview image and of the save folder.
	/// </summary>
	public static string CurrentLevelSimpleName = "NewLevel";
	public static string md5Hash = string.Empty;
	public static string LastWorkshopLink = string.Empty;

	public static UploadStatus CurrentUploadStatus = UploadStatus.NotUploading;

	/// <summary>
	/// Rescans the created-levels folder for .lev files and rebuilds both index-parallel arrays
	/// from the result.
	/// </summary>
	public static void FindAllLevelFiles() {
		CreatedLevelFiles = SaveManager.GetAllFilesOfType( SaveManager.LocalCreatedLevelsDirectory(), "*.lev", true );
		CreatedLevelSimpleNames = SaveManager.StripExtensions( SaveManager.StripPaths( CreatedLevelFiles ) );
	}

	/// <summary>
	/// Exact, case-sensitive match against the simple names from the last FindAllLevelFiles scan.
	/// </summary>
	public static bool IsUniqueLevelSaveName( string levelSaveName ) {
		bool uniqueName = true;
		int count = CreatedLevelSimpleNames.Length;
		for( int i = 0; i < count; ++i ) {
			if( CreatedLevelSimpleNames[ i ] == levelSaveName ) {
				uniqueName = false;
				break;
			}
		}
		return uniqueName;
	}

	/// <summary>
	/// Saves the current model to the fixed temp file, which PlayTemp and the next OnEnable then
	/// load.
	/// </summary>
	public static void SaveTemp() {
		SaveUGCLevelToFile( Instance.ugcLevel, Path.Combine( SaveManager.LocalTempFilesDirectory(), TempLevelFile ) );
	}

	/// <summary>
	/// Points the play scene at the temp file and sets the values OnEnable uses after the play test
	/// to reload it under the current simple name. It then loads the play scene.
	/// </summary>
	public static void PlayTemp() {
		TestingLevel = true;
		LevelFileToPlay = Path.Combine( SaveManager.LocalTempFilesDirectory(), TempLevelFile );
		
		AutoLoadFile = LevelFileToPlay;
		AutoSetLevelSimpleName = CurrentLevelSimpleName;

		if(string.IsNullOrEmpty( AutoLoadFile )) {
			AutoLoadFile = LevelFileToPlay;
			AutoSetLevelSimpleName = null;
		}

		LoadingLevelName = Instance.ugcLevel.levelName;
		GameManager.LoadLevel( "LevelEditorPlay", false, -1, 0ul );
	}

	/// <summary>
	/// File layout before compression: the version byte, one byte for the name length, the UTF-8
	/// name, a 4-byte extra-data length, the extra data, then the level data. On success it writes
	/// the compressed bytes and sets ugcLevel.md5Hash. Any exception is logged and gives false.
	/// </summary>
	public static bool SaveUGCLevelToFile( UGCLevel ugcLevel, string file ) {
		bool result = false;
		try {
			// Stuff the name of the file at the beginning of the file
			var nameBytes = Encoding.UTF8.GetBytes( ugcLevel.levelName );
			// First byte is the size of the level name
			byte nameBytesLength = (byte)nameBytes.Length;
			// Level data is here
			var levelData = ugcLevel.SerializeToByteArray();
			var version2ExtraData = ugcLevel.version2Extra.SerializeToByteArray();
			
			// Total data
			byte[] totalData = new byte[ 2 + nameBytesLength + 4 + version2ExtraData.Length + levelData.Length ];
			// For the name "Bar", 10 bytes of extra data and 100 of level data, the total is
			// 2+3+4+10+100 = 119. The name is at offset 2, the length at 5, the extra data at 9
			// and the level data at 19.
			totalData[ 0 ] = LevelEditor.CurrentVersion;
			totalData[ 1 ] = nameBytesLength;
			Array.Copy( nameBytes, 0, totalData, 2, nameBytesLength );
			// The length uses BitConverter, so it is stored in the machine's byte order.
			Array.Copy( BitConverter.GetBytes((uint)version2ExtraData.Length ), 0, totalData, 2 + nameBytesLength, 4 );	
			Array.Copy( version2ExtraData, 0, totalData, 2 + nameBytesLength + 4, version2ExtraData.Length );
			Array.Copy( levelData, 0, totalData, 2 + nameBytesLength + 4 + version2ExtraData.Length, levelData.Length );
			
			byte[] compressedTotalData = new byte[ 0 ];
			// Compressed with LZ4 at level 9. The hash is set only after the compression succeeds.
			if( LZ4.compressBuffer( totalData, ref compressedTotalData, 9, true ) ) {
				File.WriteAllBytes( file, compressedTotalData );
				result = true;
				// The hash covers only the extra data and the level data, not the version or the
				// name. A rename alone does not change it.
				byte[] hashedData = new byte[version2ExtraData.Length + levelData.Length];
				Array.Copy( version2ExtraData, 0, hashedData, 0, version2ExtraData.Length );
				Array.Copy( levelData, 0, hashedData, version2ExtraData.Length, levelData.Length );
				ugcLevel.md5Hash = NetUtils.Md5Sum( hashedData );
			}
			Debug.Log( "Pre compression size: " + totalData.Length + " bytes. Post compression size: " + compressedTotalData.Length + " bytes" );
		}
		catch(Exception e) {
			Debug.LogException( e );
		}
		return result;
	}

	/// <summary>
	/// Reads a level file into the given UGCLevel object. It handles versions 1 to 3, migrates
	/// older data and clamps out-of-range music and object indices. It returns false on a read or
	/// decompression failure, an unknown version or an exception.
	/// </summary>
	public static bool LoadUGCLevelFromFile( string file, ref UGCLevel ugcLevel ) {
		bool success = false;
		try {
			byte[] totalData = File.ReadAllBytes( file );
			byte[] decompressedTotalData = new byte[ 0 ];
			if( LZ4.decompressBuffer( totalData, ref decompressedTotalData, true ) ) {
				byte version = decompressedTotalData[ 0 ];
				byte nameBytesLength = decompressedTotalData[ 1 ];
				byte[] nameBytes = new byte[ nameBytesLength ];
				Array.Copy( decompressedTotalData, 2, nameBytes, 0, nameBytesLength );
				string name = Encoding.UTF8.GetString( nameBytes );
				
				byte[] levelData = null;
				string md5Hash = null;
				
				UGCLevelVersion2Extra version2Extra = null;
				// Old version:
				if( version == 1 ) {
					var levelDataSize = decompressedTotalData.Length - nameBytesLength - 2;
					levelData = new byte[ levelDataSize ];
					Array.Copy( decompressedTotalData, 2 + nameBytesLength, levelData, 0, levelDataSize );
					version2Extra = new UGCLevelVersion2Extra();
					md5Hash = NetUtils.Md5Sum( levelData );
				}
				// New versions:
				else if( version == 2 || version == 3 ) {
					version2Extra = new UGCLevelVersion2Extra();
					uint version2ExtraLength = BitConverter.ToUInt32( decompressedTotalData, 2 + nameBytesLength );
					byte[] version2ExtraData = new byte[ version2ExtraLength ];
					Array.Copy( decompressedTotalData, 2 + nameBytesLength + 4, version2ExtraData, 0, version2ExtraLength );
					version2Extra.DeserializeFromByteArray( version2ExtraData );
					
					var levelDataSize = decompressedTotalData.Length - version2ExtraLength - 4 - nameBytesLength - 2;
					levelData = new byte[ levelDataSize ];
					Array.Copy( decompressedTotalData, 2 + nameBytesLength + 4 + version2ExtraLength, levelData, 0, levelDataSize );
					// Hashes from the byte after the length field to the end, which covers the
					// extra and level data, the same bytes SaveUGCLevelToFile hashes.
					md5Hash = NetUtils.Md5Sum( decompressedTotalData, 2 + nameBytesLength + 4, decompressedTotalData.Length - 4 - nameBytesLength - 2);
				}
				else {
					Debug.LogError("Attempted to load level from a future version of the editor that is not supported in this version. Please update to the latest version of Paint the Town Red.\nCurrent Editor Version: " + LevelEditor.CurrentVersion + ", Level's Editor Version: " + version );
					success = false;
				}
				if( levelData != null ) {
					ugcLevel.DeserializeFromByteArray( levelData );
					ugcLevel.levelName = name;
					ugcLevel.md5Hash = md5Hash;
					ugcLevel.version = version;
					ugcLevel.version2Extra = version2Extra;
					ugcLevel.changed = true;
					
					// Files older than version 3 get their wall connections rebuilt, and floor
					// backfaces are turned on in every room.
					if( version < 3 ) {
						int count = ugcLevel.roomStates.Count;
						for( int i = 0; i < count; ++i ) {
							ugcLevel.roomStates[ i ].FixWallConnections( ugcLevel );
							ugcLevel.roomStates[ i ].roomInfo.doBackfacesOnFloor = true;
						}
					}
					// Music indices past the end of the clip list are reset to 0. The clip list
					// comes from the editor or the play scene, whichever exists.
					if( Instance != null || LevelEditorPlay.Instance != null ) {
						if( ugcLevel.combatMusic >= ( Instance != null ? Instance.music.clips.Length : LevelEditorPlay.Instance.music.clips.Length ) ) {
							ugcLevel.combatMusic = 0;
						}
						if( ugcLevel.preCombatMusic >= ( Instance != null ? Instance.music.clips.Length : LevelEditorPlay.Instance.music.clips.Length ) ) {
							ugcLevel.preCombatMusic = 0;
						}
					}
					// In the editor, prop and weapon indices past the proxy lists are reset to 0,
					// so RecreateObjects can always instantiate them.
					if( Instance != null ) {
						for( int i = 0; i < ugcLevel.props.Count; ++i ) {
							if( ugcLevel.props[ i ].objectIndex >= Instance.props.proxies.Length ) {
								ugcLevel.props[ i ].objectIndex = 0;
							}
						}
						for( int i = 0; i < ugcLevel.weapons.Count; ++i ) {
							if( ugcLevel.weapons[ i ].objectIndex >= Instance.weapons.proxies.Length ) {
								ugcLevel.weapons[ i ].objectIndex = 0;
							}
						}
					}
					success = true;
				}
			}
		}
		catch(Exception e) {
			Debug.LogException( e );
		}
		return success;
	}

	/// <summary>
	/// Reads only the header. It returns the name and the version, or an empty string and version 0
	/// when the file cannot be read or decompressed.
	/// </summary>
	public static string GetLevelNameFromFile( string file, out byte version ) {
		version = 0;
		string result = string.Empty;
		try {
			byte[] totalData = File.ReadAllBytes( file );
			byte[] decompressedTotalData = new byte[ 0 ];
			if( LZ4.decompressBuffer( totalData, ref decompressedTotalData, true ) ) {
				version = decompressedTotalData[ 0 ];
				byte nameBytesLength = decompressedTotalData[ 1 ];
				byte[] nameBytes = new byte[ nameBytesLength ];
				Array.Copy( decompressedTotalData, 2, nameBytes, 0, nameBytesLength );
				string levelName = Encoding.UTF8.GetString( nameBytes );
				result = levelName;
			}
		}
		catch(Exception e) {
			Debug.LogException( e );
		}
		return result;
	}

	/// <summary>
	/// Recomputes the stored data hash the same way the loader does and also returns the stored
	/// name. On failure both are null.
	/// </summary>
	public static string GetHashFromFile( string file, out string savedLevelName) {
		string hash = null;
		savedLevelName = null;
		try {
			byte[] totalData = File.ReadAllBytes( file );
			byte[] decompressedTotalData = new byte[ 0 ];
			if( LZ4.decompressBuffer( totalData, ref decompressedTotalData, true ) ) {
				byte version = decompressedTotalData[ 0 ];
				byte nameBytesLength = decompressedTotalData[ 1 ];
				byte[] nameBytes = new byte[ nameBytesLength ];
				Array.Copy( decompressedTotalData, 2, nameBytes, 0, nameBytesLength );
				savedLevelName = Encoding.UTF8.GetString( nameBytes );
				if( version == 1 ) {
					byte[] levelData = new byte[ decompressedTotalData.Length - nameBytesLength - 2 ];
					Array.Copy( decompressedTotalData, 2 + nameBytesLength, levelData, 0, decompressedTotalData.Length - 2 - nameBytesLength );
					hash = NetUtils.Md5Sum( levelData );
				}
				else if( version >= 2 ) {
					byte[] levelData = new byte[ decompressedTotalData.Length - 4 - nameBytesLength - 2 ];
					Array.Copy( decompressedTotalData, 2 + nameBytesLength + 4, levelData, 0, decompressedTotalData.Length - 4 - nameBytesLength - 2 );
					hash = NetUtils.Md5Sum( levelData );
				}
			}
		}
		catch(Exception e) {
			Debug.LogException( e );
		}
		return hash;
	}


	/// <summary>
	/// Shown in the component's context menu in the Unity inspector. It replaces all props, weapons
	/// and characters with one of each kind, laid out in rows 3 units apart along z from z = 5.
	/// </summary>
	[ContextMenu("Create Everything")]
	void CreateEverythingForTesting() {
		if( ugcLevel != null ) {
			ugcLevel.props.Clear();
			ugcLevel.weapons.Clear();
			ugcLevel.characters.Clear();

			for( int i = 0; i < props.all.Length; ++i ) {
				LevelEditorProp prop = new LevelEditorProp();
				prop.objectIndex = (ushort)i;
				// Props go at x 0, weapons at x 5 and characters at x 10. Item i sits at z = 5 +
				// 3i, so item 2 is at z 11.
				prop.position = new Vector3( 0f, 0f, 5f + 3f * (float)i );
				prop.rotation = Quaternion.identity;
				prop.id = ugcLevel.GetNewPropID();
				ugcLevel.props.Add( prop );
			}

			for( int i = 0; i < weapons.all.Length; ++i ) {
				LevelEditorWeapon weapon = new LevelEditorWeapon();
				weapon.objectIndex = (ushort)i;
				weapon.position = new Vector3( 5f, 0f, 5f + 3f * (float)i );
				weapon.id = ugcLevel.GetNewPropID();
				ugcLevel.weapons.Add( weapon );
			}

			// One character per entry in the editor's non-combat animation list. Character i gets
			// animation i + 1.
			for( int i = 0; i < EntityManager.Instance.nonCombatAnimationsForEditor.Length; ++i ) {
				UGCLevel.Character c = new UGCLevel.Character();
				c.position = new Vector3( 10f, 0f, 5f + 3f * (float)i );
				c.id = ugcLevel.GetNewCharacterID();
				c.weapon = (ushort)UnityEngine.Random.Range( 0, weapons.all.Length );
				c.enemyType = (ushort)UnityEngine.Random.Range( 0, characters.enemyTypes.Length - 1);
				c.bodyType = (byte)UnityEngine.Random.Range( 0, 3 );
				c.AttackPlayerFirst = characters.enemyTypes[ c.enemyType ].settings.enemyInstanceSettings.attackPlayerFirst;
				c.CanBeKnockedDown = characters.enemyTypes[ c.enemyType ].settings.enemyInstanceSettings.canBeKnockedDown;
				c.SurvivesBrainDamage = characters.enemyTypes[ c.enemyType ].settings.enemyInstanceSettings.survivesBrainDamage;
				c.DropsWeaponOnKnockdown = characters.enemyTypes[ c.enemyType ].settings.enemyInstanceSettings.dropsWeaponOnKnockDown;
				c.CanPickUpWeapons = characters.enemyTypes[ c.enemyType ].settings.enemyInstanceSettings.canPickUpWeapons;
				c.health = characters.enemyTypes[ c.enemyType ].settings.enemyInstanceSettings.health;
				c.damageMultiplier = characters.enemyTypes[ c.enemyType ].settings.enemyInstanceSettings.attackDamageMultiplier;
				c.speedMultiplier = characters.enemyTypes[ c.enemyType ].settings.enemyInstanceSettings.attackSpeedMultiplier;
				c.nonCombatAnimation = (ushort)(i+1);
				ugcLevel.characters.Add( c );
			}

			ugcLevel.RecordState();
			VisualiseRecastGraph.RequireUpdate = true;
			// Setting changed makes the next Update rebuild every proxy from the new lists.
			ugcLevel.changed = true;
		}

	}
}
