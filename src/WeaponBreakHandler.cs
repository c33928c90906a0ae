/*
 * Replaces this object's renderer shared material with the given one.
 */
using UnityEngine;

public class WeaponBreakHandler : MonoBehaviour
{
    public void SetMaterial(Material material)
    {
        GetComponent<Renderer>().sharedMaterial = material;
    }
}
