/*
 * Turns a weapon part into a hit volume that collects the voxel objects it touches, and lets
 * VoxelWeaponManager apply those hits once per frame. Contacts and trigger overlaps go through
 * HitVoxelObject, which filters out the holder and, in arena mode, same-faction targets. It stores
 * each object once and queues the weapon on its first new hit. FixedUpdate records recent poses,
 * from which the slice and triangle helpers build the volume swept between the previous and
 * current pose. SetupCollider chooses a sphere, box or plate collider, and HitForce switches it on
 * or off.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class VoxelWeapon : MonoBehaviour 
{	
	//-------------------------------------------------------------
	public WeaponBase parentWeapon;
	/// <summary>
	/// This value is used only when there is no parentWeapon; with a parent, HitForce reads the
	/// parent's currentHitForce.
	/// </summary>
	public float hitForce = 10.0f;
	public bool useNearPlaneTest;
	public bool useSeparateWidthDepth;
	public bool alwaysDamages;
	private Vector3 parentOffsetPosition;
	private Quaternion parentOffsetRotation;
	public bool restrictRigidbody;
	public bool isTrigger;
	public bool updateWithoutParentWeapon;
	public bool keepRigidbody;
	/// <summary>
	/// Set once this weapon is queued with VoxelWeaponManager, and cleared in HandleHitObjects so
	/// that the next frame's first hit queues it again.
	/// </summary>
	private bool registeredHit;
	public bool usePointLineTest = true;
	public float damageRadius = 0.2f;
	public float damageWidth = 0.1f;
	public float damageHeight = 0.5f;
	public float colliderSizeMultiplier = 1.5f;
	public bool canCutHair = true;
	public bool lockToParent = true;
	private Collider thisCollider;
	private bool collisionActive;
	public float standaloneDamageAmount;
	
	private Rigidbody thisRigidbody;
		
	public Bullet bullet;

	//-------------------------------------------------------------
	// Point Line Test
	private List<VoxelObject> voxelObjectsHit = new List<VoxelObject>( 4 );
	

	//-------------------------------------------------------------
	// Near Plane Test
	private bool debugDrawCollision = true;
	public bool collideOnlyIfHasHitForce = true;
	private const int PreviousPosBufferLength = 4;
	/// <summary>
	/// Writes cycle through slots 0 to 2 only, because the modulus is Length - 1. Slot 3 is read
	/// only as the initial previous pose, before the first recorded step.
	/// </summary>
	private int previousPosIndex = PreviousPosBufferLength - 1;
	private Vector3[] previousPosition = new Vector3[ PreviousPosBufferLength ];
	private Vector3[] previousForward = new Vector3[ PreviousPosBufferLength ];
	private Vector3[] previousRight = new Vector3[ PreviousPosBufferLength ];
	private Vector3[] previousUp = new Vector3[ PreviousPosBufferLength ];
	private int previousPosWriteIndex;
	private int previousPosReadIndex;
	/// <summary>
	/// Current* read the slot written last. Previous* read the slot about to be overwritten, which
	/// from the third step on holds the pose from two physics steps earlier.
	/// </summary>
	public Vector3 CurrentPosition { get { return previousPosition[ previousPosReadIndex ]; } }
	public Vector3 CurrentForward { get { return previousForward[ previousPosReadIndex ]; } }
	public Vector3 CurrentRight { get { return previousRight[ previousPosReadIndex ]; } }
	public Vector3 CurrentUp { get { return previousUp[ previousPosReadIndex ]; } }

	public Vector3 PreviousPosition { get { return previousPosition[ previousPosIndex ]; } }
	public Vector3 PreviousForward { get { return previousForward[ previousPosIndex ]; } }
	public Vector3 PreviousRight { get { return previousRight[ previousPosIndex ]; } }
	public Vector3 PreviousUp { get { return previousUp[ previousPosIndex ]; } }

	//-------------------------------------------------------------
	public float HitForce
	{ 
		get 
		{ 
			if( parentWeapon )
				return parentWeapon.currentHitForce;
			return hitForce;
		} 

		set
		{
			if( parentWeapon )
				parentWeapon.currentHitForce = value;
			
			// Without a parent the value is not stored anywhere; it only turns the collider on for
			// a positive force and off otherwise.
			SetCollision( value > 0.0f );
		}
	}


	public bool CanCutHair{ get {return parentWeapon ? parentWeapon.canCutHair : canCutHair;} }
	public float HitForceDeadMod{ get {return parentWeapon ? parentWeapon.deadHitForceMod : 1.0f;} }

	void OnEnable()
	{
		// FixedUpdate restores this local offset every step while lockToParent is set.
		parentOffsetPosition = transform.localPosition;
		parentOffsetRotation = transform.localRotation;
		
		if( lockToParent ) restrictRigidbody = true;
		gameObject.layer = LayerManager.VoxelWeaponLayer;
		
		thisRigidbody = GetComponent< Rigidbody >();
		// Unless keepRigidbody is set, any existing rigidbody is removed, and FixedUpdate then
		// does nothing until CreateRigidbody adds one.
		if( !keepRigidbody )
		{
			if( thisRigidbody != null ) { DestroyRigidbody(); }
			thisRigidbody = null;
		}

		// Initialize previous positions
		for( int i = 0; i < PreviousPosBufferLength; i++ )
		{
			// Seeding every slot with the current pose makes the Previous* values valid, and the
			// swept volume empty, before the first recorded step.
			previousPosition[ i ] = transform.position;
			previousForward[ i ] = transform.forward;
			previousRight[ i ] = transform.right;
			previousUp[ i ] = transform.up;
		}

		SetupCollider();
	}
	
	public void CreateRigidbody()
	{
		if( thisRigidbody == null )
		{
			thisRigidbody = GetComponent< Rigidbody >();
			if( thisRigidbody == null )
			{
				thisRigidbody = gameObject.AddComponent< Rigidbody >();
			}
			
			// Continuous dynamic detection lets a fast swing still register contacts with thin
			// targets.
			thisRigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
			thisRigidbody.useGravity = false;
			if( lockToParent || restrictRigidbody  )
			{
				// A locked or restricted body has every axis frozen and starts kinematic;
				// FixedUpdate afterwards toggles only isKinematic.
				thisRigidbody.constraints = RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezeRotationZ;
				thisRigidbody.freezeRotation = true;
				thisRigidbody.isKinematic = true;
			}
		}
	}

	public void DestroyRigidbody()
	{
		if( thisRigidbody )
		{
			Destroy( thisRigidbody );
		}
		thisRigidbody = null;
	}


	void FixedUpdate()
	{
		// The weapon is active when it has a rigidbody and either stands alone with
		// updateWithoutParentWeapon, or its parent is held or thrown and is either held by the
		// player or still carries hit force.
		if( thisRigidbody && (!parentWeapon && updateWithoutParentWeapon || parentWeapon && (parentWeapon.held || parentWeapon.thrown) && (parentWeapon.heldByPlayer || HitForce > 0.0f)) )
		{
			thisRigidbody.isKinematic = false;
			
			// If we are locked to the parent, force it's position/rotation to match the parent
			if( lockToParent )
			{
				// Snapping back to the offset captured in OnEnable keeps the part at its original
				// pose relative to the parent. The rigidbody is then moved to match, so the
				// physics pose agrees with the transform.
				transform.localPosition = parentOffsetPosition;
				transform.localRotation = parentOffsetRotation;

				// Force the rigidbody to the updated transform
				if( thisRigidbody )
				{
					thisRigidbody.position = transform.position;
					thisRigidbody.rotation = transform.rotation;
				}
			}

			// Update prev transform data
			previousPosition[ previousPosWriteIndex ] = thisRigidbody.position;
			previousForward[ previousPosWriteIndex ] = transform.forward;
			previousRight[ previousPosWriteIndex ] = transform.right;
			previousUp[ previousPosWriteIndex ] = transform.up;

			// The read index points at the sample just written, so the Current* properties return
			// this step's pose.
			previousPosReadIndex = previousPosWriteIndex;
			// After the first step the previous index equals the write index: writes run 0, 1, 2,
			// 0 and the previous index runs 3, 1, 2, 0, 1.
			previousPosWriteIndex = ( previousPosWriteIndex + 1 ) % (PreviousPosBufferLength - 1);
			previousPosIndex = ( previousPosIndex + 1 ) % (PreviousPosBufferLength - 1);
		}
		else
		if( restrictRigidbody && thisRigidbody )
		{
			// Inactive restricted weapons become kinematic, so forces no longer move them.
			thisRigidbody.isKinematic = true;
		}
	}

	
	public void HandleHitObjects()
	{
		// The flag is reset first, so that the next HitVoxelObject queues this weapon again for
		// the following frame.
		registeredHit = false;
		int count = voxelObjectsHit.Count;
		// When there is no hit force, the queued objects are discarded without being hit.
		if( HitForce > 0.0f )
		{
			for( int i = 0; i < count; i++ )
			{
				// Skips objects that were destroyed after they were queued.
				if( voxelObjectsHit[ i ] )
				{
					// Body parts with a damage multiplier at or below the 0.1001 threshold are
					// ignored; an exact 0.1 counts as too low.
					if( !voxelObjectsHit[ i ].bodyPart || voxelObjectsHit[ i ].bodyPart.damageMultiplier > 0.1001f )
					{
						voxelObjectsHit[ i ].WeaponHit( this );
					}
				}
			}
		}

		if( count > 0 )
		{
			voxelObjectsHit.Clear();
		}
	}

	
	void OnCollisionEnter( Collision collisionInfo )
	{
		// Stay is handled as well as Enter, so a target that keeps touching is queued again each
		// physics step. HitVoxelObject drops repeats within a frame.
		CollisionHandler( collisionInfo );
	}
	
	void OnCollisionStay( Collision collisionInfo )
	{
		CollisionHandler( collisionInfo );
	}
	
	void CollisionHandler( Collision collisionInfo )
	{
		// Find any voxelobject and hit
		if( HitForce > 0.0f )
		{
			// Looks up a VoxelObject on each contact's other collider. The same object can appear
			// several times here; HitVoxelObject removes the duplicates.
			int count = collisionInfo.contacts.Length;
			for( int i = 0; i < count; i++ )
			{
				VoxelObject voxelObject = collisionInfo.contacts[ i ].otherCollider.GetComponent< VoxelObject >();
				if( voxelObject )
				{
					HitVoxelObject( voxelObject );
				}
			}
		}
	}

	void OnTriggerEnter( Collider otherCollider )
	{
		// Other triggers are ignored, so only solid colliders count as targets.
		if(!otherCollider.isTrigger)
		{
			TriggerCollisionHandler( otherCollider );
		}
	}

	void OnTriggerStay( Collider otherCollider )
	{
		if(!otherCollider.isTrigger)
		{
			TriggerCollisionHandler( otherCollider );
		}
	}

	void TriggerCollisionHandler( Collider otherCollider )
	{
		if( HitForce > 0.0f )
		{
			VoxelObject voxelObject = otherCollider.GetComponent< VoxelObject >();
			if( voxelObject )
			{
				HitVoxelObject( voxelObject );
			}
		}
	}
	
	public void SetCollision( bool collisionActive )
	{
		// When collideOnlyIfHasHitForce is off, the collider keeps its current enabled state and
		// the requested state is not remembered.
		if( !collideOnlyIfHasHitForce )
			return;
		
		this.collisionActive = collisionActive;
		if( thisCollider )
		{
			thisCollider.enabled = collisionActive;
		}
	}
	
	public void HitVoxelObject( VoxelObject voxelObject )
	{
		// The character holding the parent weapon is never hit.
		if( !parentWeapon || !voxelObject.bodyPart || voxelObject.bodyPart.enemy != parentWeapon.characterHolding )
		{
			// In arena mode a target is skipped only when every faction value is available and the
			// holder's faction equals the target's. A negative target faction, or a missing holder
			// or enemy, lets the hit through.
			if( !GameManager.IsArena || !parentWeapon || !voxelObject.bodyPart || voxelObject.bodyPart.enemy.faction < 0 || parentWeapon.characterHolding == null || parentWeapon.characterHolding.GetEnemy() == null || parentWeapon.characterHolding.GetFaction() != voxelObject.bodyPart.enemy.faction )
			{
				// Each object is queued once per frame, however many contacts report it.
				if( !voxelObjectsHit.Contains( voxelObject ) )
				{
					voxelObjectsHit.Add( voxelObject );
					// Only the first new object in a frame queues the weapon, so the manager calls
					// HandleHitObjects once for this weapon.
					if( !registeredHit )
					{
						VoxelWeaponManager.RegisterVoxelWeaponHit( this );
						registeredHit = true;
					}
				}
			}
		}
	}


	/// <summary>
	/// This method can also be run from the component's context menu in the editor.
	/// </summary>
	[ContextMenu( "Setup Collider" )]
	void SetupCollider()
	{
		// Point-line mode uses a sphere, and any collider of another type is destroyed first. The
		// radius is 1.5 times damageRadius, floored at 0.15 before scaling: 0.2 gives 0.3, and 0.1
		// gives 0.225.
		if( usePointLineTest )
		{
			thisCollider = GetComponent< Collider >();
			if( thisCollider != null && !(thisCollider is SphereCollider) )
			{
				Destroy( thisCollider );
				thisCollider = null;
			}
			
			if( thisCollider == null )
			{
				thisCollider = gameObject.AddComponent< SphereCollider >();
			}
			
			( (SphereCollider)thisCollider ).radius = Mathf.Max( 0.15f, damageRadius ) * 1.5f;
		}
		else
		if( useNearPlaneTest )
		{
			// Near-plane mode uses a box whose horizontal sides are floored at 0.3. Its center is
			// raised by half its height, so it spans from the pivot up to damageHeight. With the
			// defaults it measures 0.3 by 0.5 by 0.3.
			thisCollider = GetComponent< Collider >();
			if( thisCollider != null && !(thisCollider is BoxCollider) )
			{
				Destroy( thisCollider );
				thisCollider = null;
			}
			
			if( thisCollider == null )
			{
				thisCollider = gameObject.AddComponent< BoxCollider >();
			}
			
			// Separate mode sizes X from damageWidth and Z from damageRadius; otherwise both sides
			// come from damageRadius times colliderSizeMultiplier.
			if( useSeparateWidthDepth )
			{
				( (BoxCollider)thisCollider ).size = new Vector3( 
				                                                 Mathf.Max( damageWidth * 1.5f, 0.3f ),
				                                                 damageHeight,
				                                                 Mathf.Max( damageRadius * 1.5f, 0.3f ) );
			}
			else
			{
				( (BoxCollider)thisCollider ).size = new Vector3( 
				                                                 Mathf.Max( damageRadius * colliderSizeMultiplier, 0.3f ),
				                                                 damageHeight,
				                                                 Mathf.Max( damageRadius * colliderSizeMultiplier, 0.3f ) );
			}
			( (BoxCollider)thisCollider ).center = new Vector3( 0, damageHeight * 0.5f, 0 );
		}
		else
		{
			// The fallback is a thin plate, damageWidth by damageHeight and 0.05 deep, centered on
			// the pivot.
			thisCollider = GetComponent< Collider >();
			if( thisCollider != null && !(thisCollider is BoxCollider) )
			{
				Destroy( thisCollider );
				thisCollider = null;
			}

			if( thisCollider == null )
			{
				thisCollider = gameObject.AddComponent< BoxCollider >();
			}
			( (BoxCollider)thisCollider ).size = new Vector3( damageWidth, damageHeight, 0.05f );
		}

		// This step only ever turns the trigger flag on; a collider that is already a trigger is
		// not switched back.
		if( isTrigger )
		{
			thisCollider.isTrigger = isTrigger;
		}

		// Reapplies the stored on/off state to the new collider. While collideOnlyIfHasHitForce is
		// on, the collider stays disabled until HitForce is first set to a positive value.
		SetCollision( collisionActive );
	}


	//-------------------------------------------------------------
	// Slice test frames
	public void SwingPlanes( ref Vector3[] planeNormals, ref Vector3[] planePoints )
	{
		// Axes are averaged between the previous and current pose, so the box is oriented over the
		// whole swing. The caller's arrays must be indexable by every Slice value used below.
		Vector3 forward = ( PreviousForward + transform.forward ).normalized;
		Vector3 up = ( PreviousUp + transform.up ).normalized;
		Vector3 right = ( PreviousRight + transform.right ).normalized;	
		
		// All six normals point into the swept box. The back plane passes through the previous
		// position and faces forward; the front plane passes through the current position and
		// faces backward.
		planeNormals[ (int)Slice.back ] = forward;
		planeNormals[ (int)Slice.front ] = -forward;
		planeNormals[ (int)Slice.right ] = right;
		planeNormals[ (int)Slice.left ] = -right;
		planeNormals[ (int)Slice.up ] = up;
		planeNormals[ (int)Slice.down ] = -up;
	
		planePoints[ (int)Slice.back ] = PreviousPosition;
		planePoints[ (int)Slice.front ] = transform.position;
		// The side, top and bottom planes sit half of damageWidth or damageHeight from
		// PreviousPosition, so the box is centered on the previous pivot across both of those
		// axes.
		planePoints[ (int)Slice.right ] = PreviousPosition - right * damageWidth * 0.5f;
		planePoints[ (int)Slice.left ] = PreviousPosition + right * damageWidth * 0.5f;
		planePoints[ (int)Slice.up ] = PreviousPosition - up * damageHeight * 0.5f;
		planePoints[ (int)Slice.down ] = PreviousPosition + up * damageHeight * 0.5f;
	}
	
	public Vector3[] SlicePlanePoints()
	{
		// Returns three points on the swept edge: the previous base, the current base, and the
		// current tip one damageHeight along up.
		return new Vector3[]
		{
			PreviousPosition,
			transform.position,
			transform.position + transform.up * damageHeight,
		};
	}
	
	public Vector3[] TriangleTestPoints()
	{
		// Returns the corners of the sweep: base and tip at the previous pose, then base and tip
		// at the current pose.
		return new Vector3[]
		{
			PreviousPosition,
			PreviousPosition + PreviousUp * damageHeight,
			transform.position,
			transform.position + transform.up * damageHeight,
		};
	}

	//-------------------------------------------------------------

	void OnDrawGizmos()
	{
		// Blue shapes mark the previous pose and red shapes mark the current one.
		if( usePointLineTest )
		{
			if( debugDrawCollision )
			{
				Gizmos.color = new Color( 0.0f, 0.1f, 1.0f, 0.2f );
				Gizmos.DrawSphere( PreviousPosition, damageRadius );
			}
			
			Gizmos.color = new Color( 1.0f, 0.1f, 0.0f, 0.2f );
			Gizmos.DrawSphere( transform.position, damageRadius );
		}
		else
		if( useNearPlaneTest )
		{
			if( debugDrawCollision && Application.isPlaying )
			{
				// A zero forward or up vector cannot give a valid LookRotation, so nothing is
				// drawn until the buffer holds real axes.
				if( PreviousForward.x == 0f && PreviousForward.y == 0f && PreviousForward.z == 0f || PreviousUp.x == 0f && PreviousUp.y == 0f && PreviousUp.z == 0f )
				{
					return;
				}

				Gizmos.matrix = Matrix4x4.TRS( PreviousPosition, Quaternion.LookRotation( PreviousForward, PreviousUp ), Vector3.one );
				Gizmos.color = new Color( 0.0f, 0.1f, 1.0f, 0.2f );
				
				if( useSeparateWidthDepth )
				{
					Gizmos.DrawCube( new Vector3( 0, damageHeight * 0.5f, 0 ), new Vector3( damageWidth, damageHeight, damageRadius ) );
				}
				else
				{
					Gizmos.DrawCube( new Vector3( 0, damageHeight * 0.5f, 0 ), new Vector3( damageRadius, damageHeight, damageRadius ) );
				}
				
				Gizmos.matrix = Matrix4x4.identity;
			}
			
			Gizmos.matrix = transform.localToWorldMatrix;
			Gizmos.color = new Color( 1.0f, 0.1f, 0.0f, 0.2f );
			Gizmos.DrawCube( new Vector3( 0, damageHeight * 0.5f, 0 ), new Vector3( damageRadius, damageHeight, damageRadius ) );
			
			Gizmos.matrix = Matrix4x4.identity;
		}
		else
		if( debugDrawCollision )
		{
			Vector3 savePos = transform.position;
			Vector3 saveFwd = transform.forward;
			Vector3 saveUp = transform.up;
			// The transform is moved to the previous pose temporarily so that its
			// localToWorldMatrix can place the gizmo; its position is restored afterwards.
			transform.position = PreviousPosition;
			transform.rotation.SetLookRotation( PreviousForward, PreviousUp );
			
			Gizmos.matrix = transform.localToWorldMatrix;		
			Gizmos.color = new Color( 0.0f, 0.1f, 1.0f, 0.2f );
			Gizmos.DrawCube( Vector3.zero, new Vector3( damageWidth, damageHeight, 0.001f ) );
			Gizmos.color = new Color( 0.0f, 0.1f, 1.0f, 0.5f );
			Gizmos.DrawWireCube( Vector3.zero, new Vector3( damageWidth, damageHeight, 0.001f ) );
			Gizmos.color = new Color( 0.5f, 0.75f, 1.5f, 0.5f );
			Gizmos.DrawLine( Vector3.zero, Vector3.forward * 0.3f );
			Gizmos.DrawLine( Vector3.up * -damageHeight * 0.5f, Vector3.up * damageHeight * 0.5f );
			Gizmos.DrawLine( Vector3.right * -damageWidth * 0.5f, Vector3.right * damageWidth * 0.5f );
			
			Gizmos.matrix = Matrix4x4.identity;
			
			transform.position = savePos;
			transform.rotation.SetLookRotation( saveFwd, saveUp );
		}
		else
		{
			Gizmos.matrix = transform.localToWorldMatrix;		
			Gizmos.color = new Color( 1.0f, 0.1f, 0.0f, 0.2f );
			Gizmos.DrawCube( Vector3.zero, new Vector3( damageWidth, damageHeight, 0.001f ) );
			Gizmos.color = new Color( 1.0f, 0.1f, 0.0f, 0.5f );
			Gizmos.DrawWireCube( Vector3.zero, new Vector3( damageWidth, damageHeight, 0.001f ) );
			Gizmos.color = new Color( 1.0f, 0.75f, 0.5f, 0.5f );
			Gizmos.DrawLine( Vector3.zero, Vector3.forward * 0.3f );
			Gizmos.DrawLine( Vector3.up * -damageHeight * 0.5f, Vector3.up * damageHeight * 0.5f );
			Gizmos.DrawLine( Vector3.right * -damageWidth * 0.5f, Vector3.right * damageWidth * 0.5f );
			
			Gizmos.matrix = Matrix4x4.identity;
		}
	}
}
