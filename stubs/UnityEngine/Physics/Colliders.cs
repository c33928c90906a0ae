// Stand-in for UnityEngine's colliders and CharacterController (Unity is not here): they keep their values and report
// their world bounds; there is no collision world, so ray tests against them find nothing. A CharacterController moves
// its transform by the motion it is given (no ground, no walls).
using System;

namespace UnityEngine
{
	[Flags]
	public enum CollisionFlags { None = 0, Sides = 1, CollidedSides = 1, Above = 2, CollidedAbove = 2, Below = 4, CollidedBelow = 4 }

	public class PhysicMaterial : Object
	{
		public float dynamicFriction = 0.6f;
	}

	public class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;
		PhysicMaterial m_Material;

		// Never null, as in Unity: a collider without a material has the default one.
		public PhysicMaterial material
		{
			get { return m_Material ?? (m_Material = new PhysicMaterial()); }
			set { m_Material = value; }
		}

		public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }

		public Bounds bounds { get { return LocalBounds(out Bounds local) ? ToWorld(local) : new Bounds(transform.position, Vector3.zero); } }

		protected virtual bool LocalBounds(out Bounds local) { local = new Bounds(Vector3.zero, Vector3.zero); return true; }

		// World-space box around a local box (its eight corners through the transform).
		Bounds ToWorld(Bounds local)
		{
			Vector3 min = local.min, max = local.max;
			Bounds world = new Bounds(transform.TransformPoint(min), Vector3.zero);
			for (int i = 1; i < 8; i++)
			{
				Vector3 c = new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z);
				world.Encapsulate(transform.TransformPoint(c));
			}
			return world;
		}

		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { hitInfo = new RaycastHit(); return false; }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;
		protected override bool LocalBounds(out Bounds local) { local = new Bounds(center, size); return true; }
	}

	public class SphereCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;
		protected override bool LocalBounds(out Bounds local) { local = new Bounds(center, Vector3.one * (radius * 2f)); return true; }
	}

	public class MeshCollider : Collider
	{
		public Mesh sharedMesh;
		public bool convex;
		protected override bool LocalBounds(out Bounds local)
		{
			local = sharedMesh != null ? sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.zero);
			return sharedMesh != null;
		}
	}

	public class CharacterController : Collider
	{
		public float height = 2f;
		public float radius = 0.5f;
		public Vector3 center;
		public float slopeLimit = 45f;
		public Vector3 velocity { get; private set; }
		// Nothing to stand on here: the controller is never grounded.
		public bool isGrounded { get { return false; } }

		public CollisionFlags Move(Vector3 motion)
		{
			transform.position += motion;
			float dt = Time.deltaTime;
			velocity = dt > 0f ? motion / dt : Vector3.zero;
			return CollisionFlags.None;
		}

		protected override bool LocalBounds(out Bounds local)
		{
			local = new Bounds(center, new Vector3(radius * 2f, Mathf.Max(height, radius * 2f), radius * 2f));
			return true;
		}
	}

	public class ControllerColliderHit
	{
		public Collider collider { get; internal set; }
		public Vector3 point { get; internal set; }
		public Vector3 normal { get; internal set; }
		public Vector3 moveDirection { get; internal set; }
		public float moveLength { get; internal set; }
	}
}
