// Stand-in for UnityEngine's built-in navigation components (Unity is not here): they keep their settings; there is no
// navigation mesh (the game's pathfinding is A*, which reads these settings when it copies them).
using System;

namespace UnityEngine
{
	public class NavMeshObstacle : Behaviour
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;
	}

	public class NavMeshAgent : Behaviour
	{
		public float speed = 3.5f;
		public Vector3 destination;
		public Vector3 nextPosition;
		public bool updatePosition = true;
		public bool updateRotation = true;

		// No navigation mesh: the agent is placed where it is told.
		public bool Warp(Vector3 newPosition)
		{
			transform.position = newPosition;
			nextPosition = newPosition;
			return true;
		}
	}

	public class OffMeshLink : Behaviour
	{
		public Transform startTransform;
		public Transform endTransform;
		public bool biDirectional = true;
	}
}
