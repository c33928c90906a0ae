/*
 * Contract for an object other code can target: alive, active, down and fighting checks, network
 * and player identity, faction, transform, its own target, positions and squared attack distances.
 */
using UnityEngine;

public interface IEnemyTarget
{
	bool IsDead();

	bool IsActive();

	bool IsDown();

	bool InCombat();

	bool IsFightingPlayer();

	bool IsFightingAPlayer();

	uint GetNetworkID();

	ulong GetPlayerID();

	bool IsAPlayer();

	int GetFaction();

	Transform GetTransform();

	IEnemyTarget GetTarget();

	Vector3 GetTargetPosition();

	Vector3 GetTargetLookAtPosition();

	float GetTargetAttackDistance();

	float GetTargetAttackDistanceSqr();

	float DistanceToPointSqr(Vector3 point);

	Enemy GetEnemy();
}
