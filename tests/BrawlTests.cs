/*
 * Brawl tests that build a level in code with BrawlScenes, press the player's actions, step the
 * host frame by frame and then check the player, the weapons, the enemies and the level's stats.
 * The BrawlTest base class resets the game's static state before each test and releases every
 * brawl button. GameScenes.Press gives a single press, and the results are asserted right after it
 * with no extra step. The base class's Press instead holds or releases a button across frames.
 * Land drives a blow through to the enemy's head by sending the blade's trigger message. Each test
 * ends by asserting that no error was logged.
 */
using UnityEngine;
using Xunit;

public class BrawlTests : BrawlTest
{
	[Fact]
	public void PlayerPicksUpAWeaponAndThrowsIt()
	{
		PTTRPlayer player = BrawlScenes.CreateLevelWithPlayer();
		// The bottle lies 1.5 m ahead along +z, the way the player faces. The two frames let it
		// settle before the pickup.
		Weapon bottle = BrawlScenes.CreateWeapon(new Vector3(0f, 0.5f, 1.5f));
		Host.Run(2);

		GameScenes.Press(InputSystem.ActionPickUp);
		Assert.Same(player, CharacterManager.player);
		Assert.Same(bottle, CharacterManager.player.CurrentWeapon());
		Assert.True(bottle.held);

		GameScenes.Press(InputSystem.ActionThrow);
		Assert.Null(player.CurrentWeapon());
		Assert.True(bottle.thrown);
		Assert.False(bottle.held);
		Assert.Null(bottle.transform.parent);
		// The throw sends the bottle along the player's facing at more than 5 units per second.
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
		// At y −1 the enemy's head, 1.6 up, sits at 0.6, the height of the player's head joint,
		// 1.2 m in front.
		Enemy enemy = BrawlScenes.CreateEnemy(new Vector3(0f, -1f, 1.2f));
		Host.Run(2);

		WeaponAttack arms = player.GetComponent<WeaponAttack>();
		Land(InputSystem.ActionAttack, arms.punchWeapon, enemy);
		float afterPunch = enemy.health;
		// Health is a fraction that starts at 1, so any landed blow brings it below 1.
		Assert.True(afterPunch < 1f);
		Assert.True(enemy.InCombat());
		Assert.Same(player, enemy.GetTarget());

		Land(InputSystem.ActionKick, arms.footWeapon, enemy);
		Assert.True(enemy.health < afterPunch);

		// The second weapon is another one-handed bottle, put close beside the player so the
		// pickup reaches it.
		Weapon bat = BrawlScenes.CreateWeapon(new Vector3(0.3f, 0f, 0.3f));
		GameScenes.Press(InputSystem.ActionPickUp);
		Assert.Same(bat, player.CurrentWeapon());
		// This allows at most ten swings and stops once the enemy dies. Each Land also runs 60
		// frames after its hit.
		for (int swing = 0; swing < 10 && !enemy.isDead; swing++)
			Land(InputSystem.ActionAttack, bat, enemy);
		Assert.True(enemy.isDead);
		Assert.Equal(1, CharacterManager.EnemiesKilled);
		// The punch, the kick and the killing swings together leave the player with 4 power. Only
		// the total is checked.
		Assert.Equal(4f, player.power);
		Assert.DoesNotContain(enemy, CharacterManager.enemies);
		Assert.Empty(errors);
	}

	// The start's first scene holds the impact sounds a blow plays.
	[Fact]
	public void APunchInAGameBootedByTheStartLogsNoError()
	{
		GameScenes.StartGame();
		GameScenes.CreateEntityManager();
		PTTRPlayer player = BrawlScenes.CreatePlayer();
		Enemy enemy = BrawlScenes.CreateEnemy(new Vector3(0f, -1f, 1.2f));
		Host.Run(2);

		Land(InputSystem.ActionAttack, player.GetComponent<WeaponAttack>().punchWeapon, enemy);
		Assert.True(enemy.health < 1f);
		Assert.Empty(errors);
	}

