/*
 * Each late update, places the link transforms at even steps along the line from the top
 * connection to the bottom one. In normal mode each link's facing blends from the top's forward to
 * the bottom's. In nunchucks mode the last link faces the top connection and each earlier link
 * faces the next, with an extra quarter turn on alternate links.
 */
using UnityEngine;

public class PunchingBagChain : MonoBehaviour {
	
	public Transform topConnection;
	public Transform bottomConnection;
	public Transform[] links;
	private int numLinks;
	public bool nunchucks;
	
	private float numLinksRecip = 1.0f;
	
	void OnEnable(){
		numLinks = links.Length;
		// For example, 4 links gives 0.25, so links sit at 0, 0.25, 0.5 and 0.75 of the span and
		// none lands on the bottom connection. The length is read only on enable.
		numLinksRecip = 1f / numLinks;
	}

	void LateUpdate () {
	
		if( topConnection && bottomConnection ){
			Vector3 topPos = topConnection.position;
			Vector3 bottomPos = bottomConnection.position;
			
			Vector3 linkVector = bottomPos - topPos;
			
			if(!nunchucks){ 
			
			Vector3 topVector = topConnection.forward;
			Vector3 bottomVector = bottomConnection.forward;

			for(int i=0; i<numLinks; i++){
				if( links[i] ){
					//calculate position
					links[i].position = topPos + ( linkVector * ( numLinksRecip * i ) );
					
					// calculate rotatation
					links[i].rotation = Quaternion.LookRotation( Vector3.Lerp( topVector, bottomVector, numLinksRecip * i ) );
				}
			}
			
			}else{// punching bag nunchucks mode
			Vector3 topVector = -topConnection.forward;
			Vector3 bottomVector = bottomConnection.up;
			// In nunchucks mode the last link is placed and aimed first, because the earlier links
			// aim at it.
			if(links[numLinks-1]!=null){// end one owns rotation
			links[numLinks-1].position = topPos + ( linkVector * ( numLinksRecip * (numLinks-1) ) );
			links[numLinks-1].LookAt(topConnection.position);
			links[numLinks-1].Rotate(270,0,0,Space.Self);
			
			bool ran=true;
			// The loop runs backward so each link aims at the next link's position, which is
			// already set this frame.
			for( int i=numLinks-2 ; i>=0 ;i--)
			{
			if( links[i])//second half of loop
			{
			
			//calculate position
					links[i].position = topPos + ( linkVector * ( numLinksRecip * i ) );
					
				//adjust rotatation
					links[i].LookAt(links[i+1].position);
					links[i].Rotate(90,0,0,Space.Self);
					// ran flips every step, even past null links, so the extra twist falls on
					// numLinks-2, numLinks-4, and so on.
					if(ran){
					links[i].Rotate(0,90,0,Space.Self); }
				 }
			ran=!ran;	
				 
			}//End for
			
			}
			}
			
			
		}
	}
}
