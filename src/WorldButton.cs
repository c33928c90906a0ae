/*
 * In-world button that moves a transform between a rest pose and a pressed pose, swaps renderer
 * materials, and passes press and unpress events to an optional WorldButtonAction on the same
 * object. PressButton flips the state and restarts the motion; LateUpdate moves it and fires the
 * action only when the motion ends. A button that does not stay pressed calls PressButton again at
 * that point, so it springs back and fires unpress when it returns. With syncing on, each press is
 * sent to other players and applied through ButtonPressOnOther.
 */
using UnityEngine;
using TNet;
public class WorldButton : MonoBehaviour {

    public string label = "Label";
    
	public bool autoSetHighlightRenderer;
	public Renderer[] renderersToHighlight;
    public bool canUnpress = true;
    public Renderer[] buttonRenderers;
    public Material[] buttonOffMaterials;
    public Material[] buttonOnMaterials;
    public Transform button;
    public bool pressed;
    public bool stayPressed=false;
    public float pressChangeSpeed = 2;
    /// <summary>
    /// Runs from 0 to 1 over one motion; 1 means idle, so a new button starts at rest.
    /// </summary>
    protected float pressChangeT = 1;
    public Vector3 pressedPositionOffset;
    public Vector3 pressedRotationOffset;// euler angles
    protected Vector3 localPositionUnpressed;
    protected Quaternion localRotationUnpressed;
    protected Vector3 localPositionPressed;
    protected Quaternion localRotationPressed;
    public bool simpleScaledHighlight = true;
    /// <summary>
    /// Set only while a remote press is being applied.
    /// </summary>
    [System.NonSerialized]
	public bool dontSync=false;
    
    protected WorldButtonAction buttonAction;
    
    //network sync
    public bool syncButtonPresses;
    protected TNObject tnObject;
    
    protected virtual void OnEnable()
    {
        tnObject = GetComponent<TNObject>();

        buttonAction = GetComponent<WorldButtonAction>();
        if (buttonAction)
        {
            // Init runs before the first press or unpress call below.
            buttonAction.Init(this);
        }
        
        


        if (button == null)
        {
            // Without a separate button transform, the whole object moves.
            button = this.transform;
        }
        
        
        // Both poses are taken from the transform's local pose at enable time, offset by the
        // inspector values.
        localPositionUnpressed = button.localPosition;
        localPositionPressed = localPositionUnpressed + pressedPositionOffset;
        localRotationUnpressed = button.localRotation;
        localRotationPressed = localRotationUnpressed * Quaternion.Euler(pressedRotationOffset);
        
        if (autoSetHighlightRenderer)
        {
        	renderersToHighlight = new Renderer[] { GetComponent<Renderer>() };
        }

        SetButtonMaterials(pressed);
        // Enabling while pressed snaps to the pressed pose and fires the press action at once,
        // without motion. Otherwise the unpress action fires, so the action starts out matching
        // the button's state.
        if (pressed)
        {
            DoPressAction();
            button.localPosition = localPositionPressed;
            button.localRotation = localRotationPressed;

        }
        else
        {
            DoUnpressAction();
        }

        // set label
        SimpleTextMesh[] labelTextMeshes = GetComponentsInChildren<SimpleTextMesh>();
        for (int i = 0; i < labelTextMeshes.Length; i++)
        {
            labelTextMeshes[i].text = label;
        }
    }

    public virtual void PressButton()
    {
        // A button that cannot be unpressed ignores every press after the first one.
        if (!canUnpress && pressed) return;
        
        pressed = ! pressed;
        SetButtonMaterials(pressed);
        // Restarting at 0 animates toward the new state; the action fires only when LateUpdate
        // finishes the motion.
        pressChangeT = 0;
        
        // The new state is sent as 1 or 0 to the other players.
        if(NetworkManager.IsMultiplayer && syncButtonPresses)
		{
		// send other computers a message that an event occured
            NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, tnObject, (byte)PTTRNet.RFC_SyncButtonPress, pressed ?(byte)1:(byte)0);
        }
    }

    protected virtual void LateUpdate()
    {

        if (pressChangeT < 1)
        {

            // For example, a speed of 2 makes each motion last half a second.
            pressChangeT += Time.deltaTime * pressChangeSpeed;
            if (pressChangeT >= 1)
            {
                pressChangeT = 1f;
                if (pressed)
                {
                    button.localPosition = localPositionPressed;
                    button.localRotation = localRotationPressed;
                    DoPressAction();
                    // For a button that does not stay pressed, this second press flips it back and
                    // starts the return, which ends in DoUnpressAction. If canUnpress is false,
                    // the call returns early, the button stays down and its collider is removed.
                    if (!stayPressed)
                    {
                        PressButton();
                    }
                    if(!canUnpress && GetComponent<Collider>()){
                    	Destroy( GetComponent<Collider>() );
                    }
                }
                else
                {
                    button.localPosition = localPositionUnpressed;
                    button.localRotation = localRotationUnpressed;
                    DoUnpressAction();
                }
            }
            else
            {
                if (pressed)
                {
                    // Lerp and Slerp run from the old pose to the new one, so the same t fits both
                    // directions.
                    button.localPosition = Vector3.Lerp(localPositionUnpressed, localPositionPressed, pressChangeT);
                    button.localRotation = Quaternion.Slerp(localRotationUnpressed, localRotationPressed, pressChangeT);
                }
                else
                {
                    button.localPosition = Vector3.Lerp(localPositionPressed, localPositionUnpressed, pressChangeT);
                    button.localRotation = Quaternion.Slerp(localRotationPressed, localRotationUnpressed, pressChangeT);
                }

            }

        }
    }
    
    protected virtual void SetButtonMaterials(bool buttonOn)
    {
        for (int i = 0, count = buttonRenderers.Length; i < count; i++)
        {
            // Every renderer gets the same whole material array.
            buttonRenderers[i].sharedMaterials = buttonOn ? buttonOnMaterials : buttonOffMaterials;
        }
    }
    
    protected virtual void DoPressAction()
    {
        if (buttonAction)
        {
            buttonAction.DoPressAction();
        }
    }
    
    protected virtual void DoUnpressAction()
    {
        if (buttonAction)
        {
            buttonAction.DoUnpressAction();
        }

    }
    
    /// <summary>
    /// Applies a remote state change without sending it again. It sets the fields directly instead
    /// of calling PressButton, and starts the motion only when the state actually changes; the
    /// action then fires locally when LateUpdate finishes.
    /// </summary>
    [RFC((byte)PTTRNet.RFC_SyncButtonPress)]
	public void ButtonPressOnOther( byte wasPressed )
	{// sync for single player functions
		dontSync = true;
		
		if(wasPressed==1){
			if( !pressed )
			{
				pressed = true;
				SetButtonMaterials( pressed );
				pressChangeT=0;
			}
		}
		else{ if(pressed && canUnpress ){
				pressed = false;
				SetButtonMaterials( pressed );
				pressChangeT=0;
			}
		}
		
		dontSync=false;
		
	}

}
