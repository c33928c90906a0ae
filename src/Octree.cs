using UnityEngine;

// The level's zone grid: numZonesX * numZonesY * numZonesZ boxes of ZoneSize, starting at this object's position. Blood
// decals get one mesh per zone, light probes are laid out over it. Setup() makes this grid the one the static queries use.
public class Octree : MonoBehaviour
{
	public static readonly Vector3 ZoneSize = new Vector3(8f, 4f, 8f);
	public static readonly Vector3 HalfZoneSize = new Vector3(4f, 2f, 4f);

	public static int numZones = 0;

	public int numZonesX = 16;
	public int numZonesY = 4;
	public int numZonesZ = 16;

	static Octree instance;
	static Vector3 gridOrigin = Vector3.zero;
	static int gridX = 0;
	static int gridY = 0;
	static int gridZ = 0;

	public static Octree Instance
	{
		get
		{
			if (instance == null)
			{
				instance = FindObjectOfType<Octree>();
			}
			return instance;
		}
	}

	void Awake()
	{
		instance = this;
	}

	void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	public void Setup()
	{
		instance = this;
		gridOrigin = transform.position;
		gridX = Mathf.Max(numZonesX, 0);
		gridY = Mathf.Max(numZonesY, 0);
		gridZ = Mathf.Max(numZonesZ, 0);
		numZones = gridX * gridY * gridZ;
	}

	// The lowest corner of the zone holding the point (also for points outside the grid).
	public static Vector3 WorldPositionToZonePosition(Vector3 worldPosition)
	{
		return new Vector3(
			gridOrigin.x + Mathf.Floor((worldPosition.x - gridOrigin.x) / ZoneSize.x) * ZoneSize.x,
			gridOrigin.y + Mathf.Floor((worldPosition.y - gridOrigin.y) / ZoneSize.y) * ZoneSize.y,
			gridOrigin.z + Mathf.Floor((worldPosition.z - gridOrigin.z) / ZoneSize.z) * ZoneSize.z);
	}

	// Index of the zone holding the point, -1 outside the grid.
	public static int WorldPositionToZoneIndex(Vector3 worldPosition)
	{
		int x = Mathf.FloorToInt((worldPosition.x - gridOrigin.x) / ZoneSize.x);
		int y = Mathf.FloorToInt((worldPosition.y - gridOrigin.y) / ZoneSize.y);
		int z = Mathf.FloorToInt((worldPosition.z - gridOrigin.z) / ZoneSize.z);
		if (x < 0 || y < 0 || z < 0 || x >= gridX || y >= gridY || z >= gridZ)
		{
			return -1;
		}
		return (x * gridY + y) * gridZ + z;
	}
}
