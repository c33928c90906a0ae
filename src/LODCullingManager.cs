/*
 * Runs one Unity CullingGroup over a fixed, static pool of 150 bounding spheres, measured from the
 * main camera. Objects register a position, radius and callback to receive a slot index, and the
 * group's visibility and distance-band changes for that slot are forwarded to the callback. All
 * pool state is static, so OnEnable must run before any registration, and re-enabling rebuilds the
 * pool and drops earlier registrations.
 */
using UnityEngine;

public class LODCullingManager : MonoBehaviour
{
    public delegate void StateChangedCallback( bool isVisible, int distanceLayer );
    private const int MaxSpheres = 150;
    private Camera cullingCamera;
    public static BoundingSphere[] BoundingSpheres;
    private static bool[] UsedSpheres;
    private static StateChangedCallback[] Callbacks;
    private static int NumSpheres;
    private static CullingGroup LODCullingGroup = null;


	private void OnEnable()
    {
        cullingCamera = Camera.main;

		if (LODCullingGroup != null)
		{
			LODCullingGroup.Dispose();
		}

        LODCullingGroup = new CullingGroup();

        UsedSpheres = new bool[ MaxSpheres ];
		BoundingSpheres = new BoundingSphere[ MaxSpheres ];
		Callbacks = new StateChangedCallback[ MaxSpheres ];

		for ( int i = 0; i < MaxSpheres; ++i )
		{
			BoundingSpheres[i] = new BoundingSphere();
			UsedSpheres[ i ] = false;
		}

        NumSpheres = 0;

		LODCullingGroup.SetBoundingSpheres( BoundingSpheres );
        // Until a registration raises the count, the group tests only the first sphere.
        LODCullingGroup.SetBoundingSphereCount(1);
        // Bands passed to callbacks: within 10 units is band 0, up to 20 is 1, up to 30 is 2, up
        // to 140 is 3.
        LODCullingGroup.SetBoundingDistances(new float[] {10, 20, 30, 140});

        LODCullingGroup.SetDistanceReferencePoint(cullingCamera.transform);
        LODCullingGroup.targetCamera = cullingCamera;
		LODCullingGroup.onStateChanged = CullingGroupStateChanged;
	}


	private void OnDisable()
	{
		if (LODCullingGroup != null)
		{
			LODCullingGroup.Dispose();
		}
	}

	
	public static int RegisterLODObject( Vector3 position, float radius, StateChangedCallback callback )
	{
		for ( int i = 0; i < MaxSpheres; ++i )
		{
			if ( !UsedSpheres[ i ] )
			{
				UsedSpheres[ i ] = true;
				BoundingSpheres[ i ].position = position;
				BoundingSpheres[ i ].radius = radius;
				Callbacks[ i ] = callback;
				++NumSpheres;
				// The group only tests spheres whose index is below this count, so it grows with
				// each registration.
				LODCullingGroup.SetBoundingSphereCount( Mathf.Min( NumSpheres, MaxSpheres ) );

                return i;
			}
		}

		// All 150 slots are taken; callers receive -1 instead of an index.
		Debug.LogError( "YOU RAN OUT OF BOUNDING SPHERES!" );
		return -1;
	}


	public static void DeregisterLODObject( int index )
	{
		// The slot becomes free for the next registration, and clearing the callback makes later
		// events for it do nothing.
		UsedSpheres[ index ] = false;
		Callbacks[ index ] = null;
	}


	public void CullingGroupStateChanged( CullingGroupEvent sphere )
	{
        StateChangedCallback callback = Callbacks[ sphere.index ];
		if ( callback != null )
			callback( sphere.isVisible, sphere.currentDistance );
	}
}
