/*
 * In edit and play mode, logs each frame whether testCollider's world bounds touch a square
 * 90-degree frustum at this transform, from 0.01 to 100 units.
 */
using UnityEngine;

[ExecuteInEditMode]
public class TestFrustum : MonoBehaviour {

	public Collider testCollider;

	void Update () {
		if(testCollider) {
			Bounds cullingBounds = testCollider.bounds;

			// View space looks down -Z, so the extra 180-degree turn about Y makes the frustum
			// face this transform's forward axis.
			Matrix4x4 cubeMapVPMat = Matrix4x4.TRS(transform.position, transform.rotation * Quaternion.Euler(0, 180, 0), Vector3.one).inverse;
			Matrix4x4 pMat = Matrix4x4.Perspective(90, 1, 0.01f, 100);
			Plane[] frustumPlanes = GeometryUtility.CalculateFrustumPlanes(pMat * cubeMapVPMat);

			if(GeometryUtility.TestPlanesAABB(frustumPlanes, cullingBounds)) {
				Debug.Log("Inside");
			} else {
				Debug.Log("Outside");
			}
		}
	}
}
