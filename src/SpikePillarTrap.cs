/*
 * Spike-pillar trap that adds a delay to its EnemyStickTo components on top of the base Trap
 * timing. Activation waits delaySpikeActivation seconds before enabling each one. Reset disables
 * them at once through SetDeactiveState, and again after delaySpikeDeactivation.
 */
using System.Collections;
using UnityEngine;

public class SpikePillarTrap : Trap 
{
	public float delaySpikeActivation = 3f;
	public float delaySpikeDeactivation = 3f;
	public EnemyStickTo[] enemyStickTo;

	public override void DoActivateTrap(bool force)
	{
		base.DoActivateTrap(force);
		StartCoroutine(ActivateSpikes());
	}
	
	public override void DoResetTrap()
	{
		base.DoResetTrap();
		StartCoroutine(DeactivateSpikes());
	}

	protected override void SetDeactiveState()
	{
		base.SetDeactiveState();
		
		int numEnemyStickTo = enemyStickTo.Length;
		for (int i = 0; i < numEnemyStickTo; i++)
		{
			enemyStickTo[i].Disable();
		}
	}

	IEnumerator ActivateSpikes()
	{
		// The delay is counted down with frame time, one yield per frame, so it follows
		// Time.timeScale.
		float t = delaySpikeActivation;
		while (t > 0f)
		{
			t -= Time.deltaTime;
			yield return null;
		}

		int numEnemyStickTo = enemyStickTo.Length;
		for (int i = 0; i < numEnemyStickTo; i++)
		{
			enemyStickTo[i].Enable();
		}
	}

	IEnumerator DeactivateSpikes()
	{
		float t = delaySpikeDeactivation;
		while (t > 0f)
		{
			t -= Time.deltaTime;
			yield return null;
		}
		
		int numEnemyStickTo = enemyStickTo.Length;
		for (int i = 0; i < numEnemyStickTo; i++)
		{
			enemyStickTo[i].Disable();
		}
	}
}
