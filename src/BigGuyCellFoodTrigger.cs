/*
 * Host-only trigger on the linked enemy's cell. A Weapon flagged as food that touches it while not
 * held makes faction 10 friendly, stops that enemy attacking the player first, and removes this
 * script. Every Weapon that touches it also calls EntityManager.StartCombat.
 */
using UnityEngine;

public class BigGuyCellFoodTrigger : MonoBehaviour {
private const int BugGuyFaction =10;

	public Enemy bigGuy;
 
 void OnEnable()
    {
        // In multiplayer, only the host runs this script
        if (NetworkManager.IsMultiplayerAndNotHost)
        {
            Destroy(this);
        }
    }
 
	void Update () {

			// Once the enemy is in combat by any route, the trigger is no longer needed.
			if( bigGuy.inCombat){
			Destroy (this);
			}
			
	}
	 void OnTriggerEnter( Collider other ) 
	 {
	 
	 if (NetworkManager.IsMultiplayerAndNotHost)
        {
            return;
        }
	 if( other.attachedRigidbody ) {
	 	Weapon w = other.attachedRigidbody.GetComponent<Weapon>();
	 
	 if(w)
	 {
	  if( w.food && ! w.held ){
	 bigGuy.attackPlayerFirst=false;
	  CharacterManager.FactionRelations[BugGuyFaction] = Enemy.PlayerRelation.Friendly;
	  // Destroy takes effect at the end of the frame, so the StartCombat call below still runs for
	  // the food case.
	  Destroy (this);
	  }
	  EntityManager.StartCombat();
			}
		}
	 }
	
	}
