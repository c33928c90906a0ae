/*
 * A trigger volume that kills what falls into it, usually with a splash effect and sound. Enemies
 * and their body parts are only looked up on the single player game or the host, so on a client
 * the trigger can only catch the player. Each enemy is recorded in a list so it is killed and
 * splashed only once. In multiplayer the host sends the splash position to the other peers through
 * message 115, which reaches SyncSplash so they play the same effect.
 */
using UnityEngine;
using System.Collections.Generic;
using TNet;


public class KillZone : MonoBehaviour {

	public GameObject splash;
	TNObject tnObject;
	public bool killPlayer=true;
	public bool blackScreenOnPlayerKill=true;
	public bool killEnemies=true;

	/// <summary>
	/// Enemies this zone has already killed. Entries are never removed, so an enemy that touches
	/// the zone again is skipped for the zone's lifetime.
	/// </summary>
	System.Collections.Generic.List<Enemy> enemies = new System.Collections.Generic.List<Enemy>();



	void OnEnable(){
		tnObject=GetComponent<TNObject>();
	}

	void OnTriggerEnter( Collider other )
	{
		Enemy enemy=null;

		if (NetworkManager.IsSinglePlayerOrHost){
			// GetComponentInParent lets a hit on any child collider of an enemy count as the
			// enemy.
			enemy = killEnemies ? other.GetComponentInParent<Enemy>() : null;
		}

		if (enemy && !enemies.Contains(enemy)) {
		
			Vector3 position=enemy.transform.position;
			if (enemy.hips){
				position=enemy.hipsTransform.position;
			}
			enemy.Kill();
			// The splash is always placed at a fixed height of -0.2, whatever height the enemy was
			// at.
			position.y=-0.2f;
			Instantiate(splash, position, splash.transform.rotation);
			JALVIRIOSoundManager.PlayOneShot("EnemySplash", position, JALVIRIOSoundManager.SoundType.Effect);
			if (NetworkManager.IsMultiplayer){
				// Message ID 115 matches the RFC attribute on SyncSplash.
				NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, tnObject, 115, new object[]{position});
			}

			enemies.Add(enemy);

		}else{

			// Reached when the collider has no parent Enemy, or that enemy is already in the list.
			// A loose body part is destroyed even if its enemy was already killed.
			Bodypart bodypart=null;
			if (NetworkManager.IsSinglePlayerOrHost){
				bodypart = killEnemies ? other.GetComponentInParent<Bodypart>() : null;
			}

			if (bodypart) {

				if (bodypart.enemy && !enemies.Contains(bodypart.enemy)){

					Vector3 position=bodypart.enemy.transform.position;
					if (bodypart.enemy.hips){
						position=bodypart.enemy.hipsTransform.position;
					}
					bodypart.enemy.Kill();
					position.y=-0.2f;
					Instantiate(splash, position, splash.transform.rotation);
					JALVIRIOSoundManager.PlayOneShot("EnemySplash", position, JALVIRIOSoundManager.SoundType.Effect);
					if (NetworkManager.IsMultiplayer){
						NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, tnObject, 115, new object[]{position});
					}

					enemies.Add(bodypart.enemy);
				}

				if (bodypart && bodypart.gameObject){
					Destroy(bodypart.gameObject);
				}
			}else{
				// Uses GetComponent, not GetComponentInParent, so only a collider on the player
				// object itself counts. The health check stops a dead player from being killed
				// twice.
				PTTRPlayer player=other.GetComponent<PTTRPlayer>();
				if (killPlayer && player && player.health>0){
					Vector3 position=player.transform.position;
					JALVIRIOSoundManager.PlayOneShot2D("EnemySplash", position, JALVIRIOSoundManager.SoundType.Effect);
					player.SetHealth(0);
					position.y=-0.2f;
					// A single player death blacks out the screen when that is enabled. In
					// multiplayer no splash is spawned locally; only the other peers are sent one.
					if (NetworkManager.IsSinglePlayer && blackScreenOnPlayerKill){
						player.BlackScreen();
					}else if (NetworkManager.IsMultiplayer){
						NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, tnObject, 115, new object[]{position});
					}
				}

			}
		}



	}

	[RFC(115)]
	void SyncSplash(Vector3 position){
		Instantiate(splash, position, splash.transform.rotation);
		JALVIRIOSoundManager.PlayOneShot("EnemySplash", position, JALVIRIOSoundManager.SoundType.Effect);
	}



}
