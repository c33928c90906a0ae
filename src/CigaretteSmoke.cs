/*
 * Drives an enemy's cigarette glow and smoke from its Animator. The glow follows the
 * "CigaretteLighting" parameter, and each return to "base_pose" on layer 3 plays the smoke half a
 * second later. Once the enemy is gone, dead or fighting, the glow is zeroed and this object is
 * destroyed five seconds later.
 */
using UnityEngine;
using System.Collections;

public class CigaretteSmoke : MonoBehaviour
{
	const string AnimationCigaretteLighting = "CigaretteLighting";
	
	ParticleSystem thisParticleSystem;
	Animator thisAnimator;
	Enemy thisEnemy;
	Cigarette cigarette;

	int AnimationCigaretteLightingHash;
	int BasePoseHash;
	bool wasBasePose = true;
	Matrix4x4 ltw;
	Transform followTransform;
	Vector3 positionOffset;

	void OnEnable ()
	{
		AnimationCigaretteLightingHash = Animator.StringToHash (AnimationCigaretteLighting);
		
		BasePoseHash = Animator.StringToHash ("base_pose");
		thisParticleSystem = GetComponent<ParticleSystem> ();
	}

	void Start ()
	{
		thisAnimator = GetComponentInParent<Animator> ();
		thisEnemy = GetComponentInParent<Enemy> ();
		cigarette = thisEnemy.GetComponentInChildren<Cigarette> ();

		positionOffset = this.transform.localPosition;
		this.followTransform = this.transform.parent;
		this.ltw = this.followTransform.localToWorldMatrix;
		// Detached, it is not destroyed with its parent, and once this component is disabled
		// LateUpdate stops, leaving the smoke in place.
		this.transform.parent = null;
	}

	void Update ()
	{
		var curBasePose = thisAnimator && thisAnimator.GetCurrentAnimatorStateInfo (3).shortNameHash == BasePoseHash;
		if (!wasBasePose && curBasePose) {
			StartCoroutine (BlowSmoke ());
		}
		
		wasBasePose = curBasePose;
		
		if (!thisEnemy || thisEnemy.isDead || thisEnemy.inCombat) {
			if (cigarette) {
				cigarette.SetGlow (0.0f);
			}
			GameObject.Destroy (this.gameObject, 5.0f);
			this.enabled = false;
		} else {
			if (cigarette) {
				cigarette.SetGlow (thisAnimator.GetFloat (AnimationCigaretteLightingHash));
			}
		}
	}

	void LateUpdate ()
	{
		this.ltw = this.followTransform.localToWorldMatrix;
		this.transform.position = this.ltw.MultiplyPoint3x4 (positionOffset);
		this.transform.rotation = Quaternion.LookRotation (- this.followTransform.up);
	}

	IEnumerator BlowSmoke ()
	{
		float t = 0.5f;
		while (t > 0) {
			t -= Time.deltaTime;
			yield return null;
		}
		thisParticleSystem.Play ();
	}
}
