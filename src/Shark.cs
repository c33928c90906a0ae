/*
 * Swims a shark around a rectangle centred on its start position. Start sizes the area from
 * swimAreaWidth and swimAreaDepth through this transform, then picks a random target at the start
 * height. Each frame the shark turns toward the target at up to 70 degrees per second and moves
 * forward, faster when facing it. A new target is picked within 0.5 of arrival or when the timer
 * runs out: 3 seconds for the first, then 8.
 */
using UnityEngine;

public class Shark : MonoBehaviour
{
	private const float RotationDegreesPerSecond = 70f;

	public float swimAreaWidth = 5f;
	public float swimAreaDepth = 5f;

	private float speed = 0.4f;
	private float speedMin = 0.4f;
	private float speedMax = 5f;
	private float newTargetTime = 3f;
	private Vector3 targetPosition = new Vector3();
	private Vector3 bottomLeft = new Vector3();
	private Vector3 topRight = new Vector3();
	float heightT;
	private Vector3 position = new Vector3();

	void Start()
	{
		position = transform.position;

		Vector3 halfSize = transform.TransformVector(new Vector3(swimAreaWidth,1f,swimAreaDepth))*0.5f;
		bottomLeft = transform.position - halfSize;
		topRight = transform.position + halfSize;

		Vector3 pos = transform.position;
		// Flattens both corners to the start height, so targets and movement stay level.
		topRight.y = bottomLeft.y = pos.y;

		targetPosition.Set(UnityEngine.Random.Range(bottomLeft.x,topRight.x),bottomLeft.y,UnityEngine.Random.Range(bottomLeft.z,topRight.z));
	}

	void Update()
	{
		heightT += Time.deltaTime;
		float yOffset = Mathf.Sin(heightT)*0.5f;

		// Height is rebuilt from the base each frame, so the sine bob of up to 0.5 does not build
		// up.
		position.y = bottomLeft.y;

		Vector3 direction = targetPosition - position;

		float distance = direction.magnitude;
		direction /= distance;

		float dot = Vector3.Dot(transform.forward,direction);

		transform.rotation = Quaternion.RotateTowards(transform.rotation,Quaternion.LookRotation(direction),RotationDegreesPerSecond*Time.deltaTime);

		// speed moves toward the facing dot product by deltaTime per second, and Lerp clamps it
		// into 0.4 to 5. For example, facing the target drives it toward 1, giving 5 units/s,
		// while facing away gives 0.4.
		if (speed < dot)
		{
			speed += Time.deltaTime;
		}
		if (speed > dot)
		{
			speed -= Time.deltaTime;
		}
		float moveSpeed = Mathf.Lerp(speedMin,speedMax,speed);

		position += transform.forward * moveSpeed * Time.deltaTime;

		position.y += yOffset;

		newTargetTime -= Time.deltaTime;
		if (distance < 0.5f || newTargetTime < 0f)
		{
			newTargetTime = 8f;
			targetPosition.Set(UnityEngine.Random.Range(bottomLeft.x,topRight.x),bottomLeft.y,UnityEngine.Random.Range(bottomLeft.z,topRight.z));
		}
		
		transform.position = position;
	}

	void OnDrawGizmosSelected()
	{
		Gizmos.color = new Color(1f,0f,0f,0.2f);
		Gizmos.DrawCube(transform.position,transform.TransformVector(new Vector3(swimAreaWidth,1f,swimAreaDepth)));
	}
}