	[Fact]
	public void ABlockedBlowWearsTheWeaponInsteadOfThePlayer()
	{
		PTTRPlayer player = BrawlScenes.CreateLevelWithPlayer();
		Weapon bottle = BrawlScenes.CreateWeapon(new Vector3(0.3f, 0f, 0.3f));
		Enemy enemy = BrawlScenes.CreateEnemy(new Vector3(0f, -1f, 1.2f));
		// The enemy is turned to face −z, toward the player, so its blows can reach him.
		enemy.transform.rotation = Quaternion.LookRotation(Vector3.back);
		Host.Run(2);
		GameScenes.Press(InputSystem.ActionPickUp);
		Assert.Same(bottle, player.CurrentWeapon());

		Press(InputSystem.ActionBlock, true);
		EntityManager.StartCombat();
		// Up to 600 frames (10 s at 60) are allowed for the enemy's first blow to be blocked.
		for (int frame = 0; frame < 600 && bottle.blockCount == 0; frame++)
			Host.Step();
		Assert.True(player.blocking);
		Assert.Equal(1, bottle.blockCount);
		// A block costs the bottle weaponDamageAmountOnBlock, checked to four decimals, and the
		// player none of his health.
		Assert.Equal(1f - bottle.weaponDamageAmountOnBlock, bottle.health, 4);
		Assert.Equal(1f, player.health);

		Press(InputSystem.ActionBlock, false);
		// With the block released, the next blow lands on the player and takes him to between 0.89
		// and 0.94. The block count stays at 1.
		for (int frame = 0; frame < 600 && player.health == 1f; frame++)
			Host.Step();
		Assert.False(player.blocking);
		Assert.InRange(player.health, 0.89f, 0.94f);
		Assert.Equal(1, bottle.blockCount);
		Assert.Empty(errors);
	}

	[Fact]
	public void AWeaponWearsDownAndBreaksInTheHandAtZeroUnlessUnbreakable()
	{
		PTTRPlayer player = BrawlScenes.CreateLevelWithPlayer();
		Weapon bottle = BrawlScenes.CreateWeapon(new Vector3(0.3f, 0f, 0.3f));
		Host.Run(2);
		GameScenes.Press(InputSystem.ActionPickUp);

		// DamageWeapon returns true when it wears the weapon: 1 − 0.4 leaves 0.6. With the cheat
		// on it returns false and the health is untouched.
		Assert.True(bottle.DamageWeapon(0.4f));
		Assert.Equal(0.6f, bottle.health, 4);
		CheatsManager.UnbreakableWeapons = true;
		Assert.False(bottle.DamageWeapon(1f));
		Assert.Equal(0.6f, bottle.health, 4);
		CheatsManager.UnbreakableWeapons = false;

		// The last 0.6 reaches 0. The bottle stays in hand until two frames have run, then it is
		// destroyed and counted as broken.
		Assert.True(bottle.DamageWeapon(0.6f));
		Assert.Equal(0f, bottle.health);
		Assert.Same(bottle, player.CurrentWeapon());
		Host.Run(2);
		// Unity's overloaded == reports a destroyed object as null. Assert.Null only checks the
		// plain reference, so it would not see this.
		Assert.True(bottle == null);
		Assert.Null(player.CurrentWeapon());
		Assert.Equal(1, StatsManager.CurrentLevelWeaponsBroken);
		Assert.Empty(errors);
	}

