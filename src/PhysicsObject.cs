/*
 * Applies physics commands to every rigidbody in its childBodies list at once. OnEnable frees all
 * their constraints, AddForce pushes each body with the same force, and ParentTo and UnParent
 * switch the bodies to kinematic or dynamic as the object is attached to or detached from a
 * parent. childBodies must be filled first, for example with the Find Child Bodies menu action.
 */
using UnityEngine;

public class PhysicsObject : MonoBehaviour
{
	public Rigidbody[] childBodies;
	
	private void OnEnable()
	{
		int numChildBodies = childBodies.Length;
		for(int i = 0; i < numChildBodies; i++)
		{
			childBodies[i].constraints = RigidbodyConstraints.None;
		}
	}
	
	public void AddForce(Vector3 force)
	{
		int numChildBodies = childBodies.Length;
		for(int i = 0; i < numChildBodies; i++)
		{
			// Each body gets the full force, not a share, so more bodies means more total push.
			childBodies[i].AddForce(force);
		}
	}
	
	[ContextMenu("Find Child Bodies")]
	public void FindChildBodies()
	{
		childBodies = GetComponentsInChildren<Rigidbody>();
	}
	
	public void ParentTo(Transform newParent)
	{
		int numChildBodies = childBodies.Length;
		for(int i = 0; i < numChildBodies; i++)
		{
			// Making the bodies kinematic first keeps physics from pulling them away from the new
			// parent.
			childBodies[i].isKinematic = true;
		}
		
		transform.parent = newParent;
	}
	
	public void UnParent()
	{
		int numChildBodies = childBodies.Length;
		for(int i = 0; i < numChildBodies; i++)
		{
			childBodies[i].isKinematic = false;
		}
		
		transform.parent = null;
	}
}
