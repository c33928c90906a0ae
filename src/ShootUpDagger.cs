/*
 * The first time any player holds this weapon, the holder's machine plays a removal sound. After
 * 0.15 s it plays a rope sound and launches the main player upward. It then lets enemies pick the
 * weapon up and, 0.5 s later, destroys the spring rope and this script.
 */
using UnityEngine;
using System.Collections;

public class ShootUpDagger : MonoBehaviour 
{
	private const string soundRemoveKnife = "RemoveKnife";
	private const string soundRopeJump = "RopeJump";
	
	private Weapon weapon;
	public GameObject springRope;
	public Transform removeKnifeSoundPosition;
	public Transform ropeJumpSoundPosition;
	
	private bool hasShotUp=false;

	// Use this for initialization
	void Start () 
	{
		weapon = GetComponent<Weapon>();
	}
	
	// Update is called once per frame
	void LateUpdate () 
	{
		// LateUpdate keeps polling until weapon.heldByPlayer becomes true.
		if( !hasShotUp && weapon.heldByPlayer )
		{
			hasShotUp = true;
			// hasShotUp is set for a grab by any player, so only the machine whose player held it
			// first runs the launch.
			if( weapon.heldByThisPlayer )
			{
				StartCoroutine( ShootUp() );
			}
		}
	}
	
	private IEnumerator ShootUp()
	{
		JALVIRIOSoundManager.PlayOneShot( soundRemoveKnife, removeKnifeSoundPosition.position, JALVIRIOSoundManager.SoundType.Effect );
		float t = 0.15f;
		while( t > 0 )
		{
			t -= Time.deltaTime;
			yield return null;
		}
		JALVIRIOSoundManager.PlayOneShot( soundRopeJump, ropeJumpSoundPosition.position, null, 1, 8, 100, 1, false, JALVIRIOSoundManager.SoundType.Effect );
		
		EntityManager.MainPlayer.ApplyImpulseForce(new Vector3(0, 45, 0));
		
		// Enemies may pick up the weapon only after the launch.
		weapon.canBePickedUpByEnemies = true;
		t = 0.5f;
		while( t > 0 )
		{
			t -= Time.deltaTime;
			yield return null;
		}
		Destroy( springRope );
		Destroy( this );
	}
}
