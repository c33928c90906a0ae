using UnityEngine;
using System.Collections;

public class PrisonForceDoor : MonoBehaviour {

	public Enemy enemy;
	public GameObject destroy;
	
	 void OnEnable()
    {
        // In multiplayer, only the host runs this script
        if (NetworkManager.IsMultiplayerAndNotHost)
        {
            Destroy(this);
        }
    }
	
	private bool boom;
	
	void Update () 
	{
	// status of cell doors stored in SolitaryDoors class
		if( SolitaryDoors.DoorsOpen || enemy.isDead )
		{
		Destroy(destroy);
		Destroy (this);
		return;
		}
	
		// boom makes sure the break sequence starts only once.
		if( ! boom )
		{
		//start prison forceDoor
			if( GameManager.LevelTimeInCombat > 200 || enemy.inCombat )
			{
				if( ! enemy.IsKnockedDown)
				{
				enemy.StartCombat();
				boom = true;
				StartCoroutine( BoomGoesTheDoor() );
				}
			}
		}
	
	}//End Update()
	
	private IEnumerator BoomGoesTheDoor( )
	{
		yield return new WaitForSeconds(1);
		
		// If the doors open during the one second wait, the panel stays in place and only the
		// blocker is removed.
		if( ! SolitaryDoors.DoorsOpen )// breaking the door is optional - if player drops the enemy
		{
			// Unparented and made dynamic so it flies off with a random 50 to 150 impulse along
			// world x.
			transform.parent=null;
			Rigidbody rbody = GetComponent<Rigidbody>();
			rbody.useGravity=true;
			rbody.isKinematic = false;
			rbody.AddForce( Vector3.right * Random.Range( 50f, 150f ), ForceMode.Impulse );
			GetComponent<ImpactEffects>().enabled = true;
			Destroy( GetComponentInChildren<UnityEngine.NavMeshObstacle>() );
		}
		
		Destroy(destroy);
		Destroy (this);//self destroy this script
	}
}
