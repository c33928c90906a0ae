/*
 * Places networked trap prefabs on a 20 by 30 grid of floor cells centred on this object, and
 * records which cells were used. Grid coordinates become local offsets by stepping TileSize from a
 * fixed negative origin. A cell counts only when that offset falls inside an oval stretched along
 * Z. SetupFloorMesh clears the arena floor mesh and the occupancy table for a new layout.
 * CreateTile then marks cells and, on the host or in single player, spawns the trap, and
 * CreateFloorMesh rebuilds the floor mesh.
 */
using UnityEngine;
using System;

/// <summary>
/// FloorGrid sets up the trap tiles for the arena floor.
/// The tiles grid is 20x30 tiles, and only tiles inside the arena oval are used.
/// </summary>
public class FloorGrid : MonoBehaviour
{
	public const int TilesX = 20;			// Horizontal tiles to be generated (once per row)
	public const int TilesZ = 30;			// Vertical tiles generated (against scale)

	public const float TileSize = 2.1f;		// Width of each tile square in world space
	public const float TileBuffer = 0.2f;	// Buffer seperating the tiles
	public const float ArenaTileAreaXRadius = 19f;
	public const float ArenaTileAreaXRadiusSqr = ArenaTileAreaXRadius * ArenaTileAreaXRadius;
	/// <summary>
	/// Multiplying Z by 2/3 turns the oval test into a circle test of radius 19. The oval therefore
	/// reaches 19 units along X and 28.5 units along Z.
	/// </summary>
	public const float ArenaZScaleRecip = 2f / 3f;

	public GameObject tileGroundSpikes;
	public GameObject tileSpikePillar;
	public GameObject tileBlades;
	public GameObject tileFirePit;
	public GameObject tileDirectionalFlameThrower;

	/// <summary>
	/// Indexed [x, z]. A cell is true once CreateTile has been called for it, whether or not it
	/// fell inside the oval.
	/// </summary>
	bool[,] tileOccupied = new bool[TilesX, TilesZ];
	
	private void Start ()
	{

	}

	public void SetupFloorMesh()
	{
		ArenaFloorMesh floorMesh = FindObjectOfType<ArenaFloorMesh>();
		floorMesh.ClearMesh();

		// A fresh array drops every mark left from the previous layout.
		tileOccupied = new bool[TilesX, TilesZ];
	}

	public void CreateFloorMesh()
	{
		ArenaFloorMesh floorMesh = FindObjectOfType<ArenaFloorMesh>();
		floorMesh.CreateFloorMesh();
	}

	/// <summary>
	/// x must be 0 to 19 and z 0 to 29, the bounds of the occupancy array.
	/// </summary>
	public bool HasTrap(int x, int z)
	{
		return tileOccupied[x,z];
	}

	public static bool PositionInsideOval(float x, float z)
	{
		bool isInsideOval = false;

		// The comparison is strict, so a point exactly on the boundary is outside. Example: (1.05,
		// 1.05) scales z to 0.7 and sums to about 1.6, under 361, so it is inside. (-19.95,
		// -30.45) scales z to -20.3 and sums to about 810, so it is outside.
		z *= ArenaZScaleRecip;
		isInsideOval = ((x * x) + (z * z)) < ArenaTileAreaXRadiusSqr;
		return isInsideOval;
	}

	public bool CreateTile(int x, int z, float rotation, Arena.ChallengeTrap.Type trapType, out GameObject trapObject)
	{
		// An unknown type falls back to the ground spikes path.
		string trapPath = GetTrapPathFromType(trapType);
		return CreateTile(x, z, rotation, trapPath, out trapObject);
	}

	public bool CreateTile(int x, int z, float rotation, string tilePath, out GameObject trapObject)
	{
		bool positionFits = false;
		trapObject = null;

		// With these offsets cell x=0 lands at -19.95 and x=19 at +19.95, and z=0 lands at -30.45
		// and z=29 at +30.45, so the grid is centred on this transform.
		float offsetX = 19.95f;
		float offsetZ = 30.449999f;

		float posX = -offsetX + (x * TileSize);
		float posZ = -offsetZ + (z * TileSize);

		// The cell is marked before the oval test, so HasTrap reports true even when this method
		// returns false.
		tileOccupied[x,z] = true;

		if (PositionInsideOval(posX, posZ))
		{
			// Only the host or a single-player game spawns the networked object. A client still
			// gets true here, with trapObject left null.
			if (NetworkManager.IsSinglePlayerOrHost)
			{
				NetObjectManager.Instantiate(tilePath, transform.position + new Vector3(posX, 0f, posZ), Quaternion.Euler(0f, rotation, 0f));
				// The spawned object is read back from LastInstantiatedObject right after the
				// call. It is parented under the grid so it follows this transform.
				trapObject = NetObjectManager.LastInstantiatedObject;
				trapObject.transform.parent = transform;
			}
			positionFits = true;
		}

		return positionFits;
	}

