/*
 * ScriptableObject asset that stores one Arena.Challenge value in the project.
 */
using UnityEngine;

using Type = Arena.ChallengeEnemy.Type;

public class ArenaChallenge : ScriptableObject
{
	public Arena.Challenge challenge;
}
