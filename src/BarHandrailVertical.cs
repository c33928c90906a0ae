using System;
using System.Collections;
using UnityEngine;

public class BarHandrailVertical : MonoBehaviour
{
	public bool knockedOff;

	private UnityEngine.Rigidbody rbody;

	/// <summary>
	/// Any Rigidbody is stripped so the rail stays static. KnockDown adds a fresh one.
	/// </summary>
	private void OnEnable()
	{
		this.rbody = base.GetComponent<UnityEngine.Rigidbody>();
		if (this.rbody)
		{
			UnityEngine.Object.Destroy(this.rbody);
		}
	}

		/// <summary>
		/// Callers check knockedOff first so a rail is only knocked down once. Each rail gets a
		/// random 0.1 to 1.5 share of the force, and the settle timer starts.
		/// </summary>
		public void KnockDown(UnityEngine.Vector3 force)
	{
		this.knockedOff = true;
		base.gameObject.layer = LayerManager.DefaultLayer;
		this.rbody = base.gameObject.AddComponent<UnityEngine.Rigidbody>();
		this.rbody.isKinematic = false;
		this.rbody.AddForce(force * UnityEngine.Random.Range(0.1f, 1.5f));
		this.rbody.interpolation = UnityEngine.RigidbodyInterpolation.Extrapolate;
		this.rbody.collisionDetectionMode = UnityEngine.CollisionDetectionMode.Continuous;
		base.StartCoroutine(this.DestroySoon());
	}

		/// <summary>
		/// The rail keeps its GameObject if it lies flat or sleeps within ten seconds. It is
		/// destroyed only if still moving at fifteen seconds. If it falls asleep between ten and
		/// fifteen seconds, its Rigidbody and this script stay.
		/// </summary>
		private IEnumerator DestroySoon()
	{
		// Just wait this long before settling a rail!
		yield return new WaitForSeconds(5f);
		UnityEngine.Object.Destroy(base.GetComponent<ImpactEffects>());
		// If the forward axis is flat, remove the physics, decals and this script and leave the rail where it is
		if (Mathf.Abs(base.transform.forward.y) < 0.1f)
		{
			UnityEngine.Object.Destroy(this.rbody);
			UnityEngine.Object.Destroy(base.GetComponent<PTTRDecalSystem>());
			UnityEngine.Object.Destroy(this); // just destroy the script
			yield break;
		}
		// If you are asleep, remove the physics and this script
		if (this.rbody.IsSleeping())
		{
			UnityEngine.Object.Destroy(this);
			UnityEngine.Object.Destroy(this.rbody);
			yield break;
		}
		// Wait another five seconds!
		yield return new WaitForSeconds(5f);
		if (this.rbody.IsSleeping())
		{
			UnityEngine.Object.Destroy(this);
			UnityEngine.Object.Destroy(this.rbody);
			yield break;
		}
		// Wait another five seconds if you still are falling
		yield return new WaitForSeconds(5f);
		// So lets destroy you!
		if (!this.rbody.IsSleeping())
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
		yield break;
	}
}