	// Grid position to world position
	public static Vector3 GetTilePosition(int x, int z)
	{
		float offsetX = 19.95f;
		float offsetZ = 30.449999f;
		
		float posX = -offsetX + (x * TileSize);
		float posZ = -offsetZ + (z * TileSize);

		return new Vector3(posX, 0f, posZ);
	}

	// Index to world position. Index is relative to X/Z by TilesZ (30)
	/// <summary>
	/// Return the grid position in world space based on index. Index is relative to X/Z by TilesZ (30).
	/// </summary>
	/// <param name="index"></param>
	/// <returns></returns>
	public static Vector3 GetTilePosition(int index)
	{
		// Row-major, with TilesZ cells per column. Example: index 47 gives x = 1 and z = 17.
		int x = index / TilesZ;
		int z = index - (x * TilesZ);

		float offsetX = 19.95f;
		float offsetZ = 30.449999f;
		
		float posX = -offsetX + (x * TileSize);
		float posZ = -offsetZ + (z * TileSize);

		return new Vector3(posX, 0f, posZ);
	}

	/// <summary>
	/// Maps each trap type to a resource path that NetObjectManager.Instantiate loads. Any other
	/// value falls back to ground spikes.
	/// </summary>
	public string GetTrapPathFromType(Arena.ChallengeTrap.Type trapType)
	{
		string path = null;
		switch (trapType)
		{
			case Arena.ChallengeTrap.Type.GroundSpikes: path = "NetObjects/Traps/TrapGroundSpikes"; break;
			case Arena.ChallengeTrap.Type.SpikePillar: path = "NetObjects/Traps/TrapSpikePillar"; break;
			case Arena.ChallengeTrap.Type.Blades: path = "NetObjects/Traps/TrapBlades"; break;
			case Arena.ChallengeTrap.Type.FirePit: path = "NetObjects/Traps/TrapFirePit"; break;
			case Arena.ChallengeTrap.Type.DirectionFlameThrower: path = "NetObjects/Traps/TrapDirectionalFlameThrower"; break;
			default: path = "NetObjects/Traps/TrapGroundSpikes"; break;
		}
		
		return path;
	}

	/// <summary>
	/// Same mapping as GetTrapPathFromType, but it returns the prefab fields assigned in the
	/// inspector.
	/// </summary>
	public GameObject GetTrapObjectFromType(Arena.ChallengeTrap.Type trapType)
	{
		GameObject trap = null;
		switch (trapType)
		{
			case Arena.ChallengeTrap.Type.GroundSpikes: trap = tileGroundSpikes; break;
			case Arena.ChallengeTrap.Type.SpikePillar: trap = tileSpikePillar; break;
			case Arena.ChallengeTrap.Type.Blades: trap = tileBlades; break;
			case Arena.ChallengeTrap.Type.FirePit: trap = tileFirePit; break;
			case Arena.ChallengeTrap.Type.DirectionFlameThrower: trap = tileDirectionalFlameThrower; break;
			default: trap = tileGroundSpikes; break;
		}
		
		return trap;
	}

	/// <summary>
	/// Spawns a ground-spike prefab locally with plain Instantiate in every cell inside the oval.
	/// It does not mark occupancy.
	/// </summary>
	void CreateTestTiles()
	{
		float offsetX = 19.95f;
		float offsetZ = 30.449999f;

		for (int x = 0; x < TilesX; x++)
		{
			float posX = -offsetX + (x * TileSize);
			for (int z = 0; z < TilesZ; z++)
			{
				float posZ = -offsetZ + (z * TileSize);
				if (PositionInsideOval(posX, posZ))
				{
					GameObject tile = (GameObject)Instantiate(tileGroundSpikes, transform.position + new Vector3(posX, 0f, posZ), Quaternion.identity);
					tile.transform.parent = transform;
				}
			}
		}
	}
}
