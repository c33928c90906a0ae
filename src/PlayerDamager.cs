/*
 * Damages a player who touches this trigger. A parent damager can be set so that several child
 * colliders share one cooldown.
 */
using UnityEngine;

public class PlayerDamager : MonoBehaviour 
{
	
	public PlayerDamager parentDamager;
	
	public float damage = .2f;
	public float timeBetweenDamage = 1.0f;
	
	private float lastHitTime = -10;
	
	void OnTriggerEnter(Collider other){
		PTTRPlayer playerHit = other.GetComponent< PTTRPlayer >();
		if( playerHit && playerHit.health > 0 ){
			if( parentDamager ){
				parentDamager.DoDamage( playerHit );
			}
			else{
				DoDamage( playerHit );
			}
		}
	}
	
	public void DoDamage( PTTRPlayer player ){
		// lastHitTime starts at -10, so the first hit counts; each later hit needs more than
		// timeBetweenDamage seconds since the last one.
		if( lastHitTime < Time.time - timeBetweenDamage ){
			lastHitTime = Time.time;
			player.SubtractHealth(damage);
		}
	}
}
