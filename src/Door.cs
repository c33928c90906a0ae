/*
 * After the level's first second, pins the door to its starting position in both physics and
 * render updates. Each late update also rebuilds an upright rotation from its flattened facing, so
 * the door can swing but not tilt.
 */
using UnityEngine;

public class Door : MonoBehaviour
{
	private Vector3 position;
	private Rigidbody thisRigidbody;
	
	void OnEnable()
	{
		position = transform.position;
		thisRigidbody = GetComponent<Rigidbody>();
	}
	
	void FixedUpdate()
	{
		if (GameManager.LevelTime > 1f)
		{
			thisRigidbody.position = position;
		}
	}
	
	void LateUpdate()
	{
		if (GameManager.LevelTime > 1f)
		{
			transform.position = position;
			
			if (transform.forward.y < 1f)
			{
				Vector3 forward = -transform.up;
				forward.y = 0f;
				transform.rotation = Quaternion.LookRotation(forward.normalized);
				transform.Rotate(270f,0f,0f,Space.Self);
			}
		}
	}
}
