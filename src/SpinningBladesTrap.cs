/*
 * Spinning-blades trap that toggles its weapon objects on top of the base Trap behaviour.
 * Activation turns them on after delayWeaponActivation seconds. Reset turns them off through
 * SetDeactiveState, and again through DeactivateWeapons.
 */
using System.Collections;
using UnityEngine;

public class SpinningBladesTrap : Trap 
{
	public float delayWeaponActivation = 3f;
	/// <summary>
	/// At 0 the countdown loop is skipped, so the weapons are switched off in the same frame the
	/// coroutine starts.
	/// </summary>
	public float delayWeaponDeactivation = 0f;
	public GameObject[] voxelWeaponObjects;

	public override void DoActivateTrap(bool force)
	{
		base.DoActivateTrap(force);
		StartCoroutine(ActivateWeapons());
	}
	
	public override void DoResetTrap()
	{
		base.DoResetTrap();
		StartCoroutine(DeactivateWeapons());
	}

	protected override void SetDeactiveState()
	{
		base.SetDeactiveState();
		
		int numObjects = voxelWeaponObjects.Length;
		for (int i = 0; i < numObjects; i++)
		{
			voxelWeaponObjects[i].SetActive(false);
		}
	}

	IEnumerator ActivateWeapons()
	{
		// Counted down with frame time, one yield per frame, so it follows Time.timeScale.
		float t = delayWeaponActivation;
		while (t > 0f)
		{
			t -= Time.deltaTime;
			yield return null;
		}
		
		int numEnemyStickTo = voxelWeaponObjects.Length;
		for (int i = 0; i < numEnemyStickTo; i++)
		{
			voxelWeaponObjects[i].SetActive(true);
		}
	}

	IEnumerator DeactivateWeapons()
	{
		float t = delayWeaponDeactivation;
		while (t > 0f)
		{
			t -= Time.deltaTime;
			yield return null;
		}
		
		int numEnemyStickTo = voxelWeaponObjects.Length;
		for (int i = 0; i < numEnemyStickTo; i++)
		{
			voxelWeaponObjects[i].SetActive(false);
		}
	}
}
