/*
 * Keeps the menu camera's horizontal field of view near desiredHFOV whatever the aspect ratio,
 * recomputing the vertical FOV whenever the screen size changes. Start also builds a closed path
 * of 2D points lying within 0.02 units of the starting position.
 */
using UnityEngine;

public class MainMenuCamera : MonoBehaviour {
	const int NumRandomCameraPositions = 20;
	const int NumRandomCameraPositionsPlusOne = NumRandomCameraPositions + 1;

	const int NumCameraCurvePointsPerPosition = 5;

	/// <summary>
	/// 21 × 5 = 105 points: 100 from the curve and 5 that lead back to its start.
	/// </summary>
	const int NumFinalCameraPositionPoints = NumRandomCameraPositionsPlusOne * NumCameraCurvePointsPerPosition;

	const float RandomCameraMoveAmount = 0.02f;

	public Camera mainMenuCamera;

	public float desiredHFOV = 22.73241f;
	public float minVFOV = 12.9f;

	int previousScreenWidth;
	int previousScreenHeight;

	Vector3 defaultPosition;

	Vector2[] randomCameraPositions;

	void Start() {
		defaultPosition = mainMenuCamera.transform.position;

		var points = new Vector2[NumRandomCameraPositions];

		for(int i = 0; i < NumRandomCameraPositions; ++i) {
			Vector2 halfInsideCircle = Random.insideUnitCircle * RandomCameraMoveAmount;

			points[i] = new Vector2(defaultPosition.x + halfInsideCircle.x, defaultPosition.y + halfInsideCircle.y);
		}

		randomCameraPositions = CalroTra.BezierCurve.Bezier2D(points, NumRandomCameraPositions * NumCameraCurvePointsPerPosition);

		var startPos = randomCameraPositions[0];
		var finalPos = randomCameraPositions[NumRandomCameraPositions * NumCameraCurvePointsPerPosition - 1];

		System.Array.Resize(ref randomCameraPositions, NumFinalCameraPositionPoints);

		for(int i = NumRandomCameraPositions * NumCameraCurvePointsPerPosition; i < NumFinalCameraPositionPoints; ++i) {
			// The last five points lerp from the curve's end toward its start at 0, 0.2, 0.4, 0.6
			// and 0.8, so the sequence wraps without a jump.
			randomCameraPositions[i] = Vector2.Lerp(finalPos, startPos, (i - NumRandomCameraPositions * NumCameraCurvePointsPerPosition) / 5f);
		}
	}

	void LateUpdate() {
		if(previousScreenWidth != Screen.width || previousScreenHeight != Screen.height) {
			previousScreenWidth = Screen.width;
			previousScreenHeight = Screen.height;

			// Unity's fieldOfView is vertical; at 16:9 with 22.73° horizontal,
			// 2·atan(9/16·tan(11.37°)) ≈ 12.9°, so minVFOV takes effect only on wider screens,
			// where it widens the horizontal view.
			mainMenuCamera.fieldOfView = Mathf.Max(minVFOV, CalculateVerticalFOV(desiredHFOV, previousScreenWidth, previousScreenHeight));
		}
	}
	
	static float CalculateHorizontalFOV(float verticalFOV, float width, float height) {
		float hFOVRad = 2f * Mathf.Atan((float)width / height * Mathf.Tan(verticalFOV * Mathf.Deg2Rad / 2f));

		return hFOVRad * Mathf.Rad2Deg;
	}
	
	static float CalculateVerticalFOV(float horizontalFOV, float width, float height) {
		float vFOVRad = 2f * Mathf.Atan((float)height / width * Mathf.Tan(horizontalFOV * Mathf.Deg2Rad / 2f));

		return vFOVRad * Mathf.Rad2Deg;
	}
}
