// Stand-in for UnityEngine's colliders and CharacterController (Unity is not here): they keep their values and report
// their world bounds. A ray meets a BoxCollider's box and a MeshCollider's triangles (front faces, as in Unity) through
// their transforms; other shapes are not hit. A CharacterController moves its transform by the motion it is given (no
// ground, no walls).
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

		// The nearest point where the ray meets this collider's shape within maxDistance.
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			float distance;
			Vector3 normal;
			if (!Cast(ray, maxDistance, out distance, out normal))
			{
				return false;
			}
			hitInfo.point = ray.origin + ray.direction * distance;
			hitInfo.normal = normal;
			hitInfo.distance = distance;
			hitInfo.collider = this;
			return true;
		}

		protected virtual bool Cast(Ray ray, float maxDistance, out float distance, out Vector3 normal)
		{
			distance = 0f;
			normal = Vector3.zero;
			return false;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;
		protected override bool LocalBounds(out Bounds local) { local = new Bounds(center, size); return true; }

		// Slabs in the box's own space (the ray's parameter stays the world distance); a ray starting inside misses.
		protected override bool Cast(Ray ray, float maxDistance, out float distance, out Vector3 normal)
		{
			Vector3 o = transform.InverseTransformPoint(ray.origin);
			Vector3 d = transform.InverseTransformPoint(ray.origin + ray.direction) - o;
			o -= center;
			distance = 0f;
			normal = Vector3.zero;
			float far = maxDistance;
			int axis = -1;
			for (int i = 0; i < 3; i++)
			{
				float half = Mathf.Abs(size[i]) * 0.5f;
				if (d[i] == 0f)
				{
					if (Mathf.Abs(o[i]) > half)
					{
						return false;
					}
					continue;
				}
				float t1 = (-half - o[i]) / d[i], t2 = (half - o[i]) / d[i];
				if (Mathf.Min(t1, t2) > distance)
				{
					distance = Mathf.Min(t1, t2);
					axis = i;
				}
				far = Mathf.Min(far, Mathf.Max(t1, t2));
			}
			if (axis < 0 || distance > far)
			{
				return false;
			}
			float side = d[axis] > 0f ? -1f : 1f;
			normal = transform.TransformDirection(new Vector3(axis == 0 ? side : 0f, axis == 1 ? side : 0f, axis == 2 ? side : 0f));
			return true;
		}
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

		// The nearest triangle met from its front (Moller-Trumbore, in world space).
		protected override bool Cast(Ray ray, float maxDistance, out float distance, out Vector3 normal)
		{
			distance = maxDistance;
			normal = Vector3.zero;
			if (sharedMesh == null)
			{
				return false;
			}
			Vector3[] v = sharedMesh.vertices;
			for (int i = 0; i < v.Length; i++)
			{
				v[i] = transform.TransformPoint(v[i]);
			}
			int[] t = sharedMesh.triangles;
			const float Edge = 1e-5f;
			for (int i = 0; i + 2 < t.Length; i += 3)
			{
				Vector3 a = v[t[i]], e1 = v[t[i + 1]] - a, e2 = v[t[i + 2]] - a;
				Vector3 p = Vector3.Cross(ray.direction, e2);
				float det = Vector3.Dot(e1, p);
				if (det <= 0f)
				{
					continue; // seen from behind, or no area
				}
				Vector3 s = ray.origin - a, q = Vector3.Cross(s, e1);
				float u = Vector3.Dot(s, p) / det, w = Vector3.Dot(ray.direction, q) / det, at = Vector3.Dot(e2, q) / det;
				if (u >= -Edge && w >= -Edge && u + w <= 1f + Edge && at >= 0f && at <= distance)
				{
					distance = at;
					normal = Vector3.Cross(e1, e2).normalized;
				}
			}
			return normal != Vector3.zero;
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
