/*
 * Slides a door along its own right axis by moveAmount when Open is called, moving from the
 * position recorded in Awake over about one second, then snapping to the end point.
 */
using UnityEngine;
using System.Collections;

public class CellDoor : MonoBehaviour
{
	public float moveAmount = 1.2f;
	const float MoveSpeed = 1;

	private Vector3 originalPosition = new Vector3 ();

	void Awake ()
	{
		this.originalPosition = this.transform.position;
	}

	public void Open ()
	{
		StartCoroutine (OpenDoorRoutine ());
	}

	IEnumerator OpenDoorRoutine ()
	{
		Vector3 openPos = this.originalPosition + this.transform.right * this.moveAmount;
		float t = 0;
		while (t < 1) {
			this.transform.position = Vector3.Lerp (this.originalPosition, openPos, t);
			t += Time.deltaTime;
			yield return null;
		}
		this.transform.position = openPos;
	}
}
