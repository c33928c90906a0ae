/*
 * Keeps player.nearbyEnemies in step with living enemies that enter or leave this trigger,
 * resolving a head collider to its enemy. On entry, once levelProgression.killsP is above 0.5, the
 * single-player or host side may randomly point that enemy at the local player.
 */
using System.Collections.Generic;
using UnityEngine;

public class NearbyEnemyTrigger : MonoBehaviour
{
	public PTTRPlayer player;

	LevelProgression levelProgression;

	private void OnEnable()
	{
		levelProgression = FindObjectOfType<LevelProgression>();
	}

	private void OnTriggerEnter(Collider otherCollider)
	{
		Enemy otherEnemy = otherCollider.GetComponent<Enemy>();
		if (otherEnemy == null)
		{
			BodyPartHead head = otherCollider.GetComponent<BodyPartHead>();
			if (head)
			{
				otherEnemy = head.enemy;
			}
		}
		if (otherEnemy != null && !otherEnemy.isDead)
		{
			player.nearbyEnemies.Add(otherEnemy);

			// Enemies that like the player are never retargeted, and the random roll uses this
			// player's ID.
			if (NetworkManager.IsSinglePlayerOrHost && levelProgression && levelProgression.killsP > 0.5f
				&& !otherEnemy.LikesPlayer() && CharacterManager.RandomShouldEnemyGoAfterPlayer(NetworkManager.PlayerID))
			{
				CharacterManager.SetEnemyTarget(otherEnemy, CharacterManager.player);
			}
		}
	}

	private void OnTriggerExit(Collider otherCollider)
	{
		Enemy otherEnemy = otherCollider.GetComponent<Enemy>();
		if (otherEnemy == null)
		{
			BodyPartHead head = otherCollider.GetComponent<BodyPartHead>();
			if (head)
			{
				otherEnemy = head.enemy;
			}
		}
		// Only living enemies are removed, which mirrors the entry check.
		if (otherEnemy != null && !otherEnemy.isDead)
		{
			player.nearbyEnemies.Remove(otherEnemy);
		}
	}
}
