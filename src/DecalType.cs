/*
 * Serializable settings for one named decal kind, looked up by DecalManager.
 */
using UnityEngine;

[System.Serializable]
public class DecalType {
    public string name = string.Empty;
    public Material decalMaterial;
    public float lifeTime = 15;
    public Vector3 size = Vector3.one;
}
