// Stand-in for the UU.Geometry helper: fills a given array with the camera's six frustum planes (computed from its
// projection and view matrices), reusing the array when it is large enough.
using UnityEngine;

namespace UU
{
	public static class Geometry
	{
		public static void GetCameraFrustumPlanes(Camera cam, ref Plane[] planes)
		{
			Plane[] computed = GeometryUtility.CalculateFrustumPlanes(cam.projectionMatrix * cam.worldToCameraMatrix);
			if (planes == null || planes.Length < computed.Length)
			{
				planes = new Plane[computed.Length];
			}
			for (int i = 0; i < computed.Length; i++)
			{
				planes[i] = computed[i];
			}
		}
	}
}
