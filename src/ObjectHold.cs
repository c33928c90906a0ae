/*
 * Spawns testPrefab one unit ahead, parents it to this transform, and throws it along
 * transform.forward with throwStrength force.
 */
using UnityEngine;

public class ObjectHold : MonoBehaviour
{
	public PhysicsObject heldObject;

	public GameObject testPrefab;

	public float throwStrength = 50;

	private void OnEnable()
	{
	}

	// Update is called once per frame
	void Update()
	{

		// Create an object
		if (!heldObject && Input.GetKeyUp(KeyCode.O))
		{
			// Releasing O spawns an object only when nothing is held.
			CreateObject();
		}

		// Throw with space
		if (heldObject && Input.GetKeyDown(KeyCode.Space))
		{
			ThrowObject(throwStrength);
		}

		// Throw with mouse
		if (!heldObject && Input.GetMouseButtonDown(0))
		{
			// A click with nothing held spawns and throws at once.
			CreateObject();
			ThrowObject(throwStrength);
		}
	}

	public void ThrowObject(float power)
	{
		heldObject.UnParent();
		heldObject.AddForce(transform.forward * power);
		// Clearing heldObject allows the next spawn.
		heldObject = null;
	}

	private void CreateObject()
	{
		heldObject = Instantiate(testPrefab, transform.position + transform.forward, transform.rotation).GetComponent<PhysicsObject>();
		heldObject.ParentTo(transform);
	}
}
