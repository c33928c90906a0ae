/*
 * Opens the solitary doors once, through the static DoorsOpen flag that other scripts read. On the
 * host, OpenDoors runs when a button is pressed or when two or fewer enemies remain. The host then
 * slides this object by openPos over two seconds and starts combat. Clients send button presses to
 * the host and set the flag only when the host reports the doors open.
 */
using UnityEngine;
using System.Collections;

public class SolitaryDoors : MonoBehaviour {


public static SolitaryDoors Instance;

public JALVIRIOSoundSource[] doorSounds;
public Enemy[] enemies;
 
private Vector3 openPos =  new Vector3( 0,0,-1.5f );

private TNet.TNObject tnObject;
public static bool DoorsOpen=false;

	/// <summary>
	/// DoorsOpen is static, so each enable resets it; Instance points at the most recently enabled
	/// doors.
	/// </summary>
	void OnEnable () {
		Instance=this;
		DoorsOpen = false;
		tnObject = GetComponent<TNet.TNObject>();
		 if( NetworkManager.IsMultiplayerAndNotHost )
        {
            this.enabled = false;
        }
	}//End OnEnable()

	void Update () {
	
		if( ! DoorsOpen && ! NetworkManager.IsMultiplayerAndNotHost)
		{
			if ( LevelProgression.EnemiesRemaining <= 2 ) // alive+1  == remaining
			{
			OpenDoors(0);
			}
		}
	}//End Update()
	
	
	/// <summary>
	/// Action codes as used here: 0 is a local call, 1 is a client request sent to the host, and 2
	/// is the host's notice that the doors opened. The host ignores the code and opens if the doors
	/// are still closed.
	/// </summary>
	[TNet.RFC( (byte)PTTRNet.RFC_SyncDoorOpen )]
	public void OpenDoors (byte action=0){

		// send RPC to host
		if( NetworkManager.IsMultiplayerAndNotHost )
		{
			if(action==0){ //if from button
				// Passing action=1 both assigns and sends 1, which marks the message as a client
				// request.
				if( ! DoorsOpen ){  ///opening one at a time
				// call sever function
				NetworkManager.Instance.TNObjectSendMessage( true, NetworkManager.SendTarget.Host, false ,null, tnObject, (byte)(PTTRNet.RFC_SyncDoorOpen), action=1 );			
				}
			}
			else if(action==2){ // from server
			DoorsOpen = true;
			}
		}//EndAction 0,1
		
		else if( ! DoorsOpen ){
			// The flag is set before the coroutine starts, so later calls on the host do nothing.
			DoorsOpen =true; //SET TO OPEN
		StartCoroutine ( OpenDoorsRoutine() );
		}

	}//End OpenDoors()

	 
	private IEnumerator OpenDoorsRoutine(){
//tell other players door is open
		if(NetworkManager.IsMultiplayer){
 			NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Host, false, null, tnObject, (byte)PTTRNet.RFC_SyncDoorOpen, (byte)2);
		}
		
		float t=0.75f;
		while(t>0){
		t-=Time.deltaTime;
			yield return null;
		}
        for (int i = 0; i < doorSounds.Length; i++)
        {
            doorSounds[i].Play();
        }
		t=0;
		Vector3 startPos = transform.position;
		while(t<1){
		transform.position =  startPos + openPos * t;
		// Speed 0.5 per second makes the slide last two seconds; the line after the loop snaps to
		// the exact open position.
		t += Time.deltaTime * 0.5f;
		yield return null;
		}
		transform.position = startPos + openPos;
// Combat starts only once the doors are fully open.
if( NetworkManager.IsSinglePlayerOrHost )
{		EntityManager.StartCombat();
      for (int i = 0; i < enemies.Length; i++)
        {
			enemies[i].StartCombat(0.3f, true);
        }
}
	}//End OpenDoorsRoutine()


}
