/*
 * Runs only on the host or in single player.
 */
using UnityEngine;
using System.Collections;

public class KillThreatened : MonoBehaviour {

	public Enemy threatener1;
	public Enemy threatened1;
	public Enemy threatener2;
	public Enemy threatened2;
	
	// Use this for initialization
		private IEnumerator Start () {
		        if (NetworkManager.IsMultiplayerAndHost)
	        {
			// The threateners cannot be knocked down until everyone is angry and three more
			// seconds have passed; then knockdowns are allowed again and the script removes
			// itself.
			threatener1.canBeKnockedDown = false;
			threatener2.canBeKnockedDown = false;
			
			// Checks once per frame until EntityManager reports that everyone is angry.
			while( ! EntityManager.EveryoneIsAngry){
			    yield return null;
			}
			
			yield return new WaitForSeconds(3);
			
			// A threatened enemy is killed only if its own threatener is still alive, and the kill
			// gives no power.
			if(! threatener1.IsDeadOrWillDie() )
			{
			threatened1.addPowerOnDeath=false;
			threatened1.Kill();
			}
			if(! threatener2.IsDeadOrWillDie() )
			{
			threatened2.addPowerOnDeath=false;
			threatened2.Kill();
			}
			threatener1.canBeKnockedDown = true;
			threatener2.canBeKnockedDown = true;
			Destroy (this);
	        }
	        else
	        {
	            yield break;
	        }
		}// End Start()
		
}
