// Stand-in for UnityEngine's Rect, Bounds, Plane, Ray, GeometryUtility and Space (Unity is not here):
// real geometry values and tests (box overlap, plane sides and distances, ray/plane hits, frustum planes and culling).
using System;
using System.Globalization;

namespace UnityEngine
{
	public enum Space
	{
		World = 0,
		Self = 1
	}

	public struct Rect : IEquatable<Rect>
	{
		float m_XMin, m_YMin, m_Width, m_Height;

		public Rect(float x, float y, float width, float height) { m_XMin = x; m_YMin = y; m_Width = width; m_Height = height; }

		public float x { get { return m_XMin; } set { m_XMin = value; } }
		public float y { get { return m_YMin; } set { m_YMin = value; } }
		/// <summary>
		/// width and height are read-only in this stub, unlike Unity's Rect, where both can be
		/// assigned; here they change only through the constructor, xMin, yMin, xMax or yMax.
		/// </summary>
		public float width { get { return m_Width; } }
		public float height { get { return m_Height; } }

		public Vector2 size { get { return new Vector2(m_Width, m_Height); } }

		// Setting one edge keeps the opposite edge where it is.
		public float xMin
		{
			get { return m_XMin; }
			set { float oldMax = xMax; m_XMin = value; m_Width = oldMax - m_XMin; }
		}

		public float yMin
		{
			get { return m_YMin; }
			set { float oldMax = yMax; m_YMin = value; m_Height = oldMax - m_YMin; }
		}

		public float xMax
		{
			get { return m_XMin + m_Width; }
			set { m_Width = value - m_XMin; }
		}

		public float yMax
		{
			get { return m_YMin + m_Height; }
			set { m_Height = value - m_YMin; }
		}

		public bool Contains(Vector2 point) { return point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax; }

