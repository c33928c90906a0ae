/*
 * Central blood decal service built on the Octree's zones, with one PTTRDecalSystem mesh created
 * on demand for each zone that gets a decal. CreateDecal maps a world point to its zone and then
 * calls CreateDecalInSystem. That method builds a randomly sized and rotated decal frame and
 * records the system as modified. LateUpdate then rebuilds each modified mesh once and clears the
 * record, so many decals added in one frame cost one mesh update per system. All the static
 * methods rely on Instance, which is set in OnEnable.
 */
using UnityEngine;
using System.Collections.Generic;

public class BloodDecalsManager : MonoBehaviour
{
	public GameObject bloodDecalMeshPrefab;

	/// <summary>
	/// One slot per octree zone; a slot stays null until a decal first lands in that zone.
	/// </summary>
	PTTRDecalSystem[] bloodDecalMeshes;

	public Vector3 m_DecalProjectorScaleMin = new Vector3(0.05f, 2f, 0.05f);
    public Vector3 m_DecalProjectorScaleMax = new Vector3(0.32f, 2f, 0.32f);

	public static BloodDecalsManager Instance;

    static readonly Vector3 vec3Forward = Vector3.forward;
    static readonly Vector3 vec3Up = Vector3.up;
    /// <summary>
    /// Shared and reused for every decal: x and y are overwritten with the random size each time,
    /// and z stays 2.
    /// </summary>
    static Vector3 sizeVector = new Vector3(0, 0, 2f);

    /// <summary>
    /// Counts decal additions since the last flush, not distinct systems; it only serves as a cheap
    /// test of whether any work is pending.
    /// </summary>
    static int ModifiedDecalSystemsCount = 0;
    public static HashSet<PTTRDecalSystem> ModifiedDecalSystems = new HashSet<PTTRDecalSystem>();
	
	private void OnEnable()
	{
		Instance = this;
		// The octree is set up before its zone count is used to size the mesh array.
		Octree.Instance.Setup();
        sizeVector = new Vector3(0, 0, 2f);
        bloodDecalMeshes = new PTTRDecalSystem[Octree.numZones];
        ModifiedDecalSystems.Clear();
        ModifiedDecalSystemsCount = 0;
    }

    private void LateUpdate()
    {
        // A HashSet holds each system once, so a system that got many decals this frame calls
        // UpdateMesh only once.
        if(ModifiedDecalSystemsCount > 0)
        {
            var e = ModifiedDecalSystems.GetEnumerator();
            while(e.MoveNext())
            {
                e.Current.UpdateMesh();
            }

            ModifiedDecalSystems.Clear();
            ModifiedDecalSystemsCount = 0;
        }
    }

    private void SetupDecalMeshForOctreeZone(int zoneIndex, Vector3 zonePos)
    {
		int i = zoneIndex;

        GameObject newDecalObject = Instantiate(bloodDecalMeshPrefab);
        newDecalObject.layer = gameObject.layer;
        newDecalObject.transform.parent = transform;
        bloodDecalMeshes[i] = newDecalObject.GetComponent<PTTRDecalSystem>();
        bloodDecalMeshes[i].Setup();
        // The bounds are centred half a zone past the zone's origin position and span one zone.
        bloodDecalMeshes[i].SetBounds(new Bounds(Octree.WorldPositionToZonePosition(zonePos) + Octree.HalfZoneSize, Octree.ZoneSize));
        bloodDecalMeshes[i].normalOffset = 0.005f;
    }
	
	public static void CreateDecal(Vector3 point, Vector3 normal, Collider otherCollider)
	{
		int zoneIndex = Octree.WorldPositionToZoneIndex(point);
		// Points outside the octree give an index out of range and produce no decal.
		if(zoneIndex < 0 || zoneIndex >= Octree.numZones)
			return;
		
		if(Instance.bloodDecalMeshes[zoneIndex] == null)
		{
			Instance.SetupDecalMeshForOctreeZone(zoneIndex, point);
		}
		
		// Decals in a zone mesh are tied to the transform of the collider that was hit.
		CreateDecalInSystem(Instance.bloodDecalMeshes[zoneIndex], point, normal, otherCollider.transform);
	}

    public static void CreateDecalInSystem(PTTRDecalSystem decalSystem, Vector3 point, Vector3 normal, Transform hitTransform)
    {
        // Full systems skip the request and the system is not marked as modified.
        if(!decalSystem.atCapacity)
        {
            Vector3 tangent;
            // A normal close to the z axis would make a near-zero cross product with forward, so
            // up is used instead to keep the tangent usable.
            if(Mathf.Abs(normal.z) > 0.9f)
            {
                tangent = Vector3.Cross(normal, vec3Up);
            }
            else
            {
                tangent = Vector3.Cross(normal, vec3Forward);
            }

            // Only the x components of the min and max scale are used, giving a square decal from
            // 0.05 to 0.32 units with the default values.
            float size = Random.Range(Instance.m_DecalProjectorScaleMin.x, Instance.m_DecalProjectorScaleMax.x);
            sizeVector.x = sizeVector.y = size;

            // A random spin of 0 to 360 degrees about the normal varies how each decal is
            // oriented.
            tangent = Quaternion.AngleAxis(Random.Range(0, 360f), normal) * tangent;
            // The position is passed offset one unit out along the normal.
            decalSystem.CreateDecal(hitTransform, point + normal, normal, tangent, sizeVector);
            ModifiedDecalSystems.Add(decalSystem);
            ModifiedDecalSystemsCount++;
        }
    }
}
