using System;
using UnityEngine;

// A gun: while it has ammo, the holder's attack fires a bullet from the muzzle; empty, it is swung and thrown like any
// other weapon. Other machines see the shot as a visual-only bullet.
public class WeaponGun : Weapon
{
	[Header("Gun")]
	public int ammo = 6;
	public Bullet bulletPrefab;
	public Transform muzzle;
	public float timeBetweenShots = 0.3f;
	public string shootSound = "";

	float nextShotTime;
	bool hasShootSound;

	protected override void Start()
	{
		base.Start();
		hasShootSound = SoundAvailable(shootSound);
	}

	// Fires one bullet along the direction; false when empty, not held or still between shots.
	public bool Shoot(Vector3 direction)
	{
		if (!held || ammo <= 0 || Time.time < nextShotTime)
			return false;

		ammo--;
		nextShotTime = Time.time + timeBetweenShots;
		Vector3 position = muzzle != null ? muzzle.position : transform.position;
		FireBullet(position, direction, false);

		if (hasShootSound)
			JALVIRIOSoundManager.PlayOneShot(shootSound, position, null, 1f);
		if (weaponEffect)
			weaponEffect.Attack();

		if (NetworkManager.IsMultiplayer && tnObject != null)
		{
			NetworkManager.Instance.TNObjectSendMessage(false, NetworkManager.SendTarget.Others, false, null, tnObject, PTTRNet.RFC_SyncWeaponShootVisualOnly,
				new object[] { position, direction, Time.time, (uint)0 });
		}
		return true;
	}

	[TNet.RFC(PTTRNet.RFC_SyncWeaponShootVisualOnly)]
	public void SyncShootVisualOnly(Vector3 position, Vector3 direction, float time, uint enemyHit)
	{
		FireBullet(position, direction, true);
		if (hasShootSound)
			JALVIRIOSoundManager.PlayOneShot(shootSound, position, null, 1f);
	}

	void FireBullet(Vector3 position, Vector3 direction, bool visualOnly)
	{
		if (bulletPrefab == null || direction == Vector3.zero)
			return;
		Bullet bullet = Instantiate(bulletPrefab, position, Quaternion.LookRotation(direction));
		bullet.SetParentWeapon(this);
		if (visualOnly)
			bullet.MakeVisualOnly();
	}
}
