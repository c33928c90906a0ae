/*
 * Damages each enemy once per stick. EnemyStuck applies damageAmount only if the enemy is not
 * already listed, and EnemyUnstuck removes it so a later stick damages it again.
 */
using UnityEngine;
using System.Collections.Generic;

public class EnemyStickToDamager : MonoBehaviour
{
	public float damageAmount = 0.4f;
	private List<Enemy> damagedEnemies = new List<Enemy>(10);
	
	private static Vector3 Vector3Zero = new Vector3();
	
	public void EnemyStuck(Enemy enemy, Vector3 point)
	{
		if (!damagedEnemies.Contains(enemy))
		{
			damagedEnemies.Add(enemy);
			enemy.Damage(damageAmount,point,Vector3Zero,null);
		}
	}

	public void EnemyUnstuck(Enemy enemy)
	{
		int index = damagedEnemies.IndexOf(enemy);
		if (index >= 0)
		{
			damagedEnemies.RemoveAt(index);
		}
	}
}
