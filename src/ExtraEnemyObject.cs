using UnityEngine;

// Something worn or carried by an enemy (hat, helmet, bag...), attached to one bone of the rig.
public class ExtraEnemyObject : ScriptableObject
{
	public enum BodyPart
	{
		Head,
		Neck,
		Chest,
		Spine,
		Hips,
		LeftUpperArm,
		LeftLowerArm,
		LeftHand,
		RightUpperArm,
		RightLowerArm,
		RightHand,
		LeftUpperLeg,
		LeftLowerLeg,
		LeftFoot,
		RightUpperLeg,
		RightLowerLeg,
		RightFoot
	}

	// Names of the rig's bones, indexed by BodyPart.
	public static string[] BodyPartNames = new string[]
	{
		"Head",
		"Neck",
		"Chest",
		"Spine",
		"Hips",
		"LeftUpperArm",
		"LeftLowerArm",
		"LeftHand",
		"RightUpperArm",
		"RightLowerArm",
		"RightHand",
		"LeftUpperLeg",
		"LeftLowerLeg",
		"LeftFoot",
		"RightUpperLeg",
		"RightLowerLeg",
		"RightFoot"
	};

	public GameObject prefab;
	public BodyPart bodypart;
	public Vector3 localPosition;
	public Vector3 localRotation;
	public bool isVoxelObject;
	public bool allowCollision;
	public bool removeOnHit;
}