	[Fact]
	public void PowersNeedTheirPowerAndSpendIt()
	{
		PTTRPlayer player = BrawlScenes.CreateLevelWithPlayer();
		BrawlScenes.CreatePowerHUD();
		Enemy enemy = BrawlScenes.CreateEnemy(new Vector3(0f, -1f, 3f));
		Weapon bottle = BrawlScenes.CreateWeapon(new Vector3(0.3f, 0f, 0.3f));
		Host.Run(2);
		// The trigger message lists the enemy as nearby, as the physics would when it walks into
		// range.
		player.GetComponentInChildren<NearbyEnemyTrigger>().SendMessage("OnTriggerEnter", enemy.GetComponent<Collider>());
		Assert.Contains(enemy, player.nearbyEnemies);
		GameScenes.Press(InputSystem.ActionPickUp);

		// Shockwave: 20 power; drops the weapon and knocks down the enemies around.
		player.SetSpecial(19f);
		// At 19 power the shockwave is refused, so the power and the held bottle stay. One more
		// point reaches the 20 it needs.
		GameScenes.Press(InputSystem.ActionPower1);
		Assert.Equal(19f, player.power);
		Assert.Same(bottle, player.CurrentWeapon());
		player.AddSpecial(1f);
		GameScenes.Press(InputSystem.ActionPower1);
		Assert.Equal(0f, player.power);
		Assert.Null(player.CurrentWeapon());
		Assert.Equal(1, StatsManager.CurrentLevelShockwaves);
		// The knockdown is checked after 1.5 s, which gives the shockwave time to reach the enemy.
		RunSeconds(1.5f);
		Assert.True(enemy.IsKnockedDown);
		Assert.Same(player, enemy.GetTarget());

		// Berserk: 40 power; slows time while the power drains, then gives the 40 back as spent.
		player.SetSpecial(50f);
		GameScenes.Press(InputSystem.ActionPower2);
		Assert.True(player.raging);
		RunSeconds(2.5f);
		// After the 2.5 s wind-up, time runs at BerserkTimeScale to three decimals.
		Assert.Equal(PTTRPlayer.BerserkTimeScale, Time.timeScale, 3);
		Assert.True(player.power < 50f);
		// Waits up to 25 s for the rage to end. From 50 power it should leave 50 − 40 = 10.
		for (int frame = 0; frame < 25 * 60 && player.raging; frame++)
			Host.Step();
		Assert.False(player.raging);
		Assert.Equal(10f, player.power);
		RunSeconds(1f);
		// One second after the power ends, time is back at normal speed.
		Assert.Equal(1f, Time.timeScale);
		Assert.Equal(1, StatsManager.CurrentLevelBerserks);

		// Smite: 60 power; once the finger gun is up the power drains in slow motion, down to the 20 it leaves.
		player.SetSpecial(60f);
		GameScenes.Press(InputSystem.ActionPower3);
		Assert.True(player.sniping);
		RunSeconds(5f);
		Assert.Equal(PTTRPlayer.SmiteTimeScale, Time.timeScale, 3);
		Assert.True(player.power < 60f);
		// Waits up to 30 s for the finger gun to be put away.
		for (int frame = 0; frame < 30 * 60 && player.sniping; frame++)
			Host.Step();
		Assert.False(player.sniping);
		Assert.Equal(PTTRPlayer.ForcePushRequiredPower, player.power);
		RunSeconds(1f);
		Assert.Equal(1f, Time.timeScale);
		Assert.Equal(1, StatsManager.CurrentLevelSmites);

		// A berserk cut short by the level's end during its wind-up leaves no rage behind.
		player.SetSpecial(50f);
		GameScenes.Press(InputSystem.ActionPower2);
		Host.Run(10);
		// HasWon is held for five frames, then cleared, so the check shows the rage did not start
		// later either.
		GameManager.HasWon = true;
		Host.Run(5);
		GameManager.HasWon = false;
		Host.Run(5);
		Assert.False(player.raging);
		Assert.Empty(errors);
	}

	// Five frames of the look axes.
	static void Look(float right, float up)
	{
		// The axes are zeroed after five frames and two more frames run, so only those five frames
		// turn the view.
		Rewired.Player input = Rewired.ReInput.players.GetPlayer(0);
		input.SetAxis(InputSystem.ActionLookLeftRight, right);
		input.SetAxis(InputSystem.ActionLookUpDown, up);
		Host.Run(5);
		input.SetAxis(InputSystem.ActionLookLeftRight, 0f);
		input.SetAxis(InputSystem.ActionLookUpDown, 0f);
		Host.Run(2);
	}

	[Fact]
	public void TheLookAxesTurnTheBodyAndTheCameraAsTheOptionsSay()
	{
		PTTRPlayer player = BrawlScenes.CreateLevelWithPlayer();
		Transform camera = player.mainCamera.transform;
		Host.Run(2);

		Look(2f, 1f);
		// A right push of 2 for five frames turns the body 10°, 1° per unit per frame. An up push
		// of 1 tilts the camera to 355, which is −5°.
		Assert.Equal(10f, player.transform.eulerAngles.y, 3);
		Assert.Equal(355f, camera.localRotation.eulerAngles.x, 3);

		// Inverted and twice as sensitive, the same push looks down twice as far.
		InputSystem.SetInvertControls(true);
		SettingsManager.SaveSetting(InputSystem.SettingMouseSensitivity, 2f);
		Look(0f, 1f);
		// Inverted and at sensitivity 2, a push of 1 over five frames moves the camera +10°: from
		// −5 to 5. The body's turn is unchanged.
		Assert.Equal(5f, camera.localRotation.eulerAngles.x, 3);
		Assert.Equal(10f, player.transform.eulerAngles.y, 3);

		// No further down than the camera's range.
		Look(0f, 20f);
		// A push of 20 asks for 200° down, but the camera stops at 70, half of its 140° range.
		Assert.Equal(70f, camera.localRotation.eulerAngles.x, 3);
		Assert.Empty(errors);
	}

