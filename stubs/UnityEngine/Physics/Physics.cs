// Stand-in for UnityEngine's Physics queries and hit/contact types (Unity is not here): Raycast gives the nearest hit
// among the enabled colliders of active objects on the mask's layers (shapes as in Colliders.cs); there is no
// simulation, so RaycastAll, sphere casts and overlaps find nothing; gravity is kept. Collision and ContactPoint carry
// values but nothing here produces them.
using System;

namespace UnityEngine
{
	public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider { get; internal set; }
		/// <summary>
		/// This is always the collider's own transform here. Unity's gives the transform of the
		/// collider's attached Rigidbody when it has one, which may be a parent's.
		/// </summary>
		public Transform transform { get { return collider != null ? collider.transform : null; } }
	}

	public struct ContactPoint
	{
		internal Vector3 m_Point, m_Normal;
		internal Collider m_Other;
		public Vector3 point { get { return m_Point; } }
		public Vector3 normal { get { return m_Normal; } }
		public Collider otherCollider { get { return m_Other; } }
	}

	public class Collision
	{
		internal Collider m_Collider;
		internal Vector3 m_RelativeVelocity;
		internal ContactPoint[] m_Contacts = new ContactPoint[0];
		public Collider collider { get { return m_Collider; } }
		public GameObject gameObject { get { return m_Collider != null ? m_Collider.gameObject : null; } }
		public Vector3 relativeVelocity { get { return m_RelativeVelocity; } }
		public ContactPoint[] contacts { get { return m_Contacts; } }
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = ~(1 << 2);
		const float Inf = float.PositiveInfinity;

		public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

		static bool Miss(out RaycastHit hitInfo) { hitInfo = new RaycastHit(); return false; }

		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Inf, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) { RaycastHit hit; return Raycast(new Ray(origin, direction), out hit, maxDistance, layerMask, queryTriggerInteraction); }
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Inf, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) { return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask, queryTriggerInteraction); }
		public static bool Raycast(Ray ray, float maxDistance = Inf, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) { RaycastHit hit; return Raycast(ray, out hit, maxDistance, layerMask, queryTriggerInteraction); }

		// Triggers are hit unless the query ignores them (Unity's global setting hits them).
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Inf, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			hitInfo = new RaycastHit();
			foreach (Collider c in Object.FindObjectsOfType<Collider>())
			{
				RaycastHit hit;
				if (c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0 && !(c.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore) && c.Raycast(ray, out hit, maxDistance))
				{
					hitInfo = hit;
					maxDistance = hit.distance;
				}
			}
			return hitInfo.collider != null;
		}
		/// <summary>
		/// Always empty, even where Raycast with the same arguments would hit; Unity returns every
		/// collider the ray crosses.
		/// </summary>
		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Inf, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) { return new RaycastHit[0]; }
		/// <summary>
		/// Always a miss with an empty hit, unlike Unity, which sweeps a sphere along the
		/// direction.
		/// </summary>
		public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Inf, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) { return Miss(out hitInfo); }
		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = ~0, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) { return new Collider[0]; }

		// Nothing collides here, so there is nothing to ignore.
		public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true) { }
		public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true) { }
	}
}
