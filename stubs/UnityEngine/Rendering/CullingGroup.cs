// Stand-in for UnityEngine's CullingGroup, BoundingSphere and CullingGroupEvent (Unity is not here): the group keeps its
// spheres, distance bands, reference point, camera and callback, but no culling runs, so the callback never fires and
// every sphere reads as not visible in the nearest band.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct BoundingSphere
	{
		public Vector3 position;
		public float radius;

		public BoundingSphere(Vector3 pos, float rad)
		{
			position = pos;
			radius = rad;
		}
	}

	public struct CullingGroupEvent
	{
		int m_Index;
		bool m_IsVisible;
		bool m_WasVisible;
		int m_Distance;

		public int index { get { return m_Index; } }
		public bool isVisible { get { return m_IsVisible; } }
		public bool hasBecomeVisible { get { return m_IsVisible && !m_WasVisible; } }
		public bool hasBecomeInvisible { get { return !m_IsVisible && m_WasVisible; } }
		public int currentDistance { get { return m_Distance; } }
	}

	public class CullingGroup : IDisposable
	{
		public delegate void StateChanged(CullingGroupEvent sphere);

		BoundingSphere[] m_Spheres;
		int m_Count;
		float[] m_Distances;
		Transform m_Reference;

		public Camera targetCamera;
		public StateChanged onStateChanged;

		public void SetBoundingSpheres(BoundingSphere[] array) { m_Spheres = array; }
		public void SetBoundingSphereCount(int count) { m_Count = count; }
		public void SetBoundingDistances(float[] distances) { m_Distances = distances; }
		public void SetDistanceReferencePoint(Transform point) { m_Reference = point; }

		public bool IsVisible(int index) { return false; }
		public int GetDistance(int index) { return 0; }

		public void Dispose()
		{
			m_Spheres = null;
			onStateChanged = null;
			targetCamera = null;
		}
	}
}
