/*
 * Streams a rigidbody's position, rotation and velocities from the peer that controls it, and
 * applies received snapshots on every other peer. Control is held in owningPlayerID, where 0 means
 * unowned and the host sends. A peer claims control through TakeOwnership or
 * TakeTemporaryOwnership and broadcasts the claim; it gives control up when ownTime runs out.
 * FixedUpdate sends at an interval that UpdateInterval picks from the distance to other players.
 * OnSync and SyncOwnership receive those two messages.
 */
using System;
using UnityEngine;
using TNet;

/// <summary>
/// Performant up-sync script that synchronizes the host's physical property.
/// </summary>
[RequireComponent(typeof(TNObject))]
public class JALVIRIOSyncRigidbody : MonoBehaviour
{
    /// <summary>
    /// There are four levels but only three thresholds: squared distances 25, 100 and 225, that is
    /// 5, 10 and 15 units. Anything at 15 units or farther falls into the last level.
    /// </summary>
    private const int NumUpdateLODs = 4;
    private static float[] SqrMagnitudeUpdateLODs = new float[] { 5f * 5f, 10f * 10f, 15f * 15f };
    private const float TimeToOwn = 3f;

	public float updatesPerSecond = 4;
    public bool isActive = true;
	public bool isImportant = false;
    private bool doLOD = true;

    /// <summary>
    /// Counts down every physics step. While it is positive, incoming snapshots are ignored; when
    /// it reaches zero on the owner, ownership is released.
    /// </summary>
    private float ownTime;
    private ulong owningPlayerID;

    private TNObject tnObject;
	private Transform mTrans;
	private Rigidbody mRbVal;
	private float[] updatesPerSecondRecip = new float[NumUpdateLODs];
	private float mNext = 0f;
	private bool mWasSleeping = false;
	private Vector3 mLastPos;
	private Quaternion mLastRot;


    public Rigidbody mRb
    {
        get
		{
			if (mRbVal == null)
			{
				mRbVal = GetComponent<Rigidbody>();
			}
			return mRbVal;
		}
		set
		{
			mRbVal = value;
		}
    }

    void Awake()
	{
        if (NetworkManager.IsSinglePlayer) //In singleplayer, this should not even be used?!
        {
            this.enabled = false;
            Destroy(this);
            return;
        }

        mTrans = transform;
		mRbVal = GetComponent<Rigidbody>();
		mLastPos = mTrans.position;
		mLastRot = mTrans.rotation;

        // The rate is capped at 5 per second. Each level then waits 1 / max(0.75, rate / (level +
        // 1)) seconds, so a rate of 4 gives intervals of 0.25, 0.5, 0.75 and 1 second.
        if (updatesPerSecond > 5) { updatesPerSecond = 5; }
		for (int i = 0; i < NumUpdateLODs; i++) {
			updatesPerSecondRecip[i] = 1 / Mathf.Max(0.75f, updatesPerSecond/(i + 1));
		}
		// At one update per second or less, distance levels are skipped and level 0 is always
		// used.
		if (updatesPerSecond <= 1) {
			doLOD = false;
		}

        tnObject = GetComponent<TNObject>();
		UpdateInterval();
	}

	void UpdateInterval(){
		int lod = 0;
		int numPlayers = NetworkManager.Instance.numPlayers;
		// Scans the shared player positions, skipping our own index, and stops at the first other
		// player within 5 units. Otherwise dist keeps the distance to the last other player
		// scanned.
		if (doLOD && numPlayers > 1) 
		{
			float dist = float.MaxValue;
			Vector3 pos = transform.position;
			int i = 0;
			
			do {
				if (NetworkManager.OurPlayerListIndex != i) {
					dist = Vector3.SqrMagnitude(pos - NetworkManager.ConstantPlayerPositions[i]);
				}
				i++;
			}while(dist > SqrMagnitudeUpdateLODs[0] && i < numPlayers);
			// Takes the first level whose threshold is above dist, capped at 3. For example, a
			// squared distance of 100 fails 25 and 100 and lands on level 2.
			for (; lod < NumUpdateLODs - 1; lod++) {
				if (dist < SqrMagnitudeUpdateLODs[lod]) {
					break;
				}
			}
		}
		// Random scaling keeps bodies on the same level from sending on the same step. Level 1 at
		// 4 per second waits between 0.475 and 0.575 seconds.
		mNext = UnityEngine.Random.Range(0.95f,1.15f) * updatesPerSecondRecip[lod];
	}

