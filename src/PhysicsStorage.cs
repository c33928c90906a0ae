/*
 * Two private lists are only ever appended to: each Copy call or AddEmptyCharacterJointSettings
 * adds one entry, and the Add methods read entries back by position, so the index passed to them
 * is the order in which the bodies were recorded. Being static, the lists are shared by every
 * caller. A joint keeps the name of its connected body rather than the body itself, because that
 * rigidbody is destroyed too; FindConnectedBody finds its re-created replacement among the bone's
 * parents.
 */
using UnityEngine;
using System.Collections.Generic;

// Keeps the settings of a ragdoll's rigidbodies and joints (recorded once, in ragdoll order) so that
// those components can be destroyed while the character animates and be re-created when it ragdolls.
public static class PhysicsStorage
{
	/// <summary>
	/// Only these eight properties come back; anything else on a re-created Rigidbody stays at the
	/// values a new component starts with.
	/// </summary>
	class RigidbodySettings
	{
		public float mass;
		public float drag;
		public float angularDrag;
		public bool useGravity;
		public bool isKinematic;
		public RigidbodyInterpolation interpolation;
		public CollisionDetectionMode collisionDetectionMode;
		public RigidbodyConstraints constraints;
	}

	class CharacterJointSettings
	{
		/// <summary>
		/// Null when the joint had no connected body, which makes FindConnectedBody take the
		/// nearest parent rigidbody.
		/// </summary>
		public string connectedBodyName;
		public Vector3 anchor;
		public Vector3 axis;
		public Vector3 swingAxis;
		public Vector3 connectedAnchor;
		public bool autoConfigureConnectedAnchor;
		public SoftJointLimitSpring twistLimitSpring;
		public SoftJointLimit lowTwistLimit;
		public SoftJointLimit highTwistLimit;
		public SoftJointLimitSpring swingLimitSpring;
		public SoftJointLimit swing1Limit;
		public SoftJointLimit swing2Limit;
		public bool enableProjection;
		public float projectionDistance;
		public float projectionAngle;
		public float breakForce;
		public float breakTorque;
		public bool enableCollision;
		public bool enablePreprocessing;
	}

	/// <summary>
	/// Entry i of both lists describes the same body only if every body gets exactly one rigidbody
	/// entry and one joint entry, real or null.
	/// </summary>
	static List<RigidbodySettings> StoredRigidbodies = new List<RigidbodySettings>(16);
	static List<CharacterJointSettings> StoredCharacterJoints = new List<CharacterJointSettings>(16);

	public static void CopyRigidbodySettings(Rigidbody rigidbody)
	{
		RigidbodySettings s = new RigidbodySettings();
		s.mass = rigidbody.mass;
		s.drag = rigidbody.drag;
		s.angularDrag = rigidbody.angularDrag;
		s.useGravity = rigidbody.useGravity;
		s.isKinematic = rigidbody.isKinematic;
		s.interpolation = rigidbody.interpolation;
		s.collisionDetectionMode = rigidbody.collisionDetectionMode;
		s.constraints = rigidbody.constraints;
		StoredRigidbodies.Add(s);
	}

	public static void CopyCharacterJointSettings(CharacterJoint joint)
	{
		CharacterJointSettings s = new CharacterJointSettings();
		// Unity's bool test on an Object is also false for a destroyed body, so a destroyed body
		// is recorded as null.
		s.connectedBodyName = joint.connectedBody ? joint.connectedBody.name : null;
		s.anchor = joint.anchor;
		s.axis = joint.axis;
		s.swingAxis = joint.swingAxis;
		s.connectedAnchor = joint.connectedAnchor;
		s.autoConfigureConnectedAnchor = joint.autoConfigureConnectedAnchor;
		s.twistLimitSpring = joint.twistLimitSpring;
		s.lowTwistLimit = joint.lowTwistLimit;
		s.highTwistLimit = joint.highTwistLimit;
		s.swingLimitSpring = joint.swingLimitSpring;
		s.swing1Limit = joint.swing1Limit;
		s.swing2Limit = joint.swing2Limit;
		s.enableProjection = joint.enableProjection;
		s.projectionDistance = joint.projectionDistance;
		s.projectionAngle = joint.projectionAngle;
		s.breakForce = joint.breakForce;
		s.breakTorque = joint.breakTorque;
		s.enableCollision = joint.enableCollision;
		s.enablePreprocessing = joint.enablePreprocessing;
		StoredCharacterJoints.Add(s);
	}

