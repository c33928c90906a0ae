/*
 * Tracks every SphereCollider in the scene with a CullingGroup against the main camera. It logs
 * visibility changes and draws a line to each visible sphere, coloured by its distance band.
 * Sphere positions are copied from the colliders in each Update, after that frame's results have
 * been read.
 */
using UnityEngine;

public class TestCullingGooups : MonoBehaviour {

	public Camera mainCamera;
	private SphereCollider[] sphereColliders;
	private CullingGroup cullingGroup;

	private BoundingSphere[] spheres;

	private Color[] colours = {
		Color.red,
		Color.green,
		Color.blue,
		Color.yellow
	};

	void Start() {

		if(mainCamera == null) {
			mainCamera = Camera.main;
		}

		sphereColliders = FindObjectsOfType<SphereCollider>();

		cullingGroup = new CullingGroup();
		// The group reads this array directly; it holds 128 entries and only the first numSpheres
		// are counted.
		spheres = new BoundingSphere[128];

		int numSpheres = sphereColliders.Length;

		for(int i = 0; i < numSpheres; i++) {
			spheres[i] = new BoundingSphere(sphereColliders[i].transform.position, sphereColliders[i].radius);
		}

		// Three distances give band indices 0 to 3, matching the four entries of colours.
		cullingGroup.SetBoundingDistances(new float[] { 10, 20, 30 });
		cullingGroup.SetBoundingSpheres(spheres);
		cullingGroup.SetBoundingSphereCount(numSpheres);
		cullingGroup.SetDistanceReferencePoint(mainCamera.transform);
		cullingGroup.targetCamera = mainCamera;
		cullingGroup.onStateChanged = StateChanged;
	}

	void OnDisable() {
		if(cullingGroup != null) {
			cullingGroup.Dispose();
		}
	}

	void Update() {

		int numSpheres = sphereColliders.Length;

		for(int i = 0; i < numSpheres; i++) {
			int closestDist = cullingGroup.GetDistance(i);
			bool oneVisible = cullingGroup.IsVisible(i);

			if(oneVisible) {
				Debug.DrawLine(mainCamera.transform.position, spheres[i].position, colours[closestDist], 0.001f);
			}

			// Writes into the shared array, so the next culling pass uses the collider's current
			// position and radius.
			spheres[i].position = sphereColliders[i].transform.position;
			spheres[i].radius = sphereColliders[i].radius;
		}
	}

	private void StateChanged(CullingGroupEvent sphere) {
		if(sphere.hasBecomeInvisible) {
			Debug.Log(sphere.index + " now invisible");
		} else if(sphere.hasBecomeVisible) {
			Debug.Log(sphere.index + " now visible");
		} else {
			Debug.Log(sphere.index + " something else");
		}
	}

}
