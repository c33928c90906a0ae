using UnityEngine;

public class IsoCamera : MonoBehaviour 
{
    public Camera isoCamera;
	public Collider zeroPlane;
	public static IsoCamera Current;
	public static Camera CurrentCamera;

	public Vector2 mousePositionDelta;
	public Vector3 mousePositionDeltaWorldSpace;
	public Vector3 mousePositionWorldSpace;

    const float MinOrthoSize = 2.0f;
    const float MaxOrthoSize = 50.0f;
    const float	RotationSpeed = 0.25f;
    const float KeyPanSpeed = 8f;
	const float KeyPanFastSpeed = 13f;

    Vector2 previousMousePosition;

    float screenToWorld = 1.0f;

	void OnEnable()
	{
		Current = this;
		CurrentCamera = isoCamera;
	}

	void OnDestroy()
	{
		Current = null;
	}

	void Start()
	{
		previousMousePosition = InputSystem.GetMousePosition();
		CalculateScreenToWorld ();
	}
	
    /// <summary>
    /// Called by LevelEditor rather than from Update. It sets GameManager.InMenu on every call. The
    /// mouse delta spans one frame because previousMousePosition is refreshed in LateUpdate, which
    /// runs after this.
    /// </summary>
    public void DoUpdate(LevelEditor.CamMode camMode)
	{
		GameManager.InMenu = true; //Force not paused

		// Handle mouse zoom, rotate, pan
        if (!LevelEditorUI.MenuOverlayActive)
		{
			// Get the delta of the mouse position to move things in a screenspace orientation
			// First pass ignores z
			Vector2 mousePos = InputSystem.GetMousePosition();

			//Handle Moving stuff
			if (camMode == LevelEditor.CamMode.Iso)
			{
				// Get the new mouse delta, to scale for zoom for panning
				mousePositionDelta = mousePos - previousMousePosition;
				// Add the movement vectors of the camera to the mousePositionDelta to keep movement screenspace locked
				mousePositionDeltaWorldSpace = (transform.right * mousePositionDelta.x * screenToWorld);
				// Vertical mouse motion maps to the camera's forward axis, scaled by the same
				// factor. Example: a 50 px drag at 0.02 moves 1 world unit.
				mousePositionDeltaWorldSpace += (transform.forward * mousePositionDelta.y * screenToWorld);

				// Grab the current mouse position in the world
				mousePositionWorldSpace = GetFloorPositionAtViewport( mousePos.x/Screen.width, mousePos.y/Screen.height);

				// Camera control
				if (!LevelEditorUI.MouseObscured)
				{
					// Scroll to zoom
					float scroll = InputSystem.GetMouseScrollWheel();
					if (scroll != 0)
					{
						// Each scroll unit changes size by 1, clamped to 2..50. screenToWorld must
						// be recomputed because pan scaling depends on it.
						isoCamera.orthographicSize = Mathf.Clamp(isoCamera.orthographicSize - scroll, MinOrthoSize, MaxOrthoSize);
						CalculateScreenToWorld ();
					}

					// Rotate around the center of the screen
					if (Input.GetMouseButton(1))
					{
						// Yaws 0.25 degrees per pixel of horizontal drag around the point where
						// the screen center meets zeroPlane.
						transform.RotateAround( GetFloorPositionAtViewport(.5f, .5f), JALVIRIOMath.Vector3Up, RotationSpeed * mousePositionDelta.x );

						if( !LevelEditorUI.Instance.IsUIFocused() )
						{
							// WASD panning works only while the right button is held and no UI has
							// focus. Speed is 8 units/s, or 13 with either Shift.
							float movementSpeed = (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift) ) ? KeyPanFastSpeed : KeyPanSpeed;
							Vector3 position = transform.right * (Input.GetKey(KeyCode.D) ? movementSpeed : 0.0f) * Time.deltaTime;
							position += transform.right * (Input.GetKey(KeyCode.A) ? -movementSpeed : 0.0f) * Time.deltaTime;

							position += transform.forward * (Input.GetKey(KeyCode.W) ? movementSpeed : 0.0f) * Time.deltaTime;
							position += transform.forward * (Input.GetKey(KeyCode.S) ? -movementSpeed : 0.0f) * Time.deltaTime;

							transform.position += position;
						}
					}

					// Move along the screenspace movement
					if (Input.GetMouseButton(2))
					{
						// Subtracting makes the scene follow the cursor while panning.
						transform.position -= mousePositionDeltaWorldSpace;
					}
				}
			}
			else
			{
				// Get the new mouse delta, to scale for zoom for panning
				mousePositionDelta = mousePos - previousMousePosition;

				// Grab the current mouse position in the world
				mousePositionWorldSpace = CurrentCamera.ScreenToWorldPoint(new Vector3(mousePos.x, mousePos.y, 0));
				// In this mode the delta comes from ScreenToWorldPoint at depth 0 instead of the
				// screenToWorld scale.
				mousePositionDeltaWorldSpace =  mousePositionWorldSpace - CurrentCamera.ScreenToWorldPoint( new Vector3(previousMousePosition.x, previousMousePosition.y, 0) );

			}
			
			// Change Grid Options Only idf we are not using keys for other purposes
			if( !LevelEditorUI.Instance.IsUIFocused() )
			{
				// Toggle Grid Show
				if( Input.GetKeyDown( KeyCode.G ) )
				{
					LevelEditorGrid.ShowGrid = !LevelEditorGrid.ShowGrid;
				}

				if( LevelEditorGrid.ShowGrid ) 
				{
					// If grid is showing, - and + change the grid size
					if( Input.GetKeyDown( KeyCode.Minus ) || Input.GetKeyDown( KeyCode.KeypadMinus ) )
					{
						LevelEditorGrid.DecreaseGridSize();
					}
					
					if( Input.GetKeyDown( KeyCode.Equals ) || Input.GetKeyDown( KeyCode.KeypadPlus ) )  
					{
						LevelEditorGrid.IncreaseGridSize();
					}
				}
			}

	    }
	}

	void LateUpdate()
	{
		previousMousePosition = InputSystem.GetMousePosition();
	}

	void CalculateScreenToWorld()
	{
		// orthographicSize is half the view height, so world units per pixel is 2*size/height.
		// Example: size 10 at 1000 px gives 0.02.
		screenToWorld = (isoCamera.orthographicSize / (float)Screen.height) * 2;
	}

	public Vector3 WorldMouse(Vector3 point)
	{
		float distance = CurrentCamera.WorldToScreenPoint(point).z;
		Vector2 mousePos = InputSystem.GetMousePosition();
		Vector3 temp = new Vector3(mousePos.x, mousePos.y, distance);

		return CurrentCamera.ScreenToWorldPoint(temp);
	}

	public Vector3 WorldMouseDelta(Vector3 point)
	{
		// Uses straight-line distance to the camera as depth, whereas WorldMouse uses the
		// screen-space z.
		float distance = Vector3.Distance(point, CurrentCamera.transform.position);
		Vector2 mousePos = InputSystem.GetMousePosition();

		Vector3 mouseVec = new Vector3(mousePos.x, mousePos.y, distance);
		Vector3 oldVec = new Vector3(previousMousePosition.x, previousMousePosition.y, distance);

		return CurrentCamera.ScreenToWorldPoint(mouseVec) - CurrentCamera.ScreenToWorldPoint(oldVec);
	}

	public Vector3 GetFloorPositionAtViewport(float x, float y)
	{
		RaycastHit hit;
		Ray ray = isoCamera.ViewportPointToRay(new Vector3(x, y, 0 ) );
		if( zeroPlane.Raycast( ray, out hit, Mathf.Infinity) )
		{
			return hit.point;
		}

		// When the ray misses zeroPlane, a point 10 units ahead of the camera is returned.
		return isoCamera.transform.position + isoCamera.transform.forward * 10.0f;
	}

	public Vector3 GetFloorPositionAtScreenPoint(float x, float y)
	{
		RaycastHit hit;
		Ray ray = isoCamera.ScreenPointToRay(new Vector3(x, y, 0));
		if (zeroPlane.Raycast(ray, out hit, Mathf.Infinity))
		{
			return hit.point;
		}

		return isoCamera.transform.position + isoCamera.transform.forward * 10.0f;
	}

	#region 'Raycast Helpers'

	// Raycasts a point on the screen into the scene to find if we hit this room
	// Also returns the distance from the room's center to the hit point if this was the case
	public bool RaycastCursorToRoom(LevelEditorRoom room, out float distanceFromCenter )
	{
		bool hitAnything = false;

		Ray ray = isoCamera.ScreenPointToRay(Input.mousePosition);
		RaycastHit hit;

		if (room.floorCollider.Raycast(ray, out hit, Mathf.Infinity))
		{
			// Floor is tested before walls. Distance is measured from the bounds center and is
			// infinity on a miss, so callers can take the minimum.
			distanceFromCenter = Vector3.Distance(room.bounds.center, hit.point);
			hitAnything = true;
		}
		else if (room.wallsCollider.Raycast(ray, out hit, Mathf.Infinity))
		{
			distanceFromCenter = Vector3.Distance(room.bounds.center, hit.point);
			hitAnything = true;
		}
		else
		{
			distanceFromCenter = float.PositiveInfinity;
		}

		return hitAnything;
	}

	// Raycasts a point on the screen into the scene to find if we hit this platform
	// Also returns the distance from the platform's center to the hit point if this was the case
	public bool RaycastCursorToPlatform(LevelEditorPlatform platform, out float distanceFromCenter )
	{
		bool hitAnything = false;
		
		Ray ray = isoCamera.ScreenPointToRay(Input.mousePosition);
		RaycastHit hit;
		
		if( platform.ceilingCollider.Raycast( ray, out hit, Mathf.Infinity ) )
		{
		  	distanceFromCenter = Vector3.Distance( platform.bounds.center, hit.point );  
			hitAnything = true;
		}
		else if( platform.wallsCollider.Raycast( ray, out hit, Mathf.Infinity ) )
		{
			distanceFromCenter = Vector3.Distance( platform.bounds.center, hit.point );
			hitAnything = true;
		}
		else
		{
			distanceFromCenter = float.PositiveInfinity;
		}

		return hitAnything;
	}

	// Raycasts a point on the screen into the scene to find if we hit this stairs
	public bool RaycastCursorToStairs(LevelEditorStairs stairs)
	{
		bool hitAnything = false;

		Ray ray = isoCamera.ScreenPointToRay(Input.mousePosition);
		RaycastHit hit;

		if (stairs.meshCollider.Raycast(ray, out hit, Mathf.Infinity))
		{
			hitAnything = true;
		}

		return hitAnything;
	}


	#endregion
}
