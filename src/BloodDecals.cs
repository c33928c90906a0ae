/*
 * Holds inspector settings for a mesh offset, a decal projector scale range and a culling angle;
 * Setup and CreateDecalObject perform no action when called.
 */
using UnityEngine;

public class BloodDecals : MonoBehaviour
{
    public float m_MeshOffset = 0;

    public Vector3 m_DecalProjectorScaleMin = new Vector3(0.2f, 2f, 0.2f);
    public Vector3 m_DecalProjectorScaleMax = new Vector3(0.2f, 2f, 0.2f);
    public float m_CullingAngle = 80.0f;

    void NextUVRectangleIndex()
    {
    }

    public void Setup()
    {
    }

    public void CreateDecalObject(Vector3 point, Vector3 normal, Collider otherCollider)
    {
    }
}
