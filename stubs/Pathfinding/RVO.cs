// Stand-in for A* Pathfinding 3.x local avoidance (Pathfinding.RVO): plain. The simulator keeps its agents and their
// settings, and obstacles keep their vertices; nothing is simulated, so no agent is ever steered.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding.RVO
{
	public interface IAgent
	{
		Vector3 Position { get; }
		Vector3 DesiredVelocity { get; set; }
		float Radius { get; set; }
		float Height { get; set; }
		float MaxSpeed { get; set; }
		float NeighbourDist { get; set; }
		float AgentTimeHorizon { get; set; }
		float ObstacleTimeHorizon { get; set; }
		int MaxNeighbours { get; set; }
		bool Locked { get; set; }
		bool DebugDraw { get; set; }

		void Teleport(Vector3 pos);
	}

	public class Simulator
	{
		sealed class Agent : IAgent
		{
			public Vector3 Position { get; private set; }
			public Vector3 DesiredVelocity { get; set; }
			public float Radius { get; set; }
			public float Height { get; set; }
			public float MaxSpeed { get; set; }
			public float NeighbourDist { get; set; }
			public float AgentTimeHorizon { get; set; }
			public float ObstacleTimeHorizon { get; set; }
			public int MaxNeighbours { get; set; }
			public bool Locked { get; set; }
			public bool DebugDraw { get; set; }

			public void Teleport(Vector3 pos)
			{
				Position = pos;
			}
		}

		readonly List<IAgent> mAgents = new List<IAgent>();

		public IAgent AddAgent(Vector3 position)
		{
			Agent agent = new Agent();
			// Only Teleport moves an agent in this stub, while A*'s simulator moves its agents on
			// each step.
			agent.Teleport(position);
			mAgents.Add(agent);
			return agent;
		}

		public void RemoveAgent(IAgent agent)
		{
			mAgents.Remove(agent);
		}
	}

	public class RVOSimulator : MonoBehaviour
	{
		Simulator mSimulator;

		public Simulator GetSimulator()
		{
			if (mSimulator == null) mSimulator = new Simulator();
			return mSimulator;
		}
	}

	// Base of the game's RVOSquareObstacleDirectional: builds its obstacles on Start, as A* does.
	public abstract class RVOObstacle : MonoBehaviour
	{
		readonly List<Vector3[]> mObstacles = new List<Vector3[]>();

		protected abstract bool StaticObstacle { get; }
		protected abstract bool ExecuteInEditor { get; }
		protected abstract bool LocalCoordinates { get; }
		protected abstract float Height { get; }

		protected abstract bool AreGizmosDirty();
		protected abstract void CreateObstacles();

		public virtual void Start()
		{
			mObstacles.Clear();
			CreateObstacles();
		}

		protected void AddObstacle(Vector3[] vertices, float height)
		{
			// Height is ignored and no simulator obstacle is made in this stub, unlike A*.
			mObstacles.Add((Vector3[])vertices.Clone());
		}
	}
}

namespace Pathfinding.RVO.Sampled
{
	internal static class SampledPlaceholder
	{
	}
}
