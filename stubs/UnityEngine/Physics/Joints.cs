// Stand-in for UnityEngine's joints (Unity is not here): they keep their settings; nothing is simulated and they never break.
using System;

namespace UnityEngine
{
	public struct SoftJointLimit
	{
		public float limit;
		public float bounciness;
		public float contactDistance;
	}

	public struct SoftJointLimitSpring
	{
		public float spring;
		public float damper;
	}

	public class Joint : Component
	{
		public Rigidbody connectedBody;
		public Vector3 anchor;
		public Vector3 connectedAnchor;
		public Vector3 axis = Vector3.right;
		public bool autoConfigureConnectedAnchor = true;
		/// <summary>
		/// These are only stored. In Unity, a joint whose force or torque passes these limits
		/// breaks and OnJointBreak is sent; here that never happens.
		/// </summary>
		public float breakForce = float.PositiveInfinity;
		public float breakTorque = float.PositiveInfinity;
		public bool enableCollision;
		public bool enablePreprocessing = true;
	}

	public class FixedJoint : Joint
	{
	}

	public class CharacterJoint : Joint
	{
		public Vector3 swingAxis = Vector3.up;
		public SoftJointLimitSpring twistLimitSpring;
		public SoftJointLimit lowTwistLimit;
		public SoftJointLimit highTwistLimit;
		public SoftJointLimitSpring swingLimitSpring;
		public SoftJointLimit swing1Limit;
		public SoftJointLimit swing2Limit;
		public bool enableProjection;
		public float projectionDistance = 0.1f;
		public float projectionAngle = 180f;
	}
}