		public bool Equals(Rect o) { return m_XMin.Equals(o.m_XMin) && m_YMin.Equals(o.m_YMin) && m_Width.Equals(o.m_Width) && m_Height.Equals(o.m_Height); }
		public override bool Equals(object other) { return other is Rect r && Equals(r); }
		public override int GetHashCode() { return new Vector4(m_XMin, m_YMin, m_Width, m_Height).GetHashCode(); }

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", m_XMin, m_YMin, m_Width, m_Height);
		}
	}

	// Axis-aligned box kept as center and half size.
	public struct Bounds : IEquatable<Bounds>
	{
		Vector3 m_Center, m_Extents;

		public Bounds(Vector3 center, Vector3 size) { m_Center = center; m_Extents = size * 0.5f; }

		public Vector3 center { get { return m_Center; } set { m_Center = value; } }
		/// <summary>
		/// extents, size, min and max have no setters in this stub, unlike Unity's Bounds, where
		/// all four can be assigned; here the box changes only through the constructor, center,
		/// Encapsulate and Expand.
		/// </summary>
		public Vector3 extents { get { return m_Extents; } }
		public Vector3 size { get { return m_Extents * 2f; } }
		public Vector3 min { get { return m_Center - m_Extents; } }
		public Vector3 max { get { return m_Center + m_Extents; } }

		void SetMinMax(Vector3 min, Vector3 max)
		{
			m_Extents = (max - min) * 0.5f;
			m_Center = min + m_Extents;
		}

		public void Encapsulate(Vector3 point)
		{
			Vector3 lo = min, hi = max;
			SetMinMax(new Vector3(Math.Min(lo.x, point.x), Math.Min(lo.y, point.y), Math.Min(lo.z, point.z)),
				new Vector3(Math.Max(hi.x, point.x), Math.Max(hi.y, point.y), Math.Max(hi.z, point.z)));
		}

		public void Encapsulate(Bounds bounds)
		{
			Encapsulate(bounds.min);
			Encapsulate(bounds.max);
		}

		public void Expand(float amount) { m_Extents += new Vector3(amount, amount, amount) * 0.5f; }

		public bool Contains(Vector3 p)
		{
			Vector3 lo = min, hi = max;
			return p.x >= lo.x && p.x <= hi.x && p.y >= lo.y && p.y <= hi.y && p.z >= lo.z && p.z <= hi.z;
		}

		public bool Intersects(Bounds b)
		{
			Vector3 lo = min, hi = max, blo = b.min, bhi = b.max;
			return lo.x <= bhi.x && hi.x >= blo.x && lo.y <= bhi.y && hi.y >= blo.y && lo.z <= bhi.z && hi.z >= blo.z;
		}

		public bool Equals(Bounds o) { return m_Center.Equals(o.m_Center) && m_Extents.Equals(o.m_Extents); }
		public override bool Equals(object other) { return other is Bounds b && Equals(b); }
		public override int GetHashCode() { return m_Center.GetHashCode() ^ (m_Extents.GetHashCode() << 2); }
		public override string ToString() { return "Center: " + m_Center + ", Extents: " + m_Extents; }
	}

	public struct Ray
	{
		Vector3 m_Origin, m_Direction;

		public Ray(Vector3 origin, Vector3 direction) { m_Origin = origin; m_Direction = direction.normalized; }

		/// <summary>
		/// origin and direction are read-only here, unlike Unity's Ray, where both can be set; a
		/// new Ray must be built instead.
		/// </summary>
		public Vector3 origin { get { return m_Origin; } }
		public Vector3 direction { get { return m_Direction; } }

		public override string ToString() { return "Origin: " + m_Origin + ", Dir: " + m_Direction; }
	}

	// The points p with Dot(normal, p) + distance == 0; the normal's side is the positive one.
	public struct Plane
	{
		Vector3 m_Normal;
		float m_Distance;

		public Plane(Vector3 inNormal, Vector3 inPoint)
		{
			m_Normal = inNormal.normalized;
			m_Distance = -Vector3.Dot(m_Normal, inPoint);
		}

		public Plane(Vector3 inNormal, float d)
		{
			m_Normal = inNormal.normalized;
			m_Distance = d;
		}

		/// <summary>
		/// normal and distance are read-only here, unlike Unity's Plane, where both can be
		/// assigned; use a constructor or SetNormalAndPosition instead.
		/// </summary>
		public Vector3 normal { get { return m_Normal; } }
		public float distance { get { return m_Distance; } }

		public void SetNormalAndPosition(Vector3 inNormal, Vector3 inPoint)
		{
			m_Normal = inNormal.normalized;
			m_Distance = -Vector3.Dot(m_Normal, inPoint);
		}

		public float GetDistanceToPoint(Vector3 point) { return Vector3.Dot(m_Normal, point) + m_Distance; }
		public bool GetSide(Vector3 point) { return Vector3.Dot(m_Normal, point) + m_Distance > 0f; }

		// Distance along the ray to the plane; false when parallel or the hit is behind the origin.
		public bool Raycast(Ray ray, out float enter)
		{
			float along = Vector3.Dot(ray.direction, m_Normal);
			float towards = -Vector3.Dot(ray.origin, m_Normal) - m_Distance;
			if (Mathf.Approximately(along, 0f))
			{
				enter = 0f;
				return false;
			}
			enter = towards / along;
			return enter > 0f;
		}

		public override string ToString() { return "(normal:" + m_Normal + ", distance:" + m_Distance.ToString("F1", CultureInfo.InvariantCulture) + ")"; }
	}

	public static class GeometryUtility
	{
		// The six planes (left, right, bottom, top, near, far) of a projection * view matrix, normals pointing inwards.
		public static Plane[] CalculateFrustumPlanes(Matrix4x4 worldToProjectionMatrix)
		{
			Matrix4x4 m = worldToProjectionMatrix;
			Plane[] planes = new Plane[6];
			for (int i = 0; i < 6; i++)
			{
				int row = i / 2;
				float sign = i % 2 == 0 ? 1f : -1f;
				Vector3 n = new Vector3(m[3, 0] + sign * m[row, 0], m[3, 1] + sign * m[row, 1], m[3, 2] + sign * m[row, 2]);
				float d = m[3, 3] + sign * m[row, 3];
				float len = n.magnitude;
				planes[i] = new Plane(n / len, d / len);
			}
			return planes;
		}

		// False when the box lies wholly on the negative side of any plane.
		public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
		{
			Vector3 c = bounds.center, e = bounds.extents;
			for (int i = 0; i < planes.Length; i++)
			{
				Vector3 n = planes[i].normal;
				float reach = Math.Abs(n.x) * e.x + Math.Abs(n.y) * e.y + Math.Abs(n.z) * e.z;
				if (Vector3.Dot(n, c) + planes[i].distance + reach < 0f)
					return false;
			}
			return true;
		}
	}
}
