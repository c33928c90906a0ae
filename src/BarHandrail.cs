/*
 * Turns a jointed bar handrail into loose physics pieces when its joint breaks, and offers two
 * editor context-menu tools that fill its references. FindVerticalRail fills verticalRails and
 * verticalRailsRandom from box-collider overlaps, and SetupRail fills the IgnoreCollisions list by
 * object name. At runtime OnEnable keeps the attached rails inert and OnCollisionEnter remembers
 * the latest impact velocity. OnJointBreak then runs DoBreak locally and, in multiplayer, sends it
 * to the other peers as RFC 110 with the same force and velocity.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(TNet.TNObject))]
public class BarHandrail : MonoBehaviour
	{
	/// <summary>
	/// Editor tool: each vertical rail whose box collider, grown by 0.3 in size (0.15 per side),
	/// overlaps a lower rail's box collider goes into verticalRails, and overlaps with
	/// lowerRailSecondary go into verticalRailsRandom. Every lower rail and vertical rail needs a
	/// BoxCollider here. A vertical touching two lower rails is listed twice, which DoBreak
	/// tolerates because it skips rails already knocked off.
	/// </summary>
	[ContextMenu("Find Rails")]
	private void FindVerticalRail()
	{
		System.Collections.Generic.List<BarHandrailVertical> list = new System.Collections.Generic.List<BarHandrailVertical>();
		System.Collections.Generic.List<BarHandrailVertical> list2 = new System.Collections.Generic.List<BarHandrailVertical>();
		BarHandrailVertical[] array = UnityEngine.Object.FindObjectsOfType<BarHandrailVertical>();
		int num = array.Length;
		for (int i = 0; i < this.lowerRails.Length; i++)
		{
			UnityEngine.BoxCollider component = this.lowerRails[i].GetComponent<UnityEngine.BoxCollider>();
			for (int j = 0; j < num; j++)
			{
				UnityEngine.BoxCollider component2 = array[j].GetComponent<UnityEngine.BoxCollider>();
				UnityEngine.Bounds bounds = component2.bounds;
				bounds.Expand(0.3f);
				if (component.bounds.Intersects(bounds))
				{
					list.Add(array[j]);
				}
			}
		}
		if (this.lowerRailSecondary)
		{
			UnityEngine.BoxCollider component3 = this.lowerRailSecondary.GetComponent<UnityEngine.BoxCollider>();
			for (int k = 0; k < num; k++)
			{
				UnityEngine.BoxCollider component4 = array[k].GetComponent<UnityEngine.BoxCollider>();
				UnityEngine.Bounds bounds2 = component4.bounds;
				bounds2.Expand(0.3f);
				if (component3.bounds.Intersects(bounds2))
				{
					list2.Add(array[k]);
				}
			}
		}
		this.verticalRails = list.ToArray();
		this.verticalRailsRandom = list2.ToArray();
	}

		/// <summary>
		/// Editor tool: merges the existing ignoreColliders with the colliders of every other scene
		/// object whose name starts with one of the rail prefixes, or that is named Bricks, Walls
		/// or Box846 directly under barstatic; names starting with Rail are added whether or not
		/// subRail is set.
		/// </summary>
		[ContextMenu("Setup Rail")]
	private void SetupRail()
	{
		System.Collections.Generic.List<UnityEngine.Collider> list = new System.Collections.Generic.List<UnityEngine.Collider>();
		IgnoreCollisions component = base.GetComponent<IgnoreCollisions>();
		list.AddRange(component.ignoreColliders);
		UnityEngine.Transform[] array = UnityEngine.Object.FindObjectsOfType<UnityEngine.Transform>();
		int num = array.Length;
		for (int i = 0; i < num; i++)
		{
			if (!(array[i] == base.transform))
			{
				UnityEngine.Collider component2 = array[i].GetComponent<UnityEngine.Collider>();
				if (!this.subRail && array[i].name.StartsWith("Rail"))
				{
					if (!list.Contains(component2))
					{
						list.Add(component2);
					}
				}
				else if (array[i].name.StartsWith("Hand_Rail"))
				{
					if (!list.Contains(component2))
					{
						list.Add(component2);
					}
				}
				else if (array[i].name.StartsWith("Rail"))
				{
					if (!list.Contains(component2))
					{
						list.Add(component2);
					}
				}
				else if (array[i].name.StartsWith("VerticalRail"))
				{
					if (!list.Contains(component2))
					{
						list.Add(component2);
					}
				}
				else if (array[i].name.StartsWith("VerticalSupport"))
				{
					if (!list.Contains(component2))
					{
						list.Add(component2);
					}
				}
				else if (array[i].parent != null && array[i].parent.name == "barstatic")
				{
					if ((array[i].name == "Bricks" || array[i].name == "Walls" || array[i].name == "Box846") && !list.Contains(component2))
					{
						list.Add(component2);
					}
				}
			}
		}
		// Objects without a Collider contribute null; stepping j back after RemoveAt keeps the
		// element that slid into slot j from being skipped.
		for (int j = 0; j < list.Count; j++)
		{
			if (list[j] == null)
			{
				list.RemoveAt(j);
				j--;
			}
		}
		component.ignoreColliders = list.ToArray();
	}

		/// <summary>
		/// Attached rails stay non-colliding and non-interpolated parts of the intact rail until
		/// DoBreak switches them back on.
		/// </summary>
		private void OnEnable()
	{
		UnityEngine.Rigidbody component = base.GetComponent<UnityEngine.Rigidbody>();
		component.interpolation = UnityEngine.RigidbodyInterpolation.None;
		if (this.lowerRailSecondary != null)
		{
			this.lowerRailSecondary.interpolation = UnityEngine.RigidbodyInterpolation.None;
			this.lowerRailSecondary.detectCollisions = false;
		}
		int i = 0;
		int num = this.lowerRails.Length;
		while (i < num)
		{
			this.lowerRails[i].interpolation = UnityEngine.RigidbodyInterpolation.None;
			this.lowerRails[i].detectCollisions = false;
			i++;
		}
	}

		/// <summary>
		/// Only the latest contact is kept; DoBreak uses it as the push for every released piece.
		/// </summary>
		private void OnCollisionEnter(UnityEngine.Collision collisionInfo)
		{
			this.hitVelocity = collisionInfo.relativeVelocity;
		}

		/// <summary>
		/// Unity calls this when a joint on this object exceeds its break force. The local break
		/// runs first, then peers receive the same force and velocity through RFC 110.
		/// </summary>
		private void OnJointBreak(float breakForce)
		{
			this.DoBreak(breakForce, this.hitVelocity);
			if (NetworkManager.IsMultiplayer)
			{
                NetworkManager.Instance.TNObjectSendMessage(
                    true,
                    NetworkManager.SendTarget.Others,
                    false,
                    null,
                    base.GetComponent<TNet.TNObject>(),
                    110,
                    breakForce,
                    this.hitVelocity);
			}
		}


		/// <summary>
		/// Runs locally and on peers. Example: breakForce 2000 becomes 200, so each freed lower
		/// rail receives hitVelocity * 200 as force, and vertical rails further scale that by a
		/// random 0.1 to 1.5.
		/// </summary>
		[TNet.RFC(110)]
		private void DoBreak(float breakForce, UnityEngine.Vector3 hitVelocity)
		{
			this.hitVelocity = hitVelocity;
			base.gameObject.layer = LayerManager.DefaultLayer;
			// Breaks within the first five seconds of level time do not start combat.
			if (GameManager.LevelTime > 5f)
			{
				EntityManager.StartCombat();
			}
			breakForce *= 0.1f;
			UnityEngine.Rigidbody component = base.GetComponent<UnityEngine.Rigidbody>();
			component.interpolation = UnityEngine.RigidbodyInterpolation.Extrapolate;
			component.collisionDetectionMode = UnityEngine.CollisionDetectionMode.Continuous;
			UnityEngine.BoxCollider component2 = base.GetComponent<UnityEngine.BoxCollider>();
			if (component2)
			{
				component.centerOfMass = base.GetComponent<UnityEngine.BoxCollider>().center;
			}
			int num = this.verticalRails.Length;
			for (int i = 0; i < num; i++)
			{
				if (this.verticalRails[i] != null && !this.verticalRails[i].knockedOff)
				{
					this.verticalRails[i].KnockDown(hitVelocity * breakForce);
				}
			}
			// Half the time the secondary lower rail is freed, and then each of its vertical rails
			// gets its own 50% chance. These rolls are made on each machine that runs DoBreak,
			// since only breakForce and hitVelocity travel with the RFC.
			if (this.lowerRailSecondary != null && UnityEngine.Random.value > 0.5f)
			{
				this.lowerRailSecondary.gameObject.layer = LayerManager.DefaultLayer;
				this.lowerRailSecondary.isKinematic = false;
				this.lowerRailSecondary.AddForce(hitVelocity * breakForce);
				this.lowerRailSecondary.interpolation = UnityEngine.RigidbodyInterpolation.Extrapolate;
				this.lowerRailSecondary.detectCollisions = true;
				this.lowerRailSecondary.collisionDetectionMode = UnityEngine.CollisionDetectionMode.Continuous;
                num = this.verticalRailsRandom.Length;
                for (int j = 0; j < num; j++)
                {
                    if (UnityEngine.Random.value > 0.5f && this.verticalRailsRandom[j] != null && !this.verticalRailsRandom[j].knockedOff)
                    {
                        this.verticalRailsRandom[j].KnockDown(hitVelocity * breakForce);
                    }
                }
            }
            
            // Every lower rail is freed unconditionally, undoing the OnEnable setup.
            num = this.lowerRails.Length;
			for (int k = 0; k < num; k++)
			{
				this.lowerRails[k].gameObject.layer = LayerManager.DefaultLayer;
				this.lowerRails[k].isKinematic = false;
				this.lowerRails[k].AddForce(hitVelocity * breakForce);
				this.lowerRails[k].interpolation = UnityEngine.RigidbodyInterpolation.Extrapolate;
				this.lowerRails[k].detectCollisions = true;
				this.lowerRails[k].collisionDetectionMode = UnityEngine.CollisionDetectionMode.Continuous;
			}
			UnityEngine.Joint component3 = base.GetComponent<UnityEngine.Joint>();
			if (component3 != null)
			{
				UnityEngine.Object.Destroy(component3);
			}
			// Removing this component ends the rail logic, so OnJointBreak and OnCollisionEnter no
			// longer run on this object.
			UnityEngine.Object.Destroy(this);
		}

		public BarHandrailVertical[] verticalRails;

		/// <summary>
		/// Only read as a flag in SetupRail.
		/// </summary>
		public UnityEngine.Rigidbody subRail;

		public UnityEngine.Rigidbody[] lowerRails;

        public BarHandrailVertical[] verticalRailsRandom;
        public UnityEngine.Rigidbody lowerRailSecondary;

		private UnityEngine.Vector3 hitVelocity = default(UnityEngine.Vector3);

		private const string UpperRailNamePrefix = "Hand_Rail";

		private const string LowerRailNamePrefix = "Lower_Rail";

		private const string SubRailNamePrefix = "Rail";

		private const string VerticalRailNamePrefix = "VerticalRail";

		private const string VerticalSupportNamePrefix = "VerticalSupport";

		private const string IgnoreThisParent = "barstatic";

        private const string IgnoreThis3 = "Box846";
        private const string IgnoreThis1 = "Bricks";
        private const string IgnoreThis2 = "Walls";
		
	}
