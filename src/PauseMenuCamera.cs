/*
 * Makes a camera drift slowly around its starting spot while staying aimed at a fixed point ahead
 * of it; it needs a parent transform. Start captures the start position, the camera's axes and the
 * aim point, both positions in the parent's space. Each LateUpdate steps toward a random target,
 * and a new target is picked on arrival or after maxTargetTime seconds.
 */
using UnityEngine;

public class PauseMenuCamera : MonoBehaviour 
{
	public float lookAtPointDistance = 5;
	public float moveRadius = 0.3f;
	public float moveSpeed = 0.01f;

	Vector3 origin;
	Vector3 right; //local x space in world
	Vector3 up;    //local y space in world
	Vector3 lookAtPoint;
	
	Vector3 moveVector = new Vector3(0,0,1);
	Vector3 targetPos = new Vector3();
	float maxTargetTime = 10.0f;
	float timeTime = 0;

	void Start()
	{
		origin = transform.localPosition;
		right = transform.right; //local x space in world
		up = transform.up;    //local y space in world
		lookAtPoint = transform.position + transform.forward * lookAtPointDistance;
		// Stored in parent space, so the aim point moves with the parent.
		lookAtPoint = transform.parent.InverseTransformPoint(lookAtPoint);
		SetNewTarget();
		
	}

	void LateUpdate()
	{
		timeTime += Time.deltaTime;
		
		moveVector = Vector3.RotateTowards(moveVector, (targetPos - transform.position).normalized, 1.0f * Time.deltaTime, moveSpeed * Time.deltaTime);
		moveVector = (targetPos - transform.position).normalized;
		
		if (moveVector.magnitude > 1.0f)
			moveVector.Normalize();
		
		transform.position += moveVector * moveSpeed * Time.deltaTime;

		transform.rotation = 
			Quaternion.LookRotation(transform.parent.TransformPoint(lookAtPoint) - transform.position);


		// A squared distance of 0.025 is about 0.16 units.
		if (timeTime >= maxTargetTime || Vector3.SqrMagnitude(transform.position - targetPos) < 0.025f)
		{
			SetNewTarget();
		}
	}
	
	void SetNewTarget()
	{
		timeTime = 0.0f;
		// Scales by twice moveRadius, so offsets reach 0.6 units with the default 0.3. Applied
		// along the starting right and up axes, targets stay in the camera's original view plane.
		Vector2 randInsideCircle = Random.insideUnitCircle * (moveRadius * 2);
		
		targetPos = transform.parent.TransformPoint(origin) + right * randInsideCircle[0] + up * randInsideCircle[1];
	} 

	void OnDrawGizmos()
	{
		Gizmos.color = Color.cyan;
		Gizmos.DrawLine(transform.position, transform.position + transform.forward * lookAtPointDistance );
	}
}
