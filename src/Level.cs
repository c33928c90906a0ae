using UnityEngine;

// The settings of the level in the scene it is placed in.
public class Level : MonoBehaviour
{
	const float DefaultCameraNearClip = 0.05f;
	const float DefaultCameraFarClip = 300f;

	public static Level Instance;

	public static float CameraNearClip = DefaultCameraNearClip;
	public static float CameraFarClip = DefaultCameraFarClip;

	[SerializeField] float cameraNearClip = DefaultCameraNearClip;
	[SerializeField] float cameraFarClip = DefaultCameraFarClip;

	// Chance that an enemy starting to fight picks a random person first instead of a player.
	[Range(0f, 1f)]
	public float enemiesPickRandomTargetsFirstChange = 0.5f;

	// Where enemies that fell out of the level are put back.
	public Transform enemyResetPoint;

	void Awake()
	{
		Instance = this;
		CameraNearClip = cameraNearClip;
		CameraFarClip = cameraFarClip;

		if (enemyResetPoint == null)
		{
			enemyResetPoint = new GameObject("EnemyResetPoint").transform;
			enemyResetPoint.SetParent(transform, false);
		}
	}

	void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
			CameraNearClip = DefaultCameraNearClip;
			CameraFarClip = DefaultCameraFarClip;
		}
	}
}
