using UnityEngine;

public class WorldButtonSolitaryButton : WorldButtonAction {

	private bool pressed;
	
	public Renderer onRenderer;
	public Renderer offRenderer;
	public WorldButtonSolitaryButton otherButton;
	
	private TNet.TNObject tnObject;
	private bool dontSync;
	
	
	
	
	void OnEnable()
	{	
		tnObject = GetComponent<TNet.TNObject>();
	}
	
	public override void DoPressAction()
	{
		// pressed is never cleared, so this runs at most once for this component.
		if(!pressed){
			// press button audio
			GetComponentInChildren<JALVIRIOSoundSource>().Play();
			// pressed appearance
			onRenderer.enabled = true;
			offRenderer.enabled = false;
			// Set before the paired button runs, so its call back into this one returns at once.
			pressed = true;

			// open door - doesnt matter syncface
			if( ! SolitaryDoors.DoorsOpen ){
				// OpenDoors handles host and client routing itself.
				SolitaryDoors.Instance.OpenDoors();
			}
			// press other button
			otherButton.DoPressAction();
		}
		
	}// End DoPressAction()

	public override void DoUnpressAction(){
		//cant be unpressed without destroying collider first
	}

}
