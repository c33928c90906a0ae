/*
 * Kills enemies that enter this water area with a shark attack. In single player or on the host,
 * trigger entry records the enemy, directly or through a body part. The next LateUpdate applies a
 * 4 second cooldown and checks whether the enemy's hips, head or root, flattened to this zone's
 * height, lie inside the box. A hit spawns blood, kills the enemy, and spawns a shark with a bite
 * sound; the host sends that spawn to other peers through RFC 113. Non-host clients disable the
 * collider.
 */
using UnityEngine;
using TNet;

[RequireComponent(typeof(TNObject))]
[RequireComponent(typeof(BoxCollider))]
public class SharkKillZone : MonoBehaviour
{
	private const string SharkBiteSound = "SharkBite";
	private const float TimeBetweenAttacks = 4f;
	public GameObject shark;

	private float lastSharkTime;
	
	private BoxCollider boxCollider;
	
	public Enemy murderEnemy;

	private TNObject tnObject;

	void OnEnable()
	{
		tnObject = GetComponent<TNObject>();
		boxCollider = GetComponent<BoxCollider>();

		if (NetworkManager.IsMultiplayerAndNotHost)
		{
			boxCollider.enabled = false;
		}
	}

	void OnTriggerEnter(Collider other)
	{
		if (NetworkManager.IsSinglePlayerOrHost)
		{
			Enemy enemy = other.GetComponentInParent<Enemy>();
			if (enemy)
			{
				// Only the last enemy to enter before LateUpdate is handled.
				murderEnemy = enemy;
			}
			else
			{
				Bodypart bodypart = other.GetComponentInParent<Bodypart>();
				if (bodypart && bodypart.enemy)
				{
					murderEnemy = bodypart.enemy;
				}
			}
		}
	}

	void LateUpdate()
	{
		if (murderEnemy && NetworkManager.IsSinglePlayerOrHost)
		{
			SharkMurder(murderEnemy);
			// The record is cleared even during the cooldown, so the enemy must enter again to be
			// checked.
			murderEnemy = null;
		}
	}

	private void SharkMurder(Enemy enemy)
	{
		if (Time.time - lastSharkTime > TimeBetweenAttacks)
		{
			Vector3 position = enemy.transform.position;
			if (enemy.hipsTransform)
			{
				position = enemy.hipsTransform.position;
			}
			else if (enemy.headTransform)
			{
				position = enemy.headTransform.position;
			}
			float originalYPos = position.y;
			// With the height moved to the zone's own level, only X and Z decide the hit; an enemy
			// above the water still counts if it is over the box.
			position.y = transform.position.y;
			
			if (boxCollider.bounds.Contains(position))
			{
				position.y = originalYPos;
				EntityManager.BloodExplosionEffect(position,true);
				enemy.Kill();

				lastSharkTime = Time.time;

				// The shark spawns at a world height between -0.3 and 0, with a random heading.
				position.y = Random.Range(-0.3f,0f);
				float rotationY = Random.Range(0f,360f);
				SharkSpawn(position,rotationY);

				if (NetworkManager.IsMultiplayerAndHost)
				{
					NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null,tnObject, 113, new object[]{ position,rotationY });
				}
			}
		}
	}

	[TNet.RFC(113)]
	private void SharkSpawn(Vector3 position, float rotationY)
	{
		Object.Instantiate(shark,position,Quaternion.Euler(0f,rotationY,0f));
		JALVIRIOSoundManager.PlayOneShot(SharkBiteSound,position, null, 1f, 2.5f, 200f, 1f, false,JALVIRIOSoundManager.SoundType.Effect);
	}
}