	[Fact]
	public void HoldingForwardWalksAndHoldingRunToo()
	{
		PTTRPlayer player = BrawlScenes.CreateLevelWithPlayer();
		Host.Run(2);
		Vector3 start = player.transform.position;

		Press(InputSystem.ActionMoveForward, true);
		RunSeconds(1f);
		float walked = player.transform.position.z - start.z;
		// One second of walking must cover within 10% of WalkSpeed. The second, running, second
		// must cover within 10% of RunSpeed.
		Assert.InRange(walked, 0.9f * BrawlScenes.WalkSpeed, 1.1f * BrawlScenes.WalkSpeed);

		Press(InputSystem.ActionRun, true);
		RunSeconds(1f);
		float ran = player.transform.position.z - start.z - walked;
		Assert.InRange(ran, 0.9f * BrawlScenes.RunSpeed, 1.1f * BrawlScenes.RunSpeed);
		Press(InputSystem.ActionMoveForward, false);
		Press(InputSystem.ActionRun, false);
		// Two frames are let pass after the release before the stop is measured. Then half a
		// second must add no movement, and x never changes.
		Host.Run(2);
		float stopped = player.transform.position.z;
		RunSeconds(0.5f);
		Assert.Equal(stopped, player.transform.position.z, 3);
		Assert.Equal(start.x, player.transform.position.x, 3);
		Assert.Empty(errors);
	}

	[Fact]
	public void BeatenToDeathThePlayerDropsTheWeaponLosesTheCameraAndControl()
	{
		PTTRPlayer player = BrawlScenes.CreateLevelWithPlayer();
		Weapon bottle = BrawlScenes.CreateWeapon(new Vector3(0.3f, 0f, 0.3f));
		Enemy enemy = BrawlScenes.CreateEnemy(new Vector3(0f, -1f, 1.2f));
		enemy.transform.rotation = Quaternion.LookRotation(Vector3.back);
		// The multiplier of 20 lets the enemy's blows kill the player within the 600-frame wait.
		enemy.attackDamageMultiplier = 20f;
		Host.Run(2);
		GameScenes.Press(InputSystem.ActionPickUp);
		Camera camera = player.mainCamera;

		EntityManager.StartCombat();
		for (int frame = 0; frame < 600 && !GameManager.IsDead; frame++)
			Host.Step();
		Assert.True(GameManager.IsDead);
		Assert.True(player.IsDead());
		Assert.Equal(0f, player.health);
		Assert.Null(player.CurrentWeapon());
		Assert.False(bottle.held);
		// On death the camera is unparented and given its own Rigidbody.
		Assert.Null(camera.transform.parent);
		Assert.NotNull(camera.GetComponent<Rigidbody>());

		float enemyHealth = enemy.health;
		Vector3 position = player.transform.position;
		Press(InputSystem.ActionMoveForward, true);
		GameScenes.Press(InputSystem.ActionAttack);
		RunSeconds(0.5f);
		// After death, holding forward and attacking neither hurt the enemy nor move the player.
		Assert.Equal(enemyHealth, enemy.health);
		Assert.Equal(position.z, player.transform.position.z, 3);
		Assert.Empty(errors);
	}

	[Fact]
	public void AKickThatKnocksDownSpendsTheKickUntilItRecovers()
	{
		PTTRPlayer player = BrawlScenes.CreateLevelWithPlayer();
		WeaponBase foot = player.GetComponent<WeaponAttack>().footWeapon;
		// A knockdown chance of 1 makes every landed kick knock down, until the kick is spent.
		foot.knockdownChance = 1f;
		Enemy first = BrawlScenes.CreateEnemy(new Vector3(0f, -1f, 1.2f));
		Enemy second = BrawlScenes.CreateEnemy(new Vector3(0.4f, -1f, 1.4f));
		Host.Run(2);

		Land(InputSystem.ActionKick, foot, first);
		Assert.True(first.IsKnockedDown);
		// The knockdown drops the kick cooldown below 0.5. The next kick still hurts but no longer
		// knocks down.
		Assert.True(player.kickCooldown < 0.5f);

		float secondHealth = second.health;
		Land(InputSystem.ActionKick, foot, second);
		Assert.True(second.health < secondHealth);
		Assert.False(second.IsKnockedDown);

		RunSeconds(4f);
		// After 4 s the cooldown is full again at 1. The second enemy is placed back at its spot
		// before the kick that now knocks it down.
		Assert.Equal(1f, player.kickCooldown);
		second.Teleport(new Vector3(0.4f, -1f, 1.4f));
		Land(InputSystem.ActionKick, foot, second);
		Assert.True(second.IsKnockedDown);
		Assert.Empty(errors);
	}
}