	// A body without a joint keeps its place in the list.
	public static void AddEmptyCharacterJointSettings()
	{
		StoredCharacterJoints.Add(null);
	}

	public static Rigidbody AddStoredRigidbody(int index, GameObject gameObject)
	{
		Rigidbody rigidbody = gameObject.AddComponent<Rigidbody>();
		// An index out of range still adds a Rigidbody, which keeps its default settings.
		if (index >= 0 && index < StoredRigidbodies.Count)
		{
			RigidbodySettings s = StoredRigidbodies[index];
			rigidbody.mass = s.mass;
			rigidbody.drag = s.drag;
			rigidbody.angularDrag = s.angularDrag;
			rigidbody.useGravity = s.useGravity;
			rigidbody.isKinematic = s.isKinematic;
			rigidbody.interpolation = s.interpolation;
			rigidbody.collisionDetectionMode = s.collisionDetectionMode;
			rigidbody.constraints = s.constraints;
		}
		return rigidbody;
	}

	// Returns null when no joint was stored for that body.
	public static CharacterJoint AddStoredCharacterJoint(int index, GameObject gameObject)
	{
		if (index < 0 || index >= StoredCharacterJoints.Count || StoredCharacterJoints[index] == null)
		{
			return null;
		}

		CharacterJointSettings s = StoredCharacterJoints[index];
		CharacterJoint joint = gameObject.AddComponent<CharacterJoint>();
		joint.connectedBody = FindConnectedBody(gameObject.transform, s.connectedBodyName);
		// autoConfigureConnectedAnchor is written before connectedAnchor, so when it is false the
		// stored connectedAnchor written below is the one the joint keeps.
		joint.autoConfigureConnectedAnchor = s.autoConfigureConnectedAnchor;
		joint.anchor = s.anchor;
		joint.axis = s.axis;
		joint.swingAxis = s.swingAxis;
		joint.connectedAnchor = s.connectedAnchor;
		joint.twistLimitSpring = s.twistLimitSpring;
		joint.lowTwistLimit = s.lowTwistLimit;
		joint.highTwistLimit = s.highTwistLimit;
		joint.swingLimitSpring = s.swingLimitSpring;
		joint.swing1Limit = s.swing1Limit;
		joint.swing2Limit = s.swing2Limit;
		joint.enableProjection = s.enableProjection;
		joint.projectionDistance = s.projectionDistance;
		joint.projectionAngle = s.projectionAngle;
		joint.breakForce = s.breakForce;
		joint.breakTorque = s.breakTorque;
		joint.enableCollision = s.enableCollision;
		joint.enablePreprocessing = s.enablePreprocessing;
		return joint;
	}

	// The joint's body is one of the bone's parents: the one with the stored name, else the nearest with a rigidbody.
	static Rigidbody FindConnectedBody(Transform bone, string bodyName)
	{
		Rigidbody nearest = null;
		// The walk starts at the parent, so the bone's own rigidbody is never chosen. Example:
		// parents Spine (rigidbody), Chest (none) and Hips (rigidbody), in that order. The name
		// Hips gives the Hips body. A name that no parent has gives the Spine body, the nearest. A
		// null name gives Spine at once.
		for (Transform t = bone.parent; t != null; t = t.parent)
		{
			Rigidbody rigidbody = t.GetComponent<Rigidbody>();
			if (rigidbody == null)
			{
				continue;
			}
			if (bodyName == null || t.name == bodyName)
			{
				return rigidbody;
			}
			if (nearest == null)
			{
				nearest = rigidbody;
			}
		}
		// Null when no parent has a rigidbody.
		return nearest;
	}
}
