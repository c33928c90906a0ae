using UnityEngine;
using Xunit;

public class BrawlTests : BrawlTest
{
	[Fact]
	public void PlayerPicksUpAWeaponAndThrowsIt()
	{
		PTTRPlayer player = BrawlScenes.CreateLevelWithPlayer();
		Weapon bottle = BrawlScenes.CreateWeapon(new Vector3(0f, 0.5f, 1.5f));
		Host.Run(2);

		Tap(InputSystem.ActionPickUp);
		Assert.Same(player, CharacterManager.player);
		Assert.Same(bottle, CharacterManager.player.CurrentWeapon());
		Assert.True(bottle.held);

		Tap(InputSystem.ActionThrow);
		Assert.Null(player.CurrentWeapon());
		Assert.True(bottle.thrown);
		Assert.False(bottle.held);
		Assert.Null(bottle.transform.parent);
		Assert.True(Vector3.Dot(bottle.GetComponent<Rigidbody>().velocity, Vector3.forward) > 5f);
		Assert.Empty(errors);
	}

	static void RunSeconds(float seconds)
	{
		Host.Run(Mathf.CeilToInt(seconds * 60f));
	}

	[Fact]
	public void PunchesKicksAndSwingsHurtTheEnemyInFrontUntilItIsKilledAndCounted()
	{
		PTTRPlayer player = BrawlScenes.CreateLevelWithPlayer();
		Enemy enemy = BrawlScenes.CreateEnemy(new Vector3(0f, -1f, 1.2f));
		Weapon bat = BrawlScenes.CreateWeapon(new Vector3(0.5f, 0f, 0.5f));
		Host.Run(2);

		Tap(InputSystem.ActionAttack);
		RunSeconds(0.5f);
		float afterPunch = enemy.health;
		Assert.True(afterPunch < 1f);
		Assert.True(enemy.InCombat());
		Assert.Same(player, enemy.GetTarget());

		Tap(InputSystem.ActionKick);
		RunSeconds(0.7f);
		Assert.True(enemy.health < afterPunch);

		Tap(InputSystem.ActionPickUp);
		Assert.Same(bat, player.CurrentWeapon());
		for (int swing = 0; swing < 10 && !enemy.isDead; swing++)
		{
			Tap(InputSystem.ActionAttack);
			RunSeconds(0.7f);
		}
		Assert.True(enemy.isDead);
		Assert.Equal(1, CharacterManager.EnemiesKilled);
		Assert.Equal(4f, player.power);
		Assert.DoesNotContain(enemy, CharacterManager.enemies);
		Assert.Empty(errors);
	}
}
