/*
 * Runs the level editor's on-screen interface. It copies the selected room, platform, zone,
 * stairs, character, prop or weapon into property panels, and writes edited values back into
 * LevelEditor's data, clamping them, recording level state and rebuilding the affected objects.
 * Each frame, Update reads hotkeys, works out whether the mouse is over blocking UI, and syncs the
 * gizmo toggles and door options; LateUpdate then fades messages, refreshes the key hints and
 * shows or hides the properties window. The Update*Properties methods raise the static
 * UpdatingProperties flag while they fill fields, and the *PropertiesChanged handlers return at
 * once while it is set. Static cursor and message helpers reach the component through Instance,
 * which OnEnable sets.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using RTEditor;

public class LevelEditorUI : MonoBehaviour
{
    /// <summary>
    /// UpdateInfoTexts compares each message Text against this; a message slot counts as empty only
    /// when its text equals it.
    /// </summary>
    private const string EmptyString = "";

    /// <summary>
    /// Alpha lost per second while a message fades. Starting from full alpha 1.0, a message lasts
    /// about 1 / 0.7 ≈ 1.43 seconds before its text is cleared.
    /// </summary>
    private const float WarningTextFadeSpeed = 0.7f;
    private const float ErrorTextFadeSpeed = 0.7f;

    /// <summary>
    /// Format for one key hint: {0} is the key label and {1} the action. The trailing spaces
    /// separate hints that are joined into one Text line. The selected form wraps the same text in
    /// a rich-text red colour tag and is used for keys currently held.
    /// </summary>
    private const string ModiferKeyTextFormatUnselected = "({0}) {1}                    ";
	private const string ModiferKeyTextFormatSelected   = "<color=red>({0}) {1}                    </color>";

	/// <summary>
	/// Cursor shapes chosen through SetCursor. Normal has no texture of its own and falls through
	/// to a null icon there.
	/// </summary>
	public enum CursorType
	{
		Normal,
		Add,
		Subtract,
		Delete
	}

	public enum SelectorWindowSetting
	{
		None,
		Paint,
		Props,
		Weapons,
		SingleDoors,
		DoubleDoors,
	}

	/// <summary>
	/// One row of the key-hint table: the main and sub mode it belongs to, the keys that turn it
	/// red, the label and action text, and whether it is listed only while an object is selected.
	/// </summary>
	public struct ModifierKeyInfo
	{
		public LevelEditor.EditMode editMode;
		public LevelEditor.SubMode subMode;

		public KeyCode keyCode;
		public KeyCode keyCodeAlt;

		public string textKey;
		public string textInfo;

		public bool requiresSelection;

		/// <summary>
		/// KeyCode.End means "no key" throughout. When keyCodeAlt is left at End it copies keyCode,
		/// so a single-key hint checks the same key twice. A hint whose keyCode is End, such as a
		/// mouse hint, ends up with End in both fields and is never highlighted.
		/// </summary>
		public ModifierKeyInfo(LevelEditor.EditMode editMode, LevelEditor.SubMode subMode, string textKey, string textInfo, bool requiresSelection, KeyCode keyCode, KeyCode keyCodeAlt = KeyCode.End)
		{
			this.editMode = editMode;
			this.subMode = subMode;

			this.keyCode = keyCode;
			if (keyCodeAlt != KeyCode.End)
				this.keyCodeAlt = keyCodeAlt;
			else
				this.keyCodeAlt = keyCode;

			this.textKey = textKey;
			this.textInfo = textInfo;

			this.requiresSelection = requiresSelection;
		}
	}

	/// <summary>
	/// Serializable so the inspector can assign the panel's widgets. The struct only groups
	/// references to controls and holds no level values itself.
	/// </summary>
	[Serializable]
	public struct CharacterProperties
	{
		public Dropdown enemyType;
		public Dropdown appearance;
		public Dropdown bodyType;
		public Dropdown nonCombatAnimation;
		public Dropdown faction;
		public Toggle attackPlayerFirst;
		public Toggle canBeKnockedDown;
		public Toggle survivesBrainDamage;
		public Toggle dropsWeaponOnKnockdown;
		public Toggle canPickUpWeapons;
		public Toggle hasWeapon;
		public InputField health;
		public InputField attackSpeed;
		public InputField attackDamage;
	}

	/// <summary>
	/// Position and rotation fields shared by the prop and weapon panels; UpdatePropProperties and
	/// UpdateWeaponProperties both fill them, and ObjectPositionRotationChanged reads them back.
	/// </summary>
	[Serializable]
	public struct ObjectProperties
	{
		public InputField posX;
		public InputField posY;
		public InputField posZ;
		public InputField rotX;
		public InputField rotY;
		public InputField rotZ;
	}

	/// <summary>
	/// Platform panel controls; the paint toggles are read by ChangedPaintOption to pick which
	/// material the selector highlights.
	/// </summary>
	[Serializable]
	public struct PlatformProperties
	{
		public InputField yPosition;
		public InputField height;
		public InputField floorUV;
		public InputField wallsUV;
		public InputField ceilingUV;
		public Toggle paintFloor;
		public Toggle paintWalls;
		public Toggle paintCeiling;
	}

	/// <summary>
	/// Room panel controls. doorTypesGroup holds the door dropdown and is shown by Update only
	/// while a wall of the selected room is picked.
	/// </summary>
	[Serializable]
	public struct RoomProperties
	{
		public InputField yPosition;
		public InputField wallHeight;
		public Toggle ceiling;
		public Toggle floor;
		public Toggle showCeiling;
		public InputField floorUV;
		public InputField wallsUV;
		public InputField ceilingUV;
		public Toggle paintFloor;
		public Toggle paintWalls;
		public Toggle paintCeiling;
		public CanvasGroup doorTypesGroup;
		public Dropdown doorTypes;
		public Toggle allowIntersects;
	}

	/// <summary>
	/// Stairs panel controls; paintSides decides in ChangedPaintOption whether the side or step
	/// material is highlighted.
	/// </summary>
	[Serializable]
	public struct StairsProperties
	{
		public InputField rotationY;
		public InputField depth;
		public InputField height;
		public InputField width;
		public InputField topUV;
		public InputField sideUV;
		public Toggle openUnder;
		public Toggle paintStairs;
		public Toggle paintSides;
	}

	/// <summary>
	/// Weapon-only toggles, shown beside the shared object fields when a weapon rather than a prop
	/// is selected.
	/// </summary>
	[Serializable]
	public struct WeaponProperties
	{
		public Toggle canBePickedUpByEnemies;
		public Toggle fixedInPlace;
		public Toggle unbreakable;
	}

	/// <summary>
	/// Zone panel controls; the two toggles map to zoneState flags rather than to roomInfo.
	/// </summary>
	[Serializable]
	public struct ZoneProperties
	{
		public InputField yPosition;
		public InputField height;
		public Toggle startsCombat;
		public Toggle endZone;
	}


	/// <summary>
	/// Image tints applied by SetButtonsForMode: the current main and sub buttons get the selected
	/// colour, all others the unselected one.
	/// </summary>
	public static Color UnselectedButtonColour = Color.black;
	public static Color SelectedButtonColour = Color.red;

    /// <summary>
    /// SetButtonsForMode tints the button for LevelEditor.CurrentMainMode red and the other main
    /// buttons black.
    /// </summary>
    [Header("Main Mode Buttons")]
    public Button mainButtonRooms;
    public Button mainButtonProps;
    public Button mainButtonCharacters;
	public Button mainButtonLogic;
	public Button mainButtonPlatforms;
	public Button mainButtonStairs;

    /// <summary>
    /// Each sub-button group is a CanvasGroup. SetButtonsForMode shows it (alpha 1, interactable,
    /// blocking raycasts) only while its main mode is current, and fully hides it otherwise.
    /// </summary>
    [Header("Rooms Mode Buttons")]
    public CanvasGroup subButtonsGroupRooms;
    public Button subButtonAddRooms;
    public Button subButtonEditRooms;
    public Button subButtonPaintRooms;

    [Header("Platforms Mode Buttons")]
	public CanvasGroup subButtonsGroupPlatforms;
	public Button subButtonAddPlatforms;
	public Button subButtonEditPlatforms;
	public Button subButtonPaintPlatforms;

	[Header("Stairs Mode Buttons")]
    public CanvasGroup subButtonsGroupStairs;
	public Button subButtonAddStairs;
    public Button subButtonEditStairs;
    public Button subButtonPaintStairs;

    [Header("Logic Mode Buttons")]
    public CanvasGroup subButtonsGroupLogic;
    public Button subButtonAddZone;
    public Button subButtonEditLogic;

    /// <summary>
    /// modifierKeysText receives the hint line built by SetModifierText. The info, warning and
    /// error texts share one message slot, and UpdateInfoTexts picks which of them is visible each
    /// frame.
    /// </summary>
    [Header("Keys Text")]
    public Text modifierKeysText;
	public Text deselectText;
	public Text camHelpIsoText;
	public Text camHelpFreeText;
	public Text unsavedChangesText;
	public Text infoText;
    public Text warningText;
    public Text errorText;

    /// <summary>
    /// Frame number of the last InfoText call. The info text is shown only during that exact frame,
    /// so callers must call InfoText every frame they want it visible.
    /// </summary>
    private int infoTextFrame = -1;

    /// <summary>
    /// Working copies of the message colours whose alpha is faded. They are written back to the
    /// Text components on each frame a message is active.
    /// </summary>
    private Color warningTextColour;
    private Color errorTextColour;

	[Header("Cursors")]
	public Texture2D cursorAdd;
	public Texture2D cursorSubtract;
	public Texture2D cursorDelete;

	/// <summary>
	/// Copied from toggleNavmesh in LateUpdate for other code to read.
	/// </summary>
	public static bool DrawNavMesh = false;
	/// <summary>
	/// Recomputed every Update: true while a menu overlay is open, or while the mouse is over a
	/// visible mouse-obscuring panel.
	/// </summary>
	public static bool MouseObscured = false;

	public static bool MenuOverlayActive = false;

    [Header("Level Info")]
    public InputField levelName;

	[Header("Settings")]
	public InputField ambientRed;
	public InputField ambientGreen;
	public InputField ambientBlue;

	public InputField fogRed;
	public InputField fogGreen;
	public InputField fogBlue;

	public Dropdown preCombatMusic;
	public Dropdown combatMusic;

	public Dropdown playerTextureDropdown;

	[Header("Test Level Options")]
	public Toggle toggleNavmesh;

	[Header("Editor Camera Options")]
    public Toggle hideWalls;

    public Toggle changeCameraMode;

    public CanvasGroup gizmosCanvasGroup;
    public Toggle toggleMove;
    public Toggle toggleRotate;


	/// <summary>
	/// Raised while an Update*Properties method fills fields, so the matching *PropertiesChanged
	/// handler ignores any change events those assignments raise instead of writing the values
	/// straight back.
	/// </summary>
	public static bool UpdatingProperties = false;
    [Header("Room Properties Panel")]
	public RoomProperties roomProperties;
    [Header("Platform Properties Panel")]
	public PlatformProperties platformProperties;
    [Header("Zone Properties Panel")]
	public ZoneProperties zoneProperties;
    [Header("Stairs Properties Panel")]
	public StairsProperties stairsProperties;
    [Header("Object Properties Panel")]
	public ObjectProperties objectProperties;
    [Header("Weapon Properties Panel")]
	public WeaponProperties weaponProperties;
    [Header("Character Properties Panel")]
	public CharacterProperties characterProperties;

	[Header("Properties Window Groups")]
	public CanvasGroup propertiesWindow;
	public CanvasGroup roomPropertiesGroup;
    public CanvasGroup generalObjectPropertiesGroup;
    public CanvasGroup weaponPropertiesGroup;
    public CanvasGroup propPropertiesGroup;
    public CanvasGroup characterPropertiesGroup;
    public CanvasGroup logicPropertiesGroup;
    public CanvasGroup platformPropertiesGroup;
    public CanvasGroup stairsPropertiesGroup;

    [Header("Selector Window")]
    public LevelEditorSelector selectorWindow;


    public static SelectorWindowSetting CurrentSelectorSetting = SelectorWindowSetting.None;

    [Header("Menu Overlays")]
	public GameObject menuOverlay;
	public GameObject playOverlayPanel;
	public GameObject uploadOverlayPanel;
	public GameObject saveOverlayPanel;
	public GameObject loadOverlayPanel;
	public GameObject settingsOverlayPanel;
	public GameObject quitOverlayPanel;

	public GameObject uploadedOverlayPanel;
	public GameObject uploadedFailedOverlayPanel;
	public GameObject uploadingOverlayPanel;
	public GameObject updateOverlayPanel;

    [Header("Music Overlay")]
    public GameObject playCombatMusicButton;
    public GameObject stopCombatMusicButton;
    public GameObject playPreCombatMusicButton;
    public GameObject stopPreCombatMusicButton;

    /// <summary>
    /// Panels that block the mouse while their alpha is above zero. Update tests each panel's
    /// screen rectangle against the cursor.
    /// </summary>
    [Header("Mouse Obscuring UI")]
    public CanvasGroup[] mouseObscuringUI;

    [Header("Load UI")]
    public LevelEditorLoadUI loadUI;


    /// <summary>
    /// Set in OnEnable. The static helpers SetCursor, InfoText, WarningText and ErrorText
    /// dereference it, so they must not run before this component has been enabled.
    /// </summary>
    public static LevelEditorUI Instance;

    /// <summary>
    /// Key-hint table that SetModifierText walks in order, so this order is the display order. Rows
    /// keyed to KeyCode.End are mouse actions and are never drawn red.
    /// </summary>
    public static ModifierKeyInfo[] RoomSubModifierStrings = new ModifierKeyInfo[]
    {
		new ModifierKeyInfo(LevelEditor.EditMode.Rooms,     LevelEditor.SubMode.AddRooms,   "LEFT MOUSE",  "Create Room",           false,  KeyCode.End),
		new ModifierKeyInfo(LevelEditor.EditMode.Rooms,     LevelEditor.SubMode.EditRooms,  "LEFT MOUSE",  "Select Room",           false,  KeyCode.End),
		new ModifierKeyInfo(LevelEditor.EditMode.Rooms,     LevelEditor.SubMode.PaintRooms, "LEFT MOUSE",  "Select Room",           false,  KeyCode.End),
		new ModifierKeyInfo(LevelEditor.EditMode.Rooms,     LevelEditor.SubMode.EditRooms,  "SHIFT",       "Move/Connect Wall",     true,   KeyCode.LeftShift,   KeyCode.RightShift),
		new ModifierKeyInfo(LevelEditor.EditMode.Rooms,     LevelEditor.SubMode.EditRooms,  "CTRL",        "Move Room",             true,   KeyCode.LeftControl, KeyCode.RightControl),
		new ModifierKeyInfo(LevelEditor.EditMode.Rooms,     LevelEditor.SubMode.EditRooms,  "C",           "Add Corner",            true,   KeyCode.C),
		new ModifierKeyInfo(LevelEditor.EditMode.Rooms,     LevelEditor.SubMode.EditRooms,  "X",           "Delete Corner",         true,   KeyCode.X),
		new ModifierKeyInfo(LevelEditor.EditMode.Rooms,     LevelEditor.SubMode.EditRooms,  "Del",         "Delete Room",           true,   KeyCode.Delete,      KeyCode.Backspace),

		new ModifierKeyInfo(LevelEditor.EditMode.Props,     LevelEditor.SubMode.EditRooms,  "C",           "Place Prop",            false,  KeyCode.C),
		new ModifierKeyInfo(LevelEditor.EditMode.Props,     LevelEditor.SubMode.EditRooms,  "Del",         "Delete Prop",           true,   KeyCode.Delete,      KeyCode.Backspace),

		new ModifierKeyInfo(LevelEditor.EditMode.Characters,LevelEditor.SubMode.EditRooms,  "C",           "Place Enemy",           false,  KeyCode.C),
		new ModifierKeyInfo(LevelEditor.EditMode.Characters,LevelEditor.SubMode.EditRooms,  "Del",         "Delete Character",      true,   KeyCode.Delete,      KeyCode.Backspace),

		new ModifierKeyInfo(LevelEditor.EditMode.Platforms,  LevelEditor.SubMode.AddRooms,   "LEFT MOUSE", "Create Platform",         false,  KeyCode.End),
		new ModifierKeyInfo(LevelEditor.EditMode.Platforms,  LevelEditor.SubMode.EditRooms,  "LEFT MOUSE", "Select Platform",         false,  KeyCode.End),
        new ModifierKeyInfo(LevelEditor.EditMode.Platforms,  LevelEditor.SubMode.PaintRooms, "LEFT MOUSE", "Select Platform",         false,  KeyCode.End),
        new ModifierKeyInfo(LevelEditor.EditMode.Platforms,  LevelEditor.SubMode.EditRooms,  "SHIFT",      "Move Wall",             true,   KeyCode.LeftShift,   KeyCode.RightShift),
		new ModifierKeyInfo(LevelEditor.EditMode.Platforms,  LevelEditor.SubMode.EditRooms,  "CTRL",       "Move Platform",         true,   KeyCode.LeftControl, KeyCode.RightControl),
		new ModifierKeyInfo(LevelEditor.EditMode.Platforms,  LevelEditor.SubMode.EditRooms,  "C",          "Add Corner",            true,   KeyCode.C),
		new ModifierKeyInfo(LevelEditor.EditMode.Platforms,  LevelEditor.SubMode.EditRooms,  "X",          "Delete Corner",         true,   KeyCode.X),
		new ModifierKeyInfo(LevelEditor.EditMode.Platforms,  LevelEditor.SubMode.EditRooms,  "Del",        "Delete Platform",       true,   KeyCode.Delete,      KeyCode.Backspace),

		new ModifierKeyInfo(LevelEditor.EditMode.Logic,      LevelEditor.SubMode.AddRooms,   "LEFT MOUSE",  "Create Zone",           false,  KeyCode.End),
		new ModifierKeyInfo(LevelEditor.EditMode.Logic,      LevelEditor.SubMode.EditRooms,  "LEFT MOUSE",  "Select Zone",           false,  KeyCode.End),
        new ModifierKeyInfo(LevelEditor.EditMode.Logic,      LevelEditor.SubMode.PaintRooms, "LEFT MOUSE",  "Select Zone",           false,  KeyCode.End),
        new ModifierKeyInfo(LevelEditor.EditMode.Logic,      LevelEditor.SubMode.EditRooms,  "SHIFT",       "Move Wall",             true,   KeyCode.LeftShift,   KeyCode.RightShift),
		new ModifierKeyInfo(LevelEditor.EditMode.Logic,      LevelEditor.SubMode.EditRooms,  "CTRL",        "Move Zone",             true,   KeyCode.LeftControl, KeyCode.RightControl),
		new ModifierKeyInfo(LevelEditor.EditMode.Logic,      LevelEditor.SubMode.EditRooms,  "C",           "Add Corner",            true,   KeyCode.C),
		new ModifierKeyInfo(LevelEditor.EditMode.Logic,      LevelEditor.SubMode.EditRooms,  "X",           "Delete Corner",         true,   KeyCode.X),
		new ModifierKeyInfo(LevelEditor.EditMode.Logic,      LevelEditor.SubMode.EditRooms,  "T",           "Connect to Character",  true,   KeyCode.T),
		new ModifierKeyInfo(LevelEditor.EditMode.Logic,      LevelEditor.SubMode.EditRooms,  "Del",         "Delete Zone",           true,   KeyCode.Delete,      KeyCode.Backspace),
    };


    /// <summary>
    /// Last cursor shape applied. SetCursor skips Cursor.SetCursor when asked for the same shape
    /// again.
    /// </summary>
    public static CursorType CurrentCursorMode = CursorType.Normal;
	/// <summary>
	/// Incremented on every SetCursor call, whether or not the cursor changes.
	/// </summary>
	public static int CursorModeChangedCallCount = 0;

    /// <summary>
    /// Sets Instance before Start runs, so Start and the static helpers can use it. Both fade
    /// colours start with alpha zero; a message appears only after WarningText or ErrorText sets
    /// its alpha back to 1.
    /// </summary>
    void OnEnable()
    {
        Instance = this;

		// Copies the inspector colours so that only alpha changes while fading.
		warningTextColour = warningText.color;
		errorTextColour = errorText.color;

		warningTextColour.a = 0.0f;
		errorTextColour.a = 0.0f;

		// Both music pairs start in the stopped state: play buttons shown, stop buttons hidden.
		playCombatMusicButton.SetActive(true);
		stopCombatMusicButton.SetActive(false);
		playPreCombatMusicButton.SetActive(true);
		stopPreCombatMusicButton.SetActive(false);

		menuOverlay.SetActive(false);

		preCombatMusic.ClearOptions();
		combatMusic.ClearOptions();

		// Both music dropdowns get the same names in the same order. A dropdown value therefore
		// equals the index into LevelEditor.Instance.music.names, and the music handlers store it
		// as a byte in the level.
		List<string> musics = new List<string>(LevelEditor.Instance.music.names.Length);
		Array.ForEach(LevelEditor.Instance.music.names, m => musics.Add(m));

		preCombatMusic.AddOptions(musics);
		combatMusic.AddOptions(musics);
    }

    /// <summary>
    /// SetButtonsForMode is called through Instance, which OnEnable has already set.
    /// </summary>
    void Start()
    {
        Instance.SetButtonsForMode();

        // The validator ignores the existing text and the caret position; each typed character is
        // accepted or blocked by LevelNameValidate alone.
        levelName.onValidateInput += (input, charIndex, addedChar) => { return LevelNameValidate(addedChar); };

        FillEnemyDropdowns();
        SetupLoadUIButtons();
    }

    void Update()
    {
		// Input.mousePosition measures y upward from the bottom of the screen. This flips it to
		// measure down from the top, and the panel rectangles below are tested in that flipped
		// space.
		Vector3 mpos = Input.mousePosition;
		mpos.y = Screen.height - mpos.y;

		// Read from the overlay object every frame, so other code can check the static flag
		// without holding a reference.
		MenuOverlayActive = menuOverlay.activeInHierarchy;

		// An open overlay blocks the mouse outright; panel rectangles are tested only when no
		// overlay is open.
		bool mouseObscure = MenuOverlayActive;
        if (!MenuOverlayActive)
        {
            // Pause on a focused controller opens the quit menu.
            if (InputSystem.ControllerFocused && InputSystem.GetButtonDown(InputSystem.ActionPause))
            {
                // Pause on a focused controller opens the quit panel the same way the quit button
                // does.
                ButtonQuit();
            }

            // Check if UI objects that can obscure the mouse are active
            for (int i = 0; i < mouseObscuringUI.Length; ++i)
            {
                // A fully transparent panel counts as hidden and never blocks the mouse, even when
                // its rectangle covers the cursor.
                if (mouseObscuringUI[i].alpha > 0.0f)
                {
                    Rect windowRect = InputSystem.RectTransformToScreenSpace(mouseObscuringUI[i].GetComponent<RectTransform>());
                    if (windowRect.Contains(mpos))
                    {
                        mouseObscure = true;
                        // One hit is enough, so the remaining panels are not tested.
                        break;
                    }
                }
            }
		}

        MouseObscured = mouseObscure;

        // The unsaved-changes label follows LevelEditor.UnsavedChanges every frame.
        unsavedChangesText.enabled = LevelEditor.UnsavedChanges;

		// The gizmo toggle group is shown only while at least one object is selected. Its
		// interactable flag serves as the "shown" marker, so the group is rewritten only when that
		// changes.
		bool gizmosShown = RTEditor.EditorObjectSelection.Instance.NumberOfSelectedObjects != 0;
		if (gizmosShown)
		{
			if (!gizmosCanvasGroup.interactable)
			{
				gizmosCanvasGroup.alpha = 1.0f;
				gizmosCanvasGroup.interactable = true;
				gizmosCanvasGroup.blocksRaycasts = true;
			}

			// Keeps the move and rotate toggles matching the gizmo system; any gizmo type other
			// than Translation lights the rotate toggle. Each branch runs only on a mismatch, so
			// if GizmoTypeChanged is raised by these toggle writes, it finds toggles and system
			// already in agreement.
			bool gizmoMove = EditorGizmoSystem.Instance.ActiveGizmoType == GizmoType.Translation;
			if (gizmoMove && !toggleMove.isOn)
			{
				toggleMove.isOn = true;
				toggleRotate.isOn = false;
			}
			else if (!gizmoMove && !toggleRotate.isOn)
			{
				toggleRotate.isOn = true;
				toggleMove.isOn = false;
			}
		}
		else if (gizmosCanvasGroup.interactable)
		{
			gizmosCanvasGroup.alpha = 0.0f;
			gizmosCanvasGroup.interactable = false;
			gizmosCanvasGroup.blocksRaycasts = false;
		}

        // In Props mode the general object panel is open, and this reveals the weapon or the prop
        // sub-panel. weaponActive and propActive cannot both be true; when neither holds, the
        // sub-panels are left as they are.
        if (LevelEditor.CurrentMainMode == LevelEditor.EditMode.Props && generalObjectPropertiesGroup.interactable)
        {
            bool weaponActive = LevelEditor.Instance.selectedWeapon != null && LevelEditor.Instance.selectedProp == null;
            bool propActive = LevelEditor.Instance.selectedProp != null && LevelEditor.Instance.selectedWeapon == null;

            // Both groups are rewritten together, but only when the one that should be visible is
            // hidden. For example, moving from a selected prop to a selected weapon sets weapon
            // alpha to 1 and prop alpha to 0 in one pass.
            if ((weaponActive && !weaponPropertiesGroup.interactable) || (propActive && !propPropertiesGroup.interactable))
            {
                weaponPropertiesGroup.alpha = weaponActive ? 1.0f : 0.0f;
                weaponPropertiesGroup.blocksRaycasts = weaponActive;
                weaponPropertiesGroup.interactable = weaponActive;

                propPropertiesGroup.alpha = propActive ? 1.0f : 0.0f;
                propPropertiesGroup.blocksRaycasts = propActive;
                propPropertiesGroup.interactable = propActive;
            }
        }

		// Number keys 1 to 6 switch the main mode, except while an input field has focus or a menu
		// is open.
		if (!Instance.IsUIFocused() && !MenuOverlayActive)
		{
			if (Input.GetKeyDown(KeyCode.Alpha1))
				ButtonMainEditRooms();
			if (Input.GetKeyDown(KeyCode.Alpha2))
				ButtonMainEditProps();
			if (Input.GetKeyDown(KeyCode.Alpha3))
				ButtonMainEditCharacters();
			if (Input.GetKeyDown(KeyCode.Alpha4))
				ButtonMainEditLogic();
			if (Input.GetKeyDown(KeyCode.Alpha5))
				ButtonMainEditPlatforms();
			if (Input.GetKeyDown(KeyCode.Alpha6))
				ButtonMainEditStairs();
		}

		// Rooms, platforms and stairs share the Add, Edit and Paint sub-modes and the same Tab
		// cycle.
		if (LevelEditor.CurrentMainMode == LevelEditor.EditMode.Rooms ||
            LevelEditor.CurrentMainMode == LevelEditor.EditMode.Platforms ||
            LevelEditor.CurrentMainMode == LevelEditor.EditMode.Stairs)
		{
			if (!MenuOverlayActive)
			{
                // Tab cycles Paint → Add → Edit → Paint. The else-if chain makes one press move
                // exactly one step.
                if (LevelEditor.CurrentSubMode == LevelEditor.SubMode.PaintRooms && Input.GetKeyDown(KeyCode.Tab))
                    ButtonSubAddRooms();
                else if (LevelEditor.CurrentSubMode == LevelEditor.SubMode.AddRooms && Input.GetKeyDown(KeyCode.Tab))
					ButtonSubEditRooms();
				else if (LevelEditor.CurrentSubMode == LevelEditor.SubMode.EditRooms && Input.GetKeyDown(KeyCode.Tab))
					ButtonSubPaintRooms();
			}

			// Entering paint mode with nothing selected leaves the selector closed. It opens on
			// the first frame a room, platform or stairs is selected.
			if (LevelEditor.CurrentSubMode == LevelEditor.SubMode.PaintRooms && !selectorWindow.showing)
			{
                if (LevelEditor.Instance.selectedRoom || LevelEditor.Instance.selectedPlatform || LevelEditor.Instance.selectedStairs)
					selectorWindow.Show();
			}

            // Door editing applies only to rooms in the edit sub-mode.
            if (LevelEditor.CurrentMainMode == LevelEditor.EditMode.Rooms && LevelEditor.CurrentSubMode == LevelEditor.SubMode.EditRooms)
			{
				bool hasSelectedWall = LevelEditor.Instance.selectedRoom && LevelEditor.Instance.selectedRoom.HasSelectedWall();
				if (hasSelectedWall)
				{
					UGCLevel.WallConnection wall = LevelEditor.Instance.selectedRoom.GetSelectedWall();

					// The door type is pushed into the dropdown only when it differs, so the
					// dropdown is not reassigned every frame.
					byte doorType = LevelEditor.Instance.selectedRoom.GetDoorTypeOfSelectedWall(true);
                    if (roomProperties.doorTypes.value != doorType)
						roomProperties.doorTypes.value = doorType;

                    // Runs only while the selector is closed, so it happens once per opening
                    // rather than every frame. Type 1 loads the single-door choices and any other
                    // non-zero type the double-door choices; then the wall's current door prop is
                    // highlighted. Type 0 keeps the selector shut.
                    if (!selectorWindow.showing && doorType != 0)
					{
                        if (doorType == 1)
							LevelEditor.Instance.ShowSingleDoorOptions();
						else
							LevelEditor.Instance.ShowDoubleDoorOptions();

                        selectorWindow.Select(wall.doorProp);
                        selectorWindow.Show();
                    }
                }
                else if (selectorWindow.showing)
                    selectorWindow.Hide();

                // The door dropdown group follows hasSelectedWall and is rewritten only when
                // visibility must change.
                if (roomProperties.doorTypesGroup.interactable != hasSelectedWall)
                {
                    roomProperties.doorTypesGroup.alpha = hasSelectedWall ? 1.0f : 0.0f;
                    roomProperties.doorTypesGroup.interactable = hasSelectedWall;
                    roomProperties.doorTypesGroup.blocksRaycasts = hasSelectedWall;
                }
			}
			else if (roomProperties.doorTypesGroup.interactable)
			{
				// Outside room edit mode the door dropdown is hidden.
				roomProperties.doorTypesGroup.alpha = 0.0f;
				roomProperties.doorTypesGroup.interactable = false;
				roomProperties.doorTypesGroup.blocksRaycasts = false;
			}
        }
		else if (LevelEditor.CurrentMainMode == LevelEditor.EditMode.Logic && !MenuOverlayActive)
		{
			// Logic mode has only Add and Edit, so Tab toggles between the two.
			if (LevelEditor.CurrentSubMode == LevelEditor.SubMode.EditRooms && Input.GetKeyDown(KeyCode.Tab))
				ButtonSubAddZone();
			else if (LevelEditor.CurrentSubMode == LevelEditor.SubMode.AddRooms && Input.GetKeyDown(KeyCode.Tab))
				ButtonSubEditLogic();
		}
    }

    /// <summary>
    /// Runs after every Update this frame. InfoText calls made during Update therefore match
    /// Time.frameCount here, and the hints reflect keys read this frame.
    /// </summary>
    void LateUpdate()
    {
        UpdateInfoTexts();

        SetModifierText();

        DrawNavMesh = toggleNavmesh.isOn;

        // The window is shown only when the current main mode has its own kind of object selected.
        // A room selected while in Platforms mode, for example, does not count.
        bool showProperties = (LevelEditor.CurrentMainMode == LevelEditor.EditMode.Rooms       && LevelEditor.Instance.selectedRoom) ||
                              (LevelEditor.CurrentMainMode == LevelEditor.EditMode.Platforms   && LevelEditor.Instance.selectedPlatform) ||
                              (LevelEditor.CurrentMainMode == LevelEditor.EditMode.Logic       && LevelEditor.Instance.selectedZone) ||
                              (LevelEditor.CurrentMainMode == LevelEditor.EditMode.Stairs      && LevelEditor.Instance.selectedStairs) ||
                              (LevelEditor.CurrentMainMode == LevelEditor.EditMode.Characters  && LevelEditor.Instance.selectedCharacter) ||
                              (LevelEditor.CurrentMainMode == LevelEditor.EditMode.Props       && (LevelEditor.Instance.selectedProp != null || LevelEditor.Instance.selectedWeapon != null));
        if (showProperties)
        {
            // blocksRaycasts serves as the "shown" flag, so the window is rewritten only on a
            // change.
            if (!propertiesWindow.blocksRaycasts)
            {
                propertiesWindow.alpha = 1.0f;
                propertiesWindow.interactable = true;
                propertiesWindow.blocksRaycasts = true;
            }
        }
        else if (propertiesWindow.blocksRaycasts)
        {
            propertiesWindow.alpha = 0.0f;
            propertiesWindow.interactable = false;
            propertiesWindow.blocksRaycasts = false;
        }
	}

    /// <summary>
    /// Update skips the number-key hotkeys while this is true, so typing digits into a field does
    /// not switch modes.
    /// </summary>
    public bool IsUIFocused()
    {
        return menuOverlay.activeInHierarchy || InputSystem.IsAnInputFieldFocused();
    }

	/// <summary>
	/// Copies the stored level name into the field; LevelNameChanged writes in the other direction.
	/// </summary>
	public void UpdateLevelInfo()
	{
		levelName.text = LevelEditor.Instance.ugcLevel.levelName;
	}

	/// <summary>
	/// Error outranks warning, which outranks info, and only one text is enabled per frame. While
	/// an error shows, a pending warning keeps fading underneath it. For example, if a warning is
	/// raised and an error follows 0.5 s later, the warning alpha is below zero when the error
	/// clears about 1.43 s after that, so the warning is cleared on the next frame without showing.
	/// </summary>
	void UpdateInfoTexts()
	{
		if (errorText.text != LevelEditorUI.EmptyString)
		{
			errorTextColour.a -= Time.deltaTime * ErrorTextFadeSpeed;

			infoText.enabled = false;
			warningText.enabled = false;
			errorText.enabled = true;

			if (warningText.text != LevelEditorUI.EmptyString)
			{
				warningTextColour.a -= Time.deltaTime * WarningTextFadeSpeed;
			}

			// When alpha reaches zero the text is emptied, which frees the slot for the next
			// message down.
			if (errorTextColour.a <= 0.0f)
			{
				errorTextColour.a = 0.0f;
				errorText.text = LevelEditorUI.EmptyString;
			}

            errorText.color = errorTextColour;
		}
		else if (warningText.text != LevelEditorUI.EmptyString)
		{
			warningTextColour.a -= Time.deltaTime * WarningTextFadeSpeed;

			infoText.enabled = false;
			warningText.enabled = true;
			errorText.enabled = false;

			if (warningTextColour.a <= 0.0f)
			{
				warningTextColour.a = 0.0f;
				warningText.text = LevelEditorUI.EmptyString;
			}
            warningText.color = warningTextColour;
        }
		else if (infoTextFrame == Time.frameCount)
		{
			infoText.enabled = true;
			warningText.enabled = false;
			errorText.enabled = false;
		}
		else
		{
			// With no message to show, all three texts are disabled.
			infoText.enabled = false;
			warningText.enabled = false;
			errorText.enabled = false;
		}
	}

	/// <summary>
	/// Fills the room panel from the selected room's roomInfo. A room must be selected, because
	/// selectedRoom is read directly.
	/// </summary>
	public void UpdateRoomProperties()
	{
		UpdatingProperties = true;

        string height = LevelEditor.Instance.selectedRoom.roomState.roomInfo.wallHeight.ToString();
        // If the text form contains an 'e', the field shows the value rounded to a whole number
        // instead.
        if (height.Contains("e"))
            height = Mathf.Round(LevelEditor.Instance.selectedRoom.roomState.roomInfo.wallHeight).ToString();

        string yPos = LevelEditor.Instance.selectedRoom.roomState.roomInfo.yPosition.ToString();
        if (yPos.Contains("e"))
            yPos = Mathf.Round(LevelEditor.Instance.selectedRoom.roomState.roomInfo.yPosition).ToString();

        roomProperties.ceiling.isOn = LevelEditor.Instance.selectedRoom.roomState.roomInfo.haveCeiling;
        roomProperties.floor.isOn = LevelEditor.Instance.selectedRoom.roomState.roomInfo.haveFloor;
        // Show-ceiling appears on only when the room also has a ceiling, matching how
        // RoomPropertiesChanged stores doBackfacesOnCeiling as ceiling AND showCeiling.
        roomProperties.showCeiling.isOn = LevelEditor.Instance.selectedRoom.roomState.roomInfo.haveCeiling && LevelEditor.Instance.selectedRoom.roomState.roomInfo.doBackfacesOnCeiling;
        roomProperties.allowIntersects.isOn =  LevelEditor.Instance.selectedRoom.roomState.roomInfo.doBackfacesOnWalls;

        roomProperties.floorUV.text = LevelEditor.Instance.selectedRoom.roomState.roomInfo.uvScaleFloor.ToString();
        roomProperties.wallsUV.text = LevelEditor.Instance.selectedRoom.roomState.roomInfo.uvScaleWalls.ToString();
        roomProperties.ceilingUV.text = LevelEditor.Instance.selectedRoom.roomState.roomInfo.uvScaleCeiling.ToString();
        roomProperties.wallHeight.text = height;
        roomProperties.yPosition.text = yPos;

        // Cleared at the end so that later edits by the user are handled again.
        UpdatingProperties = false;
    }

    /// <summary>
    /// Same pattern for platforms: height, y position and the three UV scales, with the same 'e'
    /// rounding for height and y.
    /// </summary>
    public void UpdatePlatformProperties()
    {
        UpdatingProperties = true;

        string height = LevelEditor.Instance.selectedPlatform.roomInfo.wallHeight.ToString();
        if (height.Contains("e"))
            height = Mathf.Round(LevelEditor.Instance.selectedPlatform.roomInfo.wallHeight).ToString();

        string yPos = LevelEditor.Instance.selectedPlatform.roomInfo.yPosition.ToString();
        if (yPos.Contains("e"))
            yPos = Mathf.Round(LevelEditor.Instance.selectedPlatform.roomInfo.yPosition).ToString();

        platformProperties.floorUV.text =   LevelEditor.Instance.selectedPlatform.roomInfo.uvScaleFloor.ToString();
        platformProperties.wallsUV.text =   LevelEditor.Instance.selectedPlatform.roomInfo.uvScaleWalls.ToString();
        platformProperties.ceilingUV.text = LevelEditor.Instance.selectedPlatform.roomInfo.uvScaleCeiling.ToString();

        platformProperties.height.text = height;
        platformProperties.yPosition.text = yPos;

		UpdatingProperties = false;
    }

	/// <summary>
	/// Zone panel: height and y position from roomInfo, and the two flags from zoneState.
	/// </summary>
	public void UpdateZoneProperties()
	{
        UpdatingProperties = true;

        string height = LevelEditor.Instance.selectedZone.roomInfo.wallHeight.ToString();
        if (height.Contains("e"))
            height = Mathf.Round(LevelEditor.Instance.selectedZone.roomInfo.wallHeight).ToString();

        string yPos = LevelEditor.Instance.selectedZone.roomInfo.yPosition.ToString();
        if (yPos.Contains("e"))
            yPos = Mathf.Round(LevelEditor.Instance.selectedZone.roomInfo.yPosition).ToString();

        zoneProperties.height.text = height;
        zoneProperties.yPosition.text = yPos;

        zoneProperties.startsCombat.isOn = LevelEditor.Instance.selectedZone.zoneState.StartCombat;
        zoneProperties.endZone.isOn = LevelEditor.Instance.selectedZone.zoneState.EndZone;

        UpdatingProperties = false;
    }

	/// <summary>
	/// Stairs panel. Only rotationY gets the 'e' rounding; the other numbers are written with plain
	/// ToString.
	/// </summary>
	public void UpdateStairsProperties()
	{
		UpdatingProperties = true;


		string rotationY = LevelEditor.Instance.selectedStairs.stairsInfo.rotationY.ToString();
		if (rotationY.Contains("e"))
			rotationY = Mathf.Round(LevelEditor.Instance.selectedStairs.stairsInfo.rotationY).ToString();

		stairsProperties.rotationY.text = rotationY;
		stairsProperties.topUV.text = LevelEditor.Instance.selectedStairs.stairsInfo.uvScaleStairs.ToString();
		stairsProperties.sideUV.text = LevelEditor.Instance.selectedStairs.stairsInfo.uvScaleWalls.ToString();
		stairsProperties.depth.text = LevelEditor.Instance.selectedStairs.stairsInfo.depth.ToString();
		stairsProperties.height.text = LevelEditor.Instance.selectedStairs.stairsInfo.height.ToString();
		stairsProperties.width.text = LevelEditor.Instance.selectedStairs.stairsInfo.width.ToString();

		stairsProperties.openUnder.isOn = LevelEditor.Instance.selectedStairs.stairsInfo.openUnder;

		UpdatingProperties = false;
	}

	/// <summary>
	/// Dropdown values are set to the raw indices stored on the character, so option order must
	/// match those indices; FillEnemyDropdowns builds the lists to that layout.
	/// </summary>
	public void UpdateCharacterProperties()
	{
		UpdatingProperties = true;

		// Entity Type
		characterProperties.enemyType.value = LevelEditor.Instance.selectedCharacter.character.enemyType;

		// Body Type
		characterProperties.bodyType.value = LevelEditor.Instance.selectedCharacter.character.bodyType;

		// Appearance
		characterProperties.appearance.value = LevelEditor.Instance.selectedCharacter.character.appearance;

		// Non Combat Animation
		characterProperties.nonCombatAnimation.value = LevelEditor.Instance.selectedCharacter.character.nonCombatAnimation;

		// Faction
		characterProperties.faction.value = LevelEditor.Instance.selectedCharacter.character.faction;


		// Health
		string healthStr = LevelEditor.Instance.selectedCharacter.character.health.ToString();
		if (healthStr.Contains("e"))
			healthStr = Mathf.Round(LevelEditor.Instance.selectedCharacter.character.health).ToString();
		characterProperties.health.text = healthStr;

		// Attack Damage
		string attackDamageStr = LevelEditor.Instance.selectedCharacter.character.damageMultiplier.ToString();
		if (attackDamageStr.Contains("e"))
			attackDamageStr = Mathf.Round(LevelEditor.Instance.selectedCharacter.character.damageMultiplier).ToString();
		characterProperties.attackDamage.text = attackDamageStr;

		// Attack Speed
		string attackSpeedStr = LevelEditor.Instance.selectedCharacter.character.speedMultiplier.ToString();
		if (attackSpeedStr.Contains("e"))
			attackSpeedStr = Mathf.Round(LevelEditor.Instance.selectedCharacter.character.speedMultiplier).ToString();
		characterProperties.attackSpeed.text = attackSpeedStr;


		// Can Be Knocked Down
		characterProperties.canBeKnockedDown.isOn = LevelEditor.Instance.selectedCharacter.character.CanBeKnockedDown;

		// Attack Player First
		characterProperties.attackPlayerFirst.isOn = LevelEditor.Instance.selectedCharacter.character.AttackPlayerFirst;

		// Survives Brain Damage
		characterProperties.survivesBrainDamage.isOn = LevelEditor.Instance.selectedCharacter.character.SurvivesBrainDamage;

		// Drops Weapon On Knockdown
		characterProperties.dropsWeaponOnKnockdown.isOn = LevelEditor.Instance.selectedCharacter.character.DropsWeaponOnKnockdown;

		// Can Pickup Weapons
		characterProperties.canPickUpWeapons.isOn = LevelEditor.Instance.selectedCharacter.character.CanPickUpWeapons;


		// A weapon value of 0 means unarmed; any positive value means armed.
		characterProperties.hasWeapon.isOn = LevelEditor.Instance.selectedCharacter.character.weapon > 0;


        // The selector lists weapons, and its item index is weapon − 1, so weapon 3 selects item
        // 2. Outside Characters mode, or with no weapon, the selector is hidden.
        if (LevelEditor.CurrentMainMode == LevelEditor.EditMode.Characters && LevelEditor.Instance.selectedCharacter && LevelEditor.Instance.selectedCharacter.character.weapon > 0)
        {
            selectorWindow.Show();

            if (LevelEditor.Instance.selectedCharacter.character.weapon > 0)
                selectorWindow.Select(LevelEditor.Instance.selectedCharacter.character.weapon - 1);
        }
        else
            selectorWindow.Hide();

		UpdatingProperties = false;
	}

	/// <summary>
	/// Position fields come straight from positionX/Y/Z. Rotation is shown as Unity Euler angles,
	/// which come back in the range 0 to 360, so a rotation of −90 about Y reads 270.
	/// </summary>
	public void UpdatePropProperties()
	{
		UpdatingProperties = true;

		objectProperties.posX.text = LevelEditor.Instance.selectedProp.positionX.ToString();
		objectProperties.posY.text = LevelEditor.Instance.selectedProp.positionY.ToString();
		objectProperties.posZ.text = LevelEditor.Instance.selectedProp.positionZ.ToString();

		Vector3 euler = LevelEditor.Instance.selectedProp.rotation.eulerAngles;

		objectProperties.rotX.text = euler.x.ToString();
		objectProperties.rotY.text = euler.y.ToString();
		objectProperties.rotZ.text = euler.z.ToString();

		UpdatingProperties = false;
	}

	/// <summary>
	/// Weapons use the same object fields as props, plus the three weapon toggles.
	/// </summary>
	public void UpdateWeaponProperties()
	{
		UpdatingProperties = true;

		objectProperties.posX.text = LevelEditor.Instance.selectedWeapon.positionX.ToString();
		objectProperties.posY.text = LevelEditor.Instance.selectedWeapon.positionY.ToString();
		objectProperties.posZ.text = LevelEditor.Instance.selectedWeapon.positionZ.ToString();

		Vector3 euler = LevelEditor.Instance.selectedWeapon.rotation.eulerAngles;

		objectProperties.rotX.text = euler.x.ToString();
		objectProperties.rotY.text = euler.y.ToString();
		objectProperties.rotZ.text = euler.z.ToString();

		weaponProperties.unbreakable.isOn = LevelEditor.Instance.selectedWeapon.unbreakable;
        weaponProperties.canBePickedUpByEnemies.isOn = LevelEditor.Instance.selectedWeapon.canBePickedUpByEnemies;
        weaponProperties.fixedInPlace.isOn = LevelEditor.Instance.selectedWeapon.fixedInPlace;

		UpdatingProperties = false;
	}


	/// <summary>
	/// Takes a copy of roomInfo, applies every field that parses (with clamping), and does nothing
	/// further when the result equals the copy. Text that does not parse leaves that value
	/// unchanged.
	/// </summary>
	public void RoomPropertiesChanged()
	{
		if (UpdatingProperties)
			return;

		if (LevelEditor.Instance.selectedRoom)
		{
            UGCLevel.RoomInfo old = new UGCLevel.RoomInfo();
            LevelEditor.Instance.selectedRoom.roomState.roomInfo.CopyTo(old);

			float input;
			// Wall height is clamped to 2..100; typing 150 stores 100 and rewrites the field to
			// "100".
			if (float.TryParse(roomProperties.wallHeight.text, out input))
			{
				if (input < 2.0f)
					input = 2.0f;
				else if (input > 100.0f)
					input = 100.0f;

				LevelEditor.Instance.selectedRoom.roomState.roomInfo.wallHeight = input;
                roomProperties.wallHeight.text = input.ToString();
			}

            // Y position is clamped to −50..50. In-range values are rounded to hundredths: 3.14159
            // → Mathf.Round(314.159) = 314 → 3.14. Clamped values skip the rounding, since ±50 are
            // already exact.
            if (float.TryParse(roomProperties.yPosition.text, out input))
            {
                if (input < -50.0f)
					input = -50.0f;
                else if (input > 50.0f)
					input = 50.0f;
                else
                    input = Mathf.Round(input * 100.0f) / 100.0f; // Shortens to 2 decimal places (hundreths)

				LevelEditor.Instance.selectedRoom.roomState.roomInfo.yPosition = input;
                roomProperties.yPosition.text = input.ToString();
            }

            // UV scales are taken as typed, with no range.
            if (float.TryParse(roomProperties.floorUV.text, out input))
				LevelEditor.Instance.selectedRoom.roomState.roomInfo.uvScaleFloor = input;

            if (float.TryParse(roomProperties.wallsUV.text, out input))
				LevelEditor.Instance.selectedRoom.roomState.roomInfo.uvScaleWalls = input;

            if (float.TryParse(roomProperties.ceilingUV.text, out input))
				LevelEditor.Instance.selectedRoom.roomState.roomInfo.uvScaleCeiling = input;

            LevelEditor.Instance.selectedRoom.roomState.roomInfo.haveCeiling = roomProperties.ceiling.isOn;
            LevelEditor.Instance.selectedRoom.roomState.roomInfo.haveFloor = roomProperties.floor.isOn;
            // doBackfacesOnCeiling is stored as true only when the ceiling is also on.
            LevelEditor.Instance.selectedRoom.roomState.roomInfo.doBackfacesOnCeiling = roomProperties.ceiling.isOn && roomProperties.showCeiling.isOn;
            LevelEditor.Instance.selectedRoom.roomState.roomInfo.doBackfacesOnWalls = roomProperties.allowIntersects.isOn;
            
            // Relies on RoomInfo.Equals to compare the edited values with the copy.
            if (!old.Equals(LevelEditor.Instance.selectedRoom.roomState.roomInfo))
            {
                // Bounds are rebuilt from the new height and position before the overlap test with
                // other rooms.
                LevelEditor.Instance.selectedRoom.SetupBounds();

                // On overlap, only yPosition and wallHeight are put back, their fields are
                // rewritten and the bounds are rebuilt again. No state is recorded and no rooms
                // are rebuilt in this case.
                if (LevelEditor.Instance.DoesRoomIntersectAnotherRoom(LevelEditor.Instance.selectedRoom))
                {
                    // Rooms intersect, undo changes
                    LevelEditor.Instance.selectedRoom.roomState.roomInfo.yPosition = old.yPosition;
                    roomProperties.yPosition.text = old.yPosition.ToString();

					LevelEditor.Instance.selectedRoom.roomState.roomInfo.wallHeight = old.wallHeight;
                    roomProperties.wallHeight.text = old.wallHeight.ToString();

                    LevelEditor.Instance.selectedRoom.SetupBounds();
                }
                else
                {
                    // An accepted change is recorded first, then the rooms are rebuilt.
                    LevelEditor.Instance.ugcLevel.RecordState();
                    LevelEditor.Instance.RecreateRooms(true);
                }
            }
		}
	}

	/// <summary>
	/// Platform version: height 0.1..100 and y position −50..100, with no rounding and no overlap
	/// test. Any change records state and rebuilds platforms.
	/// </summary>
	public void PlatformPropertiesChanged()
	{
		if (UpdatingProperties)
			return;

		if (LevelEditor.Instance.selectedPlatform)
		{
            UGCLevel.RoomInfo old = new UGCLevel.RoomInfo();
            LevelEditor.Instance.selectedPlatform.platformState.roomInfo.CopyTo(old);

            float input;
            if (float.TryParse(platformProperties.height.text, out input))
            {
                if (input < 0.1f)
                    input = 0.1f;
                else if (input > 100.0f)
                    input = 100.0f;

                LevelEditor.Instance.selectedPlatform.platformState.roomInfo.wallHeight = input;
                platformProperties.height.text = input.ToString();
            }

            // For example, −80 becomes −50 and 120 becomes 100, and the clamped number is written
            // back to the field.
            if (float.TryParse(platformProperties.yPosition.text, out input))
            {
                if (input < -50.0f)
                    input = -50.0f;
                else if (input > 100.0f)
                    input = 100.0f;

                LevelEditor.Instance.selectedPlatform.platformState.roomInfo.yPosition = input;
                platformProperties.yPosition.text = input.ToString();
            }

            if (float.TryParse(platformProperties.floorUV.text, out input))
                LevelEditor.Instance.selectedPlatform.platformState.roomInfo.uvScaleFloor = input;

            if (float.TryParse(platformProperties.wallsUV.text, out input))
                LevelEditor.Instance.selectedPlatform.platformState.roomInfo.uvScaleWalls = input;

            if (float.TryParse(platformProperties.ceilingUV.text, out input))
                LevelEditor.Instance.selectedPlatform.platformState.roomInfo.uvScaleCeiling = input;

            if (!old.Equals(LevelEditor.Instance.selectedPlatform.platformState.roomInfo))
			{
                LevelEditor.Instance.ugcLevel.RecordState();
				LevelEditor.Instance.RecreatePlatforms();
			}
		}
	}


	/// <summary>
	/// Same clamping as platforms, applied to the selected zone's roomInfo.
	/// </summary>
	public void ZonePropertiesChanged()
	{
        if (UpdatingProperties)
            return;

        if (LevelEditor.Instance.selectedZone)
        {
            UGCLevel.RoomInfo old = new UGCLevel.RoomInfo();
            LevelEditor.Instance.selectedZone.roomInfo.CopyTo(old);

            float input;
            if (float.TryParse(zoneProperties.height.text, out input))
            {
                if (input < 0.1f)
                    input = 0.1f;
                else if (input > 100.0f)
                    input = 100.0f;
        
                LevelEditor.Instance.selectedZone.roomInfo.wallHeight = input;
                zoneProperties.height.text = input.ToString();
            }

            if (float.TryParse(zoneProperties.yPosition.text, out input))
            {
                if (input < -50.0f)
                    input = -50.0f;
                else if (input > 100.0f)
                    input = 100.0f;

                LevelEditor.Instance.selectedZone.roomInfo.yPosition = input;
                zoneProperties.yPosition.text = input.ToString();
            }

			// The zone flags live in zoneState, outside roomInfo, so the roomInfo comparison
			// cannot see them. Each flag is compared before it is overwritten, and the result is
			// kept in changed.
			bool changed = LevelEditor.Instance.selectedZone.zoneState.EndZone != zoneProperties.endZone.isOn;
			LevelEditor.Instance.selectedZone.zoneState.EndZone = zoneProperties.endZone.isOn;

			// || keeps a true result from EndZone; StartCombat is written either way.
			changed = changed || LevelEditor.Instance.selectedZone.zoneState.StartCombat != zoneProperties.startsCombat.isOn;
			LevelEditor.Instance.selectedZone.zoneState.StartCombat = zoneProperties.startsCombat.isOn;

            if (changed || !old.Equals(LevelEditor.Instance.selectedZone.roomInfo))
            {
                LevelEditor.Instance.ugcLevel.RecordState();
                LevelEditor.Instance.RecreateZones();
            }
        }
	}

	/// <summary>
	/// Depth is applied before height, because the height limit below is computed from the new
	/// depth.
	/// </summary>
	public void StairsPropertiesChanged()
	{
        if (UpdatingProperties)
            return;

		if (LevelEditor.Instance.selectedStairs)
		{
			UGCLevel.StairsInfo old = new UGCLevel.StairsInfo();
			LevelEditor.Instance.selectedStairs.stairsInfo.CopyTo(old);

			float input;
			// Depth is clamped to 1..110.
			if (float.TryParse(stairsProperties.depth.text, out input))
			{
				if (input < 1.0f)
					input = 1.0f;
				else if (input > 110.0f)
					input = 110.0f;

				LevelEditor.Instance.selectedStairs.stairsInfo.depth = input;
				stairsProperties.depth.text = input.ToString();
			}

			if (float.TryParse(stairsProperties.height.text, out input))
			{
				if (input < 0.3f)
					input = 0.3f;
				else if (input > 100.0f)
					input = 100.0f;

				// Height is first clamped to 0.3..100, then adjusted so that depth/height stays
				// between 1.0416667 and 2.6666665. With depth 5, typing 6 gives a ratio of 0.83,
				// so height becomes 5 / 1.0416667 ≈ 4.8. Typing 1 gives a ratio of 5, so height
				// becomes 5 / 2.6666665 ≈ 1.875.
				float ratio = LevelEditor.Instance.selectedStairs.stairsInfo.depth / input;
				if (ratio < 1.0416667f)
					input = LevelEditor.Instance.selectedStairs.stairsInfo.depth / 1.0416667f;
				else if (ratio > 2.6666665f)
					input = LevelEditor.Instance.selectedStairs.stairsInfo.depth / 2.6666665f;

				LevelEditor.Instance.selectedStairs.stairsInfo.height = input;
				stairsProperties.height.text = input.ToString();
			}

			// Width is clamped to 1.2..100.
			if (float.TryParse(stairsProperties.width.text, out input))
			{
				if (input < 1.2f)
					input = 1.2f;
				else if (input > 100.0f)
					input = 100.0f;

				LevelEditor.Instance.selectedStairs.stairsInfo.width = input;
				stairsProperties.width.text = input.ToString();
			}

			// The UV scales and rotationY are taken as typed.
			if (float.TryParse(stairsProperties.sideUV.text, out input))
				LevelEditor.Instance.selectedStairs.stairsInfo.uvScaleWalls = input;
			if (float.TryParse(stairsProperties.topUV.text, out input))
				LevelEditor.Instance.selectedStairs.stairsInfo.uvScaleStairs = input;

			if (float.TryParse(stairsProperties.rotationY.text, out input))
				LevelEditor.Instance.selectedStairs.stairsInfo.rotationY = input;

			// Any difference from the copy, including the openUnder toggle alone, records state
			// and rebuilds stairs.
			LevelEditor.Instance.selectedStairs.stairsInfo.openUnder = stairsProperties.openUnder.isOn;

            if (!old.Equals(LevelEditor.Instance.selectedStairs.stairsInfo))
            {
                LevelEditor.Instance.ugcLevel.RecordState();
                LevelEditor.Instance.RecreateStairs();
            }
		}
	}

	public void CharacterPropertiesChanged()
	{
        if (UpdatingProperties)
            return;

		if (LevelEditor.Instance.selectedCharacter)
		{
			// Set only by the five behaviour toggles below. Each toggle is written to the
			// character only when it differs from the stored value.
			bool readdEnemy = false;

			if(LevelEditor.Instance.selectedCharacter.character.AttackPlayerFirst != characterProperties.attackPlayerFirst.isOn)
			{
				readdEnemy = true;
				LevelEditor.Instance.selectedCharacter.character.AttackPlayerFirst = characterProperties.attackPlayerFirst.isOn;
			}
			if (LevelEditor.Instance.selectedCharacter.character.CanBeKnockedDown != characterProperties.canBeKnockedDown.isOn)
			{
				readdEnemy = true;
				LevelEditor.Instance.selectedCharacter.character.CanBeKnockedDown = characterProperties.canBeKnockedDown.isOn;
			}
			if (LevelEditor.Instance.selectedCharacter.character.SurvivesBrainDamage != characterProperties.survivesBrainDamage.isOn)
			{
				readdEnemy = true;
				LevelEditor.Instance.selectedCharacter.character.SurvivesBrainDamage = characterProperties.survivesBrainDamage.isOn;
			}
			if (LevelEditor.Instance.selectedCharacter.character.DropsWeaponOnKnockdown != characterProperties.dropsWeaponOnKnockdown.isOn)
			{
				readdEnemy = true;
				LevelEditor.Instance.selectedCharacter.character.DropsWeaponOnKnockdown = characterProperties.dropsWeaponOnKnockdown.isOn;
			}
			if (LevelEditor.Instance.selectedCharacter.character.CanPickUpWeapons != characterProperties.canPickUpWeapons.isOn)
			{
				readdEnemy = true;
				LevelEditor.Instance.selectedCharacter.character.CanPickUpWeapons = characterProperties.canPickUpWeapons.isOn;
			}

			float input;
			// Health: negative input becomes 0.1, input above 50 becomes 50, and anything else is
			// rounded to hundredths, so 12.3456 → Mathf.Round(1234.56) = 1235 → 12.35. The result
			// is written back to the field.
			if (float.TryParse(characterProperties.health.text, out input))
			{
				if (input < 0.0f)
					input = 0.1f;
				else if (input > 50.0f)
					input = 50.0f;
				else
					input = Mathf.Round(input * 100.0f) / 100.0f; // Shortens to 2 decimal places (hundreths)

				LevelEditor.Instance.selectedCharacter.character.health = input;
				characterProperties.health.text = input.ToString();
			}

			// Attack damage follows the same rule with an upper limit of 10.
			if (float.TryParse(characterProperties.attackDamage.text, out input))
			{
				if (input < 0.0f)
					input = 0.1f;
				else if (input > 10.0f)
					input = 10.0f;
				else
					input = Mathf.Round(input * 100.0f) / 100.0f; // Shortens to 2 decimal places (hundreths)

				LevelEditor.Instance.selectedCharacter.character.damageMultiplier = input;
				characterProperties.attackDamage.text = input.ToString();
			}

			// Attack speed follows the same rule with an upper limit of 5.
			if (float.TryParse(characterProperties.attackSpeed.text, out input))
			{
				if (input < 0.0f)
					input = 0.1f;
				else if (input > 5.0f)
					input = 5.0f;
				else
					input = Mathf.Round(input * 100.0f) / 100.0f; // Shortens to 2 decimal places (hundreths)

				LevelEditor.Instance.selectedCharacter.character.speedMultiplier = input;
				characterProperties.attackSpeed.text = input.ToString();
			}

			// Recorded and rebuilt once, however many toggles changed.
			if (readdEnemy)
			{
                LevelEditor.Instance.ugcLevel.RecordState();
                LevelEditor.Instance.RecreateCharacters();
			}
		}
	}

	public void HideWallsChanged()
	{
		// Walls are visible when the hide toggle is off.
		LevelEditor.Instance.SetWallsVisibility(!hideWalls.isOn);
	}

    public void ChangeCameraMode()
    {
        // Toggle on selects the isometric camera; toggle off selects the free camera.
        LevelEditor.Instance.ChangeCamMode(changeCameraMode.isOn ? LevelEditor.CamMode.Iso : LevelEditor.CamMode.Free);
    }

    public void ButtonNewLevel()
    {
        LevelEditor.Instance.CreateNewLevel();
    }

    /// <summary>
    /// For each of rooms, platforms, stairs and logic, this shows the current mode's sub-button
    /// group and hides the others. It tints the current main and sub buttons, and adds "(TAB)" to
    /// the sub-button that Tab would switch to. Finally it refreshes the hints and decides whether
    /// the selector window is open.
    /// </summary>
    public void SetButtonsForMode()
    {
        // Main mode buttons
        // Rooms
        if (LevelEditor.CurrentMainMode == LevelEditor.EditMode.Rooms)
        {
            // Sub buttons
            subButtonsGroupRooms.alpha = 1.0f;
			subButtonsGroupRooms.interactable = true;
			subButtonsGroupRooms.blocksRaycasts = true;

			// Button colour for main button
			mainButtonRooms.GetComponent<Image>().color = SelectedButtonColour;

			// Exactly one sub-button is tinted red: the one whose sub-mode equals
			// LevelEditor.CurrentSubMode.
			subButtonAddRooms.GetComponent<Image>().color = (LevelEditor.CurrentSubMode == LevelEditor.SubMode.AddRooms) ? SelectedButtonColour : UnselectedButtonColour;
			subButtonEditRooms.GetComponent<Image>().color = (LevelEditor.CurrentSubMode == LevelEditor.SubMode.EditRooms) ? SelectedButtonColour : UnselectedButtonColour;
			subButtonPaintRooms.GetComponent<Image>().color = (LevelEditor.CurrentSubMode == LevelEditor.SubMode.PaintRooms) ? SelectedButtonColour : UnselectedButtonColour;

			// Labels follow the Tab cycle in Update (Paint → Add → Edit → Paint): in Paint the Add
			// button reads "(TAB) ADD ROOMS", in Add the Edit button carries the prefix, and in
			// Edit the Paint button does.
			subButtonAddRooms.GetComponentInChildren<Text>().text = (LevelEditor.CurrentSubMode == LevelEditor.SubMode.PaintRooms) ? "(TAB) ADD ROOMS" : "ADD ROOMS";
			subButtonEditRooms.GetComponentInChildren<Text>().text = (LevelEditor.CurrentSubMode == LevelEditor.SubMode.AddRooms) ? "(TAB) EDIT ROOMS" : "EDIT ROOMS";
			subButtonPaintRooms.GetComponentInChildren<Text>().text = (LevelEditor.CurrentSubMode == LevelEditor.SubMode.EditRooms) ? "(TAB) PAINT ROOMS" : "PAINT ROOMS";
		}
        else
        {
            subButtonsGroupRooms.alpha = 0.0f;
            subButtonsGroupRooms.blocksRaycasts = false;
            subButtonsGroupRooms.interactable = false;

			// Button colour for main button
			mainButtonRooms.GetComponent<Image>().color = UnselectedButtonColour;
        }

        // Platforms
        if (LevelEditor.CurrentMainMode == LevelEditor.EditMode.Platforms)
        {
            // Sub buttons
            subButtonsGroupPlatforms.alpha = 1.0f;
            subButtonsGroupPlatforms.interactable = true;
            subButtonsGroupPlatforms.blocksRaycasts = true;

			// Button colour for main button
			mainButtonPlatforms.GetComponent<Image>().color = SelectedButtonColour;

			// Platforms use the same sub-modes and Tab cycle as rooms.
			subButtonAddPlatforms.GetComponent<Image>().color = (LevelEditor.CurrentSubMode == LevelEditor.SubMode.AddRooms) ? SelectedButtonColour : UnselectedButtonColour;
			subButtonEditPlatforms.GetComponent<Image>().color = (LevelEditor.CurrentSubMode == LevelEditor.SubMode.EditRooms) ? SelectedButtonColour : UnselectedButtonColour;
			subButtonPaintPlatforms.GetComponent<Image>().color = (LevelEditor.CurrentSubMode == LevelEditor.SubMode.PaintRooms) ? SelectedButtonColour : UnselectedButtonColour;

			subButtonAddPlatforms.GetComponentInChildren<Text>().text = (LevelEditor.CurrentSubMode == LevelEditor.SubMode.PaintRooms) ? "(TAB) ADD PLATFORMS" : "ADD PLATFORMS";
			subButtonEditPlatforms.GetComponentInChildren<Text>().text = (LevelEditor.CurrentSubMode == LevelEditor.SubMode.AddRooms) ? "(TAB) EDIT PLATFORMS" : "EDIT PLATFORMS";
			subButtonPaintPlatforms.GetComponentInChildren<Text>().text = (LevelEditor.CurrentSubMode == LevelEditor.SubMode.EditRooms) ? "(TAB) PAINT PLATFORMS" : "PAINT PLATFORMS";
		}
        else
        {
            subButtonsGroupPlatforms.alpha = 0.0f;
            subButtonsGroupPlatforms.blocksRaycasts = false;
            subButtonsGroupPlatforms.interactable = false;

			// Button colour for main button
			mainButtonPlatforms.GetComponent<Image>().color = UnselectedButtonColour;
        }

        // Stairs
        if (LevelEditor.CurrentMainMode == LevelEditor.EditMode.Stairs)
        {
            // Sub buttons
            subButtonsGroupStairs.alpha = 1.0f;
			subButtonsGroupStairs.interactable = true;
			subButtonsGroupStairs.blocksRaycasts = true;

			// Button colour for main button
			mainButtonStairs.GetComponent<Image>().color = SelectedButtonColour;

			// Stairs use the same sub-modes and Tab cycle as rooms.
			subButtonAddStairs.GetComponent<Image>().color = (LevelEditor.CurrentSubMode == LevelEditor.SubMode.AddRooms) ? SelectedButtonColour : UnselectedButtonColour;
			subButtonEditStairs.GetComponent<Image>().color = (LevelEditor.CurrentSubMode == LevelEditor.SubMode.EditRooms) ? SelectedButtonColour : UnselectedButtonColour;
			subButtonPaintStairs.GetComponent<Image>().color = (LevelEditor.CurrentSubMode == LevelEditor.SubMode.PaintRooms) ? SelectedButtonColour : UnselectedButtonColour;

			subButtonAddStairs.GetComponentInChildren<Text>().text = (LevelEditor.CurrentSubMode == LevelEditor.SubMode.PaintRooms) ? "(TAB) ADD STAIRS" : "ADD STAIRS";
			subButtonEditStairs.GetComponentInChildren<Text>().text = (LevelEditor.CurrentSubMode == LevelEditor.SubMode.AddRooms) ? "(TAB) EDIT STAIRS" : "EDIT STAIRS";
			subButtonPaintStairs.GetComponentInChildren<Text>().text = (LevelEditor.CurrentSubMode == LevelEditor.SubMode.EditRooms) ? "(TAB) PAINT STAIRS" : "PAINT STAIRS";
		}
        else
        {
            subButtonsGroupStairs.alpha = 0.0f;
            subButtonsGroupStairs.blocksRaycasts = false;
            subButtonsGroupStairs.interactable = false;

			// Button colour for main button
			mainButtonStairs.GetComponent<Image>().color = UnselectedButtonColour;
        }

        // Logic Mode
        if (LevelEditor.CurrentMainMode == LevelEditor.EditMode.Logic)
        {
            // Sub buttons
            subButtonsGroupLogic.alpha = 1.0f;
            subButtonsGroupLogic.interactable = true;
            subButtonsGroupLogic.blocksRaycasts = true;

			// Button colour for main button
			mainButtonLogic.GetComponent<Image>().color = SelectedButtonColour;

            subButtonAddZone.GetComponent<Image>().color = (LevelEditor.CurrentSubMode == LevelEditor.SubMode.AddRooms) ? SelectedButtonColour : UnselectedButtonColour;
            subButtonEditLogic.GetComponent<Image>().color = (LevelEditor.CurrentSubMode == LevelEditor.SubMode.EditRooms) ? SelectedButtonColour : UnselectedButtonColour;

			// Logic's Tab toggles between Edit and Add, so whichever of the two is not current
			// carries the prefix.
			subButtonAddZone.GetComponentInChildren<Text>().text = (LevelEditor.CurrentSubMode == LevelEditor.SubMode.EditRooms) ? "(TAB) ADD ZONE" : "ADD ZONE";
			subButtonEditLogic.GetComponentInChildren<Text>().text = (LevelEditor.CurrentSubMode == LevelEditor.SubMode.AddRooms) ? "(TAB) EDIT LOGIC" : "EDIT LOGIC";
		}
		else
		{
			subButtonsGroupLogic.alpha = 0.0f;
			subButtonsGroupLogic.blocksRaycasts = false;
			subButtonsGroupLogic.interactable = false;

			// Button colour for main button
			mainButtonLogic.GetComponent<Image>().color = UnselectedButtonColour;
		}

		// Changes main mode button colours
		mainButtonProps.GetComponent<Image>().color = LevelEditor.CurrentMainMode == LevelEditor.EditMode.Props ? SelectedButtonColour : UnselectedButtonColour;
		mainButtonCharacters.GetComponent<Image>().color = LevelEditor.CurrentMainMode == LevelEditor.EditMode.Characters ? SelectedButtonColour : UnselectedButtonColour;


        // Hints are refreshed at once rather than waiting for LateUpdate.
        SetModifierText();

        // Show selector window
        if ((((LevelEditor.CurrentMainMode == LevelEditor.EditMode.Rooms || LevelEditor.CurrentMainMode == LevelEditor.EditMode.Platforms || LevelEditor.CurrentMainMode == LevelEditor.EditMode.Stairs) &&
              LevelEditor.CurrentSubMode == LevelEditor.SubMode.PaintRooms && (LevelEditor.Instance.selectedRoom || LevelEditor.Instance.selectedPlatform || LevelEditor.Instance.selectedStairs)) ||
             (LevelEditor.CurrentMainMode == LevelEditor.EditMode.Props) ||
             (LevelEditor.CurrentMainMode == LevelEditor.EditMode.Characters && LevelEditor.Instance.selectedCharacter && LevelEditor.Instance.selectedCharacter.character.weapon > 0)))
        {
            // Shown in three cases: the paint sub-mode of rooms, platforms or stairs with one of
            // those selected; Props mode at any time; or Characters mode when the selected
            // character has a weapon. Otherwise it is hidden.
            selectorWindow.Show();
        }
        else
            selectorWindow.Hide();
    }

    /// <summary>
    /// Builds the hint line from RoomSubModifierStrings. A row is kept when its editMode is the
    /// current main mode, its subMode matches (unless DoesModeHaveSubModes reports none), and
    /// requiresSelection equals whether anything is selected. For example, in Rooms/Edit with a
    /// room selected and Shift held, SHIFT appears in red and CTRL, C, X and Del plain; the LEFT
    /// MOUSE row is dropped.
    /// </summary>
    public void SetModifierText()
    {
        string modifiers = string.Empty;


        int count = LevelEditorUI.RoomSubModifierStrings.Length;

        bool selection = LevelEditor.Instance.HasSelectedObject();
        for (int i = 0; i < count; ++i)
        {
            ModifierKeyInfo info = LevelEditorUI.RoomSubModifierStrings[i];
            if (info.editMode == LevelEditor.CurrentMainMode)
            {
                if (!LevelEditor.DoesModeHaveSubModes(info.editMode) || info.subMode == LevelEditor.CurrentSubMode)
                {
                    // This is an exact match, not "at least": selection-only hints are hidden
                    // without a selection, and the plain click hints are hidden once something is
                    // selected.
                    if (info.requiresSelection == selection)
                    {
                        // End is skipped as a key, so mouse rows never turn red.
                        if ((info.keyCode != KeyCode.End && Input.GetKey(info.keyCode)) || (info.keyCodeAlt != KeyCode.End && Input.GetKey(info.keyCodeAlt)))
                            modifiers += string.Format(ModiferKeyTextFormatSelected, info.textKey, info.textInfo);
                        else
                            modifiers += string.Format(ModiferKeyTextFormatUnselected, info.textKey, info.textInfo);
                    }
                }
            }
        }

		// The deselect help shows only with a selection, and only the help text for the active
		// camera mode is shown.
		deselectText.enabled = selection;
	    camHelpIsoText.enabled = LevelEditor.Instance.camMode == LevelEditor.CamMode.Iso;
		camHelpFreeText.enabled = LevelEditor.Instance.camMode == LevelEditor.CamMode.Free;


        modifierKeysText.text = modifiers;
    }

    /// <summary>
    /// Rebuilds the load list from LevelEditor.CreatedLevelSimpleNames. ButtonLoad calls this again
    /// each time the load panel opens.
    /// </summary>
    public void SetupLoadUIButtons()
    {
        loadUI.SetupLevelButtons(LevelEditor.CreatedLevelSimpleNames);
    }


    /// <summary>
    /// Fills the three character dropdowns from the entity data. Option positions must line up with
    /// the indices that characters store.
    /// </summary>
    void FillEnemyDropdowns()
    {
        int count = LevelEditor.Instance.entityManager.enemyAppearances.Length;
        List<string> enemyAppearanceNames = new List<string>(count);

        // Option 0 is the default appearance, so appearance value i + 1 refers to
        // enemyAppearances[i].
        enemyAppearanceNames.Add("Default for type");
        for (int i = 0; i < count; ++i)
        {
            // The word "Appearance" is removed from each asset name for display.
            enemyAppearanceNames.Add(LevelEditor.Instance.entityManager.enemyAppearances[i].name.Replace("Appearance", string.Empty));
        }
        characterProperties.appearance.ClearOptions();
        characterProperties.appearance.AddOptions(enemyAppearanceNames);


        count = LevelEditor.Instance.entityManager.nonCombatAnimationsForEditor.Length;
        List<string> nonCombatAnimNames = new List<string>(count);

        // Option 0 is the default idle. Option i + 1 names
        // allNonCombatAnimations[nonCombatAnimationsForEditor[i]], so the editor list is an index
        // map into the full animation list.
        nonCombatAnimNames.Add("Default Idle");
        for (int i = 0; i < count; ++i)
        {
            string name = LevelEditor.Instance.entityManager.allNonCombatAnimations[LevelEditor.Instance.entityManager.nonCombatAnimationsForEditor[i]].name;
                // The "-NoRequiredWeapon" suffix is removed from the displayed name only.
                name = name.Replace("-NoRequiredWeapon", string.Empty);
                
            nonCombatAnimNames.Add(name);
        }
        characterProperties.nonCombatAnimation.ClearOptions();
        characterProperties.nonCombatAnimation.AddOptions(nonCombatAnimNames);


        // Enemy types have no default entry: value i is enemyTypes[i], the same index
        // EnemyTypeOptionChanged reads.
        count = LevelEditor.Instance.characters.enemyTypes.Length;
        List<string> enemyTypeNames = new List<string>(count);

        for (int i = 0; i < count; ++i)
        {
            enemyTypeNames.Add(LevelEditor.Instance.characters.enemyTypes[i].name);
        }
        characterProperties.enemyType.ClearOptions();
        characterProperties.enemyType.AddOptions(enemyTypeNames);
    }

	/// <summary>
	/// Rooms, platforms and stairs keep the current sub-mode when entered. Props and Characters
	/// always use EditRooms, and Logic always starts in AddRooms.
	/// </summary>
	public void ButtonMainEditRooms()
	{
		LevelEditor.SetMode(LevelEditor.EditMode.Rooms, LevelEditor.CurrentSubMode);
	}
	public void ButtonMainEditProps()
	{
		LevelEditor.SetMode(LevelEditor.EditMode.Props, LevelEditor.SubMode.EditRooms);
	}
	public void ButtonMainEditCharacters()
	{
		LevelEditor.SetMode(LevelEditor.EditMode.Characters, LevelEditor.SubMode.EditRooms);
	}
	public void ButtonMainEditLogic()
	{
		LevelEditor.SetMode(LevelEditor.EditMode.Logic, LevelEditor.SubMode.AddRooms);
	}
	public void ButtonMainEditPlatforms()
	{
		LevelEditor.SetMode(LevelEditor.EditMode.Platforms, LevelEditor.CurrentSubMode);
	}
	public void ButtonMainEditStairs()
	{
		LevelEditor.SetMode(LevelEditor.EditMode.Stairs, LevelEditor.CurrentSubMode);
	}

	/// <summary>
	/// These sub-mode buttons serve rooms, platforms and stairs. Any other main mode falls to the
	/// stairs branch.
	/// </summary>
	public void ButtonSubAddRooms()
	{
		if (LevelEditor.CurrentMainMode == LevelEditor.EditMode.Rooms)
			LevelEditor.SetMode(LevelEditor.EditMode.Rooms, LevelEditor.SubMode.AddRooms);
		else if (LevelEditor.CurrentMainMode == LevelEditor.EditMode.Platforms)
			LevelEditor.SetMode(LevelEditor.EditMode.Platforms, LevelEditor.SubMode.AddRooms);
		else
			LevelEditor.SetMode(LevelEditor.EditMode.Stairs, LevelEditor.SubMode.AddRooms);
	}
	public void ButtonSubEditRooms()
	{
		if (LevelEditor.CurrentMainMode == LevelEditor.EditMode.Rooms)
			LevelEditor.SetMode(LevelEditor.EditMode.Rooms, LevelEditor.SubMode.EditRooms);
		else if (LevelEditor.CurrentMainMode == LevelEditor.EditMode.Platforms)
			LevelEditor.SetMode(LevelEditor.EditMode.Platforms, LevelEditor.SubMode.EditRooms);
		else
			LevelEditor.SetMode(LevelEditor.EditMode.Stairs, LevelEditor.SubMode.EditRooms);
	}
	public void ButtonSubPaintRooms()
	{
		if (LevelEditor.CurrentMainMode == LevelEditor.EditMode.Rooms)
			LevelEditor.SetMode(LevelEditor.EditMode.Rooms, LevelEditor.SubMode.PaintRooms);
		else if (LevelEditor.CurrentMainMode == LevelEditor.EditMode.Platforms)
			LevelEditor.SetMode(LevelEditor.EditMode.Platforms, LevelEditor.SubMode.PaintRooms);
		else
			LevelEditor.SetMode(LevelEditor.EditMode.Stairs, LevelEditor.SubMode.PaintRooms);
	}
	/// <summary>
	/// Logic has only these two sub-modes.
	/// </summary>
	public void ButtonSubAddZone()
	{
		LevelEditor.SetMode(LevelEditor.EditMode.Logic, LevelEditor.SubMode.AddRooms);
	}
	public void ButtonSubEditLogic()
	{
		LevelEditor.SetMode(LevelEditor.EditMode.Logic, LevelEditor.SubMode.EditRooms);
	}

	/// <summary>
	/// Moves the selected room up or down by amount, clamped to −50..50 and rounded to hundredths;
	/// 49.9 + 0.5 stores 50. Nothing happens if the value does not change. An overlap with another
	/// room puts the old value back. The panel is refreshed either way.
	/// </summary>
	public void ButtonRoomChangeYPosition(float amount)
	{
		if (LevelEditor.Instance.selectedRoom)
		{
			float oldYPosition = LevelEditor.Instance.selectedRoom.roomState.roomInfo.yPosition;
			float yPosition = Mathf.Clamp(oldYPosition + amount, -50.0f, 50.0f);
			LevelEditor.Instance.selectedRoom.roomState.roomInfo.yPosition = Mathf.Round(yPosition * 100.0f) / 100.0f; // Shortens to 2 decimal places (hundreths)

			if (oldYPosition != LevelEditor.Instance.selectedRoom.roomState.roomInfo.yPosition)
			{
				LevelEditor.Instance.selectedRoom.SetupBounds();

				if (LevelEditor.Instance.DoesRoomIntersectAnotherRoom(LevelEditor.Instance.selectedRoom))
				{
					// Rooms intersect, undo changes
					LevelEditor.Instance.selectedRoom.roomState.roomInfo.yPosition = oldYPosition;
					LevelEditor.Instance.selectedRoom.SetupBounds();
				}
				else
				{
					LevelEditor.Instance.ugcLevel.RecordState();
					LevelEditor.Instance.RecreateRooms(true);
				}

				UpdateRoomProperties();
			}
		}
	}

	/// <summary>
	/// Shared by platforms and zones; the platform is used when both are selected. The range here
	/// is −50..50 with rounding to hundredths, and there is no overlap test.
	/// </summary>
	public void ButtonPlatformChangeYPosition(float amount)
	{
		if (LevelEditor.Instance.selectedPlatform)
		{
			float oldYPosition = LevelEditor.Instance.selectedPlatform.roomInfo.yPosition;
			float yPosition = Mathf.Clamp(oldYPosition + amount, -50.0f, 50.0f);
			LevelEditor.Instance.selectedPlatform.roomInfo.yPosition = Mathf.Round(yPosition * 100.0f) / 100.0f;

			if (oldYPosition != LevelEditor.Instance.selectedPlatform.roomInfo.yPosition)
			{
				LevelEditor.Instance.ugcLevel.RecordState();
				LevelEditor.Instance.RecreatePlatforms();
				UpdatePlatformProperties();
			}
		}
		else if (LevelEditor.Instance.selectedZone)
		{
			float oldYPosition = LevelEditor.Instance.selectedZone.roomInfo.yPosition;
			float yPosition = Mathf.Clamp(oldYPosition + amount, -50.0f, 50.0f);
			LevelEditor.Instance.selectedZone.roomInfo.yPosition = Mathf.Round(yPosition * 100.0f) / 100.0f;

			if (oldYPosition != LevelEditor.Instance.selectedZone.roomInfo.yPosition)
			{
				LevelEditor.Instance.ugcLevel.RecordState();
				LevelEditor.Instance.RecreateZones();
				UpdateZoneProperties();
			}
		}
	}

	/// <summary>
	/// Height step for a platform or zone, clamped to 0.1..100. State is recorded only when the
	/// value actually moves, so pressing at a limit does nothing.
	/// </summary>
	public void ButtonPlatformChangeHeight(float amount)
	{
		if (LevelEditor.Instance.selectedPlatform)
		{
			float oldHeight = LevelEditor.Instance.selectedPlatform.roomInfo.wallHeight;
			LevelEditor.Instance.selectedPlatform.roomInfo.wallHeight = Mathf.Clamp(oldHeight + amount, 0.1f, 100.0f);

			if (oldHeight != LevelEditor.Instance.selectedPlatform.roomInfo.wallHeight)
			{
				LevelEditor.Instance.ugcLevel.RecordState();
				LevelEditor.Instance.RecreatePlatforms();
				UpdatePlatformProperties();
			}
		}
		else if (LevelEditor.Instance.selectedZone)
		{
			float oldHeight = LevelEditor.Instance.selectedZone.roomInfo.wallHeight;
			LevelEditor.Instance.selectedZone.roomInfo.wallHeight = Mathf.Clamp(oldHeight + amount, 0.1f, 100.0f);

			if (oldHeight != LevelEditor.Instance.selectedZone.roomInfo.wallHeight)
			{
				LevelEditor.Instance.ugcLevel.RecordState();
				LevelEditor.Instance.RecreateZones();
				UpdateZoneProperties();
			}
		}
	}

	/// <summary>
	/// Uses the same limits as StairsPropertiesChanged: clamp to 0.3..100, then keep depth/height
	/// within 1.0416667..2.6666665 using the current depth. With depth 4 and height 3.5, a step of
	/// 0.5 gives height 4 and ratio 1, so height becomes 4 / 1.0416667 ≈ 3.84. Stairs must be
	/// selected, because selectedStairs is read directly.
	/// </summary>
	public void ButtonStairsChangeHeight(float amount)
	{
		float oldHeight = LevelEditor.Instance.selectedStairs.stairsInfo.height;
		float height = Mathf.Clamp(oldHeight + amount, 0.3f, 100.0f);

		float ratio = LevelEditor.Instance.selectedStairs.stairsInfo.depth / height;
		if (ratio < 1.0416667f)
			height = LevelEditor.Instance.selectedStairs.stairsInfo.depth / 1.0416667f;
		else if (ratio > 2.6666665f)
			height = LevelEditor.Instance.selectedStairs.stairsInfo.depth / 2.6666665f;

		LevelEditor.Instance.selectedStairs.stairsInfo.height = height;

		if (oldHeight != LevelEditor.Instance.selectedStairs.stairsInfo.height)
		{
			LevelEditor.Instance.ugcLevel.RecordState();
			LevelEditor.Instance.RecreateStairs();
			UpdateStairsProperties();
		}
	}

	/// <summary>
	/// Width step, clamped to 1.2..100; only a real change is recorded.
	/// </summary>
	public void ButtonStairsChangeWidth(float amount)
	{
		float oldWidth = LevelEditor.Instance.selectedStairs.stairsInfo.width;
		LevelEditor.Instance.selectedStairs.stairsInfo.width = Mathf.Clamp(oldWidth + amount, 1.2f, 100.0f);

		if (oldWidth != LevelEditor.Instance.selectedStairs.stairsInfo.width)
		{
			LevelEditor.Instance.ugcLevel.RecordState();
			LevelEditor.Instance.RecreateStairs();
			UpdateStairsProperties();
		}
	}

	/// <summary>
	/// Depth step, clamped to 1..110; only a real change is recorded.
	/// </summary>
	public void ButtonStairsChangeDepth(float amount)
	{
		float oldDepth = LevelEditor.Instance.selectedStairs.stairsInfo.depth;
		LevelEditor.Instance.selectedStairs.stairsInfo.depth = Mathf.Clamp(oldDepth + amount, 1.0f, 110.0f);

		if (oldDepth != LevelEditor.Instance.selectedStairs.stairsInfo.depth)
		{
			LevelEditor.Instance.ugcLevel.RecordState();
			LevelEditor.Instance.RecreateStairs();
			UpdateStairsProperties();
		}
	}

	/// <summary>
	/// Snaps the rotation to a multiple of |amount|, then adds amount. With rotationY 37 and amount
	/// 15: round(37 / 15) = 2, so 30 + 15 = 45; amount −15 gives 15 instead. From 0 with −15, the
	/// result −15 becomes 345. State is recorded on every call.
	/// </summary>
	public void ButtonStairsChangeYRotation(float amount)
	{
		// Snap to the step size before rotating
		float step = Mathf.Abs(amount);
		float steps = Mathf.Round(LevelEditor.Instance.selectedStairs.stairsInfo.rotationY / step);
		LevelEditor.Instance.selectedStairs.stairsInfo.rotationY = steps * step + amount;

		if (LevelEditor.Instance.selectedStairs.stairsInfo.rotationY < 0.0f)
			LevelEditor.Instance.selectedStairs.stairsInfo.rotationY = 360.0f + LevelEditor.Instance.selectedStairs.stairsInfo.rotationY;

		LevelEditor.Instance.ugcLevel.RecordState();
		LevelEditor.Instance.RecreateStairs();
		UpdateStairsProperties();
	}

	public void ButtonOpenLastWorkshopLink()
	{
		// Opens LevelEditor.LastWorkshopLink only when it has text.
		if (!string.IsNullOrEmpty(LevelEditor.LastWorkshopLink))
			GameManager.OpenURL(LevelEditor.LastWorkshopLink);
	}

	public void DoorTypeOptionChanged()
	{
		// Continues only when SetDoorTypeOnSelectedWall accepts the new type. For types 1 and 2,
		// the matching door list is loaded and the wall's door prop highlighted; if the selector
		// does not contain that prop, the wall gets the first item of the current sub-category.
		// Any other type sets the door prop to 0.
		if (LevelEditor.Instance.selectedRoom && LevelEditor.Instance.selectedRoom.SetDoorTypeOnSelectedWall((byte)roomProperties.doorTypes.value))
		{
			// The wall index is read before RecreateRooms and reapplied with SelectWall
			// afterwards, so the same wall stays selected.
			int selectedWall = LevelEditor.Instance.selectedRoom.wallCenterSelected;
			if (selectedWall >= 0)
			{
				UGCLevel.WallConnection wall = LevelEditor.Instance.selectedRoom.GetSelectedWall();

				byte doorType = LevelEditor.Instance.selectedRoom.GetDoorTypeOfSelectedWall(true);
				if (doorType == 1 || doorType == 2)
				{
					if (doorType == 1)
						LevelEditor.Instance.ShowSingleDoorOptions();
					else
						LevelEditor.Instance.ShowDoubleDoorOptions();

					// Select returns false when the prop is not in the current list, which
					// triggers the fallback to the first item.
					if (!selectorWindow.Select(wall.doorProp))
					{
						// Current door prop not in category, set to first in category
						LevelEditor.Instance.selectedRoom.SetDoorPropOnSelectedWall((byte)selectorWindow.FirstItemInCurrentSubCategory());
						selectorWindow.Select(selectorWindow.FirstItemInCurrentSubCategory());
					}
				}
				else
				{
					LevelEditor.Instance.selectedRoom.SetDoorPropOnSelectedWall(0);
					selectorWindow.Select(0);
				}
			}

			LevelEditor.Instance.ugcLevel.RecordState();
			LevelEditor.Instance.RecreateRooms(true);
			LevelEditor.Instance.selectedRoom.SelectWall(selectedWall);
		}
	}


	/// <summary>
	/// Character filter for the level name field. Returning '\0' from onValidateInput makes the
	/// InputField drop the typed character, so only letters, digits, space and the listed
	/// punctuation get through.
	/// </summary>
	private char LevelNameValidate(char charToValidate)
	{
		const string allowedChars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789_ ()[]{}&!%$#@^<>.,'/\\-+*:";
		if (allowedChars.IndexOf(charToValidate) < 0)
			charToValidate = '\0';

		return charToValidate;
	}

	public void BodyTypeOptionChanged()
	{
        // Like the other dropdown handlers here, this writes only when the dropdown differs from
        // the stored value, then records state and rebuilds characters.
        if (LevelEditor.Instance.selectedCharacter && LevelEditor.Instance.selectedCharacter.character.bodyType != (byte)characterProperties.bodyType.value)
        {
			LevelEditor.Instance.selectedCharacter.character.bodyType = (byte)characterProperties.bodyType.value;

            LevelEditor.Instance.ugcLevel.RecordState();
            LevelEditor.Instance.RecreateCharacters();
        }
    }
	public void EnemyTypeOptionChanged()
	{
        // Changing the enemy type also resets the behaviour flags, health and both multipliers to
        // that type's defaults from enemyTypes[type].settings, replacing any per-character values.
        if (LevelEditor.Instance.selectedCharacter && LevelEditor.Instance.selectedCharacter.character.enemyType != (ushort)characterProperties.enemyType.value)
        {
            LevelEditor.Instance.selectedCharacter.character.enemyType = (ushort)characterProperties.enemyType.value;

			Enemy.EnemyInstanceSettings settings = LevelEditor.Instance.characters.enemyTypes[LevelEditor.Instance.selectedCharacter.character.enemyType].settings.enemyInstanceSettings;
			LevelEditor.Instance.selectedCharacter.character.AttackPlayerFirst = settings.attackPlayerFirst;
			LevelEditor.Instance.selectedCharacter.character.CanBeKnockedDown = settings.canBeKnockedDown;
			LevelEditor.Instance.selectedCharacter.character.SurvivesBrainDamage = settings.survivesBrainDamage;
			LevelEditor.Instance.selectedCharacter.character.DropsWeaponOnKnockdown = settings.dropsWeaponOnKnockDown;
			LevelEditor.Instance.selectedCharacter.character.CanPickUpWeapons = settings.canPickUpWeapons;
			LevelEditor.Instance.selectedCharacter.character.health = settings.health;
			LevelEditor.Instance.selectedCharacter.character.speedMultiplier = settings.attackSpeedMultiplier;
			LevelEditor.Instance.selectedCharacter.character.damageMultiplier = settings.attackDamageMultiplier;

            LevelEditor.Instance.ugcLevel.RecordState();
            LevelEditor.Instance.RecreateCharacters();
        }
	}
    public void AppearanceOptionChanged()
    {
        if (LevelEditor.Instance.selectedCharacter && LevelEditor.Instance.selectedCharacter.character.appearance != (ushort)characterProperties.appearance.value)
        {
            LevelEditor.Instance.selectedCharacter.character.appearance = (ushort)characterProperties.appearance.value;

            LevelEditor.Instance.ugcLevel.RecordState();
            LevelEditor.Instance.RecreateCharacters();
        }
    }
    public void NonCombatAnimationOptionChanged()
    {
        if (LevelEditor.Instance.selectedCharacter && LevelEditor.Instance.selectedCharacter.character.nonCombatAnimation != (ushort)characterProperties.nonCombatAnimation.value)
        {
            LevelEditor.Instance.selectedCharacter.character.nonCombatAnimation = (ushort)characterProperties.nonCombatAnimation.value;

            LevelEditor.Instance.ugcLevel.RecordState();
            LevelEditor.Instance.RecreateCharacters();
        }
    }

	public void FactionOptionChanged()
	{
		if (LevelEditor.Instance.selectedCharacter && LevelEditor.Instance.selectedCharacter.character.faction != (byte)characterProperties.faction.value)
		{
			LevelEditor.Instance.selectedCharacter.character.faction = (byte)characterProperties.faction.value;

			LevelEditor.Instance.ugcLevel.RecordState();
			LevelEditor.Instance.RecreateCharacters();
		}
	}


    /// <summary>
    /// Switching the toggle on gives weapon 1, the first weapon, whose selector index is 0.
    /// Switching it off gives 0, meaning no weapon.
    /// </summary>
    public void HasWeaponOptionChanged()
    {
        if (LevelEditor.Instance.selectedCharacter)
        {
            bool entityHasWeapon = LevelEditor.Instance.selectedCharacter.character.weapon > 0;
            if (entityHasWeapon != characterProperties.hasWeapon.isOn)
            {
                if (entityHasWeapon)
                    LevelEditor.Instance.selectedCharacter.character.weapon = 0;
                else
                    LevelEditor.Instance.selectedCharacter.character.weapon = 1;

                LevelEditor.Instance.ugcLevel.RecordState();
                LevelEditor.Instance.RecreateCharacters();
            }
        }
    }

    public void LevelNameChanged()
    {
		// Trims whitespace, then asks LevelEditor to accept the name. If it refuses, the field
		// goes back to the stored name.
		levelName.text = levelName.text.Trim();
		if (!LevelEditor.Instance.ChangeLevelName(levelName.text))
            levelName.text = LevelEditor.Instance.ugcLevel.levelName;
    }


    public void GizmoTypeChanged()
    {
		// Acts only when the toggles disagree with the active gizmo, and switches it by running an
		// ActiveGizmoTypeChangeAction with Execute rather than setting the type directly.
		EditorGizmoSystem system = EditorGizmoSystem.Instance;

		bool move = system.ActiveGizmoType == GizmoType.Translation;
		if (toggleMove.isOn && !move)
		{
			ActiveGizmoTypeChangeAction action = new ActiveGizmoTypeChangeAction(system.ActiveGizmoType, GizmoType.Translation);
			action.Execute();
        }
        else if (toggleRotate.isOn && move)
		{
			ActiveGizmoTypeChangeAction action = new ActiveGizmoTypeChangeAction(system.ActiveGizmoType, GizmoType.Rotation);
			action.Execute();
		}
    }

	public void AmbientLightChanged()
	{
		int ambientR = 0;
		int ambientG = 0;
		int ambientB = 0;

		// int.TryParse leaves 0 on failure, so a channel that does not parse stores byte 0 while
		// its field keeps the typed text. Values that parse are clamped to 0..255 (300 → 255) and
		// written back.
		if (int.TryParse(ambientRed.text, out ambientR))
		{
			ambientR = Mathf.Clamp(ambientR, 0, 255);
			ambientRed.text = ambientR.ToString();
		}
		if (int.TryParse(ambientGreen.text, out ambientG))
		{
			ambientG = Mathf.Clamp(ambientG, 0, 255);
			ambientGreen.text = ambientG.ToString();
		}
		if (int.TryParse(ambientBlue.text, out ambientB))
		{
			ambientB = Mathf.Clamp(ambientB, 0, 255);
			ambientBlue.text = ambientB.ToString();
		}

		LevelEditor.Instance.ugcLevel.ambientR = (byte)ambientR;
		LevelEditor.Instance.ugcLevel.ambientG = (byte)ambientG;
		LevelEditor.Instance.ugcLevel.ambientB = (byte)ambientB;


		// Fog colour gets the same treatment, and state is recorded on every call.
		int fogR = 0;
        int fogG = 0;
		int fogB = 0;

		if (int.TryParse(fogRed.text, out fogR))
        {
            fogR = Mathf.Clamp(fogR, 0, 255);
            fogRed.text = fogR.ToString();
        }
        if (int.TryParse(fogGreen.text, out fogG))
        {
            fogG = Mathf.Clamp(fogG, 0, 255);
            fogGreen.text = fogG.ToString();
        }
		if (int.TryParse(fogBlue.text, out fogB))
        {
            fogB = Mathf.Clamp(fogB, 0, 255);
            fogBlue.text = fogB.ToString();
        }

        LevelEditor.Instance.ugcLevel.fogR = (byte)fogR;
        LevelEditor.Instance.ugcLevel.fogG = (byte)fogG;
        LevelEditor.Instance.ugcLevel.fogB = (byte)fogB;

        LevelEditor.Instance.ugcLevel.RecordState();
	}

	public void PreCombatMusicChanged()
	{
		// Stores the dropdown index as a byte. When playCombatMusicButton is active, both button
		// pairs are reset to play and music is stopped.
		if (LevelEditor.Instance.ugcLevel.preCombatMusic != (byte)preCombatMusic.value)
		{
			LevelEditor.Instance.ugcLevel.preCombatMusic = (byte)preCombatMusic.value;
			LevelEditor.Instance.ugcLevel.RecordState();

			if (playCombatMusicButton.activeSelf)
			{
				playPreCombatMusicButton.SetActive(true);
				stopPreCombatMusicButton.SetActive(false);

				playCombatMusicButton.SetActive(true);
				stopCombatMusicButton.SetActive(false);

				LevelEditor.Instance.StopMusic();
			}
		}
	}
	public void CombatMusicChanged()
	{
		// Mirror of the pre-combat handler, keyed on playPreCombatMusicButton.
		if (LevelEditor.Instance.ugcLevel.combatMusic != (byte)combatMusic.value)
		{
			LevelEditor.Instance.ugcLevel.combatMusic = (byte)combatMusic.value;
			LevelEditor.Instance.ugcLevel.RecordState();

			if (playPreCombatMusicButton.activeSelf)
			{
				playCombatMusicButton.SetActive(true);
				stopCombatMusicButton.SetActive(false);

				playPreCombatMusicButton.SetActive(true);
				stopPreCombatMusicButton.SetActive(false);

				LevelEditor.Instance.StopMusic();
			}
		}
	}
	public void PlayerTextureChanged()
	{
		// Records state only when the stored texture index actually changes.
		if (LevelEditor.Instance.ugcLevel.playerTexture != (byte)playerTextureDropdown.value)
		{
			LevelEditor.Instance.ugcLevel.playerTexture = (byte)playerTextureDropdown.value;
			LevelEditor.Instance.ugcLevel.RecordState();
		}
	}

	/// <summary>
	/// Pushes level settings into the fields. The music and texture handlers compare against the
	/// stored values, so if these dropdown assignments raise them, they make no change.
	/// </summary>
	public void UpdateLevelSettingsOptions()
	{
		ambientRed.text = LevelEditor.Instance.ugcLevel.ambientR.ToString();
		ambientGreen.text = LevelEditor.Instance.ugcLevel.ambientG.ToString();
		ambientBlue.text = LevelEditor.Instance.ugcLevel.ambientB.ToString();

		fogRed.text = LevelEditor.Instance.ugcLevel.fogR.ToString();
		fogGreen.text = LevelEditor.Instance.ugcLevel.fogG.ToString();
		fogBlue.text = LevelEditor.Instance.ugcLevel.fogB.ToString();

		preCombatMusic.value = LevelEditor.Instance.ugcLevel.preCombatMusic;
		combatMusic.value = LevelEditor.Instance.ugcLevel.combatMusic;

        playerTextureDropdown.value = LevelEditor.Instance.ugcLevel.playerTexture;
    }

    /// <summary>
    /// Handles the position and rotation fields for the selected weapon or prop. A field that does
    /// not parse falls back to the object's stored value; the prop is checked after the weapon, so
    /// its value wins if both are selected. Positions are clamped to ±2000. Rotations are reduced
    /// with %, which keeps the sign: 450 → 90 and −450 → −90.
    /// </summary>
    public void ObjectPositionRotationChanged()
    {
        float posX = 0.0f;
		float posY = 0.0f;
		float posZ = 0.0f;
		float rotX = 0.0f;
		float rotY = 0.0f;
		float rotZ = 0.0f;

        if (!float.TryParse(objectProperties.posX.text, out posX))
		{
			if (LevelEditor.Instance.selectedWeapon != null)
				posX = LevelEditor.Instance.selectedWeapon.positionX;
			if (LevelEditor.Instance.selectedProp != null)
				posX = LevelEditor.Instance.selectedProp.positionX;
		}
        else
			posX = Mathf.Clamp(posX, -2000.0f, 2000.0f);

		if (!float.TryParse(objectProperties.posY.text, out posY))
		{
			if (LevelEditor.Instance.selectedWeapon != null)
				posY = LevelEditor.Instance.selectedWeapon.positionY;
			if (LevelEditor.Instance.selectedProp != null)
				posY = LevelEditor.Instance.selectedProp.positionY;
		}
		else
			posY = Mathf.Clamp(posY, -2000.0f, 2000.0f);

		if (!float.TryParse(objectProperties.posZ.text, out posZ))
		{
			if (LevelEditor.Instance.selectedWeapon != null)
				posZ = LevelEditor.Instance.selectedWeapon.positionZ;
			if (LevelEditor.Instance.selectedProp != null)
				posZ = LevelEditor.Instance.selectedProp.positionZ;
		}
		else
			posZ = Mathf.Clamp(posZ, -2000.0f, 2000.0f);


		if (!float.TryParse(objectProperties.rotX.text, out rotX))
		{
			if (LevelEditor.Instance.selectedWeapon != null)
				rotX = LevelEditor.Instance.selectedWeapon.rotationX;
			if (LevelEditor.Instance.selectedProp != null)
				rotX = LevelEditor.Instance.selectedProp.rotationX;
		}
		else
			rotX = rotX % 360.0f;

		if (!float.TryParse(objectProperties.rotY.text, out rotY))
		{
			if (LevelEditor.Instance.selectedWeapon != null)
				rotY = LevelEditor.Instance.selectedWeapon.rotationY;
			if (LevelEditor.Instance.selectedProp != null)
				rotY = LevelEditor.Instance.selectedProp.rotationY;
		}
		else
			rotY = rotY % 360.0f;

		if (!float.TryParse(objectProperties.rotZ.text, out rotZ))
		{
			if (LevelEditor.Instance.selectedWeapon != null)
				rotZ = LevelEditor.Instance.selectedWeapon.rotationZ;
			if (LevelEditor.Instance.selectedProp != null)
				rotZ = LevelEditor.Instance.selectedProp.rotationZ;
		}
		else
			rotZ = rotZ % 360.0f;

		// Every selected object gets the values. State is then recorded and objects rebuilt on
		// each call, even when nothing changed.
		if (LevelEditor.Instance.selectedWeapon != null)
        {
			LevelEditor.Instance.selectedWeapon.positionX = posX;
			LevelEditor.Instance.selectedWeapon.positionY = posY;
			LevelEditor.Instance.selectedWeapon.positionZ = posZ;

			// Stored as a quaternion built from the three angles.
			LevelEditor.Instance.selectedWeapon.rotation = Quaternion.Euler(rotX, rotY, rotZ);
		}
		if (LevelEditor.Instance.selectedProp != null)
        {
			LevelEditor.Instance.selectedProp.positionX = posX;
			LevelEditor.Instance.selectedProp.positionY = posY;
			LevelEditor.Instance.selectedProp.positionZ = posZ;

			LevelEditor.Instance.selectedProp.rotation = Quaternion.Euler(rotX, rotY, rotZ);
		}

		LevelEditor.Instance.ugcLevel.RecordState();
		LevelEditor.Instance.RecreateObjects();
    }

	public void WeaponOptionCanBePickedUpChanged()
	{
		// Each weapon toggle handler writes only on change, then records state and rebuilds
		// objects.
		if (LevelEditor.Instance.selectedWeapon != null && LevelEditor.Instance.selectedWeapon.canBePickedUpByEnemies != weaponProperties.canBePickedUpByEnemies.isOn)
		{
			LevelEditor.Instance.selectedWeapon.canBePickedUpByEnemies = weaponProperties.canBePickedUpByEnemies.isOn;

			LevelEditor.Instance.ugcLevel.RecordState();
            LevelEditor.Instance.RecreateObjects();
		}
	}

    public void WeaponOptionFixedInPlace()
    {
        if (LevelEditor.Instance.selectedWeapon != null && LevelEditor.Instance.selectedWeapon.fixedInPlace != weaponProperties.fixedInPlace.isOn)
        {
            LevelEditor.Instance.selectedWeapon.fixedInPlace = weaponProperties.fixedInPlace.isOn;

            LevelEditor.Instance.ugcLevel.RecordState();
            LevelEditor.Instance.RecreateObjects();
        }
    }

	public void WeaponOptionUnbreakable()
	{
		if (LevelEditor.Instance.selectedWeapon != null && LevelEditor.Instance.selectedWeapon.unbreakable != weaponProperties.unbreakable.isOn)
		{
			LevelEditor.Instance.selectedWeapon.unbreakable = weaponProperties.unbreakable.isOn;

			LevelEditor.Instance.ugcLevel.RecordState();
            LevelEditor.Instance.RecreateObjects();
		}
	}

    public void ButtonDeleteRoom()
    {
        // Deletes the selected room, if there is one, through LevelEditor.
        if (LevelEditor.Instance.selectedRoom)
        {
            LevelEditor.Instance.DeleteRoom(LevelEditor.Instance.selectedRoom, true);
        }
    }

	public void ButtonWorkhopTermsOfService()
    {
        // Opens a fixed external page.
        GameManager.OpenURL("http://steamcommunity.com/sharedfiles/workshoplegalagreement");
    }

    public void ButtonPlay()
    {
		// Each overlay method turns on menuOverlay and exactly one of the ten panels, switching
		// every other panel off. The static MenuOverlayActive flag catches up on the next Update.
		menuOverlay.SetActive(true);

		playOverlayPanel.SetActive(true);
		uploadOverlayPanel.SetActive(false);
		saveOverlayPanel.SetActive(false);
		loadOverlayPanel.SetActive(false);
		settingsOverlayPanel.SetActive(false);
		quitOverlayPanel.SetActive(false);

		uploadedOverlayPanel.SetActive(false);
		uploadedFailedOverlayPanel.SetActive(false);
		uploadingOverlayPanel.SetActive(false);
		updateOverlayPanel.SetActive(false);
	}
	public void ButtonUpload()
    {
		// Setup runs on the upload panel's component before the panel is shown.
		uploadOverlayPanel.GetComponent<LevelEditorUploadUI>().Setup();

		menuOverlay.SetActive(true);

		playOverlayPanel.SetActive(false);
		uploadOverlayPanel.SetActive(true);
		saveOverlayPanel.SetActive(false);
		loadOverlayPanel.SetActive(false);
		settingsOverlayPanel.SetActive(false);
		quitOverlayPanel.SetActive(false);

		uploadedOverlayPanel.SetActive(false);
		uploadedFailedOverlayPanel.SetActive(false);
		uploadingOverlayPanel.SetActive(false);
		updateOverlayPanel.SetActive(false);
	}
	public void ButtonSave()
    {
		menuOverlay.SetActive(true);

		playOverlayPanel.SetActive(false);
		uploadOverlayPanel.SetActive(false);
		saveOverlayPanel.SetActive(true);
		loadOverlayPanel.SetActive(false);
		settingsOverlayPanel.SetActive(false);
		quitOverlayPanel.SetActive(false);

		uploadedOverlayPanel.SetActive(false);
		uploadedFailedOverlayPanel.SetActive(false);
		uploadingOverlayPanel.SetActive(false);
		updateOverlayPanel.SetActive(false);
	}
	public void ButtonLoad()
    {
        // Rebuilds the level list before the load panel is shown.
        SetupLoadUIButtons();

		menuOverlay.SetActive(true);

		playOverlayPanel.SetActive(false);
		uploadOverlayPanel.SetActive(false);
		saveOverlayPanel.SetActive(false);
		loadOverlayPanel.SetActive(true);
		settingsOverlayPanel.SetActive(false);
		quitOverlayPanel.SetActive(false);

		uploadedOverlayPanel.SetActive(false);
		uploadedFailedOverlayPanel.SetActive(false);
		uploadingOverlayPanel.SetActive(false);
		updateOverlayPanel.SetActive(false);
	}
	public void ButtonSettings()
    {
		menuOverlay.SetActive(true);

		playOverlayPanel.SetActive(false);
		uploadOverlayPanel.SetActive(false);
		saveOverlayPanel.SetActive(false);
		loadOverlayPanel.SetActive(false);
		settingsOverlayPanel.SetActive(true);
		quitOverlayPanel.SetActive(false);

		uploadedOverlayPanel.SetActive(false);
		uploadedFailedOverlayPanel.SetActive(false);
		uploadingOverlayPanel.SetActive(false);
		updateOverlayPanel.SetActive(false);
	}
	public void ButtonQuit()
    {
		menuOverlay.SetActive(true);

		playOverlayPanel.SetActive(false);
		uploadOverlayPanel.SetActive(false);
		saveOverlayPanel.SetActive(false);
		loadOverlayPanel.SetActive(false);
		settingsOverlayPanel.SetActive(false);
		quitOverlayPanel.SetActive(true);

		uploadedOverlayPanel.SetActive(false);
		uploadedFailedOverlayPanel.SetActive(false);
		uploadingOverlayPanel.SetActive(false);
		updateOverlayPanel.SetActive(false);

		// With a controller in use, the first JALVIRIOButton under the quit panel gets UI focus,
		// so the panel can be navigated without the mouse.
		if (InputSystem.ControllerFocused)
		{
			JALVIRIOButton button = quitOverlayPanel.GetComponentInChildren<JALVIRIOButton>();
			if (button)
				InputSystem.SelectUIObject(button.gameObject);
		}
	}

	public void ShowUploadedPanel()
	{
		menuOverlay.SetActive(true);

		playOverlayPanel.SetActive(false);
		uploadOverlayPanel.SetActive(false);
		saveOverlayPanel.SetActive(false);
		loadOverlayPanel.SetActive(false);
		settingsOverlayPanel.SetActive(false);
		quitOverlayPanel.SetActive(false);

		uploadedOverlayPanel.SetActive(true);
		uploadedFailedOverlayPanel.SetActive(false);
		uploadingOverlayPanel.SetActive(false);
		updateOverlayPanel.SetActive(false);
	}
	public void ShowUploadedFailedPanel()
	{
		menuOverlay.SetActive(true);

		playOverlayPanel.SetActive(false);
		uploadOverlayPanel.SetActive(false);
		saveOverlayPanel.SetActive(false);
		loadOverlayPanel.SetActive(false);
		settingsOverlayPanel.SetActive(false);
		quitOverlayPanel.SetActive(false);

		uploadedOverlayPanel.SetActive(false);
		uploadedFailedOverlayPanel.SetActive(true);
		uploadingOverlayPanel.SetActive(false);
		updateOverlayPanel.SetActive(false);
	}
	public void ShowUploadingPanel()
	{
		menuOverlay.SetActive(true);

		playOverlayPanel.SetActive(false);
		uploadOverlayPanel.SetActive(false);
		saveOverlayPanel.SetActive(false);
		loadOverlayPanel.SetActive(false);
		settingsOverlayPanel.SetActive(false);
		quitOverlayPanel.SetActive(false);

		uploadedOverlayPanel.SetActive(false);
		uploadedFailedOverlayPanel.SetActive(false);
		uploadingOverlayPanel.SetActive(true);
		updateOverlayPanel.SetActive(false);

		// Here Setup runs after the panel has been activated, unlike in ButtonUpload.
		uploadingOverlayPanel.GetComponent<LevelEditorUploadingUI>().Setup();
	}
	public void ShowUpdatePanel()
	{
		menuOverlay.SetActive(true);

		playOverlayPanel.SetActive(false);
		uploadOverlayPanel.SetActive(false);
		saveOverlayPanel.SetActive(false);
		loadOverlayPanel.SetActive(false);
		settingsOverlayPanel.SetActive(false);
		quitOverlayPanel.SetActive(false);

		uploadedOverlayPanel.SetActive(false);
		uploadedFailedOverlayPanel.SetActive(false);
		uploadingOverlayPanel.SetActive(false);
		updateOverlayPanel.SetActive(true);
	}

    public void ButtonDoUpload()
    {
    }

	public void ButtonDoLoad(int levelIndex)
    {
    }

    public void ButtonDoSave()
    {
	}

    public void ButtonHelp()
    {
        // Opens a fixed help page.
        GameManager.OpenURL("http://steamcommunity.com/sharedfiles/filedetails/?id=822351096");
	}

	public void ButtonDoPlay()
    {
		// TestingWithCheats is set before SaveTemp and PlayTemp. The plain play clears it, and the
		// easy play sets it.
		LevelEditor.TestingWithCheats = false;
		LevelEditor.SaveTemp();
		LevelEditor.PlayTemp();
	}
	public void ButtonDoPlayEasy()
	{
		LevelEditor.TestingWithCheats = true;
		LevelEditor.SaveTemp();
		LevelEditor.PlayTemp();
	}
	public void ButtonDoQuit()
    {
		// Leaves the editor for the menu.
		GameManager.LoadMenu(true);
	}

    public void ButtonCloseMenuOverlay()
    {
		// Closes the overlay and clears the UI selection, so no hidden control keeps controller
		// focus.
		menuOverlay.SetActive(false);

		InputSystem.SelectUIObject(null);
	}


	public void ButtonPlayCombatMusic()
	{
		// Index 0 plays nothing. Starting one track puts the other pair back to play, so only one
		// stop button is ever shown.
		if (LevelEditor.Instance.ugcLevel.combatMusic > 0)
		{
			LevelEditor.Instance.PlayMusic(LevelEditor.Instance.ugcLevel.combatMusic, true, false);
            playCombatMusicButton.SetActive(false);
			stopCombatMusicButton.SetActive(true);

			playPreCombatMusicButton.SetActive(true);
			stopPreCombatMusicButton.SetActive(false);
		}
	}
	public void ButtonStopCombatMusic()
	{
		// Stopping pauses the music and resets both pairs to their play buttons.
		LevelEditor.Instance.PauseMusic();
		playCombatMusicButton.SetActive(true);
		stopCombatMusicButton.SetActive(false);

		playPreCombatMusicButton.SetActive(true);
		stopPreCombatMusicButton.SetActive(false);
	}
	public void ButtonPlayPreCombatMusic()
	{
		if (LevelEditor.Instance.ugcLevel.preCombatMusic > 0)
		{
			LevelEditor.Instance.PlayMusic(LevelEditor.Instance.ugcLevel.preCombatMusic, true, false);
            playPreCombatMusicButton.SetActive(false);
			stopPreCombatMusicButton.SetActive(true);

			playCombatMusicButton.SetActive(true);
			stopCombatMusicButton.SetActive(false);
		}
	}
	public void ButtonStopPreCombatMusic()
	{
		LevelEditor.Instance.PauseMusic();
		playPreCombatMusicButton.SetActive(true);
		stopPreCombatMusicButton.SetActive(false);

		playCombatMusicButton.SetActive(true);
		stopCombatMusicButton.SetActive(false);
	}

	public void ChangedPaintOption()
    {
		// Highlights the selected object's current material in the selector. The floor is checked
		// first, then the walls (wallMaterials[0]), and the ceiling otherwise; stairs pick the
		// side or step material.
		if (LevelEditor.Instance.selectedRoom)
        {
            if (roomProperties.paintFloor.isOn)
                selectorWindow.Select(LevelEditor.Instance.selectedRoom.roomState.floorMaterial);
            else if (roomProperties.paintWalls.isOn)
                selectorWindow.Select(LevelEditor.Instance.selectedRoom.roomState.wallMaterials[0]);
			else
                selectorWindow.Select(LevelEditor.Instance.selectedRoom.roomState.ceilingMaterial);
		}
        else if (LevelEditor.Instance.selectedPlatform)
        {
            if (platformProperties.paintFloor.isOn)
                selectorWindow.Select(LevelEditor.Instance.selectedPlatform.platformState.floorMaterial);
            else if (platformProperties.paintWalls.isOn)
                selectorWindow.Select(LevelEditor.Instance.selectedPlatform.platformState.wallMaterials[0]);
            else
                selectorWindow.Select(LevelEditor.Instance.selectedPlatform.platformState.ceilingMaterial);
        }
        else if (LevelEditor.Instance.selectedStairs)
        {
            if (stairsProperties.paintSides.isOn)
				selectorWindow.Select(LevelEditor.Instance.selectedStairs.stairsInfo.sideMaterial);
			else
				selectorWindow.Select(LevelEditor.Instance.selectedStairs.stairsInfo.stairsMaterial);
        }
    }

    public void ModeChanged()
    {
        // Shows exactly one properties group, the one for the main mode. The weapon and prop
        // sub-groups are hidden here, and Update reveals one of them from the selection.
        roomPropertiesGroup.alpha = LevelEditor.CurrentMainMode == LevelEditor.EditMode.Rooms ? 1.0f : 0.0f;
        roomPropertiesGroup.blocksRaycasts = LevelEditor.CurrentMainMode == LevelEditor.EditMode.Rooms;
        roomPropertiesGroup.interactable = LevelEditor.CurrentMainMode == LevelEditor.EditMode.Rooms;

        generalObjectPropertiesGroup.alpha = LevelEditor.CurrentMainMode == LevelEditor.EditMode.Props ? 1.0f : 0.0f;
        generalObjectPropertiesGroup.blocksRaycasts = LevelEditor.CurrentMainMode == LevelEditor.EditMode.Props;
        generalObjectPropertiesGroup.interactable = LevelEditor.CurrentMainMode == LevelEditor.EditMode.Props;

        weaponPropertiesGroup.alpha = 0.0f;
        weaponPropertiesGroup.blocksRaycasts = false;
        weaponPropertiesGroup.interactable = false;

        propPropertiesGroup.alpha = 0.0f;
        propPropertiesGroup.blocksRaycasts = false;
        propPropertiesGroup.interactable = false;


        characterPropertiesGroup.alpha = LevelEditor.CurrentMainMode == LevelEditor.EditMode.Characters ? 1.0f : 0.0f;
        characterPropertiesGroup.blocksRaycasts = LevelEditor.CurrentMainMode == LevelEditor.EditMode.Characters;
        characterPropertiesGroup.interactable = LevelEditor.CurrentMainMode == LevelEditor.EditMode.Characters;

        logicPropertiesGroup.alpha = LevelEditor.CurrentMainMode == LevelEditor.EditMode.Logic ? 1.0f : 0.0f;
        logicPropertiesGroup.blocksRaycasts = LevelEditor.CurrentMainMode == LevelEditor.EditMode.Logic;
        logicPropertiesGroup.interactable = LevelEditor.CurrentMainMode == LevelEditor.EditMode.Logic;

        
        platformPropertiesGroup.alpha = LevelEditor.CurrentMainMode == LevelEditor.EditMode.Platforms ? 1.0f : 0.0f;
        platformPropertiesGroup.blocksRaycasts = LevelEditor.CurrentMainMode == LevelEditor.EditMode.Platforms;
        platformPropertiesGroup.interactable = LevelEditor.CurrentMainMode == LevelEditor.EditMode.Platforms;

        stairsPropertiesGroup.alpha = LevelEditor.CurrentMainMode == LevelEditor.EditMode.Stairs ? 1.0f : 0.0f;
        stairsPropertiesGroup.blocksRaycasts = LevelEditor.CurrentMainMode == LevelEditor.EditMode.Stairs;
        stairsPropertiesGroup.interactable = LevelEditor.CurrentMainMode == LevelEditor.EditMode.Stairs;
    }

    public void SetupSelectorWindow(Texture2D[] icons, params LevelEditorSelector.PanelCategory[] categories)
    {
        // Loads the selector's icons and categories, then highlights the current material of the
        // selection.
        selectorWindow.Setup(icons, categories);
        ChangedPaintOption();
    }


	public static void SetCursor(CursorType cursorMode)
	{
		// Counted on every call; only a real change of shape reaches Cursor.SetCursor.
		CursorModeChangedCallCount++;

		if (CurrentCursorMode != cursorMode)
		{
			CurrentCursorMode = cursorMode;

			Texture2D icon = null;
			Vector2 hotspot = new Vector2();

			if (cursorMode == CursorType.Add)
			{
				icon = Instance.cursorAdd;
				hotspot.x = 32.0f;
				hotspot.y = 32.0f;
			}
			else if (cursorMode == CursorType.Subtract)
			{
				icon = Instance.cursorSubtract;
				hotspot.x = 32.0f;
				hotspot.y = 32.0f;
			}
			else if (cursorMode == LevelEditorUI.CursorType.Delete)
			{
				icon = Instance.cursorDelete;
				hotspot.x = 32.0f;
				hotspot.y = 32.0f;
			}

			// Normal leaves icon null, which Cursor.SetCursor treats as a return to the default
			// cursor. The three custom shapes use the hotspot (32, 32).
			Cursor.SetCursor(icon, hotspot, CursorMode.Auto);
		}
	}

	public static void InfoText(string text)
	{
		// The text shows only during the current frame; keep calling every frame for it to stay
		// visible.
		Instance.infoTextFrame = Time.frameCount;
		Instance.infoText.text = text;
	}
	public static void WarningText(string text)
	{
		// Setting alpha back to 1 restarts the fade, even if a warning is already showing.
		Instance.warningText.text = text;
		Instance.warningTextColour.a = 1.0f;
	}
	public static void ErrorText(string text)
	{
		// An error takes over the message slot from any warning or info text until it fades out.
		Instance.errorText.text = text;
		Instance.errorTextColour.a = 1.0f;
	}
}