    /// <summary>
    /// Claims control only when the body is unowned or force is set, and then tells the others. If
    /// this player already owns it, only the timer is replaced. Another player's ownership is left
    /// alone unless force is set.
    /// </summary>
    public void TakeOwnership(float newOwnTime, bool force = false)
    {
        if (owningPlayerID == 0 || force)
        {
            ownTime = newOwnTime;
            owningPlayerID = NetworkManager.PlayerID;

            //Tell Others that we have ownership
            NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null,
                tnObject, PTTRNet.RFC_SyncRigidbodyOwnership, new object[] { NetworkManager.PlayerID, true, false });
        }
        else if (owningPlayerID == NetworkManager.PlayerID)
        {
            ownTime = newOwnTime;
        }
    }

    public void ChangeOwnTime(float newOwnTime)
    {
        if (owningPlayerID != NetworkManager.PlayerID) { return; }
        ownTime = newOwnTime;
    }

    /// <summary>
    /// Clears ownership locally only; unlike the expiry path in FixedUpdate, it sends no message.
    /// </summary>
    public void ReleaseOwnership()
    {
        if(owningPlayerID == NetworkManager.PlayerID)
        {
            ownTime = 0;
            owningPlayerID = 0;
        }
    }

    public void TakeTemporaryOwnership(bool force = false)
    {
        if (owningPlayerID == 0 || force)
        {
            ownTime = TimeToOwn;
            owningPlayerID = NetworkManager.PlayerID;

            //Tell Others that we have ownership
            NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null,
                tnObject, PTTRNet.RFC_SyncRigidbodyOwnership, new object[] { NetworkManager.PlayerID, true, false});
        }
        else if (owningPlayerID == NetworkManager.PlayerID)
        {
            ownTime = TimeToOwn;
        }
    }

    void FixedUpdate()
	{
		// A rate near zero stops both the countdown and sending.
		if (updatesPerSecond < 0.001f) { return; }

        ownTime -= Time.deltaTime;
        if (isActive && mRbVal != null)
        {
            // Only the owner sends, or the host while nobody owns the body.
            if (owningPlayerID == NetworkManager.PlayerID || (owningPlayerID == 0 && NetworkManager.IsMultiplayerAndHost))
            {
                // Expired ownership is announced as released (second argument false) and cleared,
                // yet this same step can still send one more snapshot below.
                if (owningPlayerID == NetworkManager.PlayerID && ownTime <= 0 )
                {
                    NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null,
                            tnObject, PTTRNet.RFC_SyncRigidbodyOwnership, new object[] { NetworkManager.PlayerID, false, false });
                    owningPlayerID = 0;
                }

                bool sleeping = mRb.IsSleeping();
                // Skips a body that is asleep now and was asleep at the last check. A body that
                // has just fallen asleep goes through one more check, so its resting pose can
                // still go out.
                if (sleeping && mWasSleeping) { return; }

                mNext -= Time.deltaTime;
                if (mNext > 0f) { return; }
                UpdateInterval();

                Vector3 pos = mTrans.position;
                Quaternion rot = mTrans.rotation;
                Vector3 angles;
                // Sends after waking, on any change of position, or when the rotation dot product
                // drops below 0.99.
                if (mWasSleeping || pos != mLastPos || Quaternion.Dot(rot, mLastRot) < 0.99f)
                {
                    mLastPos = pos;
                    mLastRot = rot;
                    angles = rot.eulerAngles;
                    // The kinematic state travels inside the position: y is raised by 1000, and
                    // OnSync subtracts it again when it reads y above 1000.
                    if (mRb.isKinematic) { pos.y += 1000f; }

                    if(tnObject.uid == 0)
                    {
                        Debug.Log("JALVIRIOSyncRigidbody " + name + ": " + tnObject.uid);
                        isActive = false;
                    }
                    else
                    {
                        // Angles and velocities are sent as half-precision ushorts from
                        // Mathf.FloatToHalf, matching OnSync's parameters. isImportant goes where
                        // the ownership messages pass true.
                        NetworkManager.Instance.TNObjectSendMessage(isImportant, NetworkManager.SendTarget.Others, false, null,
                            tnObject, PTTRNet.RFC_SyncRigidbody,
                            new object[] {   pos, Mathf.FloatToHalf(angles.x), Mathf.FloatToHalf(angles.y), Mathf.FloatToHalf(angles.z),
                                                Mathf.FloatToHalf(mRb.velocity.x), Mathf.FloatToHalf(mRb.velocity.y), Mathf.FloatToHalf(mRb.velocity.z),
                                                Mathf.FloatToHalf(mRb.angularVelocity.x), Mathf.FloatToHalf(mRb.angularVelocity.y), Mathf.FloatToHalf(mRb.angularVelocity.z)
                                            });
                    }
                }
                mWasSleeping = sleeping;
            }
        }
	}

    [RFC(PTTRNet.RFC_SyncRigidbody)]
    void OnSync(Vector3 pos, ushort rotX, ushort rotY, ushort rotZ, ushort velX, ushort velY, ushort velZ, ushort angVelX, ushort angVelY, ushort angVelZ)
    {
        // Ignored while this player owns the body or its own timer is still positive.
        if (owningPlayerID != NetworkManager.PlayerID && ownTime <= 0)
        {
            Quaternion rot = Quaternion.Euler(Mathf.HalfToFloat(rotX), Mathf.HalfToFloat(rotY), Mathf.HalfToFloat(rotZ));
            bool kinematic = false;
            if (pos.y > 1000f) { 
                kinematic = true;
                pos.y -= 1000f;
            }

            mTrans.position = pos;
            mTrans.rotation = rot;

            if (mRb != null)
            {
                mRb.isKinematic = kinematic;
                if (!mRb.isKinematic)
                {
                    mRb.velocity = new Vector3(Mathf.HalfToFloat(velX), Mathf.HalfToFloat(velY), Mathf.HalfToFloat(velZ));
                    mRb.angularVelocity = new Vector3(Mathf.HalfToFloat(angVelX), Mathf.HalfToFloat(angVelY), Mathf.HalfToFloat(angVelZ));
                }
            }
        }
    }

    [RFC(PTTRNet.RFC_SyncRigidbodyOwnership)]
    void SyncOwnership(ulong owningPlayer, bool owns, bool host)
    {
        // A claim flagged by the host is final. A local owner that lost control drops its
        // remaining time, and if the named player is us, we get TimeToOwn.
        if (host && owns)
        {
            if (owningPlayerID == NetworkManager.PlayerID && owningPlayer != owningPlayerID)
            {
                ownTime = 0;
            }
            owningPlayerID = owningPlayer;
            if (owningPlayerID == NetworkManager.PlayerID)
            {
                ownTime = TimeToOwn;
            }
        }
        else if (owns)
        {
            // A peer's claim is adopted at once, and any remaining local time is dropped unless
            // the claim names us. The host re-sends the claim with the host flag, so every client
            // settles on the same owner.
            owningPlayerID = owningPlayer;
            if (ownTime > 0 && owningPlayerID != NetworkManager.PlayerID)
            {
                ownTime = 0;
            }

            if (NetworkManager.IsMultiplayerAndHost)
            {
                NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null,
                            tnObject, PTTRNet.RFC_SyncRigidbodyOwnership, new object[] { owningPlayerID, true, true });
            }
        }
        else if (owningPlayerID == owningPlayer)
        {
            // A release clears ownership only when it comes from the current owner.
            owningPlayerID = 0;
        }
    }

    //Only needed for certain objects that are always important?!
    public void Sync()
    {
        // Sends a snapshot at once, without the timer or change checks, and restarts the interval.
        // The first send argument is true here.
        if (!isActive) { return; }
        if (owningPlayerID == NetworkManager.PlayerID || (owningPlayerID == 0 && NetworkManager.IsMultiplayerAndHost))
        {
            UpdateInterval();

            mWasSleeping = false;
            mLastPos = mTrans.position;
            mLastRot = mTrans.rotation;
            Vector3 pos = mLastPos;
            Vector3 angles = mLastRot.eulerAngles;
            if (mRb.isKinematic) { pos.y += 1000f; }
            NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null,
                        tnObject, PTTRNet.RFC_SyncRigidbody,
                        new object[] {   pos, Mathf.FloatToHalf(angles.x), Mathf.FloatToHalf(angles.y), Mathf.FloatToHalf(angles.z),
                                            Mathf.FloatToHalf(mRb.velocity.x), Mathf.FloatToHalf(mRb.velocity.y), Mathf.FloatToHalf(mRb.velocity.z),
                                            Mathf.FloatToHalf(mRb.angularVelocity.x), Mathf.FloatToHalf(mRb.angularVelocity.y), Mathf.FloatToHalf(mRb.angularVelocity.z)
                                        });
        }
    }
}
