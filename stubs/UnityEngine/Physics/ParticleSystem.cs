// Stand-in for UnityEngine's ParticleSystem (Unity is not here): keeps its settings (start colour, emission on/off);
// no particles are simulated or drawn, so there are never any particle collisions.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		public Color startColor = Color.white;
		[SerializeField] bool emissionEnabled = true;

		// Like Unity's modules, the struct writes through to its particle system.
		public struct EmissionModule
		{
			readonly ParticleSystem system;
			internal EmissionModule(ParticleSystem system) { this.system = system; }
			public bool enabled { get { return system.emissionEnabled; } set { system.emissionEnabled = value; } }
		}

		public EmissionModule emission { get { return new EmissionModule(this); } }

		public void Play() { }
	}

	public class ParticleSystemRenderer : Renderer
	{
		public bool motionVectors = true;
	}

	public struct ParticleCollisionEvent
	{
		public Vector3 intersection { get; internal set; }
		public Vector3 normal { get; internal set; }
		public Vector3 velocity { get; internal set; }
		public Component colliderComponent { get; internal set; }
	}

	public static class ParticlePhysicsExtensions
	{
		public static int GetCollisionEvents(this ParticleSystem ps, GameObject go, List<ParticleCollisionEvent> collisionEvents)
		{
			collisionEvents.Clear();
			return 0;
		}
	}
}
