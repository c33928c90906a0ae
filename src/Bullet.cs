/*
 * Moves a projectile at a fixed velocity, counts its enemy hits and schedules its own destruction
 * through a countdown field that Update reads. Physics bullets push their velocity into the
 * rigidbody every FixedUpdate. Visual-only bullets have their VoxelWeapon components stripped by
 * MakeVisualOnly and are moved by hand in LateUpdate.
 */
using UnityEngine;
using System;

public class Bullet : MonoBehaviour 
{
	public float speed = 50.0f;
	public float lifetime = 5.0f;
	public int maxHitsMin = 1;
	public int maxHitsMax = 5;
	public float knockbackForceMin;
	public float knockbackForceMax;
	public float damage = 0.7f;
	private int maxHits = 2;
	/// <summary>
	/// A value of -1 means no destruction is pending, 0 destroys the bullet on the next Update, and
	/// 1 waits one extra frame first.
	/// </summary>
	private int destroy = -1;
	private float age;
	private int numHits;
	private bool visualOnly;
	public WeaponBase parentWeapon;
	public VoxelWeapon[] voxelWeapons;

	private Vector3 originalPosition;
	private Quaternion rotation;


	private Rigidbody thisRigidbody;
	[NonSerialized]
	public Vector3 velocity;
	
	public bool IsVisualOnly()
	{ 
		return visualOnly;
	}


	void Start()
	{
		// Integer Random.Range excludes the maximum, so the defaults of 1 and 5 allow from 1 to 4
		// hits.
		maxHits = UnityEngine.Random.Range( maxHitsMin, maxHitsMax );
		
		thisRigidbody = GetComponent< Rigidbody >();
		originalPosition = transform.position;
		rotation = transform.rotation;
		
		velocity = transform.forward * speed;
	}
	
	void Update()
	{
		if( destroy > 0 && !visualOnly )
		{
			destroy--;
		}
		else
		if( destroy == 0 || visualOnly && destroy >= 0 )
		{
			Destroy( gameObject );
		}
	}

	void FixedUpdate()
	{
		if( !visualOnly )
		{
			thisRigidbody.velocity = velocity;
		}
	}

	void LateUpdate()
	{
		age += Time.deltaTime;
		if( age >= lifetime )
		{
			Destroy( gameObject );
		}
		else
		{
			if( visualOnly )
			{
				originalPosition += velocity * Time.deltaTime;
				transform.position = originalPosition;
			}
			
			// Restoring the rotation stored in Start keeps the bullet's orientation fixed,
			// whatever the physics contacts do.
			transform.rotation = rotation;
		}
	}

	public void MakeVisualOnly()
	{
		visualOnly = true;
		
		for( int i = 0; i < voxelWeapons.Length; i++ )
		{
			if( voxelWeapons[i] )
			{
				Destroy( voxelWeapons[i] );
			}
		}
		
		VoxelWeapon[] childVoxelWeapons = GetComponentsInChildren< VoxelWeapon >();
		for( int i = 0; i < childVoxelWeapons.Length; i++ )
		{
			Destroy( childVoxelWeapons[i] );
		}
	}
	
	public void HitEnemy()
	{
		numHits++;
		// With maxHits 2, the bullet survives two hits and the third hit destroys it.
		if( numHits > maxHits )
		{
			destroy = 0;
		}
	}
	
	void OnCollisionEnter( Collision collisionInfo )
	{
		if( collisionInfo.gameObject.layer == LayerManager.StaticDefaultLayer || collisionInfo.gameObject.layer == LayerManager.DefaultLayer )
		{
			destroy = 1;
		}
	}
	
	public void SetParentWeapon( Weapon parentWeapon )	
	{
		this.parentWeapon = parentWeapon;
		for( int i = 0, l = voxelWeapons.Length; i < l; i++ )
		{
			voxelWeapons[ i ].parentWeapon = parentWeapon;
		}
	}
}
