/*
 * Button action that launches the main player upward with an impulse, on the first press only.
 */
using UnityEngine;
 
 
public class ShipShootyUpper : WorldButtonAction { 
bool pressed=false;

void OnEnable(){}
 
public override void DoPressAction(){
		if(!pressed){
			pressed=true;
			EntityManager.MainPlayer.ApplyImpulseForce ( new Vector3 ( 0, 45, 0 ) );
		}
}

public override void DoUnpressAction(){}
}
